// Stand-in for Ookii.Dialogs.Wpf (not served by any registry): only the folder dialog the main program opens.
// It hands on to WPF's own OpenFolderDialog.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; } = "";

        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog { FolderName = SelectedPath };
            var result = dialog.ShowDialog();
            if (result == true)
                SelectedPath = dialog.FolderName;
            return result;
        }
    }
}
