/*
 * Pairs a stack measurement report view model with a scheme bitmap so a view can bind to both.
 * Each setter stores the new value and raises PropertyChanged with that property's name, with no
 * equality check.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using ForestEngine.ViewModels;

namespace ForestEngine.Models.RoundWoodOnVehicle;

public class StackSchemeModel: INotifyPropertyChanged
{
    #region Private fields

    private RoundWoodOnVehicleStackMeasurementReportViewModel _stackMeasurementReportView;
    private BitmapImage _schemeImage;
    #endregion

    #region Dependency properties

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the caller's name when the argument is omitted. The setters below
    /// pass nameof explicitly instead.
    /// </summary>
    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public RoundWoodOnVehicleStackMeasurementReportViewModel StackMeasurementReportView
    {
        get => _stackMeasurementReportView;
        set
        {
            _stackMeasurementReportView = value;
            OnPropertyChanged(nameof(StackMeasurementReportView));
        }
    }
    public BitmapImage SchemeImage
    {
        get => _schemeImage;
        set
        {
            _schemeImage = value;
            OnPropertyChanged(nameof(SchemeImage));
        }
    }
    #endregion

}
