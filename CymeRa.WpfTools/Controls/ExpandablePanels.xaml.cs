/*
 * Arranges the objects in PanelItems as ExpandablePanel children of RootGrid, in a Rows by Columns
 * grid filled row by row. At most one panel can be expanded to cover the whole grid, and one can
 * be selected and drawn with a highlighted border. Changes to either collection, Rows, Columns or
 * ExpandedIndex throw away all children and rebuild them through RebuildLayout. Changes to
 * SelectedIndex, SelectedBorderBrush or SelectedBorderThickness only restyle the existing children
 * and refresh SelectedPanelTitle. A panel's toggle command first selects the panel and then flips
 * ExpandedIndex, which causes a new rebuild.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CymeRa.WpfTools.Controls;

public partial class ExpandablePanels : UserControl
{
    /// <summary>
    /// Frozen gray brush that is shared by every instance. Unselected panels use it at thickness 1.
    /// </summary>
    private static readonly SolidColorBrush DefaultChromeBrush = CreateDefaultChromeBrush();

    /// <summary>
    ///     Identifies the Rows dependency property.
    /// </summary>
    public static readonly DependencyProperty RowsProperty =
        DependencyProperty.Register(nameof(Rows), typeof(int), typeof(ExpandablePanels),
            new PropertyMetadata(1, OnLayoutPropertyChanged));

    /// <summary>
    ///     Identifies the Columns dependency property.
    /// </summary>
    public static readonly DependencyProperty ColumnsProperty =
        DependencyProperty.Register(nameof(Columns), typeof(int), typeof(ExpandablePanels),
            new PropertyMetadata(1, OnLayoutPropertyChanged));

    /// <summary>
    ///     Identifies the ExpandedIndex dependency property.
    /// </summary>
    public static readonly DependencyProperty ExpandedIndexProperty =
        DependencyProperty.Register(nameof(ExpandedIndex), typeof(int), typeof(ExpandablePanels),
            new PropertyMetadata(-1, OnLayoutPropertyChanged));

    /// <summary>
    ///     Identifies the SelectedIndex dependency property.
    /// </summary>
    public static readonly DependencyProperty SelectedIndexProperty =
        DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(ExpandablePanels),
            new PropertyMetadata(-1, OnSelectedIndexOrChromeChanged));

    /// <summary>
    ///     Identifies the SelectedBorderBrush dependency property.
    /// </summary>
    public static readonly DependencyProperty SelectedBorderBrushProperty =
        DependencyProperty.Register(nameof(SelectedBorderBrush), typeof(Brush), typeof(ExpandablePanels),
            new PropertyMetadata(CreateDefaultSelectedBrush(), OnSelectedIndexOrChromeChanged, CoerceSelectedBorderBrush));

    /// <summary>
    ///     Identifies the SelectedBorderThickness dependency property.
    /// </summary>
    public static readonly DependencyProperty SelectedBorderThicknessProperty =
        DependencyProperty.Register(nameof(SelectedBorderThickness), typeof(double), typeof(ExpandablePanels),
            new PropertyMetadata(3.0, OnSelectedIndexOrChromeChanged));

    /// <summary>
    /// Only this control holds the key, so it alone can write SelectedPanelTitle. Outside code can
    /// only read the value.
    /// </summary>
    private static readonly DependencyPropertyKey SelectedPanelTitlePropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(SelectedPanelTitle), typeof(string), typeof(ExpandablePanels),
            new PropertyMetadata(string.Empty));

    /// <summary>
    ///     Identifies the SelectedPanelTitle dependency property (read-only).
    /// </summary>
    public static readonly DependencyProperty SelectedPanelTitleProperty = SelectedPanelTitlePropertyKey.DependencyProperty;

    /// <summary>
    /// The constructor does not build a layout itself. The grid stays empty until a collection or
    /// layout property changes for the first time.
    /// </summary>
    public ExpandablePanels()
    {
        // This must run before the handlers below, because RebuildLayout uses RootGrid from the
        // markup.
        InitializeComponent();
        // Both collections share one handler, so adding a title rebuilds the grid just as adding
        // an item does. Items and titles are paired by index.
        PanelItems.CollectionChanged += OnPanelItemsCollectionChanged;
        PanelTitles.CollectionChanged += OnPanelItemsCollectionChanged;
    }

    /// <summary>
    /// Each add, remove or replace triggers a full rebuild. Adding n items one at a time rebuilds n
    /// times.
    /// </summary>
    public ObservableCollection<object> PanelItems { get; } = [];

    /// <summary>
    /// Titles are matched to items by position. If this list is shorter than PanelItems, the
    /// remaining panels get empty titles.
    /// </summary>
    public ObservableCollection<string> PanelTitles { get; } = [];

    /// <summary>
    /// The stored value can be zero or negative, but RebuildLayout and ApplySelectionChrome treat
    /// anything below 1 as 1.
    /// </summary>
    public int Rows
    {
        get => (int)GetValue(RowsProperty);
        set => SetValue(RowsProperty, value);
    }

    /// <summary>
    /// Clamped to at least 1 in the same way as Rows. It is also the divisor for grid placement.
    /// </summary>
    public int Columns
    {
        get => (int)GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    /// <summary>
    /// -1 means no panel is expanded, and any other negative value also gives the normal grid. A
    /// value at or above the number of shown panels is reset to -1 during a rebuild.
    /// </summary>
    public int ExpandedIndex
    {
        get => (int)GetValue(ExpandedIndexProperty);
        set => SetValue(ExpandedIndexProperty, value);
    }

    /// <summary>
    ///     Zero-based index of the panel selected by clicking on its title bar (or body).
    /// </summary>
    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    /// <summary>
    ///     Border brush used for the selected panel.
    /// </summary>
    public Brush? SelectedBorderBrush
    {
        get => (Brush?)GetValue(SelectedBorderBrushProperty);
        set => SetValue(SelectedBorderBrushProperty, value);
    }

    /// <summary>
    ///     Border thickness (device-independent pixels) for the selected panel.
    /// </summary>
    public double SelectedBorderThickness
    {
        get => (double)GetValue(SelectedBorderThicknessProperty);
        set => SetValue(SelectedBorderThicknessProperty, value);
    }

    /// <summary>
    ///     Title text for the current <see cref="SelectedIndex"/>, or an empty string when no panel is selected.
    /// </summary>
    public string SelectedPanelTitle => (string)GetValue(SelectedPanelTitleProperty);

    /// <summary>
    /// Each call returns a new frozen blue brush. It serves both as the metadata default and as the
    /// coercion fallback.
    /// </summary>
    private static SolidColorBrush CreateDefaultSelectedBrush()
    {
        var brush = new SolidColorBrush(Color.FromRgb(0, 120, 215));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Assigning null yields a new default blue brush, so the effective value is never null.
    /// </summary>
    private static object? CoerceSelectedBorderBrush(DependencyObject d, object? baseValue)
    {
        return baseValue ?? CreateDefaultSelectedBrush();
    }

    /// <summary>
    /// Shared by Rows, Columns and ExpandedIndex. Any change to them recreates all panels.
    /// </summary>
    private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ExpandablePanels control)
        {
            control.RebuildLayout();
        }
    }

    /// <summary>
    /// Shared by SelectedIndex and the two border properties. It restyles panels in place, so their
    /// hosted content is not detached and re-added as it would be in a rebuild.
    /// </summary>
    private static void OnSelectedIndexOrChromeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ExpandablePanels control)
        {
            control.ApplySelectionChrome();
            control.UpdateSelectedPanelTitle();
        }
    }

    private void UpdateSelectedPanelTitle()
    {
        // Checked against PanelTitles rather than PanelItems, so -1, or an index past the last
        // title, gives an empty string.
        if (SelectedIndex < 0 || SelectedIndex >= PanelTitles.Count)
        {
            SetValue(SelectedPanelTitlePropertyKey, string.Empty);
            return;
        }

        // A null entry in PanelTitles is exposed as an empty string.
        SetValue(SelectedPanelTitlePropertyKey, PanelTitles[SelectedIndex] ?? string.Empty);
    }

    private void OnPanelItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        RebuildLayout();
    }

    private void RebuildLayout()
    {
        // Clearing Children removes every previous panel, so none of them survive a rebuild.
        RootGrid.Children.Clear();
        RootGrid.RowDefinitions.Clear();
        RootGrid.ColumnDefinitions.Clear();

        // Clamping avoids an empty grid definition and division by zero in the placement below.
        var rows = Math.Max(1, Rows);
        var columns = Math.Max(1, Columns);

        for (var i = 0; i < rows; i++)
        {
            RootGrid.RowDefinitions.Add(new RowDefinition());
        }

        for (var i = 0; i < columns; i++)
        {
            RootGrid.ColumnDefinitions.Add(new ColumnDefinition());
        }

        // One toggle command per rebuild, shared by all panels in it. Toggling the expanded index
        // collapses it, and toggling any other index expands that one: with ExpandedIndex 2,
        // toggling 2 gives -1 and toggling 0 gives 0.
        var toggleCommand = new PanelRelayCommand(param =>
        {
            if (param is int toggledIndex)
            {
                ExpandedIndex = ExpandedIndex == toggledIndex ? -1 : toggledIndex;
            }
        });

        // Items that do not fit the grid get no panel. A 2 by 2 grid with 6 items shows 4 panels,
        // and with 3 items it shows 3.
        var itemCount = Math.Min(rows * columns, PanelItems.Count);
        // For example, if items drop to 3 while ExpandedIndex is 3, it is reset to -1 instead of
        // building with an index that has no panel.
        if (ExpandedIndex >= itemCount)
        {
            // Changing ExpandedIndex already rebuilds the layout through its property callback.
            ExpandedIndex = -1;
            return;
        }

        for (var i = 0; i < itemCount; i++)
        {
            // A per-iteration copy, so each lambda captures its own index.
            var currentIndex = i;
            var panel = new ExpandablePanel
            {
                Title = ResolvePanelTitle(currentIndex),
                PanelContent = PanelItems[currentIndex],
                ToggleCommand = new PanelRelayCommand(_ =>
                {
                    // Selection is set before the toggle, so the selection chrome and title update
                    // first. The toggle then changes ExpandedIndex, which rebuilds the grid.
                    SelectedIndex = currentIndex;
                    toggleCommand.Execute(currentIndex);
                }),
                IsExpanded = ExpandedIndex == currentIndex
            };

            // New panels need their chrome set here, because the panels styled by
            // ApplySelectionChrome were just discarded.
            ApplyChromeToPanel(panel, currentIndex);

            // handledEventsToo lets a click select the panel even when hosted content, such as a
            // button or text box, has already handled the mouse event.
            panel.AddHandler(UIElement.MouseLeftButtonDownEvent,
                new MouseButtonEventHandler((_, _) => SelectedIndex = currentIndex),
                handledEventsToo: true);

            // In expanded mode every panel stays in the grid spanning all cells, but only the
            // expanded one is visible; the rest are collapsed.
            if (ExpandedIndex >= 0)
            {
                panel.Visibility = ExpandedIndex == currentIndex ? Visibility.Visible : Visibility.Collapsed;
                Grid.SetRow(panel, 0);
                Grid.SetColumn(panel, 0);
                Grid.SetRowSpan(panel, rows);
                Grid.SetColumnSpan(panel, columns);
            }
            else
            {
                panel.Visibility = Visibility.Visible;
                // Row-major placement. With 3 columns, item 5 goes to row 1, column 2.
                Grid.SetRow(panel, i / columns);
                Grid.SetColumn(panel, i % columns);
                Grid.SetRowSpan(panel, 1);
                Grid.SetColumnSpan(panel, 1);
            }

            RootGrid.Children.Add(panel);
        }

        // Refreshed here because a rebuild can come from a change to PanelTitles.
        UpdateSelectedPanelTitle();
    }

    /// <summary>
    /// Matches children to indexes by their order in RootGrid.Children, which follows the order
    /// RebuildLayout added them. Children that are not panels are skipped without using up an
    /// index.
    /// </summary>
    private void ApplySelectionChrome()
    {
        var rows = Math.Max(1, Rows);
        var columns = Math.Max(1, Columns);
        var itemCount = Math.Min(rows * columns, PanelItems.Count);

        var panelIndex = 0;
        foreach (var child in RootGrid.Children)
        {
            if (child is not ExpandablePanel panel || panelIndex >= itemCount)
            {
                continue;
            }

            ApplyChromeToPanel(panel, panelIndex);
            panelIndex++;
        }
    }

    private void ApplyChromeToPanel(ExpandablePanel panel, int index)
    {
        // Only the panel whose index equals SelectedIndex is highlighted. Every other panel gets
        // the gray brush at thickness 1.
        var isSelected = SelectedIndex == index;
        panel.ChromeBorderBrush = isSelected ? SelectedBorderBrush : DefaultChromeBrush;
        panel.ChromeBorderThickness = isSelected
            ? new Thickness(SelectedBorderThickness)
            : new Thickness(1);
    }

    private static SolidColorBrush CreateDefaultChromeBrush()
    {
        var brush = new SolidColorBrush(Color.FromRgb(208, 208, 208));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// An index past the end of the titles gives an empty string. A null entry is passed through
    /// unchanged.
    /// </summary>
    private string ResolvePanelTitle(int index)
    {
        return index < PanelTitles.Count ? PanelTitles[index] : string.Empty;
    }

    /// <summary>
    /// Minimal ICommand that wraps delegates. Without a canExecute delegate, CanExecute is always
    /// true.
    /// </summary>
    private sealed class PanelRelayCommand(Action<object?> execute, Func<object?, bool>? canExecute = null) : ICommand
    {
        /// <summary>
        /// A null action fails here, when the command is constructed, rather than later when it
        /// runs.
        /// </summary>
        private readonly Action<object?> _execute = execute ?? throw new ArgumentNullException(nameof(execute));

        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested makes WPF re-query CanExecute after input
        /// events.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter)
        {
            return canExecute?.Invoke(parameter) ?? true;
        }

        public void Execute(object? parameter)
        {
            _execute(parameter);
        }
    }

    /// <summary>
    /// Modern panel surface used by <see cref="ExpandablePanels"/>.
    /// </summary>
    [System.Windows.Markup.ContentPropertyAttribute("PanelContent")]
    public class ExpandablePanel : Control
    {
        /// <summary>
        /// Sets the default style key to this type, so the panel's appearance comes from a style
        /// keyed by ExpandablePanel.
        /// </summary>
        static ExpandablePanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExpandablePanel), new FrameworkPropertyMetadata(typeof(ExpandablePanel)));
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(ExpandablePanel),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Hosted content shown inside the panel.
        /// </summary>
        public static readonly DependencyProperty PanelContentProperty =
            DependencyProperty.Register(nameof(PanelContent), typeof(object), typeof(ExpandablePanel));

        /// <summary>
        /// Command executed when the panel is toggled.
        /// </summary>
        public static readonly DependencyProperty ToggleCommandProperty =
            DependencyProperty.Register(nameof(ToggleCommand), typeof(ICommand), typeof(ExpandablePanel));

        /// <summary>
        /// Indicates whether the panel is currently expanded.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(ExpandablePanel),
                new PropertyMetadata(false));

        /// <summary>
        /// Border brush drawn around the shell (grid cell or expanded overlay).
        /// </summary>
        public static readonly DependencyProperty ChromeBorderBrushProperty =
            DependencyProperty.Register(nameof(ChromeBorderBrush), typeof(Brush), typeof(ExpandablePanel));

        /// <summary>
        /// Border thickness around the shell.
        /// </summary>
        public static readonly DependencyProperty ChromeBorderThicknessProperty =
            DependencyProperty.Register(nameof(ChromeBorderThickness), typeof(Thickness), typeof(ExpandablePanel),
                new PropertyMetadata(new Thickness(1)));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Content hosted inside the expandable panel.
        /// </summary>
        public object? PanelContent
        {
            get => GetValue(PanelContentProperty);
            set => SetValue(PanelContentProperty, value);
        }

        /// <summary>
        /// Command invoked when the panel is clicked to expand or collapse.
        /// </summary>
        public ICommand? ToggleCommand
        {
            get => (ICommand?)GetValue(ToggleCommandProperty);
            set => SetValue(ToggleCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the panel is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Border brush for selection or default chrome.
        /// </summary>
        public Brush? ChromeBorderBrush
        {
            get => (Brush?)GetValue(ChromeBorderBrushProperty);
            set => SetValue(ChromeBorderBrushProperty, value);
        }

        /// <summary>
        /// Border thickness for selection or default chrome.
        /// </summary>
        public Thickness ChromeBorderThickness
        {
            get => (Thickness)GetValue(ChromeBorderThicknessProperty);
            set => SetValue(ChromeBorderThicknessProperty, value);
        }
    }
}
