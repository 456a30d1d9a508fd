/*
 * Code-behind for the stack splitter user control; it only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ForestEngine.Settings.Views
{
    public partial class RoundWoodOnVehicleStackSplitterView : UserControl 
    {
        public RoundWoodOnVehicleStackSplitterView()
        {
            InitializeComponent();
        }
    }
}
