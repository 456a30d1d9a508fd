/*
 * Code-behind for the main application window, a MahApps MetroWindow whose content is defined in
 * its XAML.
 */
using System.Windows;
using ForestEngine.ViewModels;
using ForestEngine.Views.Services;
using MahApps.Metro.Controls;
using PCLToolsCSharp;
using CymeRa.WpfTools;

namespace ForestEngine.Views;

/// <summary>
///		Interaction logic for MainView.xaml
/// </summary>
public partial class MainView : MetroWindow {
    public MainView() {
        InitializeComponent();
    }
}
