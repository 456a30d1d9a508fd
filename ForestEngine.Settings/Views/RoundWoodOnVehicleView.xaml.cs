/*
 * Code-behind for the round wood section user control; it only loads its markup.
 */
using System.Windows.Controls;

namespace ForestEngine.Settings.Views
{
    public partial class RoundWoodOnVehicleView : UserControl
    {
        public RoundWoodOnVehicleView()
        {
            InitializeComponent();
        }
    }
}
