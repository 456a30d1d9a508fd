using System.ComponentModel;
using System.Windows;
using CymeRa.WpfTools.Models;
using System.Runtime.CompilerServices;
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
            // Starts non-null so that closing has an object to sync geometry into and store.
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
                // The sync comes before both stores so that the persisted values hold the window's
                // final geometry, not the values last restored.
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
            // The double-to-int cast truncates toward zero, e.g. a Left of -7.6 is stored as -7.
            WindowProperties.WindowLeft = (int)window.Left;
            WindowProperties.WindowTop = (int)window.Top;
            WindowProperties.WindowWidth = GetWindowDimension(window.Width, window.ActualWidth);
            WindowProperties.WindowHeight = GetWindowDimension(window.Height, window.ActualHeight);
        }

        private static int GetWindowDimension(double designValue, double actualValue)
        {
            // WPF reports Width/Height as NaN when the size is not set explicitly, so only a
            // positive explicit value is taken here. For example, Width 1024.4 gives 1024.
            if (!double.IsNaN(designValue) && designValue > 0)
            {
                return (int)designValue;
            }

            // Falls back to the rendered size, e.g. Width NaN and ActualWidth 812.6 give 812.
            if (actualValue > 0)
            {
                return (int)actualValue;
            }

            // Zero when neither value is positive, such as a window that has never been laid out.
            return 0;
        }
    }    
}
