/*
 * Code-behind for a further round-wood-on-vehicle area scheme user control. Its constructor builds
 * the content defined in its XAML.
 */
using System.Windows.Controls;

namespace ForestEngine.Views
{
    /// <summary>
    /// Interaction logic for RoundWoodOnVehicleAreaSchemeView_backup.xaml
    /// </summary>
    public partial class RoundWoodOnVehicleAreaSchemeView_backup : UserControl
    {
        public RoundWoodOnVehicleAreaSchemeView_backup()
        {
            InitializeComponent();
        }
    }
}
