using System.Windows.Forms;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Lets the user pick a folder; <see cref="Folder"/> is where it starts and what was picked.
    /// </summary>
    public class FolderPickerDialog
    {
        public string Folder { get; set; }

        /// <summary>True when a folder was picked, false when the dialog was cancelled</summary>
        public bool ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = Folder ?? string.Empty })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                Folder = dialog.SelectedPath;
                return true;
            }
        }
    }
}
