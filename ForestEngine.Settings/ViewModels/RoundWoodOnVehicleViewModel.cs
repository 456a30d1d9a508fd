/*
 * Holds the menu state for the round wood section: seven localized entries in a fixed order, the
 * selected entry and a stored menu width. UpdateMenuItems rebuilds the list from application
 * resources and keeps the selection by position. MainViewModel relies on this to refresh the text
 * after a language switch.
 */
using System.Windows;
using CymeRa.Core.Attributes;
using System.Collections.ObjectModel;
using System.Linq;

namespace ForestEngine.Settings.ViewModels
{
    public class RoundWoodOnVehicleViewModel : CymeRa.WpfTools.BaseViewModel
    {
        private int _menuAreaWidth = 100;
        /// <summary>
        /// Stays -1 until the constructor's first rebuild raises it to 0, which selects the first
        /// entry.
        /// </summary>
        private int _selectedMenuItemIndex = -1;
        private ObservableCollection<string> _menuItems;
        private MainViewModel _dataContext;

        [Store]
        public int MenuAreaWidth
        {
            get => _menuAreaWidth;
            set
            {
                _menuAreaWidth = value;
                OnPropertyChanged(nameof(MenuAreaWidth));
            }
        }

        public ObservableCollection<string> MenuItems
        {
            get => _menuItems;
            set
            {
                _menuItems = value;
                OnPropertyChanged(nameof(MenuItems));
            }
        }

        public int SelectedMenuItemIndex
        {
            get => _selectedMenuItemIndex;
            set
            {
                _selectedMenuItemIndex = value;
                OnPropertyChanged(nameof(SelectedMenuItemIndex));
            }
        }

        public MainViewModel DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                OnPropertyChanged(nameof(DataContext));
            }
        }

        #region Constructor

        public RoundWoodOnVehicleViewModel()
        {
            _menuItems = new();
            UpdateMenuItems();
        }

        #endregion Constructor

        public void UpdateMenuItems()
        {
            var storedSelectedMenuItemIndex = SelectedMenuItemIndex;
            // Entry order defines what SelectedMenuItemIndex means, so inserting or reordering
            // keys shifts the meaning of an index already selected. Missing keys give null
            // entries.
            MenuItems = new(
                [
                    (string)Application.Current.TryFindResource("m_PreProcessing"),
                    (string)Application.Current.TryFindResource("m_StackSplitting"),
                    (string)Application.Current.TryFindResource("m_RailRecognition"),
                    (string)Application.Current.TryFindResource("m_LowerBaseCalculator"),
                    (string)Application.Current.TryFindResource("m_Data"),
                    (string)Application.Current.TryFindResource("m_Measures"),
                    (string)Application.Current.TryFindResource("m_Styles")
                ]);
            // Only the lower bound is clamped; for example, 3 before a language switch stays 3 and
            // still points at the lower base calculator entry, now in the new language.
            SelectedMenuItemIndex = Math.Max(storedSelectedMenuItemIndex, 0);
        }
    }
}
