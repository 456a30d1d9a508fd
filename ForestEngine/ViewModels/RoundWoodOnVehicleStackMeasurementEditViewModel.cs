/*
 * Backs an edit window for one stack's measurement. SetStackData stores the clone returned by
 * Clone rather than the caller's object, so edits stay separate until the window hands the stack
 * back. When the window loads, the wood sort and species choice lists are filled from App. Save
 * puts the edited stack into the window's Tag and closes the window, so the caller reads the
 * result from there. The apply-to-all command raises an event carrying the current sort, species
 * and Kpd value, for listeners to copy onto other stacks.
 */
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using CymeRa.WpfTools;

namespace ForestEngine.ViewModels
{
    public class RoundWoodOnVehicleStackMeasurementEditViewModel : BaseViewModel
    {
        public delegate void OnDenseSourceForAllHandler(string woodSort, string woodSpecies, double coefficient);
        /// <summary>
        /// Raised only by DenseSourceApplyToAllCommand; nothing is raised when no handler is
        /// attached or the stack or its measure is null.
        /// </summary>
        public event OnDenseSourceForAllHandler? OnDenseSourceForAll;
        #region Fields
        private CommandHandler? _windowLoadedEvent;
        private CommandHandler? _saveCommand;
        private CommandHandler? _denseSourceApplyToAllCommand;

        private int _stackIndex;
        private StackModel _stackData;
        #endregion

        #region Constructors
        public RoundWoodOnVehicleStackMeasurementEditViewModel() : base()
        {
            // Starts with an empty stack so StackData is not null before SetStackData runs.
            _stackData = new StackModel();
        }
        #endregion

        #region Public properties
        public CommandHandler WindowLoadedEvent
        {
            get
            {
                // Created on the first get and cached, so every binding gets the same command
                // instance.
                return _windowLoadedEvent ?? (_windowLoadedEvent = new CommandHandler(obj =>
                {
                    InitLists();

                }, null));
            }
        }

        public CommandHandler SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new CommandHandler(obj =>
                {
                    // Only a Window parameter is handled; any other parameter leaves the window
                    // open and hands nothing back.
                    if (obj is System.Windows.Window window)
                    {
                        // Tag is set before Close so that, once the window has closed, the caller
                        // can read the edited stack from it.
                        window.Tag = StackData;
                        window?.Close();
                    }
                }, null));
            }
        }

        public CommandHandler DenseSourceApplyToAllCommand
        {
            get
            {
                return _denseSourceApplyToAllCommand ?? (_denseSourceApplyToAllCommand = new CommandHandler(obj =>
                {
                    if (StackData == null || StackData.Measure == null)
                        return;

                    OnDenseSourceForAll?.Invoke(StackData.Measure.WoodSort, StackData.Measure.WoodSpecies, StackData.Measure.Kpd);
                }, null));
            }
        }
        public int StackIndex
        {
            get { return _stackIndex; }
            set
            {
                _stackIndex = value;
                OnPropertyChanged("StackIndex");
            }
        }

        public StackModel StackData
        {
            get { return _stackData; }
            set
            {
                _stackData = value;
                OnPropertyChanged("StackData");
            }
        }

        public string[] WoodSorts
        {
            get { return _woodSorts; }
            private set
            {
                _woodSorts = value;
                OnPropertyChanged("WoodSorts");
            }
        }
        public int WoodSortsIndex
        {
            get { return _woodSortsIndex; }
            set
            {
                _woodSortsIndex = value;
                OnPropertyChanged("WoodSortsIndex");
            }
        }
        public string[] WoodSpecies
        {
            get { return _woodSpecies; }
            private set
            {
                _woodSpecies = value;
                OnPropertyChanged("WoodSpecies");
            }
        }
        public int WoodSpeciesIndex
        {
            get { return _woodSpeciesIndex; }
            set
            {
                _woodSpeciesIndex = value;
                OnPropertyChanged("WoodSpeciesIndex");
            }
        }

        public ThemeType ThemeType
        {
            get { return App.ThemeType; }
        }
        #endregion

        #region Public methods
        public void SetStackData(StackModel stackData, int stackIndex)
        {
            // The cast is needed because Clone's result is converted to StackModel here.
            StackData = (StackModel)stackData.Clone();

            StackIndex = stackIndex;
        }
        #endregion
        #region Non-public fields
        /// <summary>
        /// Empty arrays and -1 indexes mean no choices and no selection until InitLists runs on
        /// window load.
        /// </summary>
        public string[] _woodSorts = [];
        public int _woodSortsIndex = -1;
        public string[] _woodSpecies = [];
        public int _woodSpeciesIndex = -1;
        #endregion

        #region Non-public methods
        private void InitLists()
        {
            // A null list in App leaves the matching array as it was, so the lists stay empty
            // rather than becoming null.
            if (App.WoodSorts != null)
                WoodSorts = App.WoodSorts;

            if (App.WoodSpecies != null)
                WoodSpecies = App.WoodSpecies;
        }
        #endregion
    }
}
