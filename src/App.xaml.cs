using System.Windows;

namespace LorvaNo.Tools.DataLogger.ToolSuite
    {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
        {
        } // class App
    } // namespace
