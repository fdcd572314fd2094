namespace LorvaNo.Tools.DataLogger.ToolSuite.Views
    {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SetModuleDateTimeView.xaml
    /// </summary>
    public partial class SetModuleDateTimeView : UserControl
        {
        /// <summary>
        /// Initializes a new instance of the SetModuleDateTimeView class.
        /// </summary>
        public SetModuleDateTimeView()
            {
            InitializeComponent();
            } // SetModuleDateTimeView ctor
        } // class SetModuleDateTimeView
    } // namespace
