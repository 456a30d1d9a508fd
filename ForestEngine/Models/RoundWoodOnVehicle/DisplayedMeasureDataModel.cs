/*
 * One editable row of wood measurements for a bound view. Each setter stores its value and raises
 * PropertyChanged, also for any computed property that reads the changed field, so bindings
 * refresh Area and DenseVolume without those properties having setters. Width, Height, Length and
 * Kpd are rounded to two decimals on assignment, and Volume is stored as given.
 */
using System.ComponentModel;

using CymeRa.WpfTools.Controls;

namespace ForestEngine.Models.RoundWoodOnVehicle;

public class DisplayedMeasureDataModel: INotifyPropertyChanged, ICloneable
{
    #region Private fields
    private string _woodSort;
    private string _woodSpecies;
    private double _width;
    private double _height;
    private double _length;
    private double _volume;
    private double _kpd;
    #endregion
    #region Dependency properties

    public event PropertyChangedEventHandler? PropertyChanged;

    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public string WoodSort
    {
        get => _woodSort;
        set
        {
            _woodSort = value;
            OnPropertyChanged(nameof(WoodSort));
        }
    }

    public string WoodSpecies
    {
        get => _woodSpecies;
        set
        {
            _woodSpecies = value;
            OnPropertyChanged(nameof(WoodSpecies));
        }
    }

    [GridDecimalDigits(2)]
    public double Width
    {
        get => _width;
        set
        {
            // Rounds the value to two decimals, so 12.3456 is stored as 12.35. Area is then
            // computed from the rounded values.
            _width = Math.Round(value, 2);
            OnPropertyChanged(nameof(Width));
            // Area has no setter, so this notification is the only way a bound view learns that it
            // changed.
            OnPropertyChanged(nameof(Area));
        }
    }

    [GridDecimalDigits(2)]
    public double Height
    {
        get => _height;
        set
        {
            _height = Math.Round(value, 2);
            OnPropertyChanged(nameof(Height));
            OnPropertyChanged(nameof(Area));
        }
    }

    [GridDecimalDigits(2)]
    public double Area => Math.Round(Width * Height / 10000d, 2);

    [GridDecimalDigits(2)]
    public double Length
    {
        get => _length;
        set
        {
            _length = Math.Round(value, 2);
            OnPropertyChanged(nameof(Length));
        }
    }

    [GridDecimalDigits(3)]
    public double Volume
    {
        get => _volume;
        set
        {
            // Unlike the other numeric setters, this one stores the value without rounding.
            _volume = value;
            OnPropertyChanged(nameof(Volume));
            OnPropertyChanged(nameof(DenseVolume));
        }
    }

    [GridDecimalDigits(2)]
    public double Kpd
    {
        get => _kpd;
        set
        {
            _kpd = Math.Round(value, 2);
            OnPropertyChanged(nameof(Kpd));
            OnPropertyChanged(nameof(DenseVolume));
        }
    }

    [GridDecimalDigits(3)]
    public double DenseVolume => Volume*Kpd;
    #endregion

    /// <summary>
    /// The copy is made through the setters. Each one raises PropertyChanged on the new object,
    /// which has no subscribers yet. The values are already rounded, so rounding them again leaves
    /// them unchanged.
    /// </summary>
    public object Clone()
    {
        return new DisplayedMeasureDataModel
        {
            WoodSort = WoodSort,
            WoodSpecies = WoodSpecies,
            Width = Width,
            Height = Height,
            Length = Length,
            Volume = Volume,
            Kpd = Kpd
        };
    }
}
