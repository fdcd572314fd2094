/*
 * Declares the two file-picking calls the view models use; AppServices implements them with WPF
 * dialogs.
 */
namespace LorvaNo.Tools.DataLogger.ToolSuite.Interfaces
{
    public interface IAppServices
    {
        string OpenFileDialog(string fileName, string filter, string defaultExt);
        string SaveFileDialog(string fileName, string filter, string defaultExt);
    }
}
