/*
 * Code-behind for the chips section user control; it only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ForestEngine.Settings.Views
{
    public partial class ChipsWoodOnVehicleView : UserControl
    {
        public ChipsWoodOnVehicleView()
        {
            InitializeComponent();
        }
    }
}
