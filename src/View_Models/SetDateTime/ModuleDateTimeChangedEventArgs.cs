namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models.SetDateTime
    {
    using System;

    /// <summary>
    /// This class contains the date time obtained from the module.
    /// </summary>
    public class ModuleDateTimeChangedEventArgs : EventArgs
        {
		/// <summary>
		/// Gets the CurrentDateTime.
		/// </summary>
		public DateTime CurrentDateTime { get; private set; }

        /// <summary>
        /// Initializes a new instance of the ModuleDateTimeChangedEventArgs class indicating the 
        /// current date and time, in utc, is to be placed into the dial.
        /// </summary>
        /// <param name="dt">The current date and time.</param>
        public ModuleDateTimeChangedEventArgs( DateTime dt )
            {
            // The value is stored exactly as given; no conversion to UTC happens here.
            CurrentDateTime = dt;
            } // ctor

        /// <summary>
        /// Initializes a new instance of the ModuleDateTimeChangedEventArgs class indicating the 
        /// current date and time, in utc, is to be placed into the dial.
        /// </summary>
        /// <param name="dt">The current date and time.</param>
        public ModuleDateTimeChangedEventArgs( string dt )
            {
            DateTime n;
            // A null or unparsable string does not throw: TryParse leaves n at DateTime.MinValue,
            // which then becomes CurrentDateTime. Parsing uses the current culture.
            DateTime.TryParse( dt, out n );
            CurrentDateTime = n;
            } // ctor
        } // class ModuleDateTimeChangedEventArgs           
    } // namespace
