using System.Windows;
using System.Windows.Controls;

namespace LorvaNo.Tools.DataLogger.ToolSuite.Views
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            // Loads the window content from its XAML; every element used from code must exist
            // after this call.
            InitializeComponent();
        }
    }
}
