/*
 * Holds the display state for one stack in a report view: the stack, its position, an active flag
 * and two background colors. Every setter raises a change notification, so bound views refresh.
 * Active starts false, and the colors default to light salmon for active and lemon chiffon for
 * inactive.
 */
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using CymeRa.WpfTools;
using System.Windows.Media;

namespace ForestEngine.ViewModels
{
    public class RoundWoodOnVehicleStackMeasurementReportViewModel : BaseViewModel
    {
        #region Fields

        private int _stackIndex;
        /// <summary>
        /// Not set by the constructor, so StackData is null until a caller assigns it.
        /// </summary>
        private StackModel _stackData;
        private Color _activeBackgroundColor = Colors.LightSalmon;
        private Color _inactiveBackgroundColor = Colors.LemonChiffon;
        /// <summary>
        /// Nothing in this class changes it; it changes only through the Active setter.
        /// </summary>
        private bool _active = false;
        #endregion

        #region Constructors
        public RoundWoodOnVehicleStackMeasurementReportViewModel() : base()
        {
        }
        #endregion

        #region Public properties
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

        public Color ActiveBackgroundColor
        {
            get { return _activeBackgroundColor; }
            set
            {
                _activeBackgroundColor = value;
                OnPropertyChanged("ActiveBackgroundColor");
            }
        }
        public Color InactiveBackgroundColor
        {
            get { return _inactiveBackgroundColor; }
            set
            {
                _inactiveBackgroundColor = value;
                OnPropertyChanged("InactiveBackgroundColor");
            }
        }
        public bool Active
        {
            get { return _active; }
            set
            {
                _active = value;
                OnPropertyChanged("Active");
            }
        }
        #endregion
    }
}
