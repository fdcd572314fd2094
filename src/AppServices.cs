/*
 * Wraps the WPF open and save file dialogs behind IAppServices, so view models can ask the user
 * for a path without touching UI types. Each method shows a dialog preset with the given name,
 * filter and extension, and returns the chosen path, or an empty string when the user cancels.
 */
namespace LorvaNo.Tools.DataLogger.ToolSuite
{
    using Microsoft.Win32;
    using LorvaNo.Tools.DataLogger.ToolSuite.Interfaces;

    public class AppServices : IAppServices
    {
        /// <summary>
        /// Returns a single selected file name, via User Notify.
        /// </summary>
        public string OpenFileDialog(string fileName, string filter, string defaultExt)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Filter = filter;
            openFileDlg.DefaultExt = defaultExt;
            // Only one file can be picked, so FileName holds the whole answer.
            openFileDlg.Multiselect = false;
            openFileDlg.FileName = fileName;
            bool? result = openFileDlg.ShowDialog();

            // ShowDialog returns a nullable bool, and both null and false count as a cancel;
            // callers such as MainVM test the result with IsNullOrEmpty.
            if (result == null || !result.Value)
            {
                return string.Empty;
            }

            return openFileDlg.FileName;
        }

        /// <summary>
        /// Returns a single selected file name, via User Notify.
        /// </summary>
        public string SaveFileDialog(string fileName, string filter, string defaultExt)
        {
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.Filter = filter;
            saveFileDlg.DefaultExt = defaultExt;
            saveFileDlg.FileName = fileName;
            bool? result = saveFileDlg.ShowDialog();

            // As with the open dialog, an empty string signals a cancel rather than a null.
            if (result == null || !result.Value)
            {
                return string.Empty;
            }

            return saveFileDlg.FileName;
        }

    }
}
