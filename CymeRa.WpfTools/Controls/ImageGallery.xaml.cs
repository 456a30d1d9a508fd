using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace CymeRa.WpfTools.Controls;

/// <summary>
/// Reusable image gallery with a thumbnails panel and double-click-to-open viewer window.
/// </summary>
public partial class ImageGallery : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Dependency property for the directory containing image files.
    /// </summary>
    public static readonly DependencyProperty ImagesFolderPathProperty =
        DependencyProperty.Register(
            nameof(ImagesFolderPath),
            typeof(string),
            typeof(ImageGallery),
            new PropertyMetadata(null, OnImagesFolderPathChanged));

    /// <summary>
    /// Dependency property for the gallery header text.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(
            nameof(Header),
            typeof(string),
            typeof(ImageGallery),
            new PropertyMetadata(string.Empty));

    private double _thumbnailSize;

    /// <summary>
    /// Initializes a new instance of <see cref="ImageGallery"/>.
    /// </summary>
    public ImageGallery()
    {
        InitializeComponent();
        // The gallery binds its own XAML to itself. Bindings the host places on this control
        // therefore resolve against the gallery too, unless they name another source.
        DataContext = this;

        // Layout has not run before Loaded, so ActualWidth is 0 until then; both hooks recompute
        // the size once real widths exist.
        Loaded += (_, _) => UpdateThumbnailSize();
        ThumbnailsList.SizeChanged += (_, _) => UpdateThumbnailSize();
    }

    /// <summary>
    /// Gets or sets the folder path containing image files.
    /// </summary>
    public string ImagesFolderPath
    {
        get => (string)GetValue(ImagesFolderPathProperty);
        set => SetValue(ImagesFolderPathProperty, value);
    }

    /// <summary>
    /// Gets or sets the header text displayed above the thumbnails.
    /// </summary>
    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    /// <summary>
    /// Gets the thumbnail size in device independent pixels.
    /// </summary>
    public double ThumbnailSize
    {
        get => _thumbnailSize;
        private set
        {
            // Layout can report widths that differ only by rounding noise; changes of 0.01 or less
            // raise no PropertyChanged, so bound thumbnails are not re-measured for them.
            if (Math.Abs(_thumbnailSize - value) > 0.01)
            {
                _thumbnailSize = value;
                OnPropertyChanged(nameof(ThumbnailSize));
            }
        }
    }

    /// <summary>
    /// Backing collection containing image metadata entries to display.
    /// </summary>
    public ObservableCollection<ThumbnailItem> ImagePaths { get; } = [];

    private static void OnImagesFolderPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ImageGallery gallery)
        {
            return;
        }

        // Runs on every change, including to null or whitespace, which empties the gallery.
        gallery.LoadImages(e.NewValue as string);
    }

    private void UpdateThumbnailSize()
    {
        var scrollBarWidth = SystemParameters.VerticalScrollBarWidth;
        // The scroll bar width is subtracted so a thumbnail fits beside the vertical bar. With a
        // list 300 wide and a 17 wide bar, thumbnails are 283; a list narrower than the bar gives
        // 0, never a negative size.
        var availableWidth = ThumbnailsList.ActualWidth - scrollBarWidth;
        ThumbnailSize = Math.Max(0, availableWidth);
    }

    private void LoadImages(string? folderPath)
    {
        // Clear before validating so an empty, whitespace or missing path leaves no entries from
        // the previous folder.
        ImagePaths.Clear();

        if (string.IsNullOrWhiteSpace(folderPath))
        {
            return;
        }

        if (!Directory.Exists(folderPath))
        {
            return;
        }

        // Extensions match regardless of case, so ".JPG" is included. Only the folder's top level
        // is read, and the order is whatever the file system returns.
        var exts = new[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
        var files = Directory.GetFiles(folderPath)
            .Where(f => exts.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase));

        foreach (var file in files)
        {
            ImagePaths.Add(new ThumbnailItem(file));
        }
    }

    private void ImageGallery_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Reads the folder again on each Loaded while a path is set but nothing is listed. A
        // folder that was missing or empty when the path was assigned is picked up later.
        if (!string.IsNullOrWhiteSpace(ImagesFolderPath) && ImagePaths.Count == 0)
        {
            LoadImages(ImagesFolderPath);
        }
    }

    private void ThumbnailsList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // The first click of a double-click selects the item, so SelectedItem is the one under the
        // cursor; a double-click on empty space opens nothing.
        if (ThumbnailsList.SelectedItem is ThumbnailItem item)
        {
            OnSelectImage(item.Path);
        }
    }

    private void OnSelectImage(string? imagePath)
    {
        if (string.IsNullOrEmpty(imagePath))
        {
            return;
        }

        try
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(imagePath, UriKind.Absolute);
            // OnLoad reads the whole file during EndInit, so the source file is not kept open.
            // Freeze makes the bitmap read-only before it is encoded.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();

            // one temporary copy per image: opening it again overwrites it
            var tempPath = Path.Combine(Path.GetTempPath(), "ImageGallery_" + Path.GetFileNameWithoutExtension(imagePath) + ".jpg");
            // Every format is re-encoded as JPEG at quality 90. This drops transparency, and a GIF
            // yields only the frame the bitmap decoded.
            var encoder = new JpegBitmapEncoder { QualityLevel = 90 };
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                encoder.Save(fs);
            }

            var uri = new Uri(tempPath, UriKind.Absolute);
            // Passing a file URI with UseShellExecute makes the shell open the copy in the user's
            // default viewer. Without UseShellExecute the path would be started as an executable.
            var psi = new ProcessStartInfo
            {
                FileName = uri.AbsoluteUri,
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        catch
        {
            // Ignore failures when trying to open the image in the default viewer
        }
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises <see cref="PropertyChanged"/> for the supplied property name.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Represents a single item displayed in the thumbnails list.
    /// </summary>
    public sealed class ThumbnailItem
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ThumbnailItem"/>.
        /// </summary>
        /// <param name="path">Image path backing the item.</param>
        public ThumbnailItem(string path)
        {
            Path = path;
            // Written out in full because the Path property hides the System.IO.Path class inside
            // this type.
            FileName = System.IO.Path.GetFileName(path);
        }

        /// <summary>
        /// Gets the underlying file system path for the image.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets the file name displayed in the gallery.
        /// </summary>
        public string FileName { get; }
    }
}
