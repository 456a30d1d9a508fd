using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System;
using System.Linq;

namespace CymeRa.WpfTools.Controls
{
    /// <summary>
    /// Interaction logic for StartupOverlay.xaml
    /// </summary>
    public partial class StartupOverlay : UserControl
    {
        /// <summary>
        /// The status text property.
        /// </summary>
        public static readonly DependencyProperty StatusTextProperty =
            DependencyProperty.Register(
                "StatusText",
                typeof(string),
                typeof(StartupOverlay),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// The startup progress percentage property.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register(
                "Progress",
                typeof(double),
                typeof(StartupOverlay),
                new PropertyMetadata(0.0));

        /// <summary>
        /// The image property.
        /// </summary>
        public static readonly DependencyProperty ImagesProperty =
            DependencyProperty.Register(
                "Images",
                typeof(IEnumerable<string>),
                typeof(StartupOverlay),
                new PropertyMetadata(Enumerable.Empty<string>(), OnImagesChanged));


        /// <summary>
        /// Gets or sets the image property.
        /// </summary>
        /// <value>The image property.</value>
        public static readonly DependencyProperty CurrentImageProperty =
            DependencyProperty.Register(
                "CurrentImage",
                typeof(ImageSource),
                typeof(StartupOverlay),
                new PropertyMetadata(null));

        /// <summary>
        /// The image change interval property.
        /// </summary>
        public static readonly DependencyProperty ImageChangeIntervalProperty =
            DependencyProperty.Register(
                "ImageChangeInterval",
                typeof(TimeSpan),
                typeof(StartupOverlay),
                new PropertyMetadata(TimeSpan.FromSeconds(3), OnImageChangeIntervalChanged));





        /// <summary>
        /// The is visible property.
        /// </summary>
        public static readonly DependencyProperty IsOverlayVisibleProperty =
            DependencyProperty.Register(
                "IsOverlayVisible",
                typeof(bool),
                typeof(StartupOverlay),
                new PropertyMetadata(true));

        /// <summary>
        /// The progress only property.
        /// </summary>
        public static readonly DependencyProperty ProgressOnlyProperty =
            DependencyProperty.Register(
                "ProgressOnly",
                typeof(bool),
                typeof(StartupOverlay),
                new PropertyMetadata(false));

        /// <summary>
        /// Represents the timer used for cycling images.
        /// </summary>
        private readonly DispatcherTimer _imageTimer;
        /// <summary>
        /// Holds only the sources that loaded successfully; _imageIndex always indexes into this
        /// list.
        /// </summary>
        private readonly List<ImageSource> _loadedImages = [];
        /// <summary>
        /// Represents the index of the image.
        /// </summary>
        private int _imageIndex;

        /// <summary>
        /// Initializes a new instance of the StartupOverlay class.
        /// </summary>
        public StartupOverlay()
        {
            InitializeComponent();

            // The timer takes the interval current at construction. It is started only once at
            // least one image has loaded.
            _imageTimer = new DispatcherTimer
            {
                Interval = ImageChangeInterval,
            };
            _imageTimer.Tick += OnImageTimerTick;
            // Stopping on Unloaded ends ticks while the overlay is off screen. On Loaded the cycle
            // resumes from the current index, and only when there is something to cycle.
            Unloaded += (s, e) => _imageTimer.Stop();
            Loaded += (s, e) => { if (_loadedImages.Count > 0) _imageTimer.Start(); };
        }

        /// <summary>
        /// Called when the image change interval changes.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs.</param>
        private static void OnImageChangeIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The timer is assigned after InitializeComponent, so an interval applied before then
            // finds it null. The constructor then reads the current value instead.
            if (d is StartupOverlay overlay && overlay._imageTimer != null)
            {
                overlay._imageTimer.Interval = (TimeSpan)e.NewValue;
            }
        }

        /// <summary>
        /// Called when the images change.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs.</param>
        private static void OnImagesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StartupOverlay overlay)
            {
                overlay.ReloadImages();
            }
        }

        /// <summary>
        /// A private method that reloads the images used in the startup overlay.
        /// </summary>
        private void ReloadImages()
        {
            // Stops the old cycle and resets the index before the list changes, so no tick shows
            // an image from the previous set.
            _imageTimer.Stop();
            _loadedImages.Clear();
            _imageIndex = 0;

            // Each entry must be an absolute URI; entries that cannot be loaded are skipped.
            foreach (var source in Images ?? Enumerable.Empty<string>())
            {
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // A relative or malformed string throws here and the entry is skipped. OnLoad
                    // makes EndInit read a local file immediately, so a missing or unreadable file
                    // is also skipped here rather than failing later.
                    bitmap.UriSource = new Uri(source, UriKind.Absolute);
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    _loadedImages.Add(bitmap);
                }
                catch
                {
                }
            }

            if (_loadedImages.Count > 0)
            {
                _imageIndex = 0;
                // The first image is shown at once instead of after one interval. With nothing
                // loaded, CurrentImage is cleared and the timer stays stopped.
                CurrentImage = _loadedImages[0];
                _imageTimer.Interval = ImageChangeInterval;
                _imageTimer.Start();
            }
            else
            {
                CurrentImage = null;
            }
        }

        /// <summary>
        /// Called when the image timer ticks.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnImageTimerTick(object sender, EventArgs e)
        {
            if (_loadedImages.Count == 0)
            {
                return;
            }

            // Wraps around: with 3 images the index goes 1, 2, 0, 1. With a single image it stays
            // at 0 and CurrentImage does not change.
            _imageIndex = (_imageIndex + 1) % _loadedImages.Count;
            CurrentImage = _loadedImages[_imageIndex];
        }

        /// <summary>
        /// Gets or sets the status text.
        /// </summary>
        /// <value>The status text.</value>
        public string StatusText
        {
            get => (string)GetValue(StatusTextProperty);
            set => SetValue(StatusTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        /// <value>The progress.</value>
        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        public IEnumerable<string> Images
        {
            get => (IEnumerable<string>)GetValue(ImagesProperty);
            set => SetValue(ImagesProperty, value);
        }

        /// <summary>
        /// Gets or sets the current Image source.
        /// </summary>
        /// <value>The current image source.</value>
        public ImageSource CurrentImage
        {
            get => (ImageSource)GetValue(CurrentImageProperty);
            set => SetValue(CurrentImageProperty, value);
        }

        /// <summary>
        /// Gets or sets the image change interval.
        /// </summary>
        /// <value>The image change interval.</value>
        public TimeSpan ImageChangeInterval
        {
            get => (TimeSpan)GetValue(ImageChangeIntervalProperty);
            set => SetValue(ImageChangeIntervalProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this overlay is visible.
        /// </summary>
        public bool IsOverlayVisible
        {
            get => (bool)GetValue(IsOverlayVisibleProperty);
            set => SetValue(IsOverlayVisibleProperty, value);
        }

        /// <summary>
        /// When set, only the progress bar (and optional status text) is shown; other chrome is hidden.
        /// </summary>
        public bool ProgressOnly
        {
            get => (bool)GetValue(ProgressOnlyProperty);
            set => SetValue(ProgressOnlyProperty, value);
        }
    }
}
