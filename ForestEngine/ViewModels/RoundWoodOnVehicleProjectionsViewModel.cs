/*
 * Shows the left or right point-cloud projection image with a result's rails, stack edges and
 * stack lower-base lines drawn on it, and in edit mode lets the user drag those edges and levels,
 * add a stack in a gap and delete a stack. SetImage stores both projections and the result, and
 * keeps a clone of the result as a baseline. Mouse move converts the pointer to image pixels and
 * either hit-tests the markers or drags the captured one. Mouse down and up capture and release a
 * marker, and release logs a manual action. Every change redraws through UpdateImage; closing
 * without save restores the clone, otherwise the result leaves through the window's Tag.
 */
using ForestEngine.Extensions;
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;
using CymeRa.Math.Geometry;
using CymeRa.PointCloud2Image.Models;
using CymeRa.WpfTools;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ForestEngine.ViewModels;

/// <summary>
/// The view model for <see cref="Views.RoundWoodOnVehicleProjectionsView"/> implementation.
/// </summary>
public class RoundWoodOnVehicleProjectionsViewModel : BaseViewModel
{
    /// <summary>
    /// Caps the width, in image pixels, of a stack added by AddStackCommand. The lower-base
    /// constant is used only when no stack lies to the right of the pointer; otherwise the new
    /// stack copies that stack's level.
    /// </summary>
    private const float AddedStackDefaultLength     = 200.0f;
    private const float AddedStackDefaultLowerBase  = 150.0f;

    /// <summary>
    /// The constructor creates these folders, relative to the working directory, when they are
    /// missing: Markup, Markup/Images and Markup/Labels.
    /// </summary>
    private const string MarkupDir      = "Markup";
    private const string ImagesSubDir   = "Images";
    private const string LabelsSubDir   = "Labels";

    /// <summary>
    /// Handles event of opened window.
    /// </summary>
    private CommandHandler? _windowLoadedEvent;
    /// <summary>
    /// Handles close event.
    /// </summary>
    private CommandHandler? _windowClose;
    /// <summary>
    /// Handles event of closing window.
    /// </summary>
    private CommandHandler? _windowClosingEvent;
    /// <summary>
    /// Handles save command.
    /// </summary>
    private CommandHandler? _saveCommand;
    /// <summary>
    /// Handles mouse down event.
    /// </summary>
    private CommandHandler? _imageMouseDownEvent;
    /// <summary>
    /// Handles mouse move event.
    /// </summary>
    private CommandHandler? _imageMouseMoveEvent;
    /// <summary>
    /// Handles mouse up event.
    /// </summary>
    private CommandHandler? _imageMouseUpEvent;
    /// <summary>
    /// Handles context menu open event.
    /// </summary>
    private CommandHandler? _contextMenuOpeningEvent;
    /// <summary>
    /// Handles context menu close event.
    /// </summary>
    private CommandHandler? _contextMenuClosingEvent;
    /// <summary>
    /// Handles add stack command.
    /// </summary>
    private CommandHandler? _addStackCommand;
    /// <summary>
    /// Handles delete stack command.
    /// </summary>
    private CommandHandler? _deleteStackCommand;

    /// <summary>
    /// The selected option index. 
    /// </summary>
    private int _selectedOptionIndex;
    /// <summary>
    /// Image for grid projections.
    /// </summary>
    private BitmapImage? _projectionsImage;
    /// <summary>
    /// Editing mode.
    /// </summary>
    private bool _editMode;

    /// <summary>
    /// Mouse cursor.
    /// </summary>
    private Cursor _mouseCursor = Cursors.Arrow;

    /// <summary>
    /// A SelectedOptionIndex of 0 picks the left data, and any greater value picks the right data.
    /// The same choice is repeated in every method that needs image sizes.
    /// </summary>
    private Pc2ImageOutputModel? _pc2ImageLeftData;
    private Pc2ImageOutputModel? _pc2ImageRightData;

    /// <summary>
    /// This is the result being edited in place. Until a close without save replaces it with the
    /// clone, it is the same object that was passed to SetImage.
    /// </summary>
    private ResultModel? _processResult;

    /// <summary>
    /// Set by the hit test in CheckMousePointerOverMarker and cleared on each hit test that finds
    /// nothing. Drawing reads them to highlight the marker, and mouse up reads them to choose which
    /// manual action to log.
    /// </summary>
    private MarkerType _selectedMarkerType;
    private MarkerDirection _selectedMarkerDirection;
    /// <summary>
    /// True from a left press on a hovered marker until release. While it is true, mouse move drags
    /// the marker instead of hit-testing, so the selection cannot jump to another marker mid-drag.
    /// </summary>
    private bool _selectedMarkerCaptured;

    /// <summary>
    /// A clone taken in SetImage. Close without save restores it, and save compares the edited
    /// geometry against it.
    /// </summary>
    private ResultModel? _initialProcessResult;

    /// <summary>
    /// The pointer position in image pixels, not control coordinates. AddStackCommand and the
    /// context-menu checks rely on it.
    /// </summary>
    private Vector2 _currentMousePosition;

    /// <summary>
    /// -1 means no marker is hovered or captured. Otherwise it is a position in the current Stacks
    /// collection.
    /// </summary>
    private int _capturedMarkerStackIndex = -1;

    /// <summary>
    /// True while the context menu is open. Mouse move is ignored during that time, so the stored
    /// position stays where the menu was opened, and AddStackCommand places the new stack there.
    /// </summary>
    private bool _stackAddDeleteMode;

    /// <summary>
    /// Cleared when the window loads and set by SaveCommand before it closes the window.
    /// WindowClose reads it to decide between restoring the result and handing it out.
    /// </summary>
    private bool _isSaved;

    /// <summary>
    /// Gets the handler for loaded event.
    /// </summary>
    public CommandHandler WindowLoadedEvent => _windowLoadedEvent ??= new(
        (p) =>
        {
            _isSaved = false;
        }
    );

    /// <summary>
    /// Gets the handler for close event.
    /// </summary>
    public CommandHandler WindowClose => _windowClose ??= new((p) =>
        {
            // The parameter is expected to be the window itself; without it nothing happens.
            if (p == null)
            {
                return;
            }
            // Turning edit mode off redraws the image without handle circles before the window
            // goes away.
            EditMode = false;
            var wnd = (Window)p;
            // When the user did not save, the working result is swapped back to the initial clone
            // and redrawn. In that case Tag is not set, so the opener receives nothing through it.
            if (!_isSaved && _processResult != null && _initialProcessResult != null)
            {
                _processResult = (ResultModel)_initialProcessResult.Clone();
                UpdateImage();
            }
            else
            {
                // The opener reads the edited result from the window's Tag after the window
                // closes.
                wnd.Tag = _processResult;
            }
            wnd?.Close();
        }
    );

    /// <summary>
    /// Gets the handler for closing event.
    /// </summary>
    public CommandHandler WindowClosingEvent => _windowClosingEvent ??= new(
        (p) =>
        {
        }
    );

    /// <summary>
    /// Gets the handler for save command.
    /// </summary>
    public CommandHandler SaveCommand => _saveCommand ??= new((p) =>
        {
            if (p == null)
            {
                return;
            }
            // Set first so that the close handler called below takes the hand-out branch.
            _isSaved = true;
            // When stack count, ranges and levels all match the baseline in order, the manual
            // action list is replaced with the baseline's. For example, an edge dragged away and
            // back still logs an EditLength action, and that action is dropped here.
            if (_processResult != null && _initialProcessResult != null && CheckProcessResultEquality(_processResult, _initialProcessResult))
            {
                _processResult.ManualActions = _initialProcessResult.ManualActions;
            }

            WindowClose?.Execute(p);
        }
    );

    /// <summary>
    /// Gets the handler for mouse down event.
    /// </summary>
    public CommandHandler ImageMouseDownEvent => _imageMouseDownEvent ??= new((p) =>
        {
            // A press captures only a marker the last hover found, meaning the index is
            // non-negative and a type is set. The command runs only in edit mode.
            if (p is MouseButtonEventArgs args &&
                args.LeftButton == MouseButtonState.Pressed &&
                _capturedMarkerStackIndex >= 0 &&
                _selectedMarkerType != MarkerType.None &&
                !_selectedMarkerCaptured)
            {
                _selectedMarkerCaptured = true;
            }
        }, (p) => EditMode
    );

    /// <summary>
    /// Gets the handler for mouse move event.
    /// </summary>
    public CommandHandler ImageMouseMoveEvent => _imageMouseMoveEvent ??= new((p) =>
    {
        // Target is cast to an Image control; any other target, missing data, or an open context
        // menu skips the update.
        if (p is MouseEventArgs args)
        {
            var img = args.Device.Target as System.Windows.Controls.Image;
            if (img != null && 
                _pc2ImageLeftData != null && 
                _pc2ImageLeftData.Image != null &&
                _pc2ImageRightData != null &&
                _pc2ImageRightData.Image != null &&
                !_stackAddDeleteMode)
            {
                var pc2ImageData = _pc2ImageLeftData;
                if (SelectedOptionIndex > 0)
                {
                    pc2ImageData = _pc2ImageRightData;
                }
                var pos = args.GetPosition(img);
                // Scales from the control's displayed size to bitmap pixels. For example, a
                // 2000-pixel-wide image shown 1000 units wide maps pos.X 300 to x 600.
                var x = pos.X * pc2ImageData.Image.Width / img.ActualWidth;
                var y = pos.Y * pc2ImageData.Image.Height / img.ActualHeight;
                _currentMousePosition = new Vector2((float)x, (float)y);

                // This call either moves the captured marker or re-runs the hover hit test.
                CheckMousePointerOverMarker(_currentMousePosition);

                // Whether a stack can be added depends on the pointer position, so availability is
                // re-evaluated on every move.
                AddStackCommand?.RaiseCanExecuteChanged();
            }
        }
    }, (p) => EditMode);

    /// <summary>
    /// Gets the handler for mouse up event.
    /// </summary>
    public CommandHandler ImageMouseUpEvent => _imageMouseUpEvent ??= new((p) =>
        {
            // Release is handled only after a capture. It logs at most one EditLength or
            // EditLowerBase action per stack index, so repeated drags of the same stack add no
            // duplicates.
            if (p is MouseButtonEventArgs args && 
                args.LeftButton == MouseButtonState.Released &&
                _capturedMarkerStackIndex >= 0 &&
                _selectedMarkerType != MarkerType.None &&
                _selectedMarkerCaptured)
            {
                if (_processResult != null && _processResult.ManualActions != null)
                {
                    if (_selectedMarkerType == MarkerType.StackSeparator && _processResult.ManualActions.FirstOrDefault(a => a.StackIndex == _capturedMarkerStackIndex && a.ActionType == ManualActionType.EditLength) == null)
                    {
                        _processResult.ManualActions.Add(new ManualAction { StackIndex = _capturedMarkerStackIndex, ActionType = ManualActionType.EditLength });
                    }
                    else if (_selectedMarkerType == MarkerType.LowerBase && _processResult.ManualActions.FirstOrDefault(a => a.StackIndex == _capturedMarkerStackIndex && a.ActionType == ManualActionType.EditLowerBase) == null)
                    {
                        _processResult.ManualActions.Add(new ManualAction { StackIndex = _capturedMarkerStackIndex, ActionType = ManualActionType.EditLowerBase });
                    }
                }
                // Releasing the capture makes the next mouse move hit-test again.
                _selectedMarkerCaptured = false;
            }
        }, (p) => EditMode
    );

    /// <summary>
    /// Gets the handler for open context menu event.
    /// </summary>
    public CommandHandler ContextMenuOpeningEvent => _contextMenuOpeningEvent ??= new(
        (p) =>
        {
            if (p is ContextMenuEventArgs args)
            {
                // The menu is suppressed outside edit mode, and also when the pointer is inside a
                // stack but not over a marker. It can open over a gap, to add a stack, or over a
                // marker, to delete one.
                if (!EditMode || (InStackRange(_currentMousePosition.X) && _capturedMarkerStackIndex < 0))
                {
                    args.Handled = true;
                    return;
                }

                // Freezes the stored pointer position while the menu is open.
                _stackAddDeleteMode = true;
            }
        }
        );

    /// <summary>
    /// Gets the handler for close context menu event.
    /// </summary>
    public CommandHandler ContextMenuClosingEvent => _contextMenuClosingEvent ??= new(
        (p) =>
        {
            if (p is ContextMenuEventArgs args)
            {
                // Marked handled outside edit mode; the flag is reset in every case so mouse
                // tracking resumes.
                if (!EditMode)
                {
                    args.Handled = true;
                }

                _stackAddDeleteMode = false;
            }
        }
        );

    /// <summary>
    /// Gets the handler for add new stack command.
    /// </summary>
    public CommandHandler AddStackCommand => _addStackCommand ??= new((p) =>
        {
            // Requires the result, its stacks and both images; otherwise nothing changes.
            if (_processResult == null ||
                _processResult.Stacks == null ||
                _pc2ImageLeftData == null ||
                _pc2ImageLeftData.Image == null ||
                _pc2ImageRightData == null ||
                _pc2ImageRightData.Image == null)
            {
                return;
            }
            var pc2ImageData = _pc2ImageLeftData;
            if (SelectedOptionIndex > 0)
            {
                pc2ImageData = _pc2ImageRightData;
            }

            var stacks = _processResult.Stacks;
            // The new stack starts at the pointer. Its end stays unbounded until a stack to the
            // right is found.
            var newRange = new RangeModel { Min = _currentMousePosition.X, Max = float.MaxValue };
            float newLowerBaseLevel = AddedStackDefaultLowerBase;
            // Takes the first stack in collection order that starts right of the pointer. With
            // stacks ordered by Min, as the reorder at the end of this command keeps them, that is
            // the nearest stack to the right.
            foreach (var stack in stacks)
            {
                if (stack.Range.Min > _currentMousePosition.X && newRange.Max > stack.Range.Min)
                {
                    // Ends one pixel before that stack and copies its lower base level.
                    newRange.Max = stack.Range.Min - 1;
                    newLowerBaseLevel = stack.LowerBaseLevel;
                    break;
                }
            }

            // Clips the end by the default length and then by the last pixel column. For example,
            // pointer 500 with the next stack at 600 gives a Max of 599. With no stack to the
            // right and an image 650 wide, the end is clipped to 700 and then to 649.
            newRange.Max = Math.Min(newRange.Max, newRange.Min + AddedStackDefaultLength);
            newRange.Max = Math.Min(newRange.Max, pc2ImageData.Image.Width - 1);
            var newStack = new StackModel { Range = newRange, LowerBaseLevel = newLowerBaseLevel };
            // The index is computed before the add. It counts the stacks that start left of the
            // new one, which is the position the stack will hold after sorting.
            var stackIndex = GetStackIndex(_processResult.Stacks, newStack);
            _processResult.Stacks.Add(newStack);
            _processResult.ManualActions.Add(new ManualAction { StackIndex = stackIndex, ActionType = ManualActionType.AddStack });
            // Reorders by Min and assigns a new collection, so the collection indices match what
            // GetStackIndex logged.
            _processResult.Stacks = new ObservableCollection<StackModel>(_processResult.Stacks.OrderBy(s => s.Range.Min));
            UpdateImage();
        }, (p) => CapturedMarkerStackIndex < 0 && !InStackRange(_currentMousePosition.X)
    );

    /// <summary>
    /// Gets the handler for delete stack command.
    /// </summary>
    public CommandHandler DeleteStackCommand => _deleteStackCommand ??= new((p) =>
        {
            // Requires a drawn image and a result with stacks.
            if (_processResult == null || 
                _processResult.Stacks == null || 
                ProjectionsImage == null)
            {
                return;
            }

            var stacks = _processResult.Stacks;
            // The captured index must still be a valid position in the current collection.
            if (_capturedMarkerStackIndex < 0 || _capturedMarkerStackIndex >= stacks.Count)
            {
                return;
            }

            // Removal shifts every later stack down by one index. The logged action carries the
            // index the stack had before removal.
            _processResult.Stacks.RemoveAt(_capturedMarkerStackIndex);
            _processResult.ManualActions.Add(new ManualAction { StackIndex = _capturedMarkerStackIndex, ActionType = ManualActionType.RemoveStack });
            UpdateImage();
        }, (p) => CapturedMarkerStackIndex >= 0
    );

    /// <summary>
    /// Gets the option headers.
    /// </summary>
    public string[] OptionHeaders => new string[] { (string)Application.Current.TryFindResource("l_Left"), (string)Application.Current.TryFindResource("l_Right") };

    /// <summary>
    /// Gets or sets the selected option index.
    /// </summary>
    public int SelectedOptionIndex
    {
        get { return _selectedOptionIndex; }
        set
        {
            // Redraws only when the side actually changes.
            if (_selectedOptionIndex == value)
            {
                return;
            }
            _selectedOptionIndex = value;
            UpdateImage();
            OnPropertyChanged(nameof(SelectedOptionIndex));
        }
    }

    /// <summary>
    /// Gets or sets the projections image.
    /// </summary>
    public BitmapImage? ProjectionsImage
    {
        get => _projectionsImage;
        set
        {
            _projectionsImage = value;
            OnPropertyChanged(nameof(ProjectionsImage));
        }
    }

    /// <summary>
    /// Gets or sets the edit mode flag.
    /// </summary>
    public bool EditMode
    {
        get => _editMode;
        set
        {
            // Unlike the other setters, this redraws even when the value is unchanged.
            _editMode = value;
            UpdateImage();
            OnPropertyChanged(nameof(EditMode));
        }
    }

    /// <summary>
    /// Gets or sets the mouse cursor.
    /// </summary>
    public Cursor MouseCursor
    {
        get => _mouseCursor;
        set
        {
            // A cursor change redraws the image as well. That redraw is how a newly hovered marker
            // gets its highlight.
            if (_mouseCursor != value)
            {
                _mouseCursor = value;
                OnPropertyChanged(nameof(MouseCursor));
                UpdateImage();
            }
        }
    }

    /// <summary>
    /// Gets or sets the captured marker stack index.
    /// </summary>
    public int CapturedMarkerStackIndex 
    {
        get => _capturedMarkerStackIndex;
        set
        {
            // Both commands' availability depends on whether a marker is under the pointer, so
            // both are re-queried.
            _capturedMarkerStackIndex = value;
            OnPropertyChanged(nameof(CapturedMarkerStackIndex));
            AddStackCommand?.RaiseCanExecuteChanged();
            DeleteStackCommand?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RoundWoodOnVehicleProjectionsViewModel"/> class.
    /// </summary>
    public RoundWoodOnVehicleProjectionsViewModel()
    {
        _currentMousePosition = default;
        // Constructing the view model touches the file system; an I/O failure here surfaces from
        // the constructor.
        CheckDirectories();
    }

    ~RoundWoodOnVehicleProjectionsViewModel()
    {
    }

    /// <summary>
    /// Sets the initial data to display data.
    /// </summary>
    /// <param name="pc2ImageLeftData">The point cloud to image left side data.</param>
    /// <param name="pc2ImageRightData">The point cloud to image right side data.</param>
    /// <param name="processResult">The process result data.</param>
    /// <param name="editMode">The edit mode flag.</param>
    public void SetImage(Pc2ImageOutputModel pc2ImageLeftData, Pc2ImageOutputModel pc2ImageRightData, ResultModel processResult, bool editMode)
    {
        // Returns without storing anything when either projection is null.
        if (pc2ImageLeftData == null || pc2ImageRightData == null)
        {
            return;
        }

        _pc2ImageLeftData = pc2ImageLeftData;
        _pc2ImageRightData = pc2ImageRightData;
        _processResult = processResult;
        // The clone is the baseline for later restore and comparison. The EditMode setter redraws
        // as well.
        _initialProcessResult = (ResultModel)processResult.Clone();
        EditMode = editMode;
        UpdateImage();
    }

    /// <summary>
    /// Creates each folder only if missing, parent first.
    /// </summary>
    private void CheckDirectories()
    {
        if (!Directory.Exists(MarkupDir))
        {
            Directory.CreateDirectory(MarkupDir);
        }

        string imgDir = Path.Combine(MarkupDir, ImagesSubDir);
        if (!Directory.Exists(imgDir))
        {
            Directory.CreateDirectory(imgDir);
        }

        string labelsDir = Path.Combine(MarkupDir, LabelsSubDir);
        if (!Directory.Exists(labelsDir))
        {
            Directory.CreateDirectory(labelsDir);
        }
    }

    /// <summary>
    /// The temporary SKBitmap is disposed after conversion. When drawing returns null, the
    /// previously shown image stays.
    /// </summary>
    private void UpdateImage()
    {
        using var img = UpdateMeasureMap(SelectedOptionIndex, EditMode, _capturedMarkerStackIndex, _selectedMarkerType, _selectedMarkerDirection);
        if (img != null)
        {
            ProjectionsImage = img.ToBitmapImage();
        }
    }

    /// <summary>
    /// Draws onto a copy of the chosen projection: rails, a full-height bar at every stack edge,
    /// and a lower-base line per stack for each enabled side. In edit mode it also draws a circle
    /// handle on each. The bands run from top to bottom as right side view, top view, left side
    /// view.
    /// </summary>
    private SKBitmap? UpdateMeasureMap(int imageIndex, bool editMode = false, int selectedMarkerStackIndex = -1, MarkerType selectedMarkerType = MarkerType.None, MarkerDirection selectedMarkerDirection = MarkerDirection.None)
    {
        var pc2ImageData = _pc2ImageLeftData;
        if (imageIndex > 0)
        {
            pc2ImageData = _pc2ImageRightData;
        }

        // Returns null when the image, settings or result are missing, or when both view heights
        // are zero.
        if (pc2ImageData == null ||
            pc2ImageData.Image == null || 
            (pc2ImageData.LeftRightViewHeight == 0 && pc2ImageData.TopViewHeight == 0) ||
            pc2ImageData.Settings == null ||
            _processResult == null)
        {
            return null;
        }

        var stylesSettings = App.RoundWoodOnVehicleSettings.StylesSettings;

        var imgWidth = pc2ImageData.Image.Width;
        var sideViewsCount = 1;
        if (pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Right) && pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Left))
        {
            sideViewsCount = 2;
        }
        // Height comes from the layout, not from the bitmap. For example, two side views of 300
        // and a top view of 200 give 800; one side view gives 500.
        var imgHeight = sideViewsCount * pc2ImageData.LeftRightViewHeight + pc2ImageData.TopViewHeight;

        // Edge handles sit on the horizontal middle line of that layout height.
        var markerCoord = imgHeight / 2.0f;

        // Drawing on a copy keeps the source projection clean for later redraws.
        var img = pc2ImageData.Image.Copy();
        using var cnv = new SKCanvas(img);
        using var evenSeparatorPaint = CreateFillPaint(stylesSettings.EvenStackSeparatorColor);
        using var oddSeparatorPaint = CreateFillPaint(stylesSettings.OddStackSeparatorColor);
        using var railPaint = CreateFillPaint(stylesSettings.RailColor);
        using var lowerBasePaint = CreateFillPaint(stylesSettings.LowerBaseColor);
        using var selectedSeparatorPaint = CreateFillPaint(stylesSettings.ActiveSeparatorColor);

        // Accumulates the top of each band: the right band starts at 0, then the top view, then
        // the left band.
        var yOffset = 0;
        if (pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Right))
        {
            // Rails with a positive Tag go to the right band and negative ones to the left; a Tag
            // of 0 is drawn in neither.
            var rightRails = _processResult.Rails.Where(r => r.Tag > 0);
            foreach (var rail in rightRails)
            {
                var range = rail.Range;
                // A rail's Z extent becomes x, and its Y extent is flipped within the band. With
                // the band's inverse flag, Min.Y is measured down from the band top instead.
                var rY = pc2ImageData.LeftRightViewHeight - range.Max.Y + yOffset;
                if (pc2ImageData.Settings.InversedLayoutFlags.HasFlag(InversedLayout.RightV))
                {
                    rY = range.Min.Y + yOffset;
                }
                cnv.DrawRect(CreateRect(range.Min.Z, rY, range.Size.Z, range.Size.Y), railPaint);
            }
            yOffset += pc2ImageData.LeftRightViewHeight;
        }
        if (pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Top))
        {
            yOffset += pc2ImageData.TopViewHeight;
        }
        if (pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Left))
        {
            var leftRails = _processResult.Rails.Where(r => r.Tag < 0);
            foreach (var rail in leftRails)
            {
                var range = rail.Range;
                var rY = pc2ImageData.LeftRightViewHeight - range.Max.Y + yOffset;
                if (pc2ImageData.Settings.InversedLayoutFlags.HasFlag(InversedLayout.LeftV))
                {
                    rY = range.Min.Y + yOffset;
                }
                cnv.DrawRect(CreateRect(range.Min.Z, rY, range.Size.Z, range.Size.Y), railPaint);
            }
        }
        var stacks = _processResult.Stacks;
        // Scans every pixel column for stack edges. An edge matches any column within 1 of it, so
        // a fractional edge such as 10.5 draws at both 10 and 11.
        for (int i = 0; i < imgWidth; i++)
        {
            var result = GetStackSeparatorIndex(i, stacks);
            var stackIndex = result.Item1;
            var stackMarkerDirection = result.Item2;
            if (stackIndex >= 0)
            {
                var paint = evenSeparatorPaint;
                if (stackIndex % 2 > 0)
                {
                    paint = oddSeparatorPaint;
                }
                // The highlight applies only when stack index, marker type and side all match the
                // selection.
                if (selectedMarkerStackIndex == stackIndex && selectedMarkerType == MarkerType.StackSeparator && selectedMarkerDirection == stackMarkerDirection)
                {
                    paint = selectedSeparatorPaint;
                }
                cnv.DrawRect(CreateRect(i - stylesSettings.SeparatorWidth / 2.0f, 0, stylesSettings.SeparatorWidth, imgHeight), paint);
                if (editMode)
                {
                    // Odd stacks' handles are raised by two radii. Even circles span the middle
                    // line down by 2r, odd ones up by 2r, so the handles of touching stacks do not
                    // overlap.
                    var markerYOffset = markerCoord + (stackIndex % 2 > 0 ? -2 : 0) * stylesSettings.EditMarkerRadius;
                    var rect = CreateRect(i - stylesSettings.EditMarkerRadius, markerYOffset, 2 * stylesSettings.EditMarkerRadius, 2 * stylesSettings.EditMarkerRadius);
                    cnv.DrawOval(rect, paint);
                }
            }
        }

        // The counter follows collection position, the same indexing the hit test uses for
        // selection.
        var markerIndex = 0;
        foreach (var stack in stacks)
        {
            if (pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Left))
            {
                var paint = lowerBasePaint;
                if (selectedMarkerStackIndex == markerIndex && selectedMarkerType == MarkerType.LowerBase && selectedMarkerDirection == MarkerDirection.Left)
                {
                    paint = selectedSeparatorPaint;
                }
                // The left band is at the bottom, and the level is measured up from the bottom
                // edge. With inversion it is measured down from the band top. For example, height
                // 800, band 300, level 100 and separator width 4 give 698, or 598 when inverted.
                var yCoord = imgHeight - stack.LowerBaseLevel - stylesSettings.SeparatorWidth / 2.0f;
                if (pc2ImageData.Settings.InversedLayoutFlags.HasFlag(InversedLayout.LeftV))
                {
                    yCoord = imgHeight - pc2ImageData.LeftRightViewHeight + stack.LowerBaseLevel - stylesSettings.SeparatorWidth / 2.0f;
                }
                cnv.DrawRect(CreateRect(stack.Range.Min, yCoord, stack.Range.Max - stack.Range.Min, stylesSettings.SeparatorWidth), paint);
                if (editMode)
                {
                    // The lower-base handle is centred on the middle of the stack's range.
                    var rect = CreateRect((stack.Range.Min + stack.Range.Max) / 2.0f - stylesSettings.EditMarkerRadius, yCoord - stylesSettings.EditMarkerRadius, 2 * stylesSettings.EditMarkerRadius, 2 * stylesSettings.EditMarkerRadius);
                    cnv.DrawOval(rect, paint);
                }
            }
            if (pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Right))
            {
                var paint = lowerBasePaint;
                if (selectedMarkerStackIndex == markerIndex && selectedMarkerType == MarkerType.LowerBase && selectedMarkerDirection == MarkerDirection.Right)
                {
                    paint = selectedSeparatorPaint;
                }
                // The right band starts at the top of the image. Its level is measured up from the
                // band's bottom, or down from the image top when inverted.
                var yCoord = pc2ImageData.LeftRightViewHeight - stack.LowerBaseLevel - stylesSettings.SeparatorWidth / 2.0f;
                if (pc2ImageData.Settings.InversedLayoutFlags.HasFlag(InversedLayout.RightV))
                {
                    yCoord = stack.LowerBaseLevel - stylesSettings.SeparatorWidth / 2.0f;
                }
                cnv.DrawRect(CreateRect(stack.Range.Min, yCoord, stack.Range.Max - stack.Range.Min, stylesSettings.SeparatorWidth), paint);
                if (editMode)
                {
                    var rect = CreateRect((stack.Range.Min + stack.Range.Max) / 2.0f - stylesSettings.EditMarkerRadius, yCoord - stylesSettings.EditMarkerRadius, 2 * stylesSettings.EditMarkerRadius, 2 * stylesSettings.EditMarkerRadius);
                    cnv.DrawOval(rect, paint);
                }
            }

            markerIndex++;
        }

        return img;
    }

    /// <summary>
    /// Builds an antialiased fill paint that keeps the color's alpha. Callers dispose it.
    /// </summary>
    private static SKPaint CreateFillPaint(Color color)
    {
        return new SKPaint
        {
            Color = new SKColor(color.R, color.G, color.B, color.A),
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };
    }

    /// <summary>
    /// SKRect takes left, top, right and bottom, so width and height are converted to edges here.
    /// </summary>
    private static SKRect CreateRect(float x, float y, float width, float height)
    {
        return new SKRect(x, y, x + width, y + height);
    }

    /// <summary>
    /// Returns the first stack, in collection order, with an edge within 1 of the position. Each
    /// stack's Min is tested before its Max, so where one stack ends at the next one's start, the
    /// earlier stack's Right edge wins. With no match it returns (-1, None).
    /// </summary>
    private Tuple<int, MarkerDirection> GetStackSeparatorIndex(float position, IEnumerable<StackModel> stacks)
    {
        var result = new Tuple<int, MarkerDirection>(-1, MarkerDirection.None);
        var index = 0;
        foreach (var stack in stacks)
        {
            if (Math.Abs(stack.Range.Min - position) < 1)
            {
                result = new Tuple<int, MarkerDirection>(index, MarkerDirection.Left);
                break;
            }
            if (Math.Abs(stack.Range.Max - position) < 1)
            {
                result = new Tuple<int, MarkerDirection>(index, MarkerDirection.Right);
                break;
            }
            index++;
        }

        return result;
    }

    /// <summary>
    /// While a marker is captured, this moves it to the pointer. Otherwise it finds the marker
    /// under the pointer and records its stack, type and side.
    /// </summary>
    private void CheckMousePointerOverMarker(Vector2 mousePosition)
    {
        if (_processResult == null || 
            _pc2ImageLeftData == null || 
            _pc2ImageLeftData.Image == null || 
            _pc2ImageLeftData.Settings == null ||
            _pc2ImageRightData == null || 
            _pc2ImageRightData.Image == null || 
            _pc2ImageRightData.Settings == null)
        {
            return;
        }

        var stylesSettings = App.RoundWoodOnVehicleSettings.StylesSettings;
        var pc2ImageData = _pc2ImageLeftData;
        if (SelectedOptionIndex > 0)
        {
            pc2ImageData = _pc2ImageRightData;
        }

        if (_selectedMarkerCaptured)
        {
            // Indexes Stacks directly with the captured index, which capture guarantees is
            // non-negative.
            var stack = _processResult.Stacks[_capturedMarkerStackIndex];
            if (_selectedMarkerType == MarkerType.StackSeparator)
            {
                // The left edge may move anywhere from 0 up to the right edge. The right edge may
                // move from the left edge up to the image width. A pointer outside these limits
                // leaves the edge where it is.
                if (_selectedMarkerDirection == MarkerDirection.Left && mousePosition.X <= stack.Range.Max && mousePosition.X >= 0)
                {
                    stack.Range = new RangeModel { Min = mousePosition.X, Max = stack.Range.Max };
                }
                if (_selectedMarkerDirection == MarkerDirection.Right && mousePosition.X >= stack.Range.Min && mousePosition.X <= pc2ImageData.Image.Width)
                {
                    stack.Range = new RangeModel { Min = stack.Range.Min, Max = mousePosition.X };
                }
            }
            else if (_selectedMarkerType == MarkerType.LowerBase)
            {
                // The left band is taken as the bottom LeftRightViewHeight rows of the bitmap. The
                // level is the distance from the bitmap bottom, or from the band top when
                // inverted.
                if (_selectedMarkerDirection == MarkerDirection.Left && 
                    mousePosition.Y >= pc2ImageData.Image.Height - pc2ImageData.LeftRightViewHeight && 
                    mousePosition.Y <= pc2ImageData.Image.Height &&
                    pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Left))
                {
                    var lowerBaseLevel = pc2ImageData.Image.Height - mousePosition.Y;
                    if (pc2ImageData.Settings.InversedLayoutFlags.HasFlag(InversedLayout.LeftV))
                    {
                        lowerBaseLevel = pc2ImageData.LeftRightViewHeight - pc2ImageData.Image.Height + mousePosition.Y;
                    }
                    stack.LowerBaseLevel = lowerBaseLevel;
                }
                if (_selectedMarkerDirection == MarkerDirection.Right && 
                    mousePosition.Y >= 0 && 
                    mousePosition.Y <= pc2ImageData.LeftRightViewHeight &&
                    pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Right))
                {
                    // The right band is the top rows of the bitmap. The level is measured from the
                    // band bottom, or equals the pointer y when inverted.
                    var lowerBaseLevel = pc2ImageData.LeftRightViewHeight - mousePosition.Y;
                    if (pc2ImageData.Settings.InversedLayoutFlags.HasFlag(InversedLayout.RightV))
                    {
                        lowerBaseLevel = mousePosition.Y;
                    }
                    stack.LowerBaseLevel = lowerBaseLevel;
                }
            }

            // Redraws and returns without hit-testing, so the selection persists until release.
            UpdateImage();
            return;
        }

        // Clears the selection before the search. The property setter also refreshes the commands'
        // availability.
        CapturedMarkerStackIndex = -1;
        _selectedMarkerType = MarkerType.None;
        _selectedMarkerDirection = MarkerDirection.None;
        // Integer half-height. Each edge handle centre is shifted one radius down for even stacks
        // and up for odd ones, matching the drawn circles.
        var yCoord = pc2ImageData.Image.Height / 2;
        var isCatched = false;
        var markerIndex = 0;
        // Per stack, the order is left edge, right edge, right lower base, then left lower base;
        // the first hit ends the search. A hit requires a distance strictly less than the handle
        // radius.
        foreach (var stack in _processResult.Stacks)
        {
            // check edge marker collision
            if (Vector2.DistanceSquared(new Vector2(stack.Range.Min, yCoord + (markerIndex % 2 > 0 ? -1 : 1) * stylesSettings.EditMarkerRadius), mousePosition) < stylesSettings.EditMarkerRadius * stylesSettings.EditMarkerRadius)
            {
                isCatched = true;
                CapturedMarkerStackIndex = markerIndex;
                _selectedMarkerType = MarkerType.StackSeparator;
                _selectedMarkerDirection = MarkerDirection.Left;
                break;
            }
            if (Vector2.DistanceSquared(new Vector2(stack.Range.Max, yCoord + (markerIndex % 2 > 0 ? -1 : 1) * stylesSettings.EditMarkerRadius), mousePosition) < stylesSettings.EditMarkerRadius * stylesSettings.EditMarkerRadius)
            {
                isCatched = true;
                CapturedMarkerStackIndex = markerIndex;
                _selectedMarkerType = MarkerType.StackSeparator;
                _selectedMarkerDirection = MarkerDirection.Right;
                break;
            }

            // check lower base marker collision
            if (pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Right))
            {
                var markerYCoord = pc2ImageData.LeftRightViewHeight - stack.LowerBaseLevel;
                if (pc2ImageData.Settings.InversedLayoutFlags.HasFlag(InversedLayout.RightV))
                {
                    markerYCoord = stack.LowerBaseLevel;
                }

                if (Vector2.DistanceSquared(new Vector2((stack.Range.Min + stack.Range.Max) / 2.0f, markerYCoord), mousePosition) < stylesSettings.EditMarkerRadius * stylesSettings.EditMarkerRadius)
                {
                    isCatched = true;
                    CapturedMarkerStackIndex = markerIndex;
                    _selectedMarkerType = MarkerType.LowerBase;
                    _selectedMarkerDirection = MarkerDirection.Right;
                    break;
                }
            }

            if (pc2ImageData.Settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Left))
            {
                var markerYCoord = pc2ImageData.Image.Height - stack.LowerBaseLevel;
                if (pc2ImageData.Settings.InversedLayoutFlags.HasFlag(InversedLayout.LeftV))
                {
                    markerYCoord = pc2ImageData.Image.Height - pc2ImageData.LeftRightViewHeight + stack.LowerBaseLevel;
                }

                if (Vector2.DistanceSquared(new Vector2((stack.Range.Min + stack.Range.Max) / 2.0f, markerYCoord), mousePosition) < stylesSettings.EditMarkerRadius * stylesSettings.EditMarkerRadius)
                {
                    isCatched = true;
                    CapturedMarkerStackIndex = markerIndex;
                    _selectedMarkerType = MarkerType.LowerBase;
                    _selectedMarkerDirection = MarkerDirection.Left;
                    break;
                }
            }

            markerIndex++;
        }

        // The cursor setter redraws when the cursor changes, which makes the hover highlight
        // visible.
        if (isCatched)
        {
            MouseCursor = Cursors.Hand;
        }
        else
        {
            MouseCursor = Cursors.Arrow;
        }
    }

    /// <summary>
    /// True when any stack's range contains the value, as decided by RangeModel.InRange. False with
    /// no result or no stacks.
    /// </summary>
    private bool InStackRange(float value)
    {
        var result = false;
        if (_processResult == null || _processResult.Stacks == null)
        {
            return result;
        }
        var ranges = from s in _processResult.Stacks select s.Range;
        foreach (var range in ranges)
        {
            if (range.InRange(value))
            {
                result = true;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Counts the stacks starting strictly left of the new one. For example, Mins of 0, 300 and 700
    /// with a new Min of 500 give 2.
    /// </summary>
    private int GetStackIndex(IEnumerable<StackModel> stacks, StackModel newStack)
    {
        int index = 0;
        var newRange = newStack.Range;
        foreach (var stack in stacks)
        {
            var currRange = stack.Range;
            if (newRange.Min > currRange.Min)
            {
                index++;
            }
        }
        return index;
    }

    /// <summary>
    /// Compares stacks pairwise by position using exact float equality on level, Min and Max. Rails
    /// and manual actions are not compared.
    /// </summary>
    private bool CheckProcessResultEquality(ResultModel instance1, ResultModel instance2)
    {
        if (instance1.Stacks.Count != instance2.Stacks.Count)
        {
            return false;
        }

        bool result = true;
        var stacksCount = instance1.Stacks.Count;
        for (int i = 0; i < stacksCount; i++)
        {
            var stack1 = instance1.Stacks[i];
            var stack2 = instance2.Stacks[i];

            if (stack1.LowerBaseLevel != stack2.LowerBaseLevel ||
                stack1.Range.Min != stack2.Range.Min ||
                stack1.Range.Max != stack2.Range.Max)
            {
                result = false;
                break;
            }
        }

        return result;
    }
}
