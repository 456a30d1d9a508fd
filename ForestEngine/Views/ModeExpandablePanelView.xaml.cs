/*
 * A mode panel control that exposes Title and Command as dependency properties, so parent XAML can
 * bind them. A Title change is pushed into the panel's ModeExpandablePanelViewModel when that is
 * its DataContext. Command is only stored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ForestEngine.ViewModels;
using CymeRa.WpfTools;

namespace ForestEngine.Views {
	/// <summary>
	/// Interaction logic for ModeExpandablePanelView.xaml
	/// </summary>
	public partial class ModeExpandablePanelView : UserControl {
		/// <summary>
		/// The default title is an empty string, and AffectsRender asks for a new render on each
		/// change.
		/// </summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
			nameof(Title),
			typeof(string),
			typeof(ModeExpandablePanelView),
			new FrameworkPropertyMetadata(string.Empty,
				FrameworkPropertyMetadataOptions.AffectsRender,
				TitlePropertyChanged));

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
			nameof(Command), typeof(ICommand), typeof(ModeExpandablePanelView));

		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

		public ModeExpandablePanelView() {
			InitializeComponent();
		}

		private static void TitlePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
			if (source is not ModeExpandablePanelView expandablePanel) {
				return;
			}



			var title = (string)e.NewValue;

			// If DataContext is unset or of another type, the new title is not passed on. Setting
			// DataContext later does not copy it here.
			if (expandablePanel.DataContext is ModeExpandablePanelViewModel viewModel) {
				viewModel.Title = title;
			}
		}
	}
}
