using System.Windows.Controls;

namespace ForestEngine.Views;

/// <summary>
/// Interaction logic for ProgressView.xaml
/// </summary>
public partial class ProgressView : UserControl {
    public ProgressView() {
        // No DataContext is set here, so bindings use the inherited one.
        InitializeComponent();
    }
}
