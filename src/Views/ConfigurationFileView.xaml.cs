namespace LorvaNo.Tools.DataLogger.ToolSuite.Views
    {
    using System.Windows;
    using System.Windows.Controls;
    using LorvaNo.Tools.DataLogger.ToolSuite.View_Models;

    /// <summary>
    /// Interaction logic for ConfigurationFileView.xaml
    /// </summary>
    public partial class ConfigurationFileView : UserControl
        {
        /// <summary>
        /// Initializes a new instance of the ConfigurationFileView class.
        /// </summary>
        public ConfigurationFileView()
            {
            // Loads the markup; the named checkboxes and gridCANFilters fields stay null until
            // this call returns.
            InitializeComponent();
            } // ConfigurationFileView ctor
        } // class ConfigurationFileView
    } // namespace
