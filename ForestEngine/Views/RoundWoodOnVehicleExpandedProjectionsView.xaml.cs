/*
 * Expanded projections window bound to a RoundWoodOnVehicleProjectionsViewModel it receives. The
 * caller's editMode flag is written onto that view model itself, so the setting stays after this
 * window closes.
 */
using ForestEngine.ViewModels;
using CymeRa.WpfTools;

namespace ForestEngine.Views
{
    /// <summary>
    /// Interaction logic for RoundWoodOnVehicleExpandedProjectionsView.xaml
    /// </summary>
    public partial class RoundWoodOnVehicleExpandedProjectionsView
    {
        public RoundWoodOnVehicleExpandedProjectionsView(RoundWoodOnVehicleProjectionsViewModel viewModel, bool editMode)
        {
            InitializeComponent();
            DataContext = viewModel;
            // A null view model leaves DataContext null and skips setting EditMode.
            if (viewModel != null)
            {
                viewModel.EditMode = editMode;
            }
        }
    }
}
