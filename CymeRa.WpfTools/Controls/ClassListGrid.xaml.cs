/*
 * Renders any enumerable as a WPF Grid table. It has one header row taken from Headers, then one
 * row per item, with each column bound to the item's properties in the order TypeDescriptor
 * returns them. Any change to Source, Headers, GridBorderThickness or GridBorderBrush, or a
 * CollectionChanged event from an observable source, clears every cell and rebuilds the whole
 * table through RebuildTable. Each data cell is a Border tagged with its zero-based item index.
 * Clicking one sets SelectedRowIndex, which repaints row backgrounds through
 * UpdateSelectionVisuals, and then runs the single-click or double-click command with that index.
 * The observable source is kept in one field, detached on Unloaded and reattached on Loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CymeRa.WpfTools.Controls
{
    /// <summary>
    /// Lightweight Grid-based table control for rendering collections of simple objects.
    /// </summary>
    public partial class ClassListGrid : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Setting this detaches from the old collection, attaches to the new one if it raises
        /// CollectionChanged, and rebuilds the table. Null leaves an empty grid.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(IEnumerable), typeof(ClassListGrid),
                new PropertyMetadata(null, OnSourceChanged));

        /// <summary>
        /// The header count, not the item's property count, decides how many columns are built. A
        /// null or empty list leaves the grid empty.
        /// </summary>
        public static readonly DependencyProperty HeadersProperty =
            DependencyProperty.Register(nameof(Headers), typeof(IList<string>), typeof(ClassListGrid),
                new PropertyMetadata(null, OnHeadersChanged));

        /// <summary>
        /// No change callback: a new header brush shows only after the next rebuild.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register(nameof(HeaderBackground), typeof(Brush), typeof(ClassListGrid),
                new PropertyMetadata(Brushes.LightGray));

        /// <summary>
        /// Read both when cells are built and when selection is repainted, so a new value appears
        /// on the next rebuild or selection change.
        /// </summary>
        public static readonly DependencyProperty EvenRowBackgroundProperty =
            DependencyProperty.Register(nameof(EvenRowBackground), typeof(Brush), typeof(ClassListGrid),
                new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty OddRowBackgroundProperty =
            DependencyProperty.Register(nameof(OddRowBackground), typeof(Brush), typeof(ClassListGrid),
                new PropertyMetadata(Brushes.WhiteSmoke));

        /// <summary>
        /// The default brush is created once in the metadata and shared as the default by every
        /// instance of the control.
        /// </summary>
        public static readonly DependencyProperty SelectedRowBackgroundProperty =
            DependencyProperty.Register(nameof(SelectedRowBackground), typeof(Brush), typeof(ClassListGrid),
                new PropertyMetadata(new SolidColorBrush(Color.FromRgb(180, 213, 255))));

        /// <summary>
        /// The default draws only right and bottom lines per cell. The left edge is applied to the
        /// first column only, and the top edge to the header row only, so neighbouring cells never
        /// draw a doubled line.
        /// </summary>
        public static readonly DependencyProperty GridBorderThicknessProperty =
            DependencyProperty.Register(nameof(GridBorderThickness), typeof(Thickness), typeof(ClassListGrid),
                new PropertyMetadata(new Thickness(0, 0, 1, 1), OnGridBorderThicknessChanged));

        public static readonly DependencyProperty GridBorderBrushProperty =
            DependencyProperty.Register(nameof(GridBorderBrush), typeof(Brush), typeof(ClassListGrid),
                new PropertyMetadata(Brushes.Gray, OnGridBorderBrushChanged));

        /// <summary>
        /// Executed on a single left click with the clicked item's zero-based index, boxed as an
        /// int, as the parameter.
        /// </summary>
        public static readonly DependencyProperty RowMouseDownCommandProperty =
            DependencyProperty.Register(nameof(RowMouseDownCommand), typeof(ICommand), typeof(ClassListGrid),
                new PropertyMetadata(null));

        public static readonly DependencyProperty RowMouseDoubleClickCommandProperty =
            DependencyProperty.Register(nameof(RowMouseDoubleClickCommand), typeof(ICommand), typeof(ClassListGrid),
                new PropertyMetadata(null));

        /// <summary>
        /// -1 means no row is selected. Binds two-way by default, so clicks flow back to a bound
        /// view model.
        /// </summary>
        public static readonly DependencyProperty SelectedRowIndexProperty =
            DependencyProperty.Register(nameof(SelectedRowIndex), typeof(int), typeof(ClassListGrid),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedRowIndexChanged));

        #endregion

        #region Fields

        /// <summary>
        /// The collection this control is currently subscribed to, or null. Loaded checks it to
        /// avoid subscribing a second time.
        /// </summary>
        private INotifyCollectionChanged? _sourceCollectionChanged;

        #endregion

        #region Constructor

        public ClassListGrid()
        {
            InitializeComponent();

            // While subscribed, the source's event holds a reference to this control, so unloading
            // detaches it.
            Unloaded += (_, _) => UnsubscribeFromSource(null);
            Loaded += (_, _) =>
            {
                // Loaded can fire again after Unloaded. Reattach only when nothing is attached and
                // the source is observable, then rebuild to pick up changes made while detached.
                if (_sourceCollectionChanged != null || Source is not INotifyCollectionChanged) return;
                SubscribeToSource(Source);
                RebuildTable();
            };
        }

        #endregion

        #region Properties

        public IEnumerable? Source
        {
            get => (IEnumerable?)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public IList<string>? Headers
        {
            get => (IList<string>?)GetValue(HeadersProperty);
            set => SetValue(HeadersProperty, value);
        }

        public Brush? HeaderBackground
        {
            get => (Brush?)GetValue(HeaderBackgroundProperty);
            set => SetValue(HeaderBackgroundProperty, value);
        }

        public Brush? EvenRowBackground
        {
            get => (Brush?)GetValue(EvenRowBackgroundProperty);
            set => SetValue(EvenRowBackgroundProperty, value);
        }

        public Brush? OddRowBackground
        {
            get => (Brush?)GetValue(OddRowBackgroundProperty);
            set => SetValue(OddRowBackgroundProperty, value);
        }

        public Brush? SelectedRowBackground
        {
            get => (Brush?)GetValue(SelectedRowBackgroundProperty);
            set => SetValue(SelectedRowBackgroundProperty, value);
        }

        public Thickness GridBorderThickness
        {
            get => (Thickness)GetValue(GridBorderThicknessProperty);
            set => SetValue(GridBorderThicknessProperty, value);
        }

        public Brush? GridBorderBrush
        {
            get => (Brush?)GetValue(GridBorderBrushProperty);
            set => SetValue(GridBorderBrushProperty, value);
        }

        /// <summary>
        /// Hidden from designers and IntelliSense and only forwards to the base. Cell lines come
        /// from GridBorderThickness and GridBorderBrush instead.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public new Thickness BorderThickness
        {
            get => base.BorderThickness;
            set => base.BorderThickness = value;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public new Brush? BorderBrush
        {
            get => base.BorderBrush;
            set => base.BorderBrush = value;
        }

        public ICommand? RowMouseDownCommand
        {
            get => (ICommand?)GetValue(RowMouseDownCommandProperty);
            set => SetValue(RowMouseDownCommandProperty, value);
        }

        public int SelectedRowIndex
        {
            get => (int)GetValue(SelectedRowIndexProperty);
            set => SetValue(SelectedRowIndexProperty, value);
        }

        public ICommand? RowMouseDoubleClickCommand
        {
            get => (ICommand?)GetValue(RowMouseDoubleClickCommandProperty);
            set => SetValue(RowMouseDoubleClickCommandProperty, value);
        }

        #endregion

        #region Dependency Property Callbacks

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassListGrid control)
            {
                // Order matters: the old handler is removed before the field is overwritten with
                // the new collection, then the table is rebuilt from the new value.
                control.UnsubscribeFromSource(e.OldValue);
                control.SubscribeToSource(e.NewValue);
                control.RebuildTable();
            }
        }

        /// <summary>
        /// Works from the stored field rather than the argument, so Unloaded can pass null and
        /// still detach.
        /// </summary>
        private void UnsubscribeFromSource(object? source)
        {
            if (_sourceCollectionChanged != null)
            {
                _sourceCollectionChanged.CollectionChanged -= OnSourceCollectionChanged;
                _sourceCollectionChanged = null;
            }
        }

        private void SubscribeToSource(object? source)
        {
            // Plain lists and arrays are displayed but not tracked; edits to them appear only
            // after another rebuild trigger.
            if (source is INotifyCollectionChanged incc)
            {
                _sourceCollectionChanged = incc;
                incc.CollectionChanged += OnSourceCollectionChanged;
            }
        }

        private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Every change kind, even a single add, rebuilds all headers and cells, so the cost
            // grows with items times columns.
            RebuildTable();
        }

        private static void OnHeadersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassListGrid control)
            {
                control.RebuildTable();
            }
        }

        private static void OnGridBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassListGrid control)
            {
                control.RebuildTable();
            }
        }

        private static void OnGridBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassListGrid control)
            {
                control.RebuildTable();
            }
        }

        private static void OnSelectedRowIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassListGrid control)
            {
                // A selection change only recolours existing cells; it never rebuilds them.
                control.UpdateSelectionVisuals();
            }
        }

        #endregion

        #region Table Building

        private void RebuildTable()
        {
            // Clearing first means each early return below leaves an empty grid rather than stale
            // cells.
            PART_TableGrid.Children.Clear();
            PART_TableGrid.RowDefinitions.Clear();
            PART_TableGrid.ColumnDefinitions.Clear();

            var headers = Headers;
            var source = Source;

            if (headers == null || headers.Count == 0 || source == null)
            {
                return;
            }

            // Columns are matched to properties by position. With 3 headers and 5 properties, only
            // the first 3 properties show; with 4 headers and 2 properties, columns 2 and 3 get
            // empty cells.
            int columnCount = headers.Count;

            // Materialize items
            var items = new List<object>();
            // Copied into a list so the source is enumerated once and the row count is known
            // before building.
            foreach (var item in source)
            {
                items.Add(item);
            }

            if (items.Count == 0)
            {
                // SetCurrentValue changes the value without replacing a binding on
                // SelectedRowIndex.
                SetCurrentValue(SelectedRowIndexProperty, -1);
                return;
            }

            // Get visible properties from the first item
            var properties = GetDisplayProperties(items[0].GetType());

            // Properties come from the first item's runtime type only. Later items are bound by
            // the same property names, and a name an item lacks gives a blank cell rather than an
            // exception.
            if (properties.Count == 0)
            {
                return;
            }

            // Build columns
            for (int c = 0; c < columnCount; c++)
            {
                PART_TableGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            // Row 0 = header, then one row per data item
            PART_TableGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The grid gets items.Count + 1 rows: row 0 holds the headers, and item r sits in grid
            // row r + 1.
            for (int r = 0; r < items.Count; r++)
            {
                PART_TableGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // Header cells
            for (int c = 0; c < columnCount; c++)
            {
                var headerCell = CreateHeaderCell(headers[c], c);
                Grid.SetRow(headerCell, 0);
                Grid.SetColumn(headerCell, c);
                PART_TableGrid.Children.Add(headerCell);
            }

            // Data cells
            for (int r = 0; r < items.Count; r++)
            {
                var item = items[r];
                // Stripes follow the item index: item 0 uses EvenRowBackground, item 1
                // OddRowBackground, and so on. UpdateSelectionVisuals relies on the same parity.
                var rowBg = (r % 2 == 0) ? EvenRowBackground : OddRowBackground;

                for (int c = 0; c < columnCount; c++)
                {
                    Border cell;

                    if (c < properties.Count)
                    {
                        // The item index is passed both as the display row, used for Tag and
                        // selection, and as the index handed to commands.
                        cell = CreateDataCell(item, properties[c], rowBg, r, r, c);
                    }
                    else
                    {
                        cell = CreateEmptyCell(rowBg, r, r, c);
                    }

                    // Offset by one to skip the header row.
                    Grid.SetRow(cell, r + 1);
                    Grid.SetColumn(cell, c);
                    PART_TableGrid.Children.Add(cell);
                }
            }

            // Reset selection if out of bounds
            if (SelectedRowIndex >= items.Count)
            {
                SetCurrentValue(SelectedRowIndexProperty, -1);
            }
            // Needed because the new cells were painted with stripe colours only, without the
            // selected-row colour.
            UpdateSelectionVisuals();
        }

        /// <summary>
        /// Returns every property TypeDescriptor reports for the type, including read-only ones,
        /// except those marked GridIgnored, in the order reported.
        /// </summary>
        private static List<PropertyDescriptor> GetDisplayProperties(Type itemType)
        {
            var result = new List<PropertyDescriptor>();
            var props = TypeDescriptor.GetProperties(itemType);

            foreach (PropertyDescriptor pd in props)
            {
                // The Attributes indexer looks the attribute up by type, and the pattern check
                // passes only when it is actually present on the property.
                if (pd.Attributes[typeof(GridIgnoredAttribute)] is GridIgnoredAttribute)
                {
                    continue;
                }

                result.Add(pd);
            }

            return result;
        }

        /// <summary>
        /// Only column 0 gets a left edge, so with thickness (1,1,1,1) column 0 draws (1,1,1,1) and
        /// column 1 draws (0,1,1,1).
        /// </summary>
        private Border CreateHeaderCell(string text, int columnIndex)
        {
            var thickness = GridBorderThickness;

            var border = new Border
            {
                Background = HeaderBackground,
                BorderBrush = GridBorderBrush,
                BorderThickness = new Thickness(
                    columnIndex == 0 ? thickness.Left : 0,
                    thickness.Top,
                    thickness.Right,
                    thickness.Bottom),
                Padding = new Thickness(6, 4, 6, 4)
            };

            var textBlock = new TextBlock
            {
                Text = text,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            border.Child = textBlock;

            return border;
        }

        /// <summary>
        /// Fills columns beyond the available properties so stripes, lines, selection colour and
        /// clicks still span the full row. Top thickness is 0 because the row above draws the line.
        /// </summary>
        private Border CreateEmptyCell(Brush? rowBg, int rowIndex, int sourceIndex, int columnIndex)
        {
            var thickness = GridBorderThickness;

            // Tag holds the item index; UpdateSelectionVisuals uses it to find row cells and
            // choose their colour.
            var border = new Border
            {
                Background = rowBg,
                BorderBrush = GridBorderBrush,
                BorderThickness = new Thickness(
                    columnIndex == 0 ? thickness.Left : 0,
                    0,
                    thickness.Right,
                    thickness.Bottom),
                Padding = new Thickness(6, 4, 6, 4),
                Tag = rowIndex
            };

            border.Child = new TextBlock();
            WireRowEvents(border, rowIndex, sourceIndex);

            return border;
        }

        /// <summary>
        /// Binds the cell's text to the named property on the item. If the item raises property
        /// change notifications, the cell updates without a rebuild.
        /// </summary>
        private Border CreateDataCell(object item, PropertyDescriptor prop, Brush? rowBg, int rowIndex,
            int sourceIndex, int columnIndex)
        {
            var thickness = GridBorderThickness;

            var border = new Border
            {
                Background = rowBg,
                BorderBrush = GridBorderBrush,
                BorderThickness = new Thickness(
                    columnIndex == 0 ? thickness.Left : 0,
                    0,
                    thickness.Right,
                    thickness.Bottom),
                Padding = new Thickness(6, 4, 6, 4),
                Tag = rowIndex
            };

            var textBlock = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };

            // Right-align numeric types
            if (IsNumericType(prop.PropertyType))
            {
                textBlock.TextAlignment = TextAlignment.Right;
            }

            // Decimal formatting
            if (IsDecimalType(prop.PropertyType) &&
                prop.Attributes[typeof(GridDecimalDigitsAttribute)] is GridDecimalDigitsAttribute decAttr)
            {
                var binding = new Binding(prop.Name)
                {
                    Source = item,
                    StringFormat = "F" + decAttr.DecimalDigits
                };
                textBlock.SetBinding(TextBlock.TextProperty, binding);
            }
            else
            {
                // Without a format, WPF's default conversion of the value to text is used.
                var binding = new Binding(prop.Name) { Source = item };
                textBlock.SetBinding(TextBlock.TextProperty, binding);
            }

            border.Child = textBlock;
            WireRowEvents(border, rowIndex, sourceIndex);

            return border;
        }

        private void WireRowEvents(Border border, int rowIndex, int sourceIndex)
        {
            // Selection is updated before any command runs, so a command reading SelectedRowIndex
            // sees the clicked row.
            border.MouseLeftButtonDown += (s, e) =>
            {
                SelectRow(rowIndex);

                // The first click of a double click arrives with ClickCount 1, so a double click
                // runs RowMouseDownCommand and then RowMouseDoubleClickCommand. Each command runs
                // only when CanExecute returns true.
                if (e.ClickCount == 2)
                {
                    if (RowMouseDoubleClickCommand?.CanExecute(sourceIndex) == true)
                    {
                        RowMouseDoubleClickCommand.Execute(sourceIndex);
                    }
                }
                else
                {
                    if (RowMouseDownCommand?.CanExecute(sourceIndex) == true)
                    {
                        RowMouseDownCommand.Execute(sourceIndex);
                    }
                }
            };
        }

        private void SelectRow(int rowIndex)
        {
            // Skipping an unchanged index avoids setting the property and repainting for repeat
            // clicks on the same row.
            if (SelectedRowIndex == rowIndex)
            {
                return;
            }

            SelectedRowIndex = rowIndex;
        }

        /// <summary>
        /// Repaints every data and empty cell: cells of the selected item get
        /// SelectedRowBackground, and all others get their stripe colour again by index parity.
        /// </summary>
        private void UpdateSelectionVisuals()
        {
            int selectedIndex = SelectedRowIndex;

            foreach (UIElement child in PART_TableGrid.Children)
            {
                // Header cells carry no Tag, so they are skipped here as well as by the row check
                // below.
                if (child is Border border && border.Tag is int rowIndex)
                {
                    int row = Grid.GetRow(border);
                    if (row >= 1) // skip header row
                    {
                        if (rowIndex == selectedIndex)
                        {
                            border.Background = SelectedRowBackground;
                        }
                        else
                        {
                            border.Background = (rowIndex % 2 == 0) ? EvenRowBackground : OddRowBackground;
                        }
                    }
                }
            }
        }

        #endregion

        #region Type Helpers

        private static bool IsNumericType(Type type)
        {
            // Unwraps Nullable<T> to its underlying type, so int? tests like int. For non-nullable
            // types, GetUnderlyingType returns null and the type is kept.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(byte) || type == typeof(sbyte)
                || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint)
                || type == typeof(long) || type == typeof(ulong)
                || type == typeof(float) || type == typeof(double)
                || type == typeof(decimal);
        }

        private static bool IsDecimalType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Only these three types accept GridDecimalDigits formatting. Integral types, although
            // numeric, do not.
            return type == typeof(float) || type == typeof(double) || type == typeof(decimal);
        }

        #endregion
    }

    /// <summary>
    /// Opt a property out of grid display.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GridIgnoredAttribute : Attribute;

    /// <summary>
    /// Decimal property with specified number of digits.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GridDecimalDigitsAttribute : Attribute
    {
        /// <summary>
        /// Appended to "F" to build the cell's format string, so 3 yields "F3".
        /// </summary>
        public int DecimalDigits { get; }

        /// <summary>
        /// Stores the digit count exactly as given.
        /// </summary>
        public GridDecimalDigitsAttribute(int decimalDigits)
        {
            DecimalDigits = decimalDigits;
        }
    }
}
