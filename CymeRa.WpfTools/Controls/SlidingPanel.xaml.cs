/*
 * Animates its own Width between a collapsed width and a remembered open width whenever IsOpen
 * changes, whether through the property or through Toggle. The open width is captured once,
 * lazily, from an explicit Width or from the inner Panel's ActualWidth, and it is reused for every
 * later opening. On Loaded the width is set straight to the target for the current state, without
 * animation. ToggleButtonWidth acts as a lower bound on the collapsed width. The remaining
 * properties have no change callbacks here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CymeRa.WpfTools.Controls;

public partial class SlidingPanel : UserControl
{
    /// <summary>
    /// The collapsed target is the larger of this value and ToggleButtonWidth; for example, 20 and
    /// 32 give 32.
    /// </summary>
    public static readonly DependencyProperty CollapsedWidthProperty = DependencyProperty.Register(
        nameof(CollapsedWidth), typeof(double), typeof(SlidingPanel),
        new PropertyMetadata(20.0));

    public double CollapsedWidth
    {
        get => (double)GetValue(CollapsedWidthProperty);
        set => SetValue(CollapsedWidthProperty, value);
    }

    public static readonly DependencyProperty PanelContentProperty = DependencyProperty.Register(
        nameof(PanelContent), typeof(object), typeof(SlidingPanel),
        new PropertyMetadata(null));

    public static readonly DependencyProperty PanelBackgroundProperty = DependencyProperty.Register(
        nameof(PanelBackground), typeof(Brush), typeof(SlidingPanel),
        new PropertyMetadata(Brushes.DarkSlateGray));

    public static readonly DependencyProperty ToggleButtonBackgroundProperty = DependencyProperty.Register(
        nameof(ToggleButtonBackground), typeof(Brush), typeof(SlidingPanel),
        new PropertyMetadata(Brushes.LightGray));

    public static readonly DependencyProperty ExpandButtonMarginProperty = DependencyProperty.Register(
        nameof(ExpandButtonMargin), typeof(Thickness), typeof(SlidingPanel),
        new PropertyMetadata(new Thickness(0)));

    public static readonly DependencyProperty CollapseButtonMarginProperty = DependencyProperty.Register(
        nameof(CollapseButtonMargin), typeof(Thickness), typeof(SlidingPanel),
        new PropertyMetadata(new Thickness(0)));

    public static readonly DependencyProperty ToggleButtonWidthProperty = DependencyProperty.Register(
        nameof(ToggleButtonWidth), typeof(double), typeof(SlidingPanel),
        new PropertyMetadata(20.0, OnToggleButtonWidthChanged));

    public static readonly DependencyProperty ToggleButtonHeightProperty = DependencyProperty.Register(
        nameof(ToggleButtonHeight), typeof(double), typeof(SlidingPanel),
        new PropertyMetadata(20.0));

    public static readonly DependencyProperty ToggleButtonContentProperty = DependencyProperty.Register(
        nameof(ToggleButtonContent), typeof(object), typeof(SlidingPanel),
        new PropertyMetadata("≡"));

    public static readonly DependencyProperty ToggleCommandProperty = DependencyProperty.Register(
        nameof(ToggleCommand), typeof(ICommand), typeof(SlidingPanel),
        new PropertyMetadata(null));

    /// <summary>
    /// Defaults to false, so the panel sits collapsed once loaded. Every change, including one made
    /// before loading, starts an animation.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
        nameof(IsOpen), typeof(bool), typeof(SlidingPanel),
        new PropertyMetadata(false, OnIsOpenChanged));

    public object? PanelContent
    {
        get => GetValue(PanelContentProperty);
        set => SetValue(PanelContentProperty, value);
    }

    public Brush PanelBackground
    {
        get => (Brush)GetValue(PanelBackgroundProperty);
        set => SetValue(PanelBackgroundProperty, value);
    }

    public Brush ToggleButtonBackground
    {
        get => (Brush)GetValue(ToggleButtonBackgroundProperty);
        set => SetValue(ToggleButtonBackgroundProperty, value);
    }

    public Thickness ExpandButtonMargin
    {
        get => (Thickness)GetValue(ExpandButtonMarginProperty);
        set => SetValue(ExpandButtonMarginProperty, value);
    }

    public Thickness CollapseButtonMargin
    {
        get => (Thickness)GetValue(CollapseButtonMarginProperty);
        set => SetValue(CollapseButtonMarginProperty, value);
    }

    public double ToggleButtonWidth
    {
        get => (double)GetValue(ToggleButtonWidthProperty);
        set => SetValue(ToggleButtonWidthProperty, value);
    }

    public double ToggleButtonHeight
    {
        get => (double)GetValue(ToggleButtonHeightProperty);
        set => SetValue(ToggleButtonHeightProperty, value);
    }

    public object? ToggleButtonContent
    {
        get => GetValue(ToggleButtonContentProperty);
        set => SetValue(ToggleButtonContentProperty, value);
    }

    public ICommand ToggleCommand
    {
        get => (ICommand)GetValue(ToggleCommandProperty);
        set => SetValue(ToggleCommandProperty, value);
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SlidingPanel panel)
        {
            panel.OnIsOpenChanged((bool)e.NewValue);
        }
    }

    /// <summary>
    /// The open width must be known before the first animation, because it is the target of an
    /// opening.
    /// </summary>
    private void OnIsOpenChanged(bool isOpen)
    {
        EnsureOpenWidthInitialized();
        PlayAnimation(isOpen);
    }

    /// <summary>
    /// Flipping the property runs the same callback path as setting IsOpen directly.
    /// </summary>
    public void Toggle()
    {
        IsOpen = !IsOpen;
    }

    /// <summary>
    /// _isLoaded holds back ToggleButtonWidth reactions until the Loaded handler has run.
    /// _openWidth is the open target and is written only once, guarded by _openWidthInitialized.
    /// </summary>
    private bool _isLoaded;
    private bool _openWidthInitialized;
    private double _openWidth;
    public SlidingPanel()
    {
        InitializeComponent();
        Loaded += SlidingPanel_Loaded;
    }

    /// <summary>
    /// Snapping the width here replaces any animation started earlier, for example by IsOpen set in
    /// markup, with a direct width for the current state.
    /// </summary>
    private void SlidingPanel_Loaded(object sender, RoutedEventArgs e)
    {
        _isLoaded = true;
        EnsureOpenWidthInitialized();
        UpdateWidthForCurrentState();
    }

    /// <summary>
    /// Example: Width 300 with ToggleButtonWidth 20 gives 300. If Width is unset (NaN) or not
    /// larger than the toggle button width and the inner Panel has not been measured yet, 200 is
    /// used, raised to ToggleButtonWidth if that is larger. Later changes to Width never update the
    /// stored value because of the flag.
    /// </summary>
    private void EnsureOpenWidthInitialized()
    {
        if (_openWidthInitialized)
        {
            return;
        }

        if (!double.IsNaN(Width) && Width > ToggleButtonWidth)
        {
            _openWidth = Width;
        }
        else
        {
            double actualWidth = Panel.ActualWidth > 0 ? Panel.ActualWidth : 200;
            _openWidth = Math.Max(actualWidth, ToggleButtonWidth);
        }

        _openWidthInitialized = true;
    }

    /// <summary>
    /// Sets Width at once, without animation. It is used on load and when the collapsed size
    /// changes while closed.
    /// </summary>
    private void UpdateWidthForCurrentState()
    {
        double collapsedWidth = Math.Max(CollapsedWidth, ToggleButtonWidth);
        BeginAnimation(WidthProperty, null); // else the value an animation holds overrides Width
        Width = IsOpen ? _openWidth : collapsedWidth;
    }

    /// <summary>
    /// Before loading, nothing is done, because the Loaded handler sizes the panel anyway. While
    /// open, the width is _openWidth, which does not depend on this value.
    /// </summary>
    private static void OnToggleButtonWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not SlidingPanel panel)
        {
            return;
        }

        if (!panel._isLoaded)
        {
            return;
        }

        if (!panel.IsOpen)
        {
            panel.UpdateWidthForCurrentState();
        }
    }

    /// <summary>
    /// BeginAnimation replaces any running Width animation. A finished animation keeps holding its
    /// target over the local Width, which is why UpdateWidthForCurrentState removes it before
    /// writing Width. Each ramp takes 30% of the 200 ms, so 60 ms to speed up and 60 ms to slow
    /// down.
    /// </summary>
    private void PlayAnimation(bool isOpen)
    {
        EnsureOpenWidthInitialized();
        // Use the actual displayed width as the "from" point so rapid clicks
        // retarget smoothly instead of jumping to a stale opposite value.
        double fromWidth = ActualWidth;
        double collapsedWidth = Math.Max(CollapsedWidth, ToggleButtonWidth);
        double toWidth = isOpen ? _openWidth : collapsedWidth;

        var animation = new DoubleAnimation
        {
            From = fromWidth,
            To = toWidth,
            Duration = TimeSpan.FromMilliseconds(200),
            AccelerationRatio = 0.3,
            DecelerationRatio = 0.3
        };

        BeginAnimation(WidthProperty, animation);
    }
}
