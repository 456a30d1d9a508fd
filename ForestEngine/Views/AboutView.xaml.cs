using MahApps.Metro.Controls;

namespace ForestEngine.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : MetroWindow
    {
        public AboutView()
        {
            // Builds the window from AboutView.xaml before it is shown.
            InitializeComponent();
        }
    }
}
