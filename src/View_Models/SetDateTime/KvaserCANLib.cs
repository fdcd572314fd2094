using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models.SetDateTime
{
    /// <summary>
    /// P/Invoke wrapper of the Kvaser CANlib driver (canlib32.dll on Windows), holding only what
    /// SDTCAN and DataPacket use. CANlib's C long is 32 bits on Windows, so it is int here.
    /// </summary>
    public static class KvaserCANLib
    {
        private const string CANLIB = "canlib32";

        /// <summary>
        /// The channel data item that holds the device's name as ASCII text.
        /// </summary>
        public const int canChannelData_Device_Name = 26;

        public enum canStatus
        {
            canOK = 0
        }

        public enum canBitRate
        {
            canBITRATE_250K = -3
        }

        public enum MessageFlag : uint
        {
            canMSG_STD = 0x2,
            canMSG_EXT = 0x4
        }

        /// <summary>
        /// The module's standard (11-bit) ids for its date/time commands.
        /// </summary>
        public enum SystemExtenedCommandCANIDs
        {
            CAN_MOBILIZER_SYS_EXT_CMD_SET_DATE_TIME = 0x7E0,
            CAN_MOBILIZER_SYS_EXT_CMD_REQ_DATE_TIME = 0x7E1,
            CAN_MOBILIZER_SYS_EXT_CMD_GET_DATE_TIME = 0x7E2
        }

        [DllImport(CANLIB)]
        public static extern void canInitializeLibrary();

        [DllImport(CANLIB)]
        public static extern canStatus canUnloadLibrary();

        [DllImport(CANLIB)]
        public static extern canStatus canGetNumberOfChannels(ref int channelCount);

        [DllImport(CANLIB, EntryPoint = "canGetChannelData")]
        private static extern canStatus canGetChannelData(int channel, int item, [Out] byte[] buffer, UIntPtr bufsize);

        /// <summary>
        /// Reads a text item of a channel, such as canChannelData_Device_Name; value is left as it
        /// was unless the call succeeds.
        /// </summary>
        public static canStatus canGetChannelData(int channel, int item, ref string value)
        {
            byte[] buffer = new byte[256];
            canStatus status = canGetChannelData(channel, item, buffer, (UIntPtr)buffer.Length);
            if (status == canStatus.canOK)
            {
                int length = Array.IndexOf(buffer, (byte)0);
                value = Encoding.ASCII.GetString(buffer, 0, length < 0 ? buffer.Length : length);
            }
            return status;
        }

        /// <summary>
        /// Returns a handle, or a negative canStatus when the channel can't be opened.
        /// </summary>
        [DllImport(CANLIB)]
        public static extern int canOpenChannel(int channel, int flags);

        [DllImport(CANLIB)]
        public static extern canStatus canSetBusParams(int handle, int freq, uint tseg1, uint tseg2, uint sjw, uint noSamp, uint syncmode);

        [DllImport(CANLIB)]
        public static extern canStatus canBusOn(int handle);

        [DllImport(CANLIB)]
        public static extern canStatus canBusOff(int handle);

        [DllImport(CANLIB)]
        public static extern canStatus canClose(int handle);

        [DllImport(CANLIB)]
        public static extern canStatus canFlushReceiveQueue(int handle);

        [DllImport(CANLIB)]
        public static extern canStatus canFlushTransmitQueue(int handle);

        [DllImport(CANLIB)]
        public static extern canStatus canWrite(int handle, int id, byte[] msg, uint dlc, uint flag);

        [DllImport(CANLIB)]
        public static extern canStatus canReadWait(int handle, out int id, [Out] byte[] msg, out uint dlc, out uint flag, out uint time, uint timeout);
    }
}
