/*
 * Holds one data logger configuration and reads and writes it as a text file of Key=Value lines.
 * Create builds a default set that is not yet on disk, Load parses an existing file into a fresh
 * instance, and Save writes an instance back to its FileName. The private convert helpers
 * translate enum values to the short text tokens used in the file, in both directions, and throw
 * ArgumentException on anything unknown. Filters live in a fixed array of MAX_FILTERS slots, where
 * a null entry is an empty slot; AddFilter fills the slots in order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LorvaNo.Tools.DataLogger.ToolSuite.Model
{
    public class MEConfigurationFile
    {
        public enum E_LogType
        {
            Standard = 0,
            Circular
        }

        public enum E_DATALOGGER_DEBUG
        {
            None = 0,
            Serial,
            CAN
        }

        public enum E_DATALOGGER_BUS_SPEED
        {
            BAUD_100K,
            BAUD_125K,
            BAUD_250K,
            BAUD_500K,
            BAUD_1M
        }

        public enum E_CAN_MSG_TYPE
        {
            Standard = 0,
            Extended
        }

        /// <summary>
        /// Size of the Filters array; once every slot is taken, AddFilter returns false instead of
        /// throwing.
        /// </summary>
        public const uint MAX_FILTERS = 10;
        /// <summary>
        /// 2047 is 2^11 - 1, the largest standard (11-bit) id, 0x7FF.
        /// </summary>
        public static readonly uint MAX_11BIT_ID = 2047;
        /// <summary>
        /// 2 &lt;&lt; 28 is 2^29 = 536870912, so this is 536870911 (0x1FFFFFFF), the largest 29-bit
        /// extended id.
        /// </summary>
        public static readonly uint MAX_29BIT_ID = (2 << 28) - 1;

        /// <summary>
        /// One id range, from StartingMessageID to EndingMessageID, together with the frame type it
        /// applies to; AddFilter checks that start is not greater than end.
        /// </summary>
        public class CANFilter
        {
            public uint StartingMessageID { get; set; }
            public uint EndingMessageID { get; set; }
            public E_CAN_MSG_TYPE MessageType { get; set; }
        }

        /// <summary>
        /// Filters starts as MAX_FILTERS null slots, CANId as 0xFE, and BusSpeed as its zero value
        /// BAUD_100K, which is the first enum member; Load keeps these defaults for any key the
        /// file lacks.
        /// </summary>
        public MEConfigurationFile()
        {
            Filters = new CANFilter[MAX_FILTERS];
            UseErrorPassiveDetection = false;
            CANId = 0xFE;
        }

        /// <summary>
        /// Used only by Create, which then fills in the default settings.
        /// </summary>
        private MEConfigurationFile(string fileName)
            : this()
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
        public E_DATALOGGER_BUS_SPEED BusSpeed { get; private set; }
        public CANFilter[] Filters { get; internal set; }
        public bool UseErrorPassiveDetection { get; set; }
        public UInt32 CANId { get; set; }
        public bool OutputDebugToCAN { get; set; }
        public E_LogType LogType { get; set; }
        public bool AutoFlush { get; set; }

        #region Adding CAN Filters
        /// <summary>
        /// Replaces the array instead of clearing it in place, so every slot becomes empty again.
        /// </summary>
        public void ClearFilters()
        {
            Filters = new CANFilter[MAX_FILTERS];
        }

        /// <summary>
        /// Validates the range against the id width of its type, then stores it in the first empty
        /// slot. For example, Standard 0x100..0x1FF passes, while Standard 0..2048 throws.
        /// Duplicates are not checked, so the same range added twice takes two slots.
        /// </summary>
        public bool AddFilter(UInt32 startingID, UInt32 endingID, E_CAN_MSG_TYPE CAN_msg_type)
        {
            // Validation.
            if (CAN_msg_type == E_CAN_MSG_TYPE.Standard)
            {
                if (startingID > endingID)
                {
                    throw new ArgumentException("starting id can't be greater than ending id.");
                }

                if (startingID > MAX_11BIT_ID || endingID > MAX_11BIT_ID)
                {
                    throw new ArgumentException(string.Format("11bit id's can't be greater than {0}", MAX_11BIT_ID));
                }
            }
            else
            {
                if (startingID > endingID)
                {
                    throw new ArgumentException("starting id can't be greater than ending id.");
                }

                if (startingID > MAX_29BIT_ID || endingID > MAX_29BIT_ID)
                {
                    throw new ArgumentException(string.Format("29bit id's can't be greater than {0}", MAX_29BIT_ID));
                }
            }


            // The first null slot wins, so filters keep the order they were added in, which is
            // also the order Save writes them.
            for (int i = 0; i < MAX_FILTERS; ++i)
            {
                if (Filters[i] == null)
                {
                    Filters[i] = new CANFilter();
                    Filters[i].StartingMessageID = startingID;
                    Filters[i].EndingMessageID = endingID;
                    Filters[i].MessageType = CAN_msg_type;
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Takes the tokens listed by GetSupportedBusSpeeds, such as "250K"; any other text throws
        /// ArgumentException.
        /// </summary>
        public void SetBusSpeed(string busSpeed)
        {
            BusSpeed = convertBusSpeed(busSpeed);
        }

        public static string GetBusSpeedString(E_DATALOGGER_BUS_SPEED busSpeed)
        {
            return convertBusSpeed(busSpeed);
        }

        public void SetOutputDebugToCAN(bool ouputDebugToCAN)
        {
            OutputDebugToCAN = ouputDebugToCAN;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here, so the text must match an enum name such as
        /// "Circular", as returned by GetSupportedLogTypes; an unknown name throws
        /// ArgumentException.
        /// </summary>
        internal void SetLogType(string logType)
        {
            LogType = (E_LogType)Enum.Parse(typeof(E_LogType), logType);
        }

        /// <summary>
        /// Sets defaults of 250K and two catch-all filters covering every standard and every
        /// extended id, using two of the ten slots. Nothing is written to disk until Save is
        /// called.
        /// </summary>
        public static MEConfigurationFile Create(string fileName)
        {
            MEConfigurationFile meConfigFile = new MEConfigurationFile(fileName);
            meConfigFile.BusSpeed = E_DATALOGGER_BUS_SPEED.BAUD_250K;
            meConfigFile.AddFilter(0, MAX_11BIT_ID, E_CAN_MSG_TYPE.Standard);
            meConfigFile.AddFilter(0, MAX_29BIT_ID, E_CAN_MSG_TYPE.Extended);
            meConfigFile.LogType = E_LogType.Standard;
            meConfigFile.OutputDebugToCAN = false;
            return meConfigFile;
        }

        /// <summary>
        /// Returns null when the file does not exist. Otherwise filters are added to the empty
        /// array from the constructor, so a file with no Filter lines loads with no filters.
        /// </summary>
        public static MEConfigurationFile Load(string fileName)
        {
            MEConfigurationFile meConfigFile = new MEConfigurationFile();
            meConfigFile.FileName = fileName;
            if (File.Exists(fileName))
            {
                // Opened for reading only, so a read-only file loads too; the using declarations
                // close it when a bad value throws inside the loop.
                using FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read);
                using StreamReader sr = new StreamReader(fs);

                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // A line counts only if it splits into exactly two parts, so lines with no '='
                    // or with more than one are skipped, and so are unknown keys.
                    string[] lineParts = line.Split(new char[] { '=' });
                    if (lineParts.Length == 2)
                    {
                        // Keys are matched case-insensitively; values are not upper-cased for
                        // BusSpeed or the filter fields, but the convert helpers accept upper and
                        // lower case tokens.
                        switch (lineParts[0].ToUpper())
                        {
                            case "BUSSPEED":
                                meConfigFile.BusSpeed = convertBusSpeed(lineParts[1]);
                                break;
                            case "FILTER":
                                // Expects start,end,type, for example "0x0,0x7ff,S". Base-16
                                // conversion accepts the 0x prefix that Save writes. A bad hex
                                // value, a bad type or an invalid range throws; once ten filters
                                // are present, further ones are dropped because the false from
                                // AddFilter is ignored.
                                string[] parts = lineParts[1].Split(new char[] { ',' });
                                if (parts.Length == 3)
                                {
                                    meConfigFile.AddFilter(Convert.ToUInt32(parts[0], 16),
                                        Convert.ToUInt32(parts[1], 16),
                                        convertCANMsgType(parts[2]));
                                }
                                break;
                            case "OUTPUTDEBUGTOCAN":
                                // Only "T" in either case means true; any other value means false.
                                meConfigFile.OutputDebugToCAN = lineParts[1].ToUpper() == "T";
                                break;
                            case "USEERRORPASSIVEDETECTION":
                                meConfigFile.UseErrorPassiveDetection = lineParts[1].ToUpper() == "T";
                                break;
                            case "CANID":
                                meConfigFile.CANId = Convert.ToUInt32(lineParts[1], 16);
                                break;
                            case "LOGTYPE":
                                // "C" in either case selects Circular; any other value falls back
                                // to Standard.
                                meConfigFile.LogType = lineParts[1].ToUpper() == "C" ? E_LogType.Circular : E_LogType.Standard;
                                break;
                            case "AUTOFLUSH":
                                meConfigFile.AutoFlush = lineParts[1].ToUpper() == "T";
                                break;
                        }
                    }
                }
                sr.Close();
                return meConfigFile;
            }
            return null;
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file. Keys are written in a fixed order, with
        /// ids in lowercase hex, so a filter from 0 to 2047 of type Standard becomes
        /// "Filter=0x0,0x7ff,S".
        /// </summary>
        public static void Save(MEConfigurationFile meConfigFile)
        {
            string filename = meConfigFile.FileName;
            FileStream fs = File.Open(filename, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);

            sw.WriteLine(string.Format("BusSpeed={0}", convertBusSpeed(meConfigFile.BusSpeed)));
            for (int i = 0; i < MAX_FILTERS; ++i)
            {
                CANFilter filter = meConfigFile.Filters[i];
                if (filter != null)
                {
                    sw.WriteLine(string.Format("Filter=0x{0:x},0x{1:x},{2}", filter.StartingMessageID,
                        filter.EndingMessageID, convertCANMsgType(filter.MessageType)));
                }
            }
            sw.WriteLine(string.Format("LogType={0}", meConfigFile.LogType == E_LogType.Circular ? "C" : "S"));
            sw.WriteLine(string.Format("OutputDebugToCAN={0}", meConfigFile.OutputDebugToCAN ? "T" : "F"));
            // Both lines are written only together. A CANId kept while detection is off is not
            // saved, and a later Load returns the 0xFE default instead.
            if (meConfigFile.UseErrorPassiveDetection && meConfigFile.CANId > 0)
            {
                sw.WriteLine("UseErrorPassiveDetection=T");
                sw.WriteLine(string.Format("CANId=0x{0:x}", meConfigFile.CANId));
            }
            // AutoFlush is written only when true; Load leaves it false when the key is missing,
            // so the value survives a save and reload.
            if (meConfigFile.AutoFlush)
            {
                sw.WriteLine("AutoFlush=T");
            }

            sw.Close();
        }


        /// <summary>
        /// Built from the enum through the same helper Save uses, so each entry is a valid argument
        /// to SetBusSpeed.
        /// </summary>
        public static List<string> GetSupportedBusSpeeds()
        {
            return new List<string>() {
                    convertBusSpeed(E_DATALOGGER_BUS_SPEED.BAUD_100K),
                    convertBusSpeed(E_DATALOGGER_BUS_SPEED.BAUD_125K),
                    convertBusSpeed(E_DATALOGGER_BUS_SPEED.BAUD_250K),
                    convertBusSpeed(E_DATALOGGER_BUS_SPEED.BAUD_500K),
                    convertBusSpeed(E_DATALOGGER_BUS_SPEED.BAUD_1M)
                    };
        }

        /// <summary>
        /// Accepts exact all-upper or all-lower tokens, such as "1M" or "1m"; mixed forms or text
        /// with spaces throw.
        /// </summary>
        private static E_DATALOGGER_BUS_SPEED convertBusSpeed(string busSpeed)
        {
            switch (busSpeed)
            {
                case "100K":
                case "100k":
                    return E_DATALOGGER_BUS_SPEED.BAUD_100K;
                case "125K":
                case "125k":
                    return E_DATALOGGER_BUS_SPEED.BAUD_125K;
                case "250K":
                case "250k":
                    return E_DATALOGGER_BUS_SPEED.BAUD_250K;
                case "500K":
                case "500k":
                    return E_DATALOGGER_BUS_SPEED.BAUD_500K;
                case "1M":
                case "1m":
                    return E_DATALOGGER_BUS_SPEED.BAUD_1M;
                default:
                    throw new ArgumentException(string.Format("Unable to convert {0} to an E_DATALOGGER_BUS_SPEED value.", busSpeed));
            }
        }

        /// <summary>
        /// The default branch is reached only by a value cast from outside the defined members.
        /// </summary>
        private static string convertBusSpeed(E_DATALOGGER_BUS_SPEED busSpeed)
        {
            switch (busSpeed)
            {
                case E_DATALOGGER_BUS_SPEED.BAUD_100K:
                    return "100K";
                case E_DATALOGGER_BUS_SPEED.BAUD_125K:
                    return "125K";
                case E_DATALOGGER_BUS_SPEED.BAUD_250K:
                    return "250K";
                case E_DATALOGGER_BUS_SPEED.BAUD_500K:
                    return "500K";
                case E_DATALOGGER_BUS_SPEED.BAUD_1M:
                    return "1M";
                default:
                    throw new ArgumentException(string.Format("Unable to convert {0} to a string value.", busSpeed));
            }
        }

        /// <summary>
        /// Maps the third Filter field: S or s is Standard, E or e is Extended.
        /// </summary>
        private static E_CAN_MSG_TYPE convertCANMsgType(string msgType)
        {
            switch (msgType)
            {
                case "S":
                case "s":
                    return E_CAN_MSG_TYPE.Standard;
                case "E":
                case "e":
                    return E_CAN_MSG_TYPE.Extended;
                default:
                    throw new ArgumentException(string.Format("Unable to convert {0} to a valid E_CAN_MSG_TYPE value.", msgType));
            }
        }

        private static string convertCANMsgType(E_CAN_MSG_TYPE msgType)
        {
            switch (msgType)
            {
                case E_CAN_MSG_TYPE.Standard:
                    return "S";
                case E_CAN_MSG_TYPE.Extended:
                    return "E";
                default:
                    throw new ArgumentException(string.Format("Unable to convert {0} to a valid string value.", msgType));
            }
        }

        /// <summary>
        /// These strings equal the E_LogType names, so SetLogType can parse any of them.
        /// </summary>
        public static List<string> GetSupportedLogTypes()
        {
            return new List<string>() { "Standard", "Circular" };
        }

        /// <summary>
        /// Gives the same names as GetSupportedLogTypes; Enum.GetName returns null for a value
        /// outside the enum.
        /// </summary>
        public static string GetLogTypeString(MEConfigurationFile.E_LogType e_LogType)
        {
            return Enum.GetName(typeof(E_LogType), e_LogType);
        }
    }
}
