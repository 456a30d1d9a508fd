/*
 * Shows a list of stacks in two ways: as a scheme of image entries and as a table of measure rows.
 * SetStackData takes the stack collection, rebuilds the rows, and sets NumberOfStacks, whose
 * setter rebuilds the scheme entries. It then reselects the previously selected row and sums the
 * dense volume. Clicks on a scheme entry or a row record the selected stack, raise
 * OnStackSchemeSelected and move SelectedMeasureIndex. Double clicks raise OnStackSchemeOpened.
 * Row index i in Measures, in StackSchemes and in _stacks all refer to the same stack.
 */
using ForestEngine.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models;
using CymeRa.Core.Attributes;
using CymeRa.WpfTools;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ForestEngine.ViewModels
{
    public class RoundWoodOnVehicleTotalSchemeViewModel : BaseViewModel
    {
        public delegate void StackSchemeClicked(Shared.Models.RoundWoodOnVehicle.StackModel stackData);

        /// <summary>
        /// These are plain delegate fields rather than events, so outside code can assign them
        /// directly as well as add handlers.
        /// </summary>
        public StackSchemeClicked? OnStackSchemeSelected;
        public StackSchemeClicked? OnStackSchemeOpened;

        #region Fields
        private CommandHandler? _stackSchemeMouseDownEvent;
        private CommandHandler? _stackSchemeMouseLeftButtonDownEvent;
        private CommandHandler? _rowMouseDownCommand;
        private CommandHandler? _rowMouseDoubleClickCommand;

        private int _selectedOptionIndex;
        private ObservableCollection<StackSchemeModel> _stackSchemes;
        private int _numberOfStacks;
        private ObservableCollection<DisplayedMeasureDataModel>? _measures;
        private int _selectedMeasureIndex;
        private double _totalDenseVolume;
        private ObservableCollection<Shared.Models.RoundWoodOnVehicle.StackModel>? _stacks;
        private Shared.Models.RoundWoodOnVehicle.StackModel? _selectedStack;
        #endregion

        #region Constructors
        public RoundWoodOnVehicleTotalSchemeViewModel() : base()
        {
            StackSchemes = new ObservableCollection<StackSchemeModel>();
            Measures = new ObservableCollection<DisplayedMeasureDataModel>();
        }
        #endregion

        #region Public properties
        public CommandHandler StackSchemeMouseDownEvent
        {
            get
            {
                return _stackSchemeMouseDownEvent ?? (_stackSchemeMouseDownEvent = new CommandHandler(obj =>
                {
                    if (obj is Shared.Models.RoundWoodOnVehicle.StackModel stackData)
                    {
                        // Clicks arriving before SetStackData has supplied a list are ignored.
                        if (_stacks != null)
                        {
                            // The stack is recorded and the event raised before the row lookup, so
                            // a stack missing from the list is still selected and reported, but
                            // the table row stays where it was.
                            _selectedStack = stackData;

                            OnStackSchemeSelected?.Invoke(stackData);

                            // For example, if the clicked stack is the third item, rowIndex is 2
                            // and the table moves to row 2.
                            int rowIndex = _stacks.IndexOf(stackData);

                            if (rowIndex < 0)
                                return;

                            SelectedMeasureIndex = rowIndex;
                        }
                    }
                }, null));
            }
        }
        public CommandHandler StackSchemeMouseLeftButtonDownEvent
        {
            get
            {
                return _stackSchemeMouseLeftButtonDownEvent ?? (_stackSchemeMouseLeftButtonDownEvent = new CommandHandler(obj =>
                {
                    if (_selectedStack != null)
                    {
                        // Only a second click (ClickCount 2) opens a stack. It opens whatever
                        // stack was last recorded by StackSchemeMouseDownEvent or
                        // RowMouseDownCommand, not one taken from the event arguments.
                        if (obj is MouseButtonEventArgs mouseButtonEventArgs && mouseButtonEventArgs.ClickCount == 2)
                        {
                            OnStackSchemeOpened?.Invoke(_selectedStack);
                        }
                    }
                }, null));
            }
        }
        public CommandHandler RowMouseDownCommand
        {
            get
            {
                return _rowMouseDownCommand ?? (_rowMouseDownCommand = new CommandHandler(obj =>
                {
                    if (obj is int index)
                    {
                        if (_stacks != null )
                        {
                            // The row index is used directly as a stack index, which relies on
                            // Measures being built in the same order as _stacks in SetStackData.
                            _selectedStack = _stacks[index];

                            OnStackSchemeSelected?.Invoke(_selectedStack);

                            SelectedMeasureIndex = index;
                        }
                    }
                }, null));
            }
        }

        public CommandHandler RowMouseDoubleClickCommand
        {
            get
            {
                return _rowMouseDoubleClickCommand ?? (_rowMouseDoubleClickCommand = new CommandHandler(obj =>
                {
                    if (obj is int index)
                    {
                        // Indexes outside the list are ignored, so a double click on no valid row
                        // opens nothing.
                        if (_stacks != null && index >= 0 && index < _stacks.Count)
                        {
                            var stackData = _stacks[index];
                            OnStackSchemeOpened?.Invoke(stackData);
                        }
                    }
                }, null));
            }
        }
        public string[] OptionHeaders
        {
            get
            {
                // Rebuilt from the application resources on every get. TryFindResource returns
                // null for a missing key, so the matching header is null.
                return new string[]
                {
                    (string)Application.Current.TryFindResource("l_Scheme"),
                    (string)Application.Current.TryFindResource("l_Table")
                };
            }
        }

        [Store]
        public int SelectedOptionIndex
        {
            get { return _selectedOptionIndex; }
            set
            {
                // Assigning the same value raises no notification.
                if (_selectedOptionIndex == value)
                    return;
                _selectedOptionIndex = value;
                OnPropertyChanged("SelectedOptionIndex");
            }
        }
        public ObservableCollection<StackSchemeModel> StackSchemes
        {
            get { return _stackSchemes; }
            set
            {
                _stackSchemes = value;
                OnPropertyChanged("StackSchemes");
            }
        }

        public int NumberOfStacks
        {
            get { return _numberOfStacks; }
            set
            {
                // The scheme is rebuilt on every set, even when the count is unchanged. GetScheme
                // reads _stacks, so _stacks must be assigned before this property is set, as
                // SetStackData does.
                _numberOfStacks = value;
                OnPropertyChanged("NumberOfStacks");
                GetScheme();
            }
        }

        public string[] MeasureHeaders
        {
            get
            {
                // Nine headers, in the same column order as the measure rows. A unit label is
                // appended after a comma, for example the width label followed by ", " and the
                // linear unit label.
                return new string[]
                {
                    (string)Application.Current.TryFindResource("l_Wood_Sort"),
                    (string)Application.Current.TryFindResource("l_Wood_Species"),
                    (string)Application.Current.TryFindResource("l_Width") + ", " + (string)Application.Current.TryFindResource("l_Linear_Unit"),
                    (string)Application.Current.TryFindResource("l_Height") + ", " + (string)Application.Current.TryFindResource("l_Linear_Unit"),
                    (string)Application.Current.TryFindResource("l_Area") + ", " + (string)Application.Current.TryFindResource("l_Area_Unit"),
                    (string)Application.Current.TryFindResource("l_Length") + ", " + (string)Application.Current.TryFindResource("l_Linear_Unit"),
                    (string)Application.Current.TryFindResource("l_Volume") + ", " + (string)Application.Current.TryFindResource("l_Volume_Unit"),
                    (string)Application.Current.TryFindResource("l_Coefficient"),
                    (string)Application.Current.TryFindResource("l_Result") + ", " + (string)Application.Current.TryFindResource("l_Volume_Unit"),
                };
            }
        }

        public ObservableCollection<DisplayedMeasureDataModel> Measures
        {
            get { return _measures; }
            set
            {
                _measures = value;
                OnPropertyChanged("Measures");
            }
        }
        public int SelectedMeasureIndex
        {
            get { return _selectedMeasureIndex; }
            set
            {
                _selectedMeasureIndex = value;
                OnPropertyChanged("SelectedMeasureIndex");
            }
        }
        public ThemeType ThemeType
        {
            get { return App.ThemeType; }
        }
        public double TotalDenseVolume
        {
            get { return _totalDenseVolume; }
            set
            {
                _totalDenseVolume = value;
                OnPropertyChanged("TotalDenseVolume");
            }
        }
        #endregion


        #region Public methods
        public void SetStackData(ObservableCollection<Shared.Models.RoundWoodOnVehicle.StackModel> stacks)
        {
            _stacks = stacks;

            // Captured before the rows are rebuilt, so the same position can be reselected
            // afterwards.
            int selectedIndex = SelectedMeasureIndex;

            Measures = new ObservableCollection<DisplayedMeasureDataModel>();

            if (_stacks != null)
            {
                // Set after _stacks is assigned, so the scheme entries are built from the new
                // list.
                NumberOfStacks = _stacks.Count;

                foreach ( Shared.Models.RoundWoodOnVehicle.StackModel stackData in _stacks )
                {
                    // Only these measure values are copied into each row; the rows do not
                    // reference the stacks themselves.
                    Measures.Add(new DisplayedMeasureDataModel()
                    {
                        WoodSort = stackData.Measure.WoodSort,
                        WoodSpecies = stackData.Measure.WoodSpecies,
                        Width = stackData.Measure.Width,
                        Height = stackData.Measure.Height,
                        Length = stackData.Measure.Length,
                        Kpd = stackData.Measure.Kpd,
                        Volume = stackData.Measure.Volume,
                    });
                }

                // Reselection goes through the scheme click command, so OnStackSchemeSelected
                // fires again. For example, with previous index 2, five stacks reselect stack 2,
                // while two stacks reselect nothing.
                if (selectedIndex >= 0 && selectedIndex < Measures.Count)
                {
                    StackSchemeMouseDownEvent?.Execute(_stacks[selectedIndex]);
                }

                TotalDenseVolume = 0.0;

                if (Measures != null && Measures.Any())
                {
                    // The total is the sum of each row's DenseVolume; for example, rows with 3.2
                    // and 4.1 give 7.3.
                    TotalDenseVolume = Measures.Sum(m => m.DenseVolume);
                }
            }
        }
        #endregion

        #region Non-public methods
        private void GetScheme()
        {
            // The entries are replaced first, so a zero count or a missing list leaves an empty
            // scheme.
            StackSchemes = new ObservableCollection<StackSchemeModel>();

            if (NumberOfStacks <= 0 || _stacks == null)
                return;

            // One image is loaded and shared by every entry.
            BitmapImage bitmapImage = new BitmapImage(new Uri("pack://application:,,,/Images/round_wood_on_vehicle_truck_short_ZY.png"));

            // This relies on NumberOfStacks not exceeding _stacks.Count, which holds when
            // SetStackData sets it to that count.
            for (int i = 0; i < NumberOfStacks; i++)
            {
                Shared.Models.RoundWoodOnVehicle.StackModel stackData = _stacks[i];

                StackSchemes.Add(new StackSchemeModel()
                {
                    SchemeImage = bitmapImage,

                    StackMeasurementReportView = new RoundWoodOnVehicleStackMeasurementReportViewModel()
                    {
                        StackData = stackData,
                        StackIndex = i
                    }
                });
            }
        }
        #endregion
    }
}
