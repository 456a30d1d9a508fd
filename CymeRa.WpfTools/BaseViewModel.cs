using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CymeRa.WpfTools;
using CymeRa.WpfTools.Models;
using CymeRa.WpfTools.DependencyExtensions;
using CymeRa.WpfTools.Converters;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using CymeRa.Core;
using CymeRa.Core.Attributes;
using CymeRa.Core.Serialization;

namespace CymeRa.WpfTools
{
    /// <summary>
    /// Base class for ViewModel classes implementing <see cref="INotifyPropertyChanged" />
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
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

        [Store]
        public WindowProperties WindowProperties { get; set; }

        public BaseViewModel()
        {
            WindowProperties = new WindowProperties();
        }

        /// <summary>
        /// Read previously stored user settings from storage
        /// </summary>
        protected void RestoreUserData()
        {
            UserDataStorage.LoadUserData(this);
        }

        /// <summary>
        /// Write user settings to storage
        /// </summary>
        protected void StoreUserData()
        {
            UserDataStorage.StoreUserData(this);
        }

        /// <summary>
        /// Main window loaded callback
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">event args</param>
        public void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            RestoreUserData();
        }

        /// <summary>
        /// Main window closing callback
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">event args</param>
        public void MainWindowClosing(object sender, CancelEventArgs e)
        {
            if (sender is Window window)
            {
                SyncWindowPropertiesFromWindow(window);
            }

            UserDataStorage.StoreUserData(WindowProperties);
            StoreUserData();
        }

        /// <summary>
        /// Copies WPF's current <see cref="Window.WindowState"/>, position and size into
        /// <see cref="WindowProperties"/>, so the in-memory source always reflects the window's
        /// real geometry before it is persisted. Size uses the design value when it is set and
        /// falls back to <see cref="FrameworkElement.ActualWidth"/> / <see cref="FrameworkElement.ActualHeight"/> otherwise.
        /// </summary>
        /// <param name="window">The window to sync from</param>
        protected void SyncWindowPropertiesFromWindow(Window window)
        {
            WindowProperties.WindowState = window.WindowState;
            WindowProperties.WindowLeft = (int)window.Left;
            WindowProperties.WindowTop = (int)window.Top;
            WindowProperties.WindowWidth = GetWindowDimension(window.Width, window.ActualWidth);
            WindowProperties.WindowHeight = GetWindowDimension(window.Height, window.ActualHeight);
        }

        private static int GetWindowDimension(double designValue, double actualValue)
        {
            if (!double.IsNaN(designValue) && designValue > 0)
            {
                return (int)designValue;
            }

            if (actualValue > 0)
            {
                return (int)actualValue;
            }

            return 0;
        }
    }    

    /// <summary>
    /// Implementation of <see cref="ICommand"/> delegating to supplied execute and can-execute functions
    /// </summary>
    public class CommandHandler : ICommand
    {
        /// <summary>
        /// CommandHandler constructor
        /// </summary>
        /// <param name="execute">function to invoke when command is issued</param>
        /// <param name="canExecute">function used to decide whether command can be executed (optional)</param>
        public CommandHandler(Action<object> execute, Func<object, bool?> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// This method should be called to ask framework to re-evaluate can execute.
        /// This method will fire CanExecuteChanged event.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoked when event is fired (see RaiseCanExecuteChanged method)
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Evaluates if command can be invoked
        /// </summary>
        /// <param name="parameter">parameter to be used as CanExecute parameter</param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            if (_canExecute == null) // ie no CanExecute logic was passed in
                return true;

            return _canExecute(parameter).GetValueOrDefault();
        }

        /// <summary>
        /// Invokes Command execution
        /// </summary>
        /// <param name="parameter">parameter to be used as parameter for command invocation</param>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        // Fields
        private Action<object> _execute;
        private Func<object, bool?> _canExecute;
    }
}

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
        /// <param name="windowState">Windows stardw</param>
        public WindowProperties(int windowTop, int windowLeft, int windowHeight, int windowWidth, WindowState windowState)
        {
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
            int designedWidth = GetDesignedDimension(window.Width, window.ActualWidth);
            int designedHeight = GetDesignedDimension(window.Height, window.ActualHeight);

            if (designedWidth > 0)
            {
                WindowWidth = designedWidth;
            }

            if (designedHeight > 0)
            {
                WindowHeight = designedHeight;
            }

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

            Rect workArea = SystemParameters.WorkArea;
            WindowLeft = (int)(workArea.Left + (workArea.Width - WindowWidth) / 2);
            WindowTop = (int)(workArea.Top + (workArea.Height - WindowHeight) / 2);
        }

        private static int GetDesignedDimension(double designValue, double actualValue)
        {
            if (!double.IsNaN(designValue) && designValue > 0)
            {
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

namespace CymeRa.WpfTools.DependencyExtensions
{
    /// <summary>
    /// Control extension class - contains various attached properties used by windows (or other controls)
    /// </summary>
    public static class WindowEx
    {
        /// <summary>
        /// Attached dependency property used to specify if window state (size, position etc) should be persisted
        /// </summary>
        public static readonly DependencyProperty StoreProperty = DependencyProperty.RegisterAttached(
            "Store", typeof(object), typeof(WindowEx),
            new PropertyMetadata(null, StoreChanged));

        /// <summary>
        /// Getter for <see cref="StoreProperty"/>
        /// </summary>
        /// <param name="element">Element containing the attached property</param>
        /// <returns>Value of Store property</returns>
        public static object GetStore(UIElement element)
        {
            return element.GetValue(StoreProperty);
        }

        /// <summary>
        /// Setter for <see cref="StoreProperty"/>
        /// </summary>
        /// <param name="element">Element containing the attached property</param>
        /// <param name="value">Value to set for the attached property</param>
        public static void SetStore(UIElement element, object value)
        {
            element.SetValue(StoreProperty, value);
        }

        private static void StoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var contentControl = d as ContentControl;
            if (contentControl != null)
            {
                var strStore = e.NewValue as string;
                if (strStore != null) // we only support property of type string, we want to avoid situation
                                      // where this property is being bound to something without knowing what this odject is
                {
                    contentControl.DataContextChanged += WindowOnDataContextChanged; // register data changed such
                                                                                     // that when data changes, we re-evaluate this code

                    if (contentControl.DataContext is BaseViewModel viewModel)
                        ProcessStoreAttribute(contentControl, viewModel, strStore);
                    }
            }
        }

        private static void WindowOnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var contentControl = sender as ContentControl;
            if (contentControl != null)
            {
                if (e.NewValue is BaseViewModel viewModel)
                    ProcessStoreAttribute(contentControl, viewModel, GetStore(contentControl) as string);
            }
        }

        private static void ProcessStoreAttribute(ContentControl contentControl, BaseViewModel viewModel, string strStore)
        {
            if (bool.TryParse(strStore, out var store))
            {
                if (viewModel != null)
                {
                    if (store)
                    {
                        var prop = viewModel.WindowProperties;

                        var hasSavedData = UserDataStorage.UserDataExists(viewModel)
                                           || UserDataStorage.UserDataExists(prop);

                        if (UserDataStorage.UserDataExists(viewModel))
                            UserDataStorage.LoadUserData(viewModel);

                        UserDataStorage.LoadUserData(prop);

                        contentControl.Loaded += viewModel.MainWindowLoaded; // this will restore user data

                        var window = contentControl as Window;
                        if (window != null)
                        {
                            window.Closing += (d, e) => viewModel.MainWindowClosing(window, e);

                            if (hasSavedData)
                            {
                                ApplyBindings();
                            }
                            else if (window.IsLoaded)
                            {
                                ApplyDesignedSizeAndCenter();
                            }
                            else
                            {
                                window.Loaded += (s, e) => ApplyDesignedSizeAndCenter();
                            }

                            void ApplyDesignedSizeAndCenter()
                            {
                                // only size the window down to its content when there's no saved size for it
                                prop.ApplyDesignedSize(window);
                                ApplyBindings();
                            }

                            void ApplyBindings()
                            {
                                BindingOperations.SetBinding(window, Window.WindowStateProperty, new Binding(nameof(WindowProperties.WindowState))
                                {
                                    Source = prop, Mode = BindingMode.TwoWay
                                });
                                BindingOperations.SetBinding(window, Window.LeftProperty, new Binding(nameof(WindowProperties.WindowLeft))
                                {
                                    Source = prop, Mode = BindingMode.TwoWay
                                });
                                BindingOperations.SetBinding(window, Window.TopProperty, new Binding(nameof(WindowProperties.WindowTop))
                                {
                                    Source = prop, Mode = BindingMode.TwoWay
                                });
                                BindingOperations.SetBinding(window, Window.HeightProperty, new Binding(nameof(WindowProperties.WindowHeight))
                                {
                                    Source = prop, Mode = BindingMode.TwoWay
                                });
                                BindingOperations.SetBinding(window, Window.WidthProperty, new Binding(nameof(WindowProperties.WindowWidth))
                                {
                                    Source = prop, Mode = BindingMode.TwoWay
                                });
                            }
                        }
                        else
                        {
                            var w = Window.GetWindow(contentControl);
                            if (w == null)
                            {
                                contentControl.Loaded += (s, e) =>
                                {
                                    w = Window.GetWindow(contentControl);
                                    if (w != null)
                                        w.Closing += (d, e) => viewModel.MainWindowClosing(w, e);
                                };
                            }
                            else
                                w.Closing += (d, e) => viewModel.MainWindowClosing(w, e);
                        }
                    }
                }
            }
        }
    }

}

namespace CymeRa.WpfTools.Converters
{
    /// <summary>
    /// Converter class used to invert visibility
    /// </summary>
    public class BooleanToVisibilityInverseConverter : IValueConverter
    {
        /// <summary>
        /// Does conversion
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType">converted type (visibility)</param>
        /// <param name="parameter">optional parameter used for conversion</param>
        /// <param name="culture">culture</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Reverts conversion 
        /// </summary>
        /// <param name="value">value to revert</param>
        /// <param name="targetType">converted type</param>
        /// <param name="parameter">optional parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>reverted value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (Visibility)value == Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Enum to selectables source class
    /// </summary>
    public class EnumToItemsSource : MarkupExtension
    {
        private readonly Type _type;

        /// <summary>
        /// Constructor for EnumToItemsSource class
        /// </summary>
        /// <param name="type">enum type</param>
        public EnumToItemsSource(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// Converts enum type to items source
        /// </summary>
        /// <param name="serviceProvider">service provider</param>
        /// <returns>items source</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Enum.GetValues(_type)
                .Cast<object>()
                .Select(e => new { Value = e, DisplayName = e.ToString() });
        }
    }

    /// <summary>
    /// Converter class used to increment binding value on converter stage
    /// </summary>
    public class IntIncrementConverter : IValueConverter
    {
        /// <summary>
        /// Does conversion (by increment binding value with parameter - which must convert to int)
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType">converted type</param>
        /// <param name="parameter">optional parameter used for conval to int</param>
        /// <param name="culture">culture</param>
        /// <returns>converted value</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var intValue = (int)value;
            if (int.TryParse((string)parameter, out var increment))
            {
                intValue += increment;
            }
            return intValue;
        }

        /// <summary>
        /// Reverts conversion 
        /// </summary>
        /// <param name="value">value to revert</param>
        /// <param name="targetType">converted type</param>
        /// <param name="parameter">optional parameter (which must convert to integer)</param>
        /// <param name="culture">culture</param>
        /// <returns>reverted value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var intValue = (int)value;
            if (int.TryParse((string)parameter, out var increment))
            {
                intValue -= increment;
            }
            return intValue;
        }
    }
}
