/*
 * Common base for the ISDT date-and-time setters. It holds the port names a subclass discovers,
 * declares the open, close and set-time operations each transport implements, and raises
 * ModuleDateTimeChanged when a subclass reports the module's time. SDTCAN fills AvailablePortNames
 * in its constructor and calls the DateTime overload from its receive thread.
 */
using System;
using System.Collections.Generic;

namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models.SetDateTime
{
    public abstract class SDTBase : ISDT
    {
        /// <summary>
        /// Starts with an empty list so derived constructors can add to it directly.
        /// </summary>
        public SDTBase()
        {
            AvailablePortNames = new List<string>();
        }

        #region Public Properties
        public List<string> AvailablePortNames { get; protected set; }
        #endregion

        #region Abstract Methods
        public abstract void Open(string portName);
        public abstract void Close();
        public abstract void SetModuleDateTimeCurrent();
        public abstract void SetModuleDateTimeGMT();
        #endregion

        #region ModuleDateTimeChanged Event
        public event EventHandler<ModuleDateTimeChangedEventArgs> ModuleDateTimeChanged;
        /// <summary>
        /// The local copy means a handler removed concurrently can't leave a null to call; with no
        /// subscribers nothing is raised.
        /// </summary>
        protected void FireModuleDateTimeChangedEvent(DateTime dt)
        {
            EventHandler<ModuleDateTimeChangedEventArgs> handler = ModuleDateTimeChanged;

            if (handler != null)
                handler(this, new ModuleDateTimeChangedEventArgs(dt));
        }

        /// <summary>
        /// Passes the text straight to ModuleDateTimeChangedEventArgs; this class doesn't parse it.
        /// </summary>
        protected void FireModuleDateTimeChangedEvent(string dt)
        {
            EventHandler<ModuleDateTimeChangedEventArgs> handler = ModuleDateTimeChanged;

            if (handler != null)
                handler(this, new ModuleDateTimeChangedEventArgs(dt));
        }
        #endregion
    }
}
