/*
 * Reads and sets a module's clock over a CAN channel through KvaserCANLib. The constructor lists
 * the channels by device name; Open puts the chosen one on the bus and starts a background thread
 * that keeps requesting the module's date and time and raises ModuleDateTimeChanged with each
 * reply. The set methods send the host clock as seconds since the Unix epoch on the open handle.
 * Close stops the thread before closing the handle, and Open calls Close first. DataPacket holds
 * one frame's fields and renders them as XML-like text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models.SetDateTime
{
    public class SDTCAN : SDTBase 
    {
        #region Private Members
        /// <summary>
        /// Zero is a valid handle value, so -1 marks that no channel is open and Close skips it.
        /// </summary>
        private int _Handle = -1;
        private Thread _ReceiveDateTimeThread;
        private volatile bool _AbortThreads = false;
        /// <summary>
        /// Maps each device name to the channel index it was read from; Open finds the index
        /// through GetChannel.
        /// </summary>
        private Dictionary<string, int> _ChannelRefs = new Dictionary<string, int>();
        #endregion

        public SDTCAN()
            : base()
        {
            try
            {
                int numChannels = 0;

                // The library is unloaded and initialized again on every construction, before the
                // channels are counted.
                KvaserCANLib.canUnloadLibrary();
                KvaserCANLib.canInitializeLibrary();

                KvaserCANLib.canStatus status = KvaserCANLib.canGetNumberOfChannels(ref numChannels);

                if (status == KvaserCANLib.canStatus.canOK)
                {
                    for (int i = 0; i < numChannels; i++)
                    {
                        string portName = string.Empty;
                        // Only channels whose name can be read are listed; a repeated name makes
                        // Dictionary.Add throw, and the catch below ends the enumeration there.
                        status = KvaserCANLib.canGetChannelData(i, KvaserCANLib.canChannelData_Device_Name, ref portName);
                        if (status == KvaserCANLib.canStatus.canOK)
                        {
                            AvailablePortNames.Add(portName);
                            _ChannelRefs.Add(portName, i);
                        }
                    }
                }
            }
            catch
            {
                // Eat any kind of exceptions
            }
        }

        public override void Open(string portName)
        {
            // Closing first stops any receive thread and releases a previous handle, so one
            // instance drives one channel at a time.
            Close();

            // An unknown port name gives channel -1 from GetChannel; any negative result from
            // canOpenChannel is thrown as an exception carrying that code.
            this._Handle = KvaserCANLib.canOpenChannel(GetChannel(portName), 32);
            if (this._Handle >= 0)
            {
                // The queues are flushed after bus-on so the new thread starts with no stale
                // frames.
                KvaserCANLib.canSetBusParams(this._Handle, (int)KvaserCANLib.canBitRate.canBITRATE_250K, 0, 0, 0, 0, 0);
                KvaserCANLib.canBusOn(this._Handle);

                KvaserCANLib.canFlushReceiveQueue(this._Handle);
                KvaserCANLib.canFlushTransmitQueue(this._Handle);

                // Close left the flag true, so it is cleared before the new thread starts; the
                // handle is passed in as the thread's argument.
                _AbortThreads = false;
                _ReceiveDateTimeThread = new Thread(ReceiveDateTimeRequestThread);
                _ReceiveDateTimeThread.IsBackground = true;
                _ReceiveDateTimeThread.Name = "ReceiveDateTimeThread";
                _ReceiveDateTimeThread.Start(this._Handle);
            }
            else
            {
                throw new Exception(string.Format("KVaserCANLib.canOpenChannel failed with return code {0}.", this._Handle));
            }
        }

        public override void Close()
        {
            // Setting the volatile flag and joining waits until the thread finishes its current
            // read wait or its one-second sleep, so Close can block that long; the join comes
            // before the handle is closed so the thread never uses a closed handle.
            if (this._ReceiveDateTimeThread != null)
            {
                _AbortThreads = true;
                this._ReceiveDateTimeThread.Join();
                this._ReceiveDateTimeThread = null;
            }

            // The handle is reset after closing, so calling Close twice closes the handle once.
            if (this._Handle >= 0)
            {
                KvaserCANLib.canBusOff(this._Handle);
                KvaserCANLib.canClose(this._Handle);
                this._Handle = -1;
            }
        }


        public override void SetModuleDateTimeCurrent()
        {
            // Local time as whole seconds since the Unix epoch; the Int32 cast drops fractions.
            // BitConverter uses machine byte order, low byte first on little-endian hardware,
            // which matches how the receive thread decodes replies: one second past the epoch is
            // 01 00 00 00.
            TimeSpan t = DateTime.Now - new DateTime(1970, 01, 01);
            Int32 x = (Int32)t.TotalSeconds;

            byte[] dch = BitConverter.GetBytes(x);

            KvaserCANLib.canWrite(this._Handle, (int)(KvaserCANLib.SystemExtenedCommandCANIDs.CAN_MOBILIZER_SYS_EXT_CMD_SET_DATE_TIME), dch, 4, (uint)KvaserCANLib.MessageFlag.canMSG_STD);
        }

        public override void SetModuleDateTimeGMT()
        {
            // Same as SetModuleDateTimeCurrent but counts from UTC.
            TimeSpan t = DateTime.UtcNow - new DateTime(1970, 01, 01);
            Int32 x = (Int32)t.TotalSeconds;

            byte[] dch = BitConverter.GetBytes(x);

            KvaserCANLib.canWrite(this._Handle, (int)(KvaserCANLib.SystemExtenedCommandCANIDs.CAN_MOBILIZER_SYS_EXT_CMD_SET_DATE_TIME), dch, 4, (uint)KvaserCANLib.MessageFlag.canMSG_STD);
        }

        /// <summary>
        /// Polling loop: send a date/time request, wait for the matching reply, raise
        /// ModuleDateTimeChanged with it, then sleep one second and repeat until _AbortThreads is
        /// set.
        /// </summary>
        private void ReceiveDateTimeRequestThread(object parm)
        {
            int handle = (int)parm;
            // The handle is this thread's own copy, so Close resetting _Handle doesn't affect it
            // while Join waits.
            if (handle < 0)
                return;

            while (!this._AbortThreads)
            {
                KvaserCANLib.canStatus status = KvaserCANLib.canWrite(handle, (int)(KvaserCANLib.SystemExtenedCommandCANIDs.CAN_MOBILIZER_SYS_EXT_CMD_REQ_DATE_TIME), new byte[0], 0, (uint)KvaserCANLib.MessageFlag.canMSG_STD);

                DateTime timeNow = DateTime.Now;
                while (!this._AbortThreads)
                {
                    int id;
                    byte[] buffer = new byte[8];
                    uint dlc;
                    uint flags;
                    uint timeStamp;

                    // Waits up to the library timeout of 500 for a frame; frames with other IDs
                    // are skipped and the wait repeats.
                    status = KvaserCANLib.canReadWait(handle, out id, buffer, out dlc, out flags, out timeStamp, 500);

                    DateTime newTimeNow = DateTime.Now;

                    if (status == KvaserCANLib.canStatus.canOK)
                    {
                        if (id == (int)KvaserCANLib.SystemExtenedCommandCANIDs.CAN_MOBILIZER_SYS_EXT_CMD_GET_DATE_TIME)
                        {
                            // Only replies flagged as standard frames are decoded.
                            if ((flags & (uint)KvaserCANLib.MessageFlag.canMSG_STD) == (uint)KvaserCANLib.MessageFlag.canMSG_STD)
                            {
                                // The four data bytes are read low byte first: 10 00 00 00 gives
                                // 16, so deviceTime is 16 seconds after the epoch.
                                long seconds = (buffer[3] << 24) + (buffer[2] << 16) + (buffer[1] << 8) + buffer[0];
                                DateTime deviceTime = new DateTime(1970, 01, 01).AddSeconds(seconds);

                                // Raised on this background thread, so handlers that update WPF
                                // elements must dispatch to the UI thread.
                                FireModuleDateTimeChangedEvent(deviceTime);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // If the read failed, then break out of here once the wait time has elapsed
                        TimeSpan timeElapsed = newTimeNow.Subtract(timeNow);
                        // Elapsed time is measured from when the request was sent, so a failed
                        // read more than 500 ms after it ends the wait, and a new request follows
                        // the sleep.
                        if (timeElapsed.TotalMilliseconds > 500)
                            break;
                    }
                }

                Thread.Sleep(1000);
            }
        }


        /// <summary>
        /// Returns -1 for names not found when the channels were listed.
        /// </summary>
        private int GetChannel(string portName)
        {
            if (_ChannelRefs.ContainsKey(portName))
                return _ChannelRefs[portName];
            else
                return -1;
        }
    }

    public class DataPacket 
    {
        private bool m_bExtended;

        public int MessageID { get; set; }
        public byte[] Data { get; set; }
        public UInt32 MessageLength { get; set; }
        public UInt32 Flags { get; set; }
        public UInt32 TimeStamp { get; set; }
        /// <summary>
        /// Keeps the canMSG_EXT bit in Flags in step with this value; setting Flags directly
        /// afterwards doesn't change Extended.
        /// </summary>
        public bool Extended
        {
            get
            {
                return m_bExtended;
            }
            set
            {
                m_bExtended = value;
                if (m_bExtended)
                    this.Flags = (this.Flags | (UInt32)KvaserCANLib.MessageFlag.canMSG_EXT);
                else
                    this.Flags = (this.Flags & (UInt32)(~KvaserCANLib.MessageFlag.canMSG_EXT));
            }
        }

        public string XmlString
        {
            get
            {
                return ToXml();
            }
        }

        /// <summary>
        /// MessageId prints as 8 hex digits and each data byte as 2 hex digits plus a space: ID
        /// 0x123 with length 2 and data AB 01 gives a MessageId of 00000123 and Data of "AB 01 ".
        /// Data must hold at least MessageLength bytes, or indexing throws.
        /// </summary>
        public virtual string ToXml()
        {
            string s = "<CANDataPacket>";
            s += string.Format("<MessageId>{0:X8}</MessageId>", this.MessageID);
            s += string.Format("<MessageLength>{0}</MessageLength>", this.MessageLength);
            s += string.Format("<TimeStamp>{0}</TimeStamp>", this.TimeStamp);
            s += string.Format("<Extended>{0}</Extended>", this.Extended);
            s += string.Format("<Flags>{0}</Flags>", this.Flags);
            s += "<Data>";

            for (int i = 0; i < this.MessageLength; i++)
            {
                s += string.Format("{0:X2} ", this.Data[i]);
            }
            s += "</Data>";

            s += "</CANDataPacket>";

            return s;
        }

        public override string ToString()
        {
            return ToXml();
        }
    }
}
