using System.ComponentModel;
using System.Windows;
using System.Runtime.CompilerServices;
using CymeRa.Core.Attributes;

namespace CymeRa.WpfTools.Models
{
    /// <summary>
    /// Class representing WPF window properties
    /// </summary>
    public class WindowProperties : INotifyPropertyChanged
    {
        private int _windowHeight;
        private int _windowWidth;
        private int _windowLeft;
        private int _windowTop;
        private WindowState _windowState;

        /// <summary>
        /// Event help used by view model
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when property is changed (helper for <see cref="INotifyPropertyChanged"/>)
        /// </summary>
        /// <param name="name"> name of the property </param>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// WindowProperties constructor
        /// </summary>
        /// <param name="windowTop">Window top position</param>
        /// <param name="windowLeft">Window left position</param>
        /// <param name="windowHeight">Window height</param>
        /// <param name="windowWidth">Window width</param>
        /// <param name="windowState">Window state</param>
        public WindowProperties(int windowTop, int windowLeft, int windowHeight, int windowWidth, WindowState windowState)
        {
            // Each assignment raises PropertyChanged, but no handler can be attached yet during
            // construction.
            WindowTop = windowTop;
            WindowLeft = windowLeft;
            WindowHeight = windowHeight;
            WindowWidth = windowWidth;
            WindowState = windowState;
        }

        /// <summary>
        /// Empty WindowProperties constructor
        /// </summary>
        public WindowProperties()
        {
        }

        /// <summary>
        /// If the window was not given an explicit size (e.g. it uses SizeToContent with no
        /// Width/Height on the root element), pull the size WPF measured for its content and write
        /// it into <see cref="WindowHeight"/>/<see cref="WindowWidth"/>, then reposition it to the
        /// <see cref="SystemParameters.WorkArea"/>. Should be called before the Window.Left/Top/Width/Height
        /// properties are bound to this instance and the window shown (e.g. from XAML.cs after
        /// InitializeComponent, once content has been measured).
        /// </summary>
        /// <param name="window">The window whose content size to use as the fallback size</param>
        public void ApplyDesignedSize(Window window)
        {
            // An explicit Width or Height wins, and the measured actual size is the fallback. A
            // NaN (Auto) or zero value falls through to the next option.
            int designedWidth = GetDesignedDimension(window.Width, window.ActualWidth);
            int designedHeight = GetDesignedDimension(window.Height, window.ActualHeight);

            // Zero means neither size is known, so the current stored value is kept.
            if (designedWidth > 0)
            {
                WindowWidth = designedWidth;
            }

            if (designedHeight > 0)
            {
                WindowHeight = designedHeight;
            }

            // This uses the values just written. If either is still 0 or less, Left and Top stay
            // unchanged.
            CenterOnWorkArea();
        }

        /// <summary>
        /// Positions the window horizontally and vertically centered within the primary
        /// monitor's working area. Call after <see cref="WindowWidth"/>/<see cref="WindowHeight"/>
        /// have been set (e.g. by <see cref="ApplyDesignedSize"/>), and before the Left/Top
        /// bindings are applied.
        /// </summary>
        public void CenterOnWorkArea()
        {
            if (WindowWidth <= 0 || WindowHeight <= 0)
            {
                return;
            }

            // WorkArea is the primary monitor's area without the taskbar, in device-independent
            // units.
            Rect workArea = SystemParameters.WorkArea;
            // For example, a work area at Left 0 with Width 1920 and a window width of 801 gives
            // 559.5, which truncates to 559. A window wider than the work area gets a start before
            // its left edge.
            WindowLeft = (int)(workArea.Left + (workArea.Width - WindowWidth) / 2);
            WindowTop = (int)(workArea.Top + (workArea.Height - WindowHeight) / 2);
        }

        private static int GetDesignedDimension(double designValue, double actualValue)
        {
            // Window.Width and Height are NaN when not set in XAML.
            if (!double.IsNaN(designValue) && designValue > 0)
            {
                // Fractional sizes truncate, so 640.7 becomes 640.
                return (int)designValue;
            }

            if (actualValue > 0)
            {
                return (int)actualValue;
            }

            return 0;
        }

        /// <summary>Property for Height of the window (in design pixels)</summary>
        [Store]
        public int WindowHeight
        {
            get => _windowHeight;
            // PropertyChanged is raised even when the value does not change, so every assignment
            // updates bound windows.
            set
            {
                _windowHeight = value;
                OnPropertyChanged(nameof(WindowHeight));
            }
        }

        /// <summary>Property for width of the window (in design pixels)</summary>
        [Store]
        public int WindowWidth
        {
            get => _windowWidth;
            set
            {
                _windowWidth = value;
                OnPropertyChanged(nameof(WindowWidth));
            }
        }

        /// <summary>Property for Left positiong of the window (in pixels)</summary>
        [Store]
        public int WindowLeft
        {
            get => _windowLeft;
            set
            {
                _windowLeft = value;
                OnPropertyChanged(nameof(WindowLeft));
            }
        }

        /// <summary>Property for top position of the window (in pixels)</summary>
        [Store]
        public int WindowTop
        {
            get => _windowTop;
            set
            {
                _windowTop = value;
                OnPropertyChanged(nameof(WindowTop));
            }
        }

        /// <summary>Property for window state (N/A, Min, Max)</summary>
        [Store]
        public WindowState WindowState
        {
            get => _windowState;
            set
            {
                _windowState = value;
                OnPropertyChanged(nameof(WindowState));
            }
        }
    }
}
