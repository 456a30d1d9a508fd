/*
 * Shows an image in HostBorder through ScaleTransform and TranslateTransform, treating a view
 * point as a content point times the scale plus the translation, and refits it when the source,
 * its download or the host size changes. The left button either pans or, while the
 * ZoomRegionToggleButton is checked, drags a rectangle that is then zoomed to fill the view. The
 * wheel zooms around the cursor within MinScale and MaxScale. The private flags _isPanning,
 * _isSelectingRect, _selectionMode and _pendingFit are shared by the mouse handlers, the fit code
 * and ViewOnly, and gestures rely on mouse capture on HostBorder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CymeRa.WpfTools.Controls
{
    /// <summary>
    /// Zoomable image with drag-to-select area zoom, fill/reset, and mouse wheel zoom.
    /// </summary>
    public partial class ZoomedImage : UserControl
    {
        /// <summary>
        /// Identifies the <see cref="Source"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source),
            typeof(ImageSource),
            typeof(ZoomedImage),
            new PropertyMetadata(null, OnSourceChanged));

        /// <summary>
        /// Identifies the <see cref="MinScale"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinScaleProperty = DependencyProperty.Register(
            nameof(MinScale),
            typeof(double),
            typeof(ZoomedImage),
            new PropertyMetadata(1e-3));

        /// <summary>
        /// Identifies the <see cref="MaxScale"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxScaleProperty = DependencyProperty.Register(
            nameof(MaxScale),
            typeof(double),
            typeof(ZoomedImage),
            new PropertyMetadata(32.0));

        /// <summary>
        /// Identifies the <see cref="ZoomFactorPerWheelNotch"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorPerWheelNotchProperty = DependencyProperty.Register(
            nameof(ZoomFactorPerWheelNotch),
            typeof(double),
            typeof(ZoomedImage),
            new PropertyMetadata(1.12));

        /// <summary>
        /// Pointer position in HostBorder when the pan started; OnMouseMove measures the total drag
        /// from here.
        /// </summary>
        private Point _panStart;
        /// <summary>
        /// Translation at pan start; each move sets the translation to this plus the total drag, so
        /// small per-move errors do not accumulate.
        /// </summary>
        private Point _translateAtPanStart;
        /// <summary>
        /// Set by a left press outside selection mode and cleared only in EndPan.
        /// </summary>
        private bool _isPanning;
        /// <summary>
        /// True while the zoom-region toggle is checked; it makes a left press draw a rectangle and
        /// makes the wheel do nothing.
        /// </summary>
        private bool _selectionMode;
        /// <summary>
        /// True only during a rectangle drag that holds the mouse capture.
        /// </summary>
        private bool _isSelectingRect;
        /// <summary>
        /// The drag corners are in HostBorder coordinates and may be in any order; consumers
        /// normalize them with Min, Max or Abs.
        /// </summary>
        private Point _selectionStart;
        private Point _selectionEnd;
        /// <summary>
        /// Set when a new source or finished download still needs fitting, and cleared by any
        /// successful fit or selection zoom. It lets a size change refit even when the size did not
        /// change.
        /// </summary>
        private bool _pendingFit;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomedImage"/> class.
        /// </summary>
        public ZoomedImage()
        {
            // Must run first, because the handlers below attach to elements created from the XAML.
            InitializeComponent();
            HostBorder.PreviewMouseWheel += OnPreviewMouseWheel;
            HostBorder.MouseLeftButtonDown += OnMouseLeftButtonDown;
            HostBorder.MouseLeftButtonUp += OnMouseLeftButtonUp;
            HostBorder.MouseMove += OnMouseMove;
            HostBorder.LostMouseCapture += OnLostMouseCapture;
            HostBorder.SizeChanged += OnHostSizeChanged;
            // Property-changed callbacks do not fire for default values, so the selection brush
            // and the toolbar state are applied once here.
            ApplySelectionRectangleAppearance();
            ApplyViewMode();
        }

        /// <summary>
        /// Identifies the <see cref="SelectionRectangleStroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionRectangleStrokeProperty = DependencyProperty.Register(
            nameof(SelectionRectangleStroke),
            typeof(Brush),
            typeof(ZoomedImage),
            new PropertyMetadata(Brushes.White, OnSelectionRectangleAppearanceChanged));

        /// <summary>
        /// Identifies the <see cref="SelectionFillOpacityPercent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionFillOpacityPercentProperty = DependencyProperty.Register(
            nameof(SelectionFillOpacityPercent),
            typeof(double),
            typeof(ZoomedImage),
            new PropertyMetadata(30.0, OnSelectionRectangleAppearanceChanged, CoerceSelectionFillOpacityPercent));

        /// <summary>
        /// Identifies the <see cref="ViewOnly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewOnlyProperty = DependencyProperty.Register(
            nameof(ViewOnly),
            typeof(bool),
            typeof(ZoomedImage),
            new PropertyMetadata(false, OnViewOnlyChanged));

        /// <summary>
        /// Gets or sets the color and opacity of the selection rectangle border.
        /// </summary>
        public Brush SelectionRectangleStroke
        {
            get => (Brush)GetValue(SelectionRectangleStrokeProperty);
            set => SetValue(SelectionRectangleStrokeProperty, value);
        }

        /// <summary>
        /// Gets or sets the selection rectangle fill alpha as a percentage from 0 to 100.
        /// </summary>
        public double SelectionFillOpacityPercent
        {
            get => (double)GetValue(SelectionFillOpacityPercentProperty);
            set => SetValue(SelectionFillOpacityPercentProperty, value);
        }

        /// <summary>
        /// Gets or sets the image to display. For high detail, use a <see cref="BitmapImage"/> with <see cref="Imaging.BitmapCacheOption.OnLoad"/> or a <see cref="DrawingImage"/>.
        /// </summary>
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Gets or sets the minimum zoom factor relative to the scale applied after reset.
        /// </summary>
        public double MinScale
        {
            get => (double)GetValue(MinScaleProperty);
            set => SetValue(MinScaleProperty, value);
        }

        /// <summary>
        /// Gets or sets the maximum zoom factor.
        /// </summary>
        public double MaxScale
        {
            get => (double)GetValue(MaxScaleProperty);
            set => SetValue(MaxScaleProperty, value);
        }

        /// <summary>
        /// Gets or sets the multiplicative zoom per mouse wheel notch.
        /// </summary>
        public double ZoomFactorPerWheelNotch
        {
            get => (double)GetValue(ZoomFactorPerWheelNotchProperty);
            set => SetValue(ZoomFactorPerWheelNotchProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether only viewing is allowed (no zoom region, wheel zoom, or pan).
        /// </summary>
        public bool ViewOnly
        {
            get => (bool)GetValue(ViewOnlyProperty);
            set => SetValue(ViewOnlyProperty, value);
        }

        /// <summary>
        /// Shared by the stroke and fill-percent properties; both brushes are rebuilt together
        /// because the fill takes its colour from the stroke.
        /// </summary>
        private static void OnSelectionRectangleAppearanceChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is ZoomedImage z)
            {
                z.ApplySelectionRectangleAppearance();
            }
        }

        private static void OnViewOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ZoomedImage z)
            {
                z.ApplyViewMode();
            }
        }

        /// <summary>
        /// Entering view-only mode cancels a pan, cancels a rectangle drag without zooming and
        /// leaves selection mode. Leaving it only shows the toolbar again.
        /// </summary>
        private void ApplyViewMode()
        {
            ToolbarBorder.Visibility = ViewOnly ? Visibility.Collapsed : Visibility.Visible;
            if (!ViewOnly)
            {
                return;
            }

            if (_isPanning)
            {
                EndPan();
            }

            if (_isSelectingRect)
            {
                EndSelectionDrag(apply: false);
            }

            ExitSelectionModeSilently();
        }

        /// <summary>
        /// NaN and infinity fall back to the default 30, and other values are clamped to 0..100
        /// (for example, 150 becomes 100). Coercion runs before the change callback, so
        /// ApplySelectionRectangleAppearance always sees a percent in range.
        /// </summary>
        private static object CoerceSelectionFillOpacityPercent(DependencyObject d, object baseValue)
        {
            var v = (double)baseValue;
            if (double.IsNaN(v) || double.IsInfinity(v))
            {
                return 30.0;
            }

            if (v < 0)
            {
                return 0.0;
            }

            if (v > 100)
            {
                return 100.0;
            }

            return v;
        }

        private void ApplySelectionRectangleAppearance()
        {
            var stroke = SelectionRectangleStroke ?? Brushes.White;
            SelectionRect.Stroke = stroke;
            var c = GetRgbFromBrush(stroke);
            // At 30 percent, 255 × 0.3 = 76.5, and Math.Round's default to-even rounding gives an
            // alpha of 76.
            var fillAlpha = (byte)Math.Round(255.0 * (SelectionFillOpacityPercent / 100.0));
            SelectionRect.Fill = new SolidColorBrush(Color.FromArgb(fillAlpha, c.R, c.G, c.B));
        }

        /// <summary>
        /// Keeps only the RGB of a solid brush and drops its alpha. Any other brush kind yields
        /// white.
        /// </summary>
        private static Color GetRgbFromBrush(Brush brush)
        {
            if (brush is SolidColorBrush s)
            {
                return Color.FromRgb(s.Color.R, s.Color.G, s.Color.B);
            }

            return Colors.White;
        }

        /// <summary>
        /// Detaches the download handler from the previous bitmap. The IsFrozen checks limit
        /// handler changes to bitmaps that can still be modified.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var z = (ZoomedImage)d;
            if (e.OldValue is BitmapImage oldBmp && !oldBmp.IsFrozen)
            {
                oldBmp.DownloadCompleted -= z.OnBitmapDownloadCompleted;
            }

            // Clearing the source resets the view to scale 1 and no offset and leaves selection
            // mode, so a later source starts clean.
            if (e.NewValue is null)
            {
                z._pendingFit = false;
                z.ScaleTransform.ScaleX = z.ScaleTransform.ScaleY = 1;
                z.TranslateTransform.X = z.TranslateTransform.Y = 0;
                z.ExitSelectionModeSilently();
                return;
            }

            z.ExitSelectionModeSilently();
            // A bitmap that is still downloading reports zero pixel size, so the fit is repeated
            // once the download completes.
            if (e.NewValue is BitmapImage { IsFrozen: false } bmp
                && (bmp.PixelWidth == 0 || bmp.PixelHeight == 0))
            {
                bmp.DownloadCompleted += z.OnBitmapDownloadCompleted;
            }

            // The fit is queued at Loaded priority so HostBorder has its layout size. If that call
            // still finds no size, _pendingFit stays set and OnHostSizeChanged performs the fit
            // later.
            z._pendingFit = true;
            z.Dispatcher.BeginInvoke(
                new Action(z.FitToViewport),
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// The handler removes itself, so each download triggers one queued fit.
        /// </summary>
        private void OnBitmapDownloadCompleted(object sender, EventArgs e)
        {
            if (sender is BitmapImage { IsFrozen: false } b)
            {
                b.DownloadCompleted -= OnBitmapDownloadCompleted;
            }

            _pendingFit = true;
            Dispatcher.BeginInvoke(
                new Action(FitToViewport),
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Refits are skipped during a pan or a rectangle drag so the view is not reset under the
        /// user's gesture.
        /// </summary>
        private void OnHostSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Source is null || _isPanning || _isSelectingRect)
            {
                return;
            }

            if (_pendingFit || !e.PreviousSize.Equals(e.NewSize))
            {
                FitToViewport();
            }
        }

        /// <summary>
        /// Scales the image to fit the visible area (same as Fill/Reset). Used after source changes and by the toolbar.
        /// </summary>
        private void FitToViewport()
        {
            // Every early return leaves _pendingFit unchanged, so a fit that is still pending is
            // retried on the next size change.
            if (Source is null)
            {
                return;
            }

            var cw = HostBorder.ActualWidth;
            var ch = HostBorder.ActualHeight;
            if (cw <= 0 || ch <= 0)
            {
                return;
            }

            if (!TryGetLogicalSize(Source, out var iw, out var ih) || iw <= 0 || ih <= 0)
            {
                return;
            }

            // Uses the smaller ratio so the whole image is visible. With a host of 800×600 and an
            // image of 1600×800, the scale is min(0.5, 0.75) = 0.5, the image renders at 800×400,
            // and the translation (0, 100) centres it. Only MaxScale caps this scale; MinScale is
            // not applied here.
            var scale = Math.Min(cw / iw, ch / ih);
            if (double.IsNaN(scale) || double.IsInfinity(scale) || scale <= 0)
            {
                scale = 1.0;
            }

            if (scale > MaxScale)
            {
                scale = MaxScale;
            }

            ScaleTransform.ScaleX = scale;
            ScaleTransform.ScaleY = scale;
            TranslateTransform.X = (cw - (iw * scale)) / 2.0;
            TranslateTransform.Y = (ch - (ih * scale)) / 2.0;
            _pendingFit = false;
        }

        private void FillViewportButton_Click(object sender, RoutedEventArgs e)
        {
            FitToViewport();
        }

        /// <summary>
        /// Without a source, the toggle unchecks itself, which runs the Unchecked handler and
        /// leaves the mode off.
        /// </summary>
        private void ZoomRegionToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (Source is null)
            {
                ZoomRegionToggleButton.IsChecked = false;
                return;
            }

            _selectionMode = true;
            HostBorder.Cursor = Cursors.Cross;
            // Takes keyboard focus so that key presses such as Escape are directed at this
            // control.
            Focus();
        }

        /// <summary>
        /// Unchecking while a drag is in progress cancels it without zooming.
        /// </summary>
        private void ZoomRegionToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_isSelectingRect)
            {
                EndSelectionDrag(apply: false);
            }

            _selectionMode = false;
            HostBorder.Cursor = Cursors.Arrow;
            SelectionRect.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Escape goes through the toggle, so the Unchecked handler does the cleanup.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && _selectionMode)
            {
                ZoomRegionToggleButton.IsChecked = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The flag is cleared before ReleaseMouseCapture, so the LostMouseCapture handler that
        /// follows finds no drag and ends harmlessly in EndPan. Unchecking the toggle raises
        /// Unchecked, which repeats this cleanup without side effects.
        /// </summary>
        private void ExitSelectionModeSilently()
        {
            if (_isSelectingRect)
            {
                _isSelectingRect = false;
                HostBorder.ReleaseMouseCapture();
            }

            _selectionMode = false;
            SelectionRect.Visibility = Visibility.Collapsed;
            if (ZoomRegionToggleButton.IsChecked == true)
            {
                ZoomRegionToggleButton.IsChecked = false;
            }

            HostBorder.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Normalizes the corners: start (100, 50) and end (40, 80) give left 40, top 50, width 60
        /// and height 30. A rectangle with zero width or height is hidden.
        /// </summary>
        private void UpdateSelectionVisual()
        {
            var x = Math.Min(_selectionStart.X, _selectionEnd.X);
            var y = Math.Min(_selectionStart.Y, _selectionEnd.Y);
            var w = Math.Abs(_selectionEnd.X - _selectionStart.X);
            var h = Math.Abs(_selectionEnd.Y - _selectionStart.Y);
            Canvas.SetLeft(SelectionRect, x);
            Canvas.SetTop(SelectionRect, y);
            SelectionRect.Width = w;
            SelectionRect.Height = h;
            SelectionRect.Visibility = (w > 0 && h > 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Maps the selection back to content space with (view − translation) / scale, then picks
        /// the scale that makes that content fill the host and centres it. ScaleX is used for both
        /// axes because scaling is always set uniformly.
        /// </summary>
        private void ApplyZoomToSelection()
        {
            if (Source is null)
            {
                return;
            }

            var l = Math.Min(_selectionStart.X, _selectionEnd.X);
            var t = Math.Min(_selectionStart.Y, _selectionEnd.Y);
            var r = Math.Max(_selectionStart.X, _selectionEnd.X);
            var b = Math.Max(_selectionStart.Y, _selectionEnd.Y);
            var selW = r - l;
            var selH = b - t;
            if (selW < 1e-6 || selH < 1e-6)
            {
                return;
            }

            var cw = HostBorder.ActualWidth;
            var ch = HostBorder.ActualHeight;
            if (cw <= 0 || ch <= 0)
            {
                return;
            }

            var sX = ScaleTransform.ScaleX;
            var tx0 = TranslateTransform.X;
            var ty0 = TranslateTransform.Y;
            // Content-space bounds of the selection (no clamp: view may be beyond image).
            var cl = (l - tx0) / sX;
            var ct = (t - ty0) / sX;
            var cr = (r - tx0) / sX;
            var cb = (b - ty0) / sX;
            var cwSel = cr - cl;
            var chSel = cb - ct;
            if (cwSel <= 1e-12 || chSel <= 1e-12)
            {
                return;
            }

            // Fit selection to entire viewport: same "fill" as Fill, in zoomed view space.
            var newS = Math.Min(cw / cwSel, ch / chSel);
            if (double.IsNaN(newS) || double.IsInfinity(newS) || newS <= 0)
            {
                return;
            }

            if (newS > MaxScale)
            {
                newS = MaxScale;
            }

            ScaleTransform.ScaleX = newS;
            ScaleTransform.ScaleY = newS;
            var renderedW = newS * cwSel;
            var renderedH = newS * chSel;
            // Worked case: with scale 0.5, translation (0, 100) and a host of 800×600, a view
            // selection of (200, 150)–(400, 250) maps to content (400, 100)–(800, 300). The new
            // scale is min(800/400, 600/200) = 2, giving a translation of (0 − 800, 100 − 200) =
            // (−800, −100). Content point 400 then lands at view x 0.
            TranslateTransform.X = ((cw - renderedW) / 2.0) - (newS * cl);
            TranslateTransform.Y = ((ch - renderedH) / 2.0) - (newS * ct);
            _pendingFit = false;
        }

        /// <summary>
        /// The flag is cleared before the capture is released, so the LostMouseCapture handler this
        /// triggers does not run again. The cursor returns to the cross only while selection mode
        /// is still on.
        /// </summary>
        private void EndSelectionDrag(bool apply)
        {
            if (!_isSelectingRect)
            {
                return;
            }

            _isSelectingRect = false;
            HostBorder.ReleaseMouseCapture();
            HostBorder.Cursor = _selectionMode ? Cursors.Cross : Cursors.Arrow;
            SelectionRect.Visibility = Visibility.Collapsed;
            if (!apply)
            {
                return;
            }

            var selW = Math.Abs(_selectionEnd.X - _selectionStart.X);
            var selH = Math.Abs(_selectionEnd.Y - _selectionStart.Y);
            if (selW < 1e-6 || selH < 1e-6)
            {
                return;
            }

            // After a real zoom the toggle is unchecked, so each zoom region needs a fresh click
            // on the toggle.
            ApplyZoomToSelection();
            ZoomRegionToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Returns the size in device-independent units: pixels × 96 / DPI, with a DPI of zero or
        /// less treated as 96. For example, 1920 pixels at 192 DPI gives 960. A BitmapSource always
        /// returns true even with zero pixels, so callers also check for positive sizes.
        /// </summary>
        private static bool TryGetLogicalSize(ImageSource source, out double width, out double height)
        {
            if (source is BitmapSource bmp)
            {
                var dpiX = bmp.DpiX > 0 ? bmp.DpiX : 96.0;
                var dpiY = bmp.DpiY > 0 ? bmp.DpiY : 96.0;
                width = bmp.PixelWidth * 96.0 / dpiX;
                height = bmp.PixelHeight * 96.0 / dpiY;
                return true;
            }

            width = source.Width;
            height = source.Height;
            if (width > 0 && height > 0)
            {
                return true;
            }

            width = 0;
            height = 0;
            return false;
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (ViewOnly)
            {
                e.Handled = true;
                return;
            }

            if (_selectionMode)
            {
                e.Handled = true;
                return;
            }

            if (Source is null)
            {
                return;
            }

            // Only the sign of Delta matters, so each event applies one factor. At 1.12, zooming
            // out multiplies the scale by about 0.893.
            var factor = e.Delta > 0 ? ZoomFactorPerWheelNotch : (1.0 / ZoomFactorPerWheelNotch);
            var sOld = ScaleTransform.ScaleX;
            // MinScale and MaxScale are compared directly with the absolute ScaleX value.
            var sNew = Clamp(sOld * factor, MinScale, MaxScale);
            // At a limit the scale does not change; the event is still marked handled so it does
            // not scroll any parent.
            if (Math.Abs(sNew - sOld) < double.Epsilon)
            {
                e.Handled = true;
                return;
            }

            var pos = e.GetPosition(HostBorder);
            var ratio = sNew / sOld;
            // Keeps the content under the cursor fixed: t′ = p − ratio × (p − t). With the cursor
            // at (400, 300), translation (0, 100) and ratio 2, the new translation is (−400,
            // −100).
            TranslateTransform.X = pos.X - (ratio * (pos.X - TranslateTransform.X));
            TranslateTransform.Y = pos.Y - (ratio * (pos.Y - TranslateTransform.Y));
            ScaleTransform.ScaleX = sNew;
            ScaleTransform.ScaleY = sNew;
            e.Handled = true;
        }

        /// <summary>
        /// View-only mode swallows the press. Without a source the event is left unhandled.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewOnly)
            {
                e.Handled = true;
                return;
            }

            if (Source is null)
            {
                return;
            }

            // The rectangle starts with zero size (hidden), and capturing the mouse keeps moves
            // and the release coming even outside HostBorder.
            if (_selectionMode)
            {
                _isSelectingRect = true;
                var p = e.GetPosition(HostBorder);
                _selectionStart = p;
                _selectionEnd = p;
                UpdateSelectionVisual();
                HostBorder.CaptureMouse();
                e.Handled = true;
                return;
            }

            _isPanning = true;
            _panStart = e.GetPosition(HostBorder);
            _translateAtPanStart = new Point(TranslateTransform.X, TranslateTransform.Y);
            HostBorder.CaptureMouse();
            HostBorder.Cursor = Cursors.Hand;
            e.Handled = true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (ViewOnly)
            {
                return;
            }

            var p = e.GetPosition(HostBorder);
            if (_isSelectingRect)
            {
                _selectionEnd = p;
                UpdateSelectionVisual();
                e.Handled = true;
                return;
            }

            // A pan only moves while HostBorder still holds the capture.
            if (!_isPanning || !HostBorder.IsMouseCaptured)
            {
                return;
            }

            var dx = p.X - _panStart.X;
            var dy = p.Y - _panStart.Y;
            TranslateTransform.X = _translateAtPanStart.X + dx;
            TranslateTransform.Y = _translateAtPanStart.Y + dy;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewOnly)
            {
                e.Handled = true;
                return;
            }

            // Releasing the button finishes a drag with the zoom applied. Otherwise EndPan runs,
            // and it does nothing when no pan is active.
            if (_isSelectingRect)
            {
                _selectionEnd = e.GetPosition(HostBorder);
                UpdateSelectionVisual();
                EndSelectionDrag(apply: true);
                e.Handled = true;
                return;
            }

            EndPan();
        }

        /// <summary>
        /// A lost capture, whether from the release calls in this class or from elsewhere, cancels
        /// a drag without zooming or ends a pan.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_isSelectingRect)
            {
                EndSelectionDrag(apply: false);
                return;
            }

            EndPan();
        }

        /// <summary>
        /// The flag is cleared before the capture is released, so the re-entrant LostMouseCapture
        /// call returns at the first check.
        /// </summary>
        private void EndPan()
        {
            if (!_isPanning)
            {
                return;
            }

            _isPanning = false;
            HostBorder.ReleaseMouseCapture();
            HostBorder.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// The minimum is checked first, so it wins if MinScale exceeds MaxScale.
        /// </summary>
        private static double Clamp(double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }
    }
}
