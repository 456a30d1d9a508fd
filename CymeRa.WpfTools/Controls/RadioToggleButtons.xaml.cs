/*
 * Shows one button per option string in ButtonsPanel and highlights at most one of them, chosen by
 * SelectedOptionIndex. Options come in through OptionHeaders, whose callback rebuilds the buttons
 * via SetOptions, or through direct calls to SetOptions or AddOption. A click runs ApplySelection,
 * which repaints every button and then writes SelectedOptionIndex. That property's callback
 * repaints again, so the index and the visuals stay in step whether a change comes from a click or
 * from a binding. Each style property has a callback that pushes its new value onto the existing
 * buttons, while AddOption copies the current values onto new ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CymeRa.WpfTools.Controls;

/// <summary>
/// A segmented control where options are shown as a horizontal (or vertical) row of toggle buttons
/// and only one option can be selected at a time.
/// </summary>
public partial class RadioToggleButtons : UserControl
{
    public static readonly DependencyProperty OptionHeadersProperty =
        DependencyProperty.Register(
            nameof(OptionHeaders),
            typeof(string[]),
            typeof(RadioToggleButtons),
            new PropertyMetadata(null, OnOptionHeadersChanged));

    /// <summary>
    /// Defaults to 0, so the first button is highlighted as soon as SetOptions adds options. The
    /// change callback runs only when the value actually differs, which is why ApplySelection
    /// repaints the buttons itself before writing this.
    /// </summary>
    public static readonly DependencyProperty SelectedOptionIndexProperty =
        DependencyProperty.Register(
            nameof(SelectedOptionIndex),
            typeof(int),
            typeof(RadioToggleButtons),
            new PropertyMetadata(0, OnSelectedOptionIndexChanged));

    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register(
            nameof(Orientation),
            typeof(Orientation),
            typeof(RadioToggleButtons),
            new PropertyMetadata(Orientation.Horizontal, OnOrientationChanged));

    public static readonly DependencyProperty ButtonPaddingProperty =
        DependencyProperty.Register(
            nameof(ButtonPadding),
            typeof(Thickness),
            typeof(RadioToggleButtons),
            new PropertyMetadata(new Thickness(10, 4, 10, 4), OnButtonPaddingChanged));

    public static readonly DependencyProperty ButtonMarginProperty =
        DependencyProperty.Register(
            nameof(ButtonMargin),
            typeof(Thickness),
            typeof(RadioToggleButtons),
            new PropertyMetadata(new Thickness(5, 0, 5, 0), OnButtonMarginChanged));

    public static readonly DependencyProperty InactiveBackgroundProperty =
        DependencyProperty.Register(
            nameof(InactiveBackground),
            typeof(Brush),
            typeof(RadioToggleButtons),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(45, 45, 45)), OnInactiveBackgroundChanged));

    public static readonly DependencyProperty SelectedBackgroundProperty =
        DependencyProperty.Register(
            nameof(SelectedBackground),
            typeof(Brush),
            typeof(RadioToggleButtons),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(59, 130, 246)), OnSelectedBackgroundChanged));

    public static readonly DependencyProperty ButtonFontFamilyProperty =
        DependencyProperty.Register(
            nameof(ButtonFontFamily),
            typeof(FontFamily),
            typeof(RadioToggleButtons),
            new PropertyMetadata(new FontFamily("Segoe UI"), OnButtonFontFamilyChanged));

    public static readonly DependencyProperty ButtonFontSizeProperty =
        DependencyProperty.Register(
            nameof(ButtonFontSize),
            typeof(double),
            typeof(RadioToggleButtons),
            new PropertyMetadata(16.0, OnButtonFontSizeChanged));

    public static readonly DependencyProperty ButtonFontStyleProperty =
        DependencyProperty.Register(
            nameof(ButtonFontStyle),
            typeof(FontStyle),
            typeof(RadioToggleButtons),
            new PropertyMetadata(FontStyles.Normal, OnButtonFontStyleChanged));

    public static readonly DependencyProperty ButtonForegroundProperty =
        DependencyProperty.Register(
            nameof(ButtonForeground),
            typeof(Brush),
            typeof(RadioToggleButtons),
            new PropertyMetadata(Brushes.White, OnButtonForegroundChanged));

    public string[] OptionHeaders
    {
        get => (string[])GetValue(OptionHeadersProperty);
        set => SetValue(OptionHeadersProperty, value);
    }

    public int SelectedOptionIndex
    {
        get => (int)GetValue(SelectedOptionIndexProperty);
        set => SetValue(SelectedOptionIndexProperty, value);
    }

    public Thickness ButtonPadding
    {
        get => (Thickness)GetValue(ButtonPaddingProperty);
        set => SetValue(ButtonPaddingProperty, value);
    }

    public Thickness ButtonMargin
    {
        get => (Thickness)GetValue(ButtonMarginProperty);
        set => SetValue(ButtonMarginProperty, value);
    }

    public Brush InactiveBackground
    {
        get => (Brush)GetValue(InactiveBackgroundProperty);
        set => SetValue(InactiveBackgroundProperty, value);
    }

    public Brush SelectedBackground
    {
        get => (Brush)GetValue(SelectedBackgroundProperty);
        set => SetValue(SelectedBackgroundProperty, value);
    }

    public FontFamily ButtonFontFamily
    {
        get => (FontFamily)GetValue(ButtonFontFamilyProperty);
        set => SetValue(ButtonFontFamilyProperty, value);
    }

    public double ButtonFontSize
    {
        get => (double)GetValue(ButtonFontSizeProperty);
        set => SetValue(ButtonFontSizeProperty, value);
    }

    public FontStyle ButtonFontStyle
    {
        get => (FontStyle)GetValue(ButtonFontStyleProperty);
        set => SetValue(ButtonFontStyleProperty, value);
    }

    public Brush ButtonForeground
    {
        get => (Brush)GetValue(ButtonForegroundProperty);
        set => SetValue(ButtonForegroundProperty, value);
    }

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    /// <summary>
    /// The Orientation callback fires only when the value changes from its default, so the current
    /// value is copied to the panel here once. Later changes go through OnOrientationChanged.
    /// </summary>
    public RadioToggleButtons()
    {
        InitializeComponent();
        ButtonsPanel.Orientation = Orientation;
    }

    /// <summary>
    /// Removes every child of the panel and builds one button per option in order, then highlights
    /// the one at SelectedOptionIndex. With no options the panel ends up empty and no highlight
    /// pass runs. The index is not adjusted to the new count, so an index of 4 with two options
    /// highlights nothing.
    /// </summary>
    public void SetOptions(IEnumerable<string> options)
    {
        ButtonsPanel.Children.Clear();
        foreach (string option in options)
        {
            AddOption(option);
        }

        if (options.Any())
        {
            SetButtonSelected();
        }
    }

    /// <summary>
    /// Copies the current font, padding, margin and foreground values onto a new button and appends
    /// it at the end. Its index is therefore the number of buttons already in the panel. Focusable
    /// is off, so the button never takes keyboard focus.
    /// </summary>
    public void AddOption(string optionText)
    {
        Button button = new()
        {
            Content = optionText,
            FontSize = ButtonFontSize,
            FontStyle = ButtonFontStyle,
            Padding = ButtonPadding,
            Margin = ButtonMargin,
            FontFamily = ButtonFontFamily,
            Foreground = ButtonForeground,
            Focusable = false
        };

        // The style is looked up from this control upward through the resource tree. The values
        // set in the initializer above are local values and take precedence over that style's
        // setters for the same properties.
        if (TryFindResource("RadioOptionButtonStyle") is Style style)
        {
            button.Style = style;
        }

        button.Click += OptionButton_Click;
        // A new button always starts in the inactive look. A button added through AddOption alone
        // stays unhighlighted even if its index equals SelectedOptionIndex, until SetOptions or a
        // selection change repaints it.
        ResetButtonVisualState(button);
        _ = ButtonsPanel.Children.Add(button);
    }

    private void OptionButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button clickedButton)
        {
            return;
        }

        ApplySelection(clickedButton, clickedButton.Content?.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Repaints all buttons first, so the click shows at once. It then finds the clicked button's
    /// position, counting only Button children so the count matches SetButtonSelected. Example:
    /// with children A, B and C, clicking C gives 2. If SelectedOptionIndex is already 2 the loop
    /// stops without a write; otherwise the write fires OnSelectedOptionIndexChanged, which
    /// repaints with the same result.
    /// </summary>
    private void ApplySelection(Button selected, string optionText)
    {
        foreach (object child in ButtonsPanel.Children)
        {
            if (child is Button button)
            {
                SetButtonSelected(button, ReferenceEquals(button, selected));
            }
        }

        int selectedIndex = 0;
        foreach (object child in ButtonsPanel.Children)
        {
            if (child is Button)
            {
                if (ReferenceEquals(child, selected))
                {
                    if (SelectedOptionIndex == selectedIndex)
                    {
                        break;
                    }

                    SelectedOptionIndex = selectedIndex;
                    return;
                }

                selectedIndex++;
            }
        }
    }

    /// <summary>
    /// A negative index returns early and leaves the current visuals untouched, whereas the
    /// property callback clears every highlight for the same value.
    /// </summary>
    private void SetButtonSelected()
    {
        if (SelectedOptionIndex < 0)
        {
            return;
        }

        int i = 0;
        foreach (object child in ButtonsPanel.Children)
        {
            if (child is Button button)
            {
                SetButtonSelected(button, i == SelectedOptionIndex);
                i++;
            }
        }
    }

    /// <summary>
    /// The selected look forces a white foreground and a white border 2 units thick instead of
    /// using ButtonForeground. This is why OnButtonForegroundChanged skips the selected button.
    /// </summary>
    private void SetButtonSelected(Button button, bool isSelected)
    {
        if (isSelected)
        {
            button.Background = SelectedBackground;
            button.Foreground = Brushes.White;
            button.BorderBrush = Brushes.White;
            button.BorderThickness = new Thickness(2);
        }
        else
        {
            ResetButtonVisualState(button);
        }
    }

    /// <summary>
    /// Gives a button the inactive look: InactiveBackground, ButtonForeground, and a grey border 1
    /// unit thick. AddOption also uses it for a new button's first look.
    /// </summary>
    private void ResetButtonVisualState(Button button)
    {
        button.Background = InactiveBackground;
        button.Foreground = ButtonForeground;
        button.BorderBrush = new SolidColorBrush(Color.FromRgb(85, 85, 85));
        button.BorderThickness = new Thickness(1);
    }

    private static void OnOptionHeadersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        // When the new value is null, nothing is cleared and the existing buttons stay as they
        // are.
        if (e.NewValue is string[] options)
        {
            control.SetOptions(options);
        }
    }

    private static void OnSelectedOptionIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        // an index outside the buttons (-1) clears the selection
        var index = (int)e.NewValue;
        // An index at or beyond the button count also leaves every button unselected; for example,
        // 3 with three buttons matches none.
        int buttonIndex = 0;
        foreach (object child in control.ButtonsPanel.Children)
        {
            if (child is Button button)
            {
                control.SetButtonSelected(button, buttonIndex == index);
                buttonIndex++;
            }
        }
    }

    /// <summary>
    /// Copies the new padding onto every existing Button child. Buttons created later pick up the
    /// value in AddOption; the margin and font callbacks below follow the same pattern.
    /// </summary>
    private static void OnButtonPaddingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        var padding = (Thickness)e.NewValue;
        foreach (object child in control.ButtonsPanel.Children)
        {
            if (child is Button button)
            {
                button.Padding = padding;
            }
        }
    }

    private static void OnButtonMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        var margin = (Thickness)e.NewValue;
        foreach (object child in control.ButtonsPanel.Children)
        {
            if (child is Button button)
            {
                button.Margin = margin;
            }
        }
    }

    /// <summary>
    /// Skips the button whose position in the panel equals SelectedOptionIndex, so the highlight
    /// keeps SelectedBackground. IndexOf counts all children, not just buttons.
    /// </summary>
    private static void OnInactiveBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        foreach (object child in control.ButtonsPanel.Children)
        {
            if (child is Button button)
            {
                int index = control.ButtonsPanel.Children.IndexOf(button);
                if (index != control.SelectedOptionIndex)
                {
                    button.Background = (Brush)e.NewValue;
                }
            }
        }
    }

    /// <summary>
    /// Only the highlighted button shows SelectedBackground, so only it is repainted. An index
    /// outside the panel returns without any change. SetButtonSelected reads the property fresh on
    /// each later selection.
    /// </summary>
    private static void OnSelectedBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        int index = control.SelectedOptionIndex;
        if (index < 0 || index >= control.ButtonsPanel.Children.Count)
        {
            return;
        }

        if (control.ButtonsPanel.Children[index] is Button button)
        {
            button.Background = (Brush)e.NewValue;
        }
    }

    private static void OnButtonFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        var fontFamily = (FontFamily)e.NewValue;
        foreach (object child in control.ButtonsPanel.Children)
        {
            if (child is Button button)
            {
                button.FontFamily = fontFamily;
            }
        }
    }

    private static void OnButtonFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        var fontSize = (double)e.NewValue;
        foreach (object child in control.ButtonsPanel.Children)
        {
            if (child is Button button)
            {
                button.FontSize = fontSize;
            }
        }
    }

    private static void OnButtonFontStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        var fontStyle = (FontStyle)e.NewValue;
        foreach (object child in control.ButtonsPanel.Children)
        {
            if (child is Button button)
            {
                button.FontStyle = fontStyle;
            }
        }
    }

    /// <summary>
    /// The highlighted button keeps its forced white foreground. It takes on ButtonForeground again
    /// once ResetButtonVisualState runs on it after deselection.
    /// </summary>
    private static void OnButtonForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        var brush = (Brush)e.NewValue;
        foreach (object child in control.ButtonsPanel.Children)
        {
            if (child is Button button)
            {
                if (control.ButtonsPanel.Children.IndexOf(button) != control.SelectedOptionIndex)
                {
                    button.Foreground = brush;
                }
            }
        }
    }

    /// <summary>
    /// Only later changes arrive here; the constructor applies the initial value.
    /// </summary>
    private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RadioToggleButtons control)
        {
            return;
        }

        if (e.NewValue is Orientation orientation)
        {
            control.ButtonsPanel.Orientation = orientation;
        }
    }
}
