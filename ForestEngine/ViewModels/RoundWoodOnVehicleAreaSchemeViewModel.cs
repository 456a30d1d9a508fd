/*
 * Renders a stack's measured contours as one JPEG bitmap per layer and exposes them to a WPF view
 * that pages through layers. SetData keeps only the contours whose layer filter code is zero or
 * less, computes the mean section centre X and stores the stack, then starts SetImages on a worker
 * thread. UpdateImages rebuilds every bitmap under a lock from the combined bounding box of all
 * kept contours, so every layer shares one size and one coordinate mapping, and then pushes the
 * current layer to Image on the UI dispatcher. Toggling a section or frame flag re-renders
 * everything in the background.
 */
using ForestEngine.Models.RoundWoodOnVehicle;
using ForestEngine.Services;
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models.Settings;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;
using CymeRa.Math.Geometry;
using CymeRa.WpfTools;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ForestEngine.ViewModels
{
	public class RoundWoodOnVehicleAreaSchemeViewModel : BaseViewModel
	{
		#region Private Fields

		System.Windows.Media.Color _backgroundColor = System.Windows.Media.Colors.Gainsboro;
		/// <summary>
		/// The theme is read once, when the view model is built, so a later theme change does not
		/// alter this default point colour.
		/// </summary>
		System.Windows.Media.Color _sourceColor = App.ThemeType == ThemeType.Dark ? System.Windows.Media.Colors.Black : System.Windows.Media.Colors.White;
		int _sourcePointSize = 2;
		System.Windows.Media.Color _measureTextColor = System.Windows.Media.Colors.Green;

		private StackModel _stackData;  // посчитанный стек
        private BitmapImage _image;
        
		private int _currentLayerIndex;
		private int _maxLayerIndex;

		/// <summary>
		/// Holds only the contours that passed the filter in SetData, so image indexes match this
		/// list and not the caller's list.
		/// </summary>
		private List<MeasuredContour> _measuredContours;
		private List<BitmapImage> _images;
		/// <summary>
		/// Serialises UpdateImages calls started by SetData and by the three flag setters, so two
		/// renders never build or swap the list at the same time.
		/// </summary>
		private readonly object _updateImagesLock = new();

		private bool _showWidthSections = true;
		private bool _showHeightSections = true;
		private bool _showAreaFrame = true;


		/// <summary>
		/// Mean horizontal centre of the width sections, in source units, computed in SetData and
		/// used as the horizontal middle of the area frame.
		/// </summary>
		private float _averageStackCx;

		#endregion Private Fields

		#region Public Properties

		public System.Windows.Media.Color BackgroundColor
		{
			get { return _backgroundColor; }
			set
			{
				_backgroundColor = value;
				OnPropertyChanged(nameof(BackgroundColor));
			}
		}

		public System.Windows.Media.Color SourceColor
		{
			get { return _sourceColor; }
			set
			{
				_sourceColor = value;
				OnPropertyChanged(nameof(SourceColor));
			}
		}

		public int SourcePointSize
		{
			get { return _sourcePointSize; }
			set
			{
				_sourcePointSize = value;
				OnPropertyChanged(nameof(SourcePointSize));
			}
		}

		public System.Windows.Media.Color MeasureTextColor
		{
			get { return _measureTextColor; }
			set
			{
				_measureTextColor = value;
				OnPropertyChanged(nameof(MeasureTextColor));
			}
		}



		public StackModel StackData
		{
			get => _stackData;
			set
			{
				_stackData = value;
				OnPropertyChanged(nameof(StackData));
			}
		}

		public BitmapImage Image
		{
			get => _image;
			set
			{
				_image = value;
				OnPropertyChanged(nameof(Image));
			}
		}





		/// <summary>
		/// Image changes only when the index falls inside both the list and MaxLayerIndex, so
		/// setting -1 just clears the selection and leaves the last bitmap shown.
		/// </summary>
		public int CurrentLayerIndex
		{
			get => _currentLayerIndex;
			set
			{
				_currentLayerIndex = value;
				if (_images.Any() && CurrentLayerIndex >= 0 && CurrentLayerIndex <= MaxLayerIndex)
				{
					Image = _images[CurrentLayerIndex];
				}
				OnPropertyChanged(nameof(CurrentLayerIndex));
			}
		}
		public int MaxLayerIndex
		{
			get => _maxLayerIndex;
			set
			{
				_maxLayerIndex = value;
				OnPropertyChanged(nameof(MaxLayerIndex));

			}
		}

		public bool ShowWidthSections
		{
			get => _showWidthSections;
			set
			{
				_showWidthSections = value;
				OnPropertyChanged(nameof(ShowWidthSections));
				// Every flag change renders all layers again on a worker thread; the lock in
				// UpdateImages makes quick toggles run one after another.
				Task.Run(() => UpdateImages());
			}
		}
		public bool ShowHeightSections
		{
			get => _showHeightSections;
			set
			{
				_showHeightSections = value;
				OnPropertyChanged(nameof(ShowHeightSections));
				Task.Run(() => UpdateImages());
			}
		}

		public bool ShowAreaFrame
		{
			get => _showAreaFrame;
			set
			{
				_showAreaFrame = value;
				OnPropertyChanged(nameof(ShowAreaFrame));
				Task.Run(() => UpdateImages());
			}
		}

		public ThemeType ThemeType => App.ThemeType;

		#endregion Public Properties

		#region Public Constructors

		public RoundWoodOnVehicleAreaSchemeViewModel()
		{
			_measuredContours = new List<MeasuredContour>();
			_stackData = new();

			_images = new List<BitmapImage>();

		}

		#endregion Public Constructors

		#region Private Methods

		/// <summary>
		/// MaxLayerIndex is set before CurrentLayerIndex because the index setter checks against
		/// it. With 4 images this gives Max 3 and Current 0. With no images both stay at -1.
		/// </summary>
		private void SetImages()
		{
			UpdateImages();
			// обновляем IU
			Application.Current.Dispatcher.Invoke(() =>
			{
				MaxLayerIndex = -1;
				CurrentLayerIndex = -1;
				if (_images.Any())
				{
					MaxLayerIndex = _images.Count - 1;
					CurrentLayerIndex = 0;
				}
			});
		}
		/// <summary>
		/// A new list is built and then swapped in whole, so readers on the UI thread never see a
		/// half-filled list. The bounding box spans the vertices of every contour, so all bitmaps
		/// line up pixel for pixel.
		/// </summary>
		private void UpdateImages()
		{
			// задачи обновления идут по одной, список подменяется целиком
			lock (_updateImagesLock)
			{
				// просто переделываем все изображения
				var images = new List<BitmapImage>();

				var verticies = new List<System.Numerics.Vector2>();
				foreach (var measuredContour in _measuredContours)
				{
					verticies.AddRange(measuredContour.Vertices);
				}
				var stackBoundingBox = verticies.GetBoundingBox();


				foreach (var measuredContour in _measuredContours)
				{
					var image = GetImageByContour(measuredContour, stackBoundingBox);
					images.Add(image);
				}
				_images = images;
				// обновляем IU
				Application.Current.Dispatcher.Invoke(() =>
				{
					if (_images.Any() && CurrentLayerIndex >= 0 && CurrentLayerIndex < _images.Count)
					{
						Image = _images[CurrentLayerIndex];
					}
				});
			}
		}
		/// <summary>
		/// Returns null when the contour or its vertices are missing. Otherwise it draws the
		/// points, the optional width and height sections and the optional area frame, encodes the
		/// result as JPEG and returns a frozen BitmapImage that can cross threads.
		/// </summary>
		private BitmapImage GetImageByContour(MeasuredContour measuredContour, Range2Model stackBoundingBox)
		{

			BitmapImage image = null;
			if (measuredContour == null || measuredContour.Vertices == null)
			{
				return image;
			}

			var boundingBox = measuredContour.Vertices.GetBoundingBox();
			RoundWoodOnVehicleStyleSettingsModel stylesSettings = App.Settings.RoundWoodOnVehicleSettings.StylesSettings;
			var vertices = measuredContour.Vertices;
			int outerOffset = 0;
			// The alpha is forced to 0 whatever the chosen colour's alpha is.
			var backgroundColor = new SKColor(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B, 0);
			var sourceColor = new SKColor(SourceColor.R, SourceColor.G, SourceColor.B, SourceColor.A);
			var widthSectionColor = new SKColor(stylesSettings.WidthSectionColor.R, stylesSettings.WidthSectionColor.G, stylesSettings.WidthSectionColor.B, stylesSettings.WidthSectionColor.A);
			var heightSectionColor = new SKColor(stylesSettings.HeightSectionColor.R, stylesSettings.HeightSectionColor.G, stylesSettings.HeightSectionColor.B, stylesSettings.HeightSectionColor.A);
			var areaFrameColor = new SKColor(stylesSettings.AreaFrameColor.R, stylesSettings.AreaFrameColor.G, stylesSettings.AreaFrameColor.B, stylesSettings.AreaFrameColor.A);
			var measureTextColor = new SKColor(MeasureTextColor.R, MeasureTextColor.G, MeasureTextColor.B, MeasureTextColor.A);

			var sectionLineWidth = stylesSettings.SectionLineWidth;

			// генерация изображения в памяти по размеру стека
			var imageWidth = (int)Math.Ceiling(stackBoundingBox.Size.X) + 2 * outerOffset;
			var imageHeight = (int)Math.Ceiling(stackBoundingBox.Size.Y) + 2 * outerOffset;
			var sourceRangeX1 = stackBoundingBox.Min.X;
			var sourceRangeX2 = stackBoundingBox.Max.X;
			var sourceRangeY1 = stackBoundingBox.Min.Y;
			var sourceRangeY2 = stackBoundingBox.Max.Y;
			var targetRangeX1 = 0 + outerOffset;
			var targetRangeX2 = imageWidth - outerOffset;
			var targetRangeY1 = 0 + outerOffset;
			var targetRangeY2 = imageHeight - outerOffset;

			using SKBitmap bitmap = new(imageWidth, imageHeight, false);
			using var canvas = new SKCanvas(bitmap);
			using var sourcePen = new SKPaint();
			using var widthSectionPen = new SKPaint();
			using var heightSectionPen = new SKPaint();
			using var areaFramePen = new SKPaint();
			// перо для отрисовки сечения
			sourcePen.Color = sourceColor;
			sourcePen.Style = SKPaintStyle.StrokeAndFill;
			sourcePen.StrokeWidth = 2;
			// заливка фоном
			// 0.Fill background
			canvas.Clear(backgroundColor);
			var count = vertices.Count;
			for (int i = 0; i < count; i++)
			{
				var sourceX = vertices[i].X;
				var sourceY = vertices[i].Y;
				int targetX = (int)Math.Round(TransformValue(sourceX, sourceRangeX1, sourceRangeX2, targetRangeX1, targetRangeX2));
				// The target Y range is passed reversed, so the lowest source Y maps to the bottom
				// row of the image and the highest to row 0, which turns source "up" into screen
				// "up".
				int targetY = (int)Math.Round(TransformValue(sourceY, sourceRangeY1, sourceRangeY2, targetRangeY2, targetRangeY1));

				canvas.DrawPoint(targetX, targetY, sourcePen);

			}
			// рисуем ширины
			if (measuredContour.WidthSections != null && ShowWidthSections)
			{
				widthSectionPen.Color = widthSectionColor;
				widthSectionPen.Style = SKPaintStyle.StrokeAndFill;
				widthSectionPen.StrokeWidth = sectionLineWidth;

				foreach (var sectionRectangle in measuredContour.WidthSections)
				{
					var sourceStartX = sectionRectangle.X;
					var sourceStartY = sectionRectangle.Y;

					int targetStartX = (int)Math.Round(TransformValue(sourceStartX, sourceRangeX1, sourceRangeX2, targetRangeX1, targetRangeX2));
					// Only the corner is mapped. Width and height go to DrawRect as they are,
					// which matches the scale only because one source unit maps to one pixel here.
					int targetStartY = (int)Math.Round(TransformValue(sourceStartY, sourceRangeY1, sourceRangeY2, targetRangeY2, targetRangeY1));

					canvas.DrawRect(targetStartX, targetStartY, sectionRectangle.Width, sectionRectangle.Height, widthSectionPen);

				}
			}
			//рисуем высоты
			if (measuredContour.HeightSections != null && ShowHeightSections)
			{
				heightSectionPen.Color = heightSectionColor;
				heightSectionPen.Style = SKPaintStyle.StrokeAndFill;
				heightSectionPen.StrokeWidth = sectionLineWidth;

				foreach (var sectionRectangle in measuredContour.HeightSections)
				{
					var sourceStartX = sectionRectangle.X;
					var sourceStartY = sectionRectangle.Y;

					int targetStartX = (int)Math.Round(TransformValue(sourceStartX, sourceRangeX1, sourceRangeX2, targetRangeX1, targetRangeX2));
					int targetStartY = (int)Math.Round(TransformValue(sourceStartY, sourceRangeY1, sourceRangeY2, targetRangeY2, targetRangeY1));

					canvas.DrawRect(targetStartX, targetStartY, sectionRectangle.Width, sectionRectangle.Height, heightSectionPen);

				}
			}

			if (ShowAreaFrame)
			{
				// Рисуем прямоугольник
				areaFramePen.Color = areaFrameColor;
				areaFramePen.Style = SKPaintStyle.StrokeAndFill;
				areaFramePen.StrokeWidth = sectionLineWidth;
				// The frame is centred on the mean section centre. Its top edge sits at the
				// stack's lower base level plus the measured height, and the Y flip makes that
				// edge the rectangle's top on screen.
				var sourceStartX = _averageStackCx - StackData.Measure.Width / 2;
				var sourceStartY = StackData.LowerBaseLevel + StackData.Measure.Height;

				int targetStartX = (int)Math.Round(TransformValue(sourceStartX, sourceRangeX1, sourceRangeX2, targetRangeX1, targetRangeX2));
				int targetStartY = (int)Math.Round(TransformValue(sourceStartY, sourceRangeY1, sourceRangeY2, targetRangeY2, targetRangeY1));

				canvas.DrawRect(targetStartX, targetStartY, (float)StackData.Measure.Width, (float)StackData.Measure.Height, areaFramePen);
			}



			using var imageData = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 80);
			using Stream stream = imageData.AsStream();
			image = new BitmapImage();
			image.BeginInit();
			image.StreamSource = stream;
			// With OnLoad the decoder reads the whole stream during EndInit, so the stream can be
			// disposed when the method returns.
			image.CacheOption = BitmapCacheOption.OnLoad; // Чтобы поток мог быть закрыт после загрузки
			image.EndInit();
			image.Freeze(); // Заморозка для потокобезопасности

			return image;
		}




		/// <summary>
		/// Maps value linearly from one range onto another. For example, 5 in [0, 10] onto [0, 200]
		/// gives 100. A zero-width source range returns 0 rather than dividing by zero.
		/// </summary>
		private double TransformValue(double value, double startSource, double endSource, double startTarget, double endTarget)
		{
			double result = 0.0;
			if ((endSource - startSource).CompareTo(0.0) != 0)
			{
				result = startTarget + (value - startSource) * (endTarget - startTarget) / (endSource - startSource);
			}
			return result;
		}

		/// <summary>
		/// Takes the mean of the section centres within each contour, then the mean across
		/// contours. Sections at X 10 width 4 and X 20 width 6 give centres 12 and 23, so that
		/// contour adds 17.5. Contours with no sections are skipped, and the result is 0 if none
		/// have sections.
		/// </summary>
		private float GetAverageStackCx()
		{
			// What? 
			// Средний центр X координаты
			// How?
			//    Проходим по всем измерениям и берем средний центр X
			// Why?
			//    Для построения визуализации сечения в правильном расположении
			float averageCx = 0;
			List<float> centers = new List<float>();
			// выбираем Xцентры
			foreach (var measuredContour in _measuredContours)
			{
				if (measuredContour.WidthSections.Any())

				{
					float center = measuredContour.WidthSections.Average(s => s.X + s.Width / 2);
					centers.Add(center);
				}
			}
			if (centers.Any())
			{
				averageCx = centers.Average();
			}
			return averageCx;

		}

		/// <summary>
		/// Returns the population mean and standard deviation, dividing by n. An empty array
		/// returns (0, 0).
		/// </summary>
		private (double Mean, double Std) ComputeMeanAndStd(double[] values)
		{
			if (values.Length == 0)
				return (0, 0);

			double mean = values.Average();
			double variance = values.Select(v => (v - mean) * (v - mean)).Average();
			return (mean, Math.Sqrt(variance));
		}


		#endregion Private Methods


		#region Public Methods
		/// <summary>
		/// The similarity service returns metrics whose Index points into the caller's list. Only
		/// entries with FilterCode of 0 or less are kept, in the order the service returns them.
		/// The centre X must be computed after this filtering and before rendering, because
		/// GetImageByContour reads it for the frame.
		/// </summary>
		public void SetData(List<MeasuredContour> measuredContours, StackModel stackData)
		{
			var verticiesSource = measuredContours.Select(mc => mc.Vertices).ToList() ?? new List<List<System.Numerics.Vector2>>();
			var similarityService = new RoundWoodOnVehicleContourSimilarityService();



			var layerInfos = similarityService.GetLayerMetrics(verticiesSource, 1.5);


			_measuredContours = new List<MeasuredContour>();
			foreach (var layerInfo in layerInfos)
			{
				if (layerInfo.FilterCode <= 0)
				{
					_measuredContours.Add(measuredContours[layerInfo.Index]);
				}
			}

			_averageStackCx = GetAverageStackCx();

			StackData = stackData;
			Task.Run(() => SetImages());

		}
		#endregion Public Methods
	}

}
