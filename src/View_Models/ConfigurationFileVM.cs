/*
 * Edits one configuration file. LoadConfigurationFile or CreateNewConfigFile gets an
 * MEConfigurationFile, Initialize copies its values into bindable properties and wraps each CAN
 * filter, and OnSaving writes them all back and saves. Property setters, filter edits, and
 * additions or removals in CANFilters all go through SetDirty, which sets IsDirty and rebuilds
 * DisplayName with a leading asterisk while unsaved. The nested CANFilter class checks IDs against
 * the 11- or 29-bit limit for its message type, throwing from its setters and reporting row errors
 * through IDataErrorInfo.Error. SupportedMessageTypes pairs display text with the message-type
 * enum for selection lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using LorvaNo.Tools.DataLogger.ToolSuite.Model;
using System.ComponentModel;
using System.Windows.Controls;
using System.IO;

namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models
{
    public class ConfigurationFileVM : WorkspaceVM
    {
        /// <summary>
        /// Starts with an empty filter collection so the property isn't null before a file is
        /// loaded; Initialize later replaces it with a new collection holding the file's filters.
        /// </summary>
        public ConfigurationFileVM()
            : base()
        {
            CANFilters = new ObservableCollection<CANFilter>();
        }

        #region Public Properties
        /// <summary>
        /// Must be assigned before any setter changes a value, because SetDirty ends in
        /// SetDisplayName, which reads ConfigFile.FileName.
        /// </summary>
        private MEConfigurationFile ConfigFile { get; set; }

        #region BusSpeed
        /// <summary>
        /// The chosen string is written back into the file by ConfigFile.SetBusSpeed in OnSaving.
        /// </summary>
        public List<string> SupportedBusSpeeds
        {
            get
            {
                return MEConfigurationFile.GetSupportedBusSpeeds();
            }
        }

        private string _SelectedBusSpeed = string.Empty;
        public string SelectedBusSpeed
        {
            get { return _SelectedBusSpeed; }
            set
            {
                // The workspace is marked dirty only when the value really changes, so selecting
                // the same entry again leaves IsDirty and DisplayName alone; the other setters
                // below follow the same rule.
                if (_SelectedBusSpeed != value)
                {
                    _SelectedBusSpeed = value;
                    SetDirty(true);
                }
            }
        }
        #endregion

        #region LogType
        public List<string> SupportedLogTypes
        {
            get
            {
                return MEConfigurationFile.GetSupportedLogTypes();
            }
        }

        private string _SelectedLogType = string.Empty;
        public string SelectedLogType
        {
            get { return _SelectedLogType; }
            set
            {
                if (value != _SelectedLogType)
                {
                    _SelectedLogType = value;
                    SetDirty(true);
                }
            }
        }
        #endregion

        #region OutputDebugToCAN
        private bool _OutputDebugToCAN;
        public bool OutputDebugToCAN
        {
            get { return _OutputDebugToCAN; }
            set
            {
                if (_OutputDebugToCAN != value)
                {
                    _OutputDebugToCAN = value;
                    SetDirty(true);
                }
            }
        }
        #endregion

        #region UseErrorPassiveDetection
        private bool _UseErrorPassiveDetection;
        public bool UseErrorPassiveDetection
        {
            get { return _UseErrorPassiveDetection; }
            set
            {
                if (_UseErrorPassiveDetection != value)
                {
                    _UseErrorPassiveDetection = value;
                    SetDirty(true);
                }
            }
        }
        #endregion

        #region CANId
        /// <summary>
        /// Initial value before a file is loaded; Initialize overwrites it with the file's CANId.
        /// </summary>
        private uint _CANId = 0xFE;
        public uint CANId
        {
            get { return _CANId; }
            set
            {
                if (_CANId != value)
                {
                    _CANId = value;
                    SetDirty(true);
                }
            }
        }
        #endregion

        #region CANFilters
        /// <summary>
        /// Each item wraps one filter from the file; OnSaving rebuilds the file's filter list from
        /// this collection in its current order.
        /// </summary>
        public ObservableCollection<CANFilter> CANFilters { get; set; }

        /// <summary>
        /// Exposes MEConfigurationFile.MAX_FILTERS as an int so it can be bound or compared with
        /// collection counts.
        /// </summary>
        public int MaxCANFilters
        {
            get
            {
                return (int)MEConfigurationFile.MAX_FILTERS;
            }
        }
        #endregion

        #region AutoFlush
        private bool _bAutoFlush;
        public bool AutoFlush
        {
            get { return _bAutoFlush; }
            set
            {
                if (value != _bAutoFlush)
                {
                    _bAutoFlush = value;
                    SetDirty(true);
                }
            }
        }
        #endregion
        #endregion

        #region Public Methods
        /// <summary>
        /// A new file starts dirty, so the save command (enabled only while IsDirty) is available
        /// at once and the close command stays disabled until it is saved.
        /// </summary>
        public void CreateNewConfigFile(string path)
        {
            ConfigFile = MEConfigurationFile.Create(path);

            Initialize();

            SetDirty(true);
        }

        /// <summary>
        /// Initialize assigns through the property setters, which mark the view model dirty
        /// whenever a loaded value differs from the current one; SetDirty(false) afterwards clears
        /// that, so a freshly loaded file shows without the asterisk.
        /// </summary>
        public void LoadConfigurationFile(string path)
        {
            ConfigFile = MEConfigurationFile.Load(path);

            Initialize();

            SetDirty(false);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Bus speed and log type are turned into strings with MEConfigurationFile helpers, the
        /// same form the selected-value properties hold and OnSaving converts back.
        /// </summary>
        private void Initialize()
        {
            SelectedBusSpeed = MEConfigurationFile.GetBusSpeedString(ConfigFile.BusSpeed);
            SelectedLogType = MEConfigurationFile.GetLogTypeString(ConfigFile.LogType);
            OutputDebugToCAN = ConfigFile.OutputDebugToCAN;

            CANFilters = new ObservableCollection<CANFilter>();
            foreach (MEConfigurationFile.CANFilter cf in ConfigFile.Filters)
            {
                // Null entries in ConfigFile.Filters are skipped, so the collection holds only
                // defined filters.
                if (cf == null)
                    continue;

                CANFilter newCF = new CANFilter(cf);
                this.CANFilters.Add(newCF);
                // Loaded filters are subscribed one by one because the CollectionChanged handler,
                // which subscribes new items, is attached only after this loop; that order also
                // keeps these Adds from marking the file dirty.
                newCF.CANFilterChanged += new EventHandler(cf_CANFilterChanged);
            }
            CANFilters.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(CANFilters_CollectionChanged);

            UseErrorPassiveDetection = ConfigFile.UseErrorPassiveDetection;
            CANId = ConfigFile.CANId;
            AutoFlush = ConfigFile.AutoFlush;
        }

        /// <summary>
        /// Any accepted edit of a wrapped filter's type or IDs arrives here; the sender isn't
        /// inspected.
        /// </summary>
        private void cf_CANFilterChanged(object sender, EventArgs e)
        {
            SetDirty(true);
        }

        /// <summary>
        /// New items are subscribed so their later edits mark the file dirty; every collection
        /// change, removals and resets included, marks it dirty as well.
        /// </summary>
        private void CANFilters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (CANFilter cf in e.NewItems)
                    cf.CANFilterChanged += new EventHandler(cf_CANFilterChanged);
            }
            SetDirty(true);
        }

        /// <summary>
        /// Builds the display name from the file name alone with an asterisk while dirty: for
        /// logger.cfg this is "*logger.cfg" when dirty and "logger.cfg" after a save. The event is
        /// raised here because DisplayName's own setter doesn't notify.
        /// </summary>
        public void SetDisplayName()
        {
            string fileName = Path.GetFileName(ConfigFile.FileName);

            DisplayName = string.Format("{0}{1}", (IsDirty ? "*" : ""), fileName);

            FirePropertyChangedEvent("DisplayName");
        }

        /// <summary>
        /// The one path in this class for changing IsDirty, so DisplayName always follows the flag.
        /// </summary>
        private void SetDirty(bool isDirty)
        {
            IsDirty = isDirty;
            SetDisplayName();
        }

        /// <summary>
        /// Editable row for one CAN ID range. Setters validate before storing and raise
        /// CANFilterChanged afterwards; Error adds the cross-field checks that
        /// RowDataInfoValidationRule reads.
        /// </summary>
        public class CANFilter : IDataErrorInfo
        {
            #region CANFilterChanged Event
            public event EventHandler CANFilterChanged;
            private void FireCANFilterChangedEvent()
            {
                // The local copy means a handler removed between the null check and the call can't
                // leave a null to invoke; handlers receive null event args.
                EventHandler handler = CANFilterChanged;

                if (handler != null)
                    handler(this, null);
            }
            #endregion

            #region Constructor
            /// <summary>
            /// Defaults to a standard-type filter over the full 11-bit range, 0 to MAX_11BIT_ID.
            /// MessageType is set first, while both IDs are still 0, so its check of the existing
            /// IDs passes.
            /// </summary>
            public CANFilter()
            {
                MessageType = MEConfigurationFile.E_CAN_MSG_TYPE.Standard;
                StartingMessageID = 0x0;
                EndingMessageID = MEConfigurationFile.MAX_11BIT_ID;
            }

            /// <summary>
            /// The type is copied first so each ID is validated against the copied type. If any
            /// step throws, including when canFilter is null, the empty catch hides it and the
            /// remaining fields keep their field defaults, so a rejected starting ID also leaves
            /// the ending ID at 0.
            /// </summary>
            public CANFilter(MEConfigurationFile.CANFilter canFilter)
            {
                try
                {
                    MessageType = canFilter.MessageType;
                    StartingMessageID = canFilter.StartingMessageID;
                    EndingMessageID = canFilter.EndingMessageID;
                }
                catch
                {
                }
            }
            #endregion

            #region Starting Hex String Property
            private uint _StartingMessageID;
            public uint StartingMessageID
            {
                get { return _StartingMessageID; }
                set
                {
                    // Validation runs before the store, so an out-of-range value throws and the
                    // previous ID stays; the event fires on every accepted set, even when the
                    // value is unchanged.
                    ValidateMsgID(MessageType, value);

                    _StartingMessageID = value;
                    FireCANFilterChangedEvent();
                }
            }
            #endregion

            #region Ending Hex String Property
            private uint _EndingMessageID;
            public uint EndingMessageID
            {
                get { return _EndingMessageID; }
                set
                {
                    // Only the type limit is checked here; an ending ID below the starting ID is
                    // accepted and reported by Error.
                    ValidateMsgID(MessageType, value);

                    _EndingMessageID = value;
                    FireCANFilterChangedEvent();
                }
            }
            #endregion

            #region MessageType
            private MEConfigurationFile.E_CAN_MSG_TYPE _MessageType;
            public MEConfigurationFile.E_CAN_MSG_TYPE MessageType
            {
                get { return _MessageType; }
                set
                {
                    // The new type is stored before the existing IDs are checked, so switching to
                    // Standard with an ID above MAX_11BIT_ID throws after the type has already
                    // changed, and no event fires.
                    _MessageType = value;
                    ValidateMsgID(_MessageType, this.StartingMessageID);
                    ValidateMsgID(_MessageType, this.EndingMessageID);
                    FireCANFilterChangedEvent();
                }
            }
            #endregion

            /// <summary>
            /// Parses msgID as hexadecimal, for example "7FF" becomes 2047, then applies the
            /// numeric check; a malformed string makes Convert throw FormatException.
            /// </summary>
            private void ValidateMsgID(MEConfigurationFile.E_CAN_MSG_TYPE msgType, string msgID)
            {
                ValidateMsgID(msgType, Convert.ToUInt32(msgID, 16));
            }

            /// <summary>
            /// Standard IDs are limited to MAX_11BIT_ID; every other message type is checked
            /// against MAX_29BIT_ID.
            /// </summary>
            private void ValidateMsgID(MEConfigurationFile.E_CAN_MSG_TYPE msgType, uint msgID)
            {
                if (msgType == MEConfigurationFile.E_CAN_MSG_TYPE.Standard)
                {
                    if (msgID > MEConfigurationFile.MAX_11BIT_ID)
                        throw new ArgumentException(string.Format("11 Bit message id's can't be greater than 0x{0:X3}", MEConfigurationFile.MAX_11BIT_ID));
                }
                else
                {
                    if (msgID > MEConfigurationFile.MAX_29BIT_ID)
                        throw new ArgumentException(string.Format("29 Bit message id's can't be greater than 0x{0:X8}", MEConfigurationFile.MAX_29BIT_ID));
                }
            }

            #region IDataErrorInfo Members
            /// <summary>
            /// Row-level error text. The indexer returns an empty string for every name, so the
            /// property loop adds nothing and the text comes from the range checks below, joined
            /// with ", "; an empty result means the row is valid.
            /// </summary>
            public string Error
            {
                get
                {
                    StringBuilder errorMsg = new StringBuilder();

                    PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this);

                    foreach (PropertyDescriptor pd in pdc)
                    {
                        string errorInfo = this[pd.Name];
                        if (errorInfo != string.Empty)
                            errorMsg.Append((errorMsg.Length != 0 ? ", " : "") + errorInfo);
                    }

                    // Example: starting 0x100 with ending 0x0FF gives the ordering message, and
                    // the type check below can add a second one.
                    if (this.StartingMessageID > this.EndingMessageID)
                        errorMsg.Append((errorMsg.Length != 0 ? ", " : "") + "The ending message id must be greater than or equal to the starting message id.");

                    // After a MessageType change that threw, the stored type and IDs can disagree;
                    // this check reports that state.
                    if (MessageType == MEConfigurationFile.E_CAN_MSG_TYPE.Standard)
                    {
                        if (StartingMessageID > MEConfigurationFile.MAX_11BIT_ID || EndingMessageID > MEConfigurationFile.MAX_11BIT_ID)
                            errorMsg.Append((errorMsg.Length != 0 ? ", " : "") + string.Format("Message id's aren't within the valid range for 11Bit ids (0x0-0x{0:X3}.", MEConfigurationFile.MAX_11BIT_ID));
                    }
                    else
                    {
                        if (StartingMessageID > MEConfigurationFile.MAX_29BIT_ID || EndingMessageID > MEConfigurationFile.MAX_29BIT_ID)
                            errorMsg.Append((errorMsg.Length != 0 ? ", " : "") + string.Format("Message id's aren't within the valid range for 29Bit ids (0x0-0x{0:X8}.", MEConfigurationFile.MAX_29BIT_ID));
                    }

                    return errorMsg.ToString();
                }
            }

            /// <summary>
            /// No per-property errors are reported, so all feedback for a filter comes through
            /// Error.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    return string.Empty;
                }
            }
            #endregion
        }
        #endregion

        #region WorkspaceVM Concrete Implementations

        public override void Dispose()
        {
            if (this.CANFilters != null)
            {
                foreach (CANFilter cf in this.CANFilters)
                {
                    // Removing a new delegate works because delegates built from the same instance
                    // method and target compare equal. Filters created in Initialize or added
                    // later are unsubscribed here.
                    cf.CANFilterChanged -= new EventHandler(cf_CANFilterChanged);
                }
            }
        }

        /// <summary>
        /// Nothing to release on close; WorkspaceVM.OnClose raises RequestClose as soon as this
        /// returns.
        /// </summary>
        protected override void OnClosing()
        {
        }

        /// <summary>
        /// Writes every bound value back into ConfigFile before saving. Filters are cleared and
        /// re-added in collection order so deletions and reordering reach the file.
        /// </summary>
        protected override bool OnSaving()
        {
            // Set the properties on the ConfigurationFile object
            ConfigFile.SetBusSpeed(SelectedBusSpeed);
            ConfigFile.SetLogType(SelectedLogType);
            ConfigFile.OutputDebugToCAN = OutputDebugToCAN;
            ConfigFile.UseErrorPassiveDetection = UseErrorPassiveDetection;
            ConfigFile.CANId = CANId;
            ConfigFile.AutoFlush = AutoFlush;
            ConfigFile.ClearFilters();
            foreach (CANFilter cf in this.CANFilters)
            {
                ConfigFile.AddFilter(cf.StartingMessageID, cf.EndingMessageID, cf.MessageType);
            }

            // Save the configuration file
            MEConfigurationFile.Save(ConfigFile);

            // Set the dirty flag to false
            SetDirty(false);

            // Returning true lets WorkspaceVM.OnSave set IsDirty false too; the SetDirty(false)
            // call above is what also removes the asterisk from DisplayName.
            return true;
        }
        #endregion

        #region SupportedMessageTypes
        ObservableCollection<SupportedMessageType> _SupportedMessageTypes;
        public ObservableCollection<SupportedMessageType> SupportedMessageTypes
        {
            get
            {
                // Built on first read and reused, so every binding sees the same two items.
                if (_SupportedMessageTypes == null)
                {
                    _SupportedMessageTypes = new ObservableCollection<SupportedMessageType>();

                    _SupportedMessageTypes.Add(new SupportedMessageType()
                    {
                        DisplayValue = "11 Bit Message",
                        MessageType = MEConfigurationFile.E_CAN_MSG_TYPE.Standard
                    });

                    _SupportedMessageTypes.Add(new SupportedMessageType()
                    {
                        DisplayValue = "29 Bit Message",
                        MessageType = MEConfigurationFile.E_CAN_MSG_TYPE.Extended
                    });
                }

                return _SupportedMessageTypes;
            }
        }

        /// <summary>
        /// Pairs the text shown in a selection list with the enum value stored in
        /// CANFilter.MessageType.
        /// </summary>
        public class SupportedMessageType
        {
            public string DisplayValue { get; set; }
            public MEConfigurationFile.E_CAN_MSG_TYPE MessageType { get; set; }

            public override string ToString()
            {
                // For example "11 Bit Message : Standard".
                return string.Format("{0} : {1}", DisplayValue, MessageType.ToString());
            }
        }
        #endregion
    }
}
