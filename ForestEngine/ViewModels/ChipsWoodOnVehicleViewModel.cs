/*
 * View model for the chips-wood-on-vehicle mode. It holds a projection bitmap, a loading flag and
 * a progress model for the view to bind to, plus the mode settings, three vertex lists and an
 * image output model for point-cloud data. The constructor fills every field except the bitmap and
 * the flag, so the lists, the output model and the progress model start non-null and empty. Each
 * property setter stores the value and then raises PropertyChanged with the property name as a
 * string literal, which must be kept in step if a property is renamed.
 */
namespace ForestEngine.ViewModels;
using Shared.Models.Settings.ChipsWoodOnVehicle;
using CymeRa.WpfTools;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

public class ChipsWoodOnVehicleViewModel : BaseViewModel
{
    #region Private Data Members

    #region Commands

    private CommandHandler _expandProjectionsCommand;

    #endregion Commands

    private BitmapImage _projectionsImage;
    private bool _loading;
    private ProgressViewModel _progressBar;
    private ChipsWoodOnVehicleSettingsModel _settings;

    // Переменные для хранения всех состояний облака точек
    private List<CymeRa.Math.Geometry.ColoredVector3> _initialVertices;
    private List<CymeRa.Math.Geometry.ColoredVector3> _filteredVertices;
    private List<CymeRa.Math.Geometry.ColoredVector3> _normalizedVertices;
    private CymeRa.PointCloud2Image.Models.Pc2ImageOutputModel _pc2ImageData;
    #endregion Private Data Members

    #region Public

    #region Commands

    /// <summary>
    /// Occurs when ExpandProjectionsCommand is executed.
    /// </summary>
    public CommandHandler ExpandProjectionsCommand
    {
        get
        {
            return _expandProjectionsCommand ?? (_expandProjectionsCommand = new CommandHandler(p =>
            {
                // The constructor always sets _pc2ImageData, so this test mainly turns on whether
                // an image has been produced in it.
                if (_pc2ImageData != null && _pc2ImageData.Image != null)
                {
                }
            }));
        }
    }

    #endregion Commands
    #region Properties

    public BitmapImage ProjectionsImage
    {
        get { return _projectionsImage; }
        set
        {
            _projectionsImage = value;
            OnPropertyChanged("ProjectionsImage");
        }
    }

    public bool Loading
    {
        get { return _loading; }
        set
        {
            _loading = value;
            OnPropertyChanged("Loading");
        }
    }

    public ProgressViewModel ProgressBar
    {
        get { return _progressBar; }
        set
        {
            _progressBar = value; OnPropertyChanged("ProgressBar");
        }
    }
    #endregion Properties
    #endregion Public

    #region Constructors

    public ChipsWoodOnVehicleViewModel()
    {
        // This copies the reference App holds at construction time; if App later assigns a
        // different object, this view model keeps the old one.
        _settings = App.ChipsWoodOnVehicleSettings;
        _initialVertices = new List<CymeRa.Math.Geometry.ColoredVector3>();
        _filteredVertices = new List<CymeRa.Math.Geometry.ColoredVector3>();
        _normalizedVertices = new List<CymeRa.Math.Geometry.ColoredVector3>();
        _pc2ImageData = new CymeRa.PointCloud2Image.Models.Pc2ImageOutputModel();
        _progressBar = new ProgressViewModel();
    }
    #endregion Constructors
}
