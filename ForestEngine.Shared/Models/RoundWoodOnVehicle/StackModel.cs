/*
 * Models one stack: StackModel keeps its nominal length, a range, a lower base level and a
 * StackMeasureModel holding the measured values. Both classes raise PropertyChanged from each
 * setter with the property name, and StackModel's Clone clones its range and its measure.
 * StackMeasureModel rounds width, height, length and Kpd to two decimals on every set, while
 * Volume is stored as given. Area and DenseVolume are computed on each read.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CymeRa.Math.Geometry;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle
{
    public class StackModel : INotifyPropertyChanged, ICloneable
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion INotifyPropertyChanged Members
        private float _nominalLength;
        private RangeModel _range;
        private float _lowerBaseLevel;
        private StackMeasureModel _measure;

        public float NominalLength 
        {
            get => _nominalLength;
            set
            {
                _nominalLength = value;
                OnPropertyChanged();
            }
        }
        public RangeModel Range
        {
            get => _range;
            set
            {
                _range = value;
                OnPropertyChanged();
            }
        }

        public float LowerBaseLevel
        {
            get => _lowerBaseLevel;
            set
            {
                _lowerBaseLevel = value;
                OnPropertyChanged();
            }
        }
        
        public StackMeasureModel Measure
        {
            get => _measure;
            set
            {
                _measure = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fields are set directly, so construction raises no events, and NominalLength and
        /// LowerBaseLevel start at 0.
        /// </summary>
        public StackModel()
        {
            this._range = new RangeModel();
            this._measure = new StackMeasureModel();
        }

        /// <summary>
        /// Assignments go through the setters of a new object that has no subscribers yet, so those
        /// events reach no handler.
        /// </summary>
        public object Clone()
        {
            return new StackModel
            {
                NominalLength = NominalLength,
                Range = (RangeModel)Range.Clone(),
                LowerBaseLevel = LowerBaseLevel,
                Measure = (StackMeasureModel)Measure.Clone()
            };
        }
    }

    /// <summary>
    /// Both strings default to empty rather than null, so WoodSort and WoodSpecies return a value
    /// before any set.
    /// </summary>
    public class StackMeasureModel : INotifyPropertyChanged, ICloneable
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion INotifyPropertyChanged Members

        private string _woodSort = string.Empty;

        public string WoodSort
        {
            get => _woodSort;
            set
            {
                _woodSort = value;
                OnPropertyChanged();
            }
        }

        private string _woodSpecies = string.Empty;

        public string WoodSpecies
        {
            get => _woodSpecies;
            set
            {
                _woodSpecies = value;
                OnPropertyChanged();
            }
        }

        private double _width;

        public double Width
        {
            get => _width;
            set
            {
                // Rounds to two decimals with MidpointRounding.ToEven, so 123.456 becomes 123.46
                // and an exact midpoint such as 0.125 becomes 0.12.
                _width = Math.Round(value, 2);
                OnPropertyChanged();

            }
        }

        private double _height;

        public double Height
        {
            get => _height;
            set
            {
                _height = Math.Round(value, 2);
                OnPropertyChanged();
            }
        }

        private double _length;

        public double Length
        {
            get => _length;
            set
            {
                _length = Math.Round(value, 2);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kpd defaults to 0.6 for a new measure, and Clone overwrites it with the source value.
        /// </summary>
        private double _kpd = 0.6;

        public double Kpd
        {
            get => _kpd;
            set
            {
                _kpd = Math.Round(value, 2);
                OnPropertyChanged();
            }
        }

        private double _volume;

        public double Volume
        {
            get => _volume;
            set
            {
                // Stored unrounded, unlike the dimension setters.
                _volume = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Width times Height divided by 10,000, rounded to two places, so 250 and 180 give 45,000
        /// / 10,000 = 4.5. It has no setter and raises no change event of its own.
        /// </summary>
        public double Area => Math.Round(Width * Height / 10_000, 2);
        /// <summary>
        /// Volume times Kpd, not rounded, so Volume 10 with the default Kpd 0.6 gives 6. Changing
        /// either input raises an event only under that input's name.
        /// </summary>
        public double DenseVolume => Volume * Kpd;

        private bool _hasLoader;

        public bool HasLoader
        {
            get => _hasLoader;
            set
            {
                _hasLoader = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Leaves every number at 0 except Kpd, which stays at 0.6, and leaves both strings empty.
        /// </summary>
        public StackMeasureModel()
        {

        }

        /// <summary>
        /// Values pass through the setters again, and since they are already rounded, rounding them
        /// a second time leaves them unchanged.
        /// </summary>
        public object Clone()
        {
            return new StackMeasureModel
            {
                WoodSort = WoodSort,
                WoodSpecies = WoodSpecies,
                Width = Width,
                Height = Height,
                Length = Length,
                Kpd = Kpd,
                Volume = Volume,
                HasLoader = HasLoader
            };
        }
    }
}
