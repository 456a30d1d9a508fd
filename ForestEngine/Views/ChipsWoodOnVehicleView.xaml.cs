/*
 * Code-behind for the chips-wood-on-vehicle user control. It builds the XAML-defined content, and
 * binding relies on whatever DataContext it is given.
 */
using System.Windows.Controls;
using ForestEngine.ViewModels;
using ForestEngine.Views.Services;
using CymeRa.WpfTools;

namespace ForestEngine.Views
{
    /// <summary>
    /// Interaction logic for ChipsWoodOnVehicleView.xaml
    /// </summary>
    public partial class ChipsWoodOnVehicleView : UserControl
    {
        public ChipsWoodOnVehicleView()
        {
            InitializeComponent();
        }
    }
}
