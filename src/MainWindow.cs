namespace LorvaNo.Tools.DataLogger.ToolSuite
    {
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using LorvaNo.Tools.DataLogger.ToolSuite.View_Models;
    using LorvaNo.Tools.DataLogger.ToolSuite.Views;
    using System.Security;

    /// <summary>
    /// Interaction logic for MainWindow.xaml. 
    /// </summary>
    public partial class MainWindow : Window
        {
        /// <summary>
        /// Initializes a new instance of the MainWindow class. 
        /// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		public MainWindow()
            {
            // Loads the XAML first so the named menu items and mainContent exist before the view
            // model is attached and bindings are evaluated.
            InitializeComponent();
            // The view model lives on as the DataContext after the constructor returns, which is
            // why the dispose-before-losing-scope warning is suppressed on this constructor.
            this.DataContext = new MainVM();
            } // ctor

        /// <summary>
        /// Gets the view model that the constructor set as the DataContext.
        /// </summary>
        private MainVM ViewModel
            {
            get
                {
                return (MainVM)this.DataContext;
                } // getter
            } // ViewModel

        /// <summary>
        /// Save a workspace when it has changes to save.
        /// </summary>
        /// <param name="workspace">The workspace, or null when there is none.</param>
        private static void SaveWorkspace( WorkspaceVM workspace )
            {
            if ( workspace != null && workspace.SaveCommand.CanExecute( null ) )
                {
                workspace.SaveCommand.Execute( null );
                } // if
            } // SaveWorkspace

        /// <summary>
        /// Create a new LorvaNo configuration file.
        /// </summary>
        /// <param name="sender">The Control that threw this event.</param>
        /// <param name="e">Any additional event data.</param>
        private void miNewConfig_Click( object sender, RoutedEventArgs e )
            {
            ViewModel.CreateNewConfigurationFile.Execute( null );
            } // miNewConfig_Click

        /// <summary>
        /// Open a LorvaNo configuration file.
        /// </summary>
        /// <param name="sender">The Control that threw this event.</param>
        /// <param name="e">Any additional event data.</param>
        private void miOpenConfig_Click( object sender, RoutedEventArgs e )
            {
            ViewModel.OpenConfigurationFile.Execute( null );
            } // miOpenConfig_Click

        /// <summary>
        /// Open a LorvaNo log file.
        /// </summary>
        /// <param name="sender">The Control that threw this event.</param>
        /// <param name="e">Any additional event data.</param>
        private void miOpenLog_Click( object sender, RoutedEventArgs e )
            {
            } // miOpenLog_Click

        /// <summary>
        /// Save the curently selected configuration file.
        /// </summary>
        /// <param name="sender">The Control that threw this event.</param>
        /// <param name="e">Any additional event data.</param>
        private void miSave_Click( object sender, RoutedEventArgs e )
            {
            // The current item is the selected tab, which MainVM.SetActiveWorkspace moves.
            SaveWorkspace( CollectionViewSource.GetDefaultView( ViewModel.Workspaces ).CurrentItem as WorkspaceVM );
            } // miSave_Click

        /// <summary>
        /// Save all the open configuration files.
        /// </summary>
        /// <param name="sender">The Control that threw this event.</param>
        /// <param name="e">Any additional event data.</param>
        private void miSaveAll_Click( object sender, RoutedEventArgs e )
            {
            foreach ( WorkspaceVM workspace in ViewModel.Workspaces )
                {
                SaveWorkspace( workspace );
                } // foreach workspace
            } // miSaveAll_Click

        /// <summary>
        /// Close this application.
        /// </summary>
        /// <param name="sender">The Control that threw this event.</param>
        /// <param name="e">Any additional event data.</param>
        private void miExit_Click( object sender, RoutedEventArgs e )
            {
            // App.xaml sets no ShutdownMode, so the default applies and the application ends once
            // this is the last open window to close.
            Close();
            } // miExit_Click

        /// <summary>
        /// Show the About form.
        /// </summary>
        /// <param name="sender">The Control that threw this event.</param>
        /// <param name="e">Any additional event data.</param>
        private void miAbout_Click( object sender, RoutedEventArgs e )
            {
            // A new About window is created on every click, so no state carries over between
            // openings.
            var w = new About();
            // ShowDialog blocks this handler and disables the application's other windows until
            // About closes.
            w.ShowDialog();
            } // miAbout_Click
        } // class MainWindow
    } // namespace
