namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models
    {
    using LorvaNo.Tools.DataLogger.ToolSuite.Utilities;

    /// <summary>
    /// Has no members of its own. Everything it exposes comes from ViewModelBase.
    /// </summary>
    public class LogFileVM : ViewModelBase
        {
        /// <summary>
        /// Initializes a new instance of the LogFileVM class.
        /// </summary>
        public LogFileVM()
            {
            } // LogFileVM ctor
        }
    } // namespace
