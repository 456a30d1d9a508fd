/*
 * Code-behind for the main MahApps window; it only loads its markup through InitializeComponent.
 */
using MahApps.Metro.Controls;

namespace ForestEngine.Settings.Views
{
    public partial class MainView : MetroWindow
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
