/*
 * Expanded area scheme window that shows a given RoundWoodOnVehicleAreaSchemeViewModel. The view
 * model becomes DataContext after the XAML content is built, so bindings resolve against it.
 */
using ForestEngine.ViewModels;
using CymeRa.WpfTools;

namespace ForestEngine.Views
{
    /// <summary>
    /// Interaction logic for RoundWoodOnVehicleExpandedAreaSchemeView.xaml
    /// </summary>
    public partial class RoundWoodOnVehicleExpandedAreaSchemeView
    {
        public RoundWoodOnVehicleExpandedAreaSchemeView(RoundWoodOnVehicleAreaSchemeViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
