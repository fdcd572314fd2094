namespace LorvaNo.Tools.DataLogger.ToolSuite.Views
    {
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for FirmwareBinGenerator.xaml
    /// </summary>
    public partial class FirmwareBinGenerator : UserControl
        {
        /// <summary>
        /// Initializes a new instance of the FirmwareBinGenerator class.
        /// </summary>
        public FirmwareBinGenerator()
            {
            // The markup holds only an empty Grid, so loading it is all the construction this view
            // needs.
            InitializeComponent();
            } // FirmwareBinGenerator( ctor
        } // class FirmwareBinGenerator
    } // namespace
