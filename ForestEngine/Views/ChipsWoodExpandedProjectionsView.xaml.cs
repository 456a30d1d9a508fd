/*
 * Code-behind for the expanded chips-wood projections window. Its constructor takes point-cloud
 * image output and a processing result, and builds the content defined in the XAML.
 */
using CymeRa.PointCloud2Image.Models;
using CymeRa.WpfTools;

namespace ForestEngine.Views
{
    /// <summary>
    /// Interaction logic for ChipsWoodExpandedProjectionsView.xaml
    /// </summary>
    public partial class ChipsWoodExpandedProjectionsView
    {
        public ChipsWoodExpandedProjectionsView(Pc2ImageOutputModel pc2ImageData, 
            Shared.Models.RoundWoodOnVehicle.ResultModel processResult)
        {
            InitializeComponent();
        }
    }
}
