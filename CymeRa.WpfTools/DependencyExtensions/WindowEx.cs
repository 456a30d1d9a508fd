/*
 * Attached Store property that, set to the text "true" on a ContentControl whose DataContext is a
 * BaseViewModel, restores that view model and its WindowProperties from saved user data and routes
 * the hosting window's Closing to the view model. Setting the property hooks DataContextChanged,
 * so each new view model is processed the same way and the old one's Loaded handler is removed.
 * For a Window, state, position and size are bound two-way to WindowProperties, after sizing and
 * centring the window when nothing was saved; other controls find their window now or once loaded.
 */
using System.Windows;
using CymeRa.WpfTools.Models;
using System.Windows.Controls;
using System.Windows.Data;
using CymeRa.Core.Serialization;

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

        /// <summary>
        /// Only a ContentControl given a string value is handled; a view model already in the
        /// DataContext is processed at once, and later ones through DataContextChanged.
        /// </summary>
        private static void StoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var contentControl = d as ContentControl;
            if (contentControl != null)
            {
                var strStore = e.NewValue as string;
                if (strStore != null) // we only support property of type string, we want to avoid situation
                                      // where this property is being bound to something without knowing what this odject is
                {
                    // Removing first keeps a single handler when Store is set more than once,
                    // since removing a handler that is not attached does nothing.
                    contentControl.DataContextChanged -= WindowOnDataContextChanged;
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
                // The old view model loses its Loaded hook, so a replaced view model no longer
                // runs when this control loads.
                if (e.OldValue is BaseViewModel oldViewModel)
                    contentControl.Loaded -= oldViewModel.MainWindowLoaded;
                if (e.NewValue is BaseViewModel viewModel)
                    ProcessStoreAttribute(contentControl, viewModel, GetStore(contentControl) as string);
            }
        }

        private static void ProcessStoreAttribute(ContentControl contentControl, BaseViewModel viewModel, string strStore)
        {
            // bool.TryParse ignores case, so "true" and "True" both enable storing; null, "false"
            // or any other text leaves the control untouched.
            if (bool.TryParse(strStore, out var store))
            {
                if (viewModel != null)
                {
                    if (store)
                    {
                        var prop = viewModel.WindowProperties;

                        // Checked before loading: whether either file exists decides below between
                        // the saved geometry and the designed size.
                        var hasSavedData = UserDataStorage.UserDataExists(viewModel)
                                           || UserDataStorage.UserDataExists(prop);

                        // The view model's file is read only when it exists, while prop is loaded
                        // anyway; a missing file leaves prop's values as they are, because
                        // LoadUserData catches the failure.
                        if (UserDataStorage.UserDataExists(viewModel))
                            UserDataStorage.LoadUserData(viewModel);

                        UserDataStorage.LoadUserData(prop);

                        // The same remove-then-add pattern, so processing the same view model
                        // again does not run MainWindowLoaded twice.
                        contentControl.Loaded -= viewModel.MainWindowLoaded;
                        contentControl.Loaded += viewModel.MainWindowLoaded; // this will restore user data

                        var window = contentControl as Window;
                        if (window != null)
                        {
                            // a view model that is no longer the DataContext stores nothing
                            window.Closing += (d, e) => { if (window.DataContext == viewModel) viewModel.MainWindowClosing(window, e); };

                            // Saved values can be bound at once; without them the size has to be
                            // measured, which needs the window laid out, so this waits for Loaded
                            // unless the window has already loaded.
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

                            // Writes the designed size and a centred position into prop before
                            // binding, so the binding's first transfer gives the window those
                            // values rather than prop's current ones; for example, an 800 by 600
                            // window in a 1920 by 1040 work area at the origin gets Left 560 and
                            // Top 220.
                            void ApplyDesignedSizeAndCenter()
                            {
                                // only size the window down to its content when there's no saved size for it
                                prop.ApplyDesignedSize(window);
                                ApplyBindings();
                            }

                            void ApplyBindings()
                            {
                                // Two-way bindings copy prop's values into the window first, then
                                // carry later moves, resizes and state changes back into prop.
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
                            // Window.GetWindow returns null while the control is not yet in a
                            // window, so the lookup is retried when the control loads.
                            var w = Window.GetWindow(contentControl);
                            if (w == null)
                            {
                                contentControl.Loaded += (s, e) =>
                                {
                                    w = Window.GetWindow(contentControl);
                                    if (w != null)
                                        w.Closing += (d, e) => { if (contentControl.DataContext == viewModel) viewModel.MainWindowClosing(w, e); };
                                };
                            }
                            else
                                w.Closing += (d, e) => { if (contentControl.DataContext == viewModel) viewModel.MainWindowClosing(w, e); };
                        }
                    }
                }
            }
        }
    }

}
