/*
 * Declares the data logger link behind the set date/time feature: list and open a port, set the
 * module to current or GMT time, and report changes through an event.
 */
namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models.SetDateTime
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The SetModuleDateTime datalogger interface.
    /// </summary>
    internal interface ISDT
    {
        event EventHandler<ModuleDateTimeChangedEventArgs> ModuleDateTimeChanged;

        List<string> AvailablePortNames { get; }

        void Open(string portName);

        void Close();

        void SetModuleDateTimeCurrent();

        void SetModuleDateTimeGMT();
    }
}
