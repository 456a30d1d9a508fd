/*
 * Holds the pre-processing options: a Z axis inversion flag, a grid normalization size, and a
 * statistical outlier filter with its neighbour count and deviation. Each setter stores the value
 * and raises PropertyChanged with the property's name; the two doubles are rounded before they are
 * stored. Clone copies all five values through the setters, so the copy is independent and
 * rounding runs again without changing values that are already rounded.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ForestEngine.Shared.Models.Settings
{
    public class PreProcessingSettingsModel : INotifyPropertyChanged, ICloneable
    {
        #region Public events

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        #region Methods

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Properties

        public bool InvertAxisZ
        {
            get { return _invertAxisZ; }
            set
            {
                _invertAxisZ = value;
                OnPropertyChanged();
            }
        }

        public double GridNormalizationSize
        {
            get { return _gridNormalizationSize; }
            set
            {
                // Math.Round with one digit uses the default midpoint-to-even rule, so 0.27
                // becomes 0.3 and 1.04 becomes 1.0. A value read back can therefore differ from
                // the value that was set.
                _gridNormalizationSize = Math.Round(value, 1);
                OnPropertyChanged();
            }
        }

        public bool EnableStatisticalOutlier
        {
            get { return _enableStatisticalOutlier; }
            set
            {
                _enableStatisticalOutlier = value;
                OnPropertyChanged();
            }
        }

        public int StatisticalOutlierNumberOfNeighbours
        {
            get { return _statisticalOutlierNumberOfNeighbours; }
            set
            {
                _statisticalOutlierNumberOfNeighbours = value;
                OnPropertyChanged();
            }
        }

        public double StatisticalOutlierDeviation
        {
            get { return _statisticalOutlierDeviation; }
            set
            {
                _statisticalOutlierDeviation = Math.Round(value, 1);
                OnPropertyChanged();
            }
        }

        #endregion

        #region ICloneable implimantation

        public object Clone()
        {
            return new PreProcessingSettingsModel()
            {
                InvertAxisZ = this.InvertAxisZ,
                GridNormalizationSize = this.GridNormalizationSize,
                EnableStatisticalOutlier = this.EnableStatisticalOutlier,
                StatisticalOutlierNumberOfNeighbours = this.StatisticalOutlierNumberOfNeighbours,
                StatisticalOutlierDeviation = this.StatisticalOutlierDeviation
            };
        }
        #endregion

        #region Private Data

        private bool _invertAxisZ;
        /// <summary>
        /// This field has no initializer, so the grid size starts at 0 until something sets it.
        /// </summary>
        private double _gridNormalizationSize;
        /// <summary>
        /// The outlier filter starts enabled, with 20 neighbours and a deviation of 1.5.
        /// </summary>
        private bool _enableStatisticalOutlier = true;
        private int _statisticalOutlierNumberOfNeighbours = 20;
        private double _statisticalOutlierDeviation = 1.5;

        #endregion
    }
}
