/*
 * Code-behind for the log file view; it only loads the XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorvaNo.Tools.DataLogger.ToolSuite.Views
{
    /// <summary>
    /// Interaction logic for LogFileView.xaml
    /// </summary>
    public partial class LogFileView : UserControl
    {
        public LogFileView()
        {
            InitializeComponent();
        }
    }
}
