/*
 * Provides base settings for histogram splitters: a histogram type, a split height ratio kept to
 * two digits, and an integer smoother. Clone is virtual, so subclasses return their own type with
 * their extra values. SplitHistogramTypeNames builds display names for the HistogramType values.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ForestEngine.Shared.Models.Settings
{
    public class SplitterSettingsModel : INotifyPropertyChanged, ICloneable
    {

        #region Constructors

        public SplitterSettingsModel()
        {
        }

        #endregion

        #region Public events

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        #region Methods

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region ICloneable implimentation

        /// <summary>
        /// Both subclasses override this method. A subclass that did not override it would get back
        /// a plain SplitterSettingsModel and lose its own values.
        /// </summary>
        public virtual object Clone()
        {
            return new SplitterSettingsModel()
            {
                SplitHistogramType = this.SplitHistogramType,
                SplitHeightRatio = this.SplitHeightRatio,
                SplitSmoother = this.SplitSmoother
            };
        }

        #endregion

        #region Static variables
        /// <summary>
        /// The array is rebuilt on every read. For each value from Enum.GetValues, in ascending
        /// order of underlying value, it takes the Description attribute text if there is one and
        /// the enum name otherwise. So index i in the array matches the i-th value that
        /// Enum.GetValues returns.
        /// </summary>
        public static string[] SplitHistogramTypeNames
        {
            get
            {
                var values = Enum.GetValues(typeof(HistogramType));
                string[] names = new string[values.Length];
                int k = 0;
                foreach (var value in values)
                {
                    names[k] = "";
                    if (value is HistogramType)
                    {
                        var en = (HistogramType)value;
                        var memInfo = en.GetType().GetField(en.ToString());
                        if (memInfo != null)
                        {
                            var descr = (System.ComponentModel.DescriptionAttribute?)System.Attribute.GetCustomAttribute(memInfo, typeof(System.ComponentModel.DescriptionAttribute));
                            names[k] = descr == null ? en.ToString() : descr.Description;
                            k++;
                        }
                    }
                }
                return names;
            }
        }
        #endregion

        #region Properties

        public HistogramType SplitHistogramType
        {
            get { return _splitHistogramType; }
            set
            {
                _splitHistogramType = value;
                OnPropertyChanged();
            }
        }

        public double SplitHeightRatio
        {
            get { return _splitHeightRatio; }
            set
            {
                // Rounds to two digits, so 0.347 becomes 0.35; the default of 0.35 is already at
                // two digits.
                _splitHeightRatio = Math.Round(value, 2);
                OnPropertyChanged();
            }
        }

        public int SplitSmoother
        {
            get { return _splitSmoother; }
            set
            {
                _splitSmoother = value;
                OnPropertyChanged();
            }
        }

        #endregion


        #region Private Data

        private HistogramType _splitHistogramType = HistogramType.PointDensity;
        private double _splitHeightRatio = 0.35;
        private int _splitSmoother = 1;

        #endregion
    }

}
