/*
 * Code-behind for the pre-processing user control; it only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ForestEngine.Settings.Views
{
    public partial class PreProcessingView : UserControl
    {
        public PreProcessingView()
        {
            InitializeComponent();
        }
    }
}
