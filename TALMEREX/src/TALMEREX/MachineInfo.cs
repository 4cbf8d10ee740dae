/*
 * Holds one backup machine's record as XmlParser.GetMachines reads it from the user-info response.
 * It also carries a login failure: when the result code is not 0, GetUserInfo returns a single
 * instance whose Status holds the server's message. All values are plain fields behind get/set
 * properties. Serialization is custom, with GetObjectData and the deserialization constructor
 * using each field's name as its key.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace TALMEREX
{
    /// <summary>
    /// Represents a machine 
    /// </summary>
    [Serializable]
    public class MachineInfo : ISerializable
    {
        //Available properties received from the server
        private int _Id;
        private int _userId;
        private string _machineName;
        private string _machineGUID;
        private string _systemAccount;
        private string _activeDirectory;
        /// <summary>
        /// Sizes are 64-bit and stay 0 when their elements are empty.
        /// </summary>
        private Int64 _originalMachineSize;
        private Int64 _compressedMachineSize;
        private Int64 _machineSizeCost;
        /// <summary>
        /// Holds either the machine's Status element or, in the failure case built by
        /// SoapManager.GetUserInfo, the server's error text with every other field left at its
        /// default.
        /// </summary>
        private string _status;
        private string _iPAddress;
        private string _proxy;
        private string _mac;
        private string _winVersion;
        private string _computerType;
        /// <summary>
        /// Not part of the serialized values, so a deserialized instance holds DateTime.MinValue
        /// here whatever the original held.
        /// </summary>
        private DateTime _regEndDate;
        /// <summary>
        /// The backup, restore, last-action and create dates arrive as Windows file times and are
        /// converted to local time by DateTime.FromFileTime; an empty element leaves
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _backupDate;
        private DateTime _restoreDate;
        private DateTime _lastActionDate;
        private int _protectionLevel;
        private string _email;
        /// <summary>
        /// These boolean flags come from bool.Parse, so the server text must be True or False in
        /// any letter case; empty text leaves false.
        /// </summary>
        private bool _ispolicyUpdate;
        private bool _isMachinePaused;
        private bool _isMachineUpdate;
        private string _remoteRestore;
        private DateTime _createDate;
        private string _timeLinePassword;
        private int _flag;

        /// <summary>
        /// Parsed with int.Parse from the ID element; 0 when the element is empty.
        /// </summary>
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public string MachineName
        {
            get { return _machineName; }
            set { _machineName = value; }
        }

        /// <summary>
        /// Copied as text with no parsing; an absent MachineGUID element makes GetMachines throw
        /// rather than leave null here.
        /// </summary>
        public string MachineGUID
        {
            get { return _machineGUID; }
            set { _machineGUID = value; }
        }

        public string SystemAccount
        {
            get { return _systemAccount; }
            set { _systemAccount = value; }
        }

        public string ActiveDirectory
        {
            get { return _activeDirectory; }
            set { _activeDirectory = value; }
        }

        public Int64 OriginalMachineSize
        {
            get { return _originalMachineSize; }
            set { _originalMachineSize = value; }
        }

        public Int64 CompressedMachineSize
        {
            get { return _compressedMachineSize; }
            set { _compressedMachineSize = value; }
        }

        public Int64 MachineSizeCost
        {
            get { return _machineSizeCost; }
            set { _machineSizeCost = value; }
        }
        
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string IPAddress
        {
            get { return _iPAddress; }
            set { _iPAddress = value; }
        }

        public string Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }
        
        public string Mac
        {
            get { return _mac; }
            set { _mac = value; }
        }

        public string WinVersion
        {
            get { return _winVersion; }
            set { _winVersion = value; }
        }

        public string ComputerType
        {
            get { return _computerType; }
            set { _computerType = value; }
        }

        public DateTime BackupDate
        {
            get { return _backupDate; }
            set { _backupDate = value; }
        }

        public DateTime RestoreDate
        {
            get { return _restoreDate; }
            set { _restoreDate = value; }
        }

        public DateTime LastActionDate
        {
            get { return _lastActionDate; }
            set { _lastActionDate = value; }
        }

        public int ProtectionLevel
        {
            get { return _protectionLevel; }
            set { _protectionLevel = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public bool IspolicyUpdate
        {
            get { return _ispolicyUpdate; }
            set { _ispolicyUpdate = value; }
        }

        public bool IsMachinePaused
        {
            get { return _isMachinePaused; }
            set { _isMachinePaused = value; }
        }

        public bool IsMachineUpdate
        {
            get { return _isMachineUpdate; }
            set { _isMachineUpdate = value; }
        }

        public string RemoteRestore
        {
            get { return _remoteRestore; }
            set { _remoteRestore = value; }
        }

        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        /// <summary>
        /// Kept as the raw text of the TimeLinePassword element and written out in serialization
        /// like the other string fields.
        /// </summary>
        public string TimeLinePassword
        {
            get { return _timeLinePassword; }
            set { _timeLinePassword = value; }
        }

        /// <summary>
        /// Integer parsed from the Flag element; 0 when the element is empty, and FormatException
        /// for non-numeric text.
        /// </summary>
        public int Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        /// <summary>
        /// Shared by every machine of one response. GetMachines reads it once from the root's
        /// RegEndDate element, or uses the current time plus one year when that element is empty.
        /// </summary>
        public DateTime RegEndDate
        {
            get { return _regEndDate; }
            set { _regEndDate = value; }
        }

        /// <summary>
        /// Leaves every field at its default; GetUserInfo uses it with an object initializer that
        /// sets Status only.
        /// </summary>
        public MachineInfo()
        {
           
        }

        /// <summary>
        /// Reads 27 keys; each must be present in the serialized data, or GetValue throws
        /// SerializationException. The casts match the types written by GetObjectData, so changing
        /// a field's type means changing both methods.
        /// </summary>
        public MachineInfo(SerializationInfo info, StreamingContext ctxt)
        {
            this._Id = (int)info.GetValue("_Id", typeof(int));
            this._userId = (int)info.GetValue("_userId", typeof(int));
            this._machineName = (string)info.GetValue("_machineName", typeof(string));
            this._machineGUID = (string)info.GetValue("_machineGUID", typeof(string));
            this._systemAccount = (string)info.GetValue("_systemAccount", typeof(string));
            this._activeDirectory = (string)info.GetValue("_activeDirectory", typeof(string));
            this._originalMachineSize = (Int64)info.GetValue("_originalMachineSize", typeof(Int64));
            this._compressedMachineSize = (Int64)info.GetValue("_compressedMachineSize", typeof(Int64));
            this._machineSizeCost = (Int64)info.GetValue("_machineSizeCost", typeof(Int64));
            this._status = (string)info.GetValue("_status", typeof(string));
            this._iPAddress = (string)info.GetValue("_iPAddress", typeof(string));
            this._proxy = (string)info.GetValue("_proxy", typeof(string));
            this._mac = (string)info.GetValue("_mac", typeof(string));
            this._winVersion = (string)info.GetValue("_winVersion", typeof(string));
            this._computerType = (string)info.GetValue("_computerType", typeof(string));
            this._backupDate = (DateTime)info.GetValue("_backupDate", typeof(DateTime));
            this._restoreDate = (DateTime)info.GetValue("_restoreDate", typeof(DateTime));
            this._lastActionDate = (DateTime)info.GetValue("_lastActionDate", typeof(DateTime));
            this._protectionLevel = (int)info.GetValue("_protectionLevel", typeof(int));
            this._email = (string)info.GetValue("_email", typeof(string));
            this._ispolicyUpdate = (bool)info.GetValue("_ispolicyUpdate", typeof(bool));
            this._isMachinePaused = (bool)info.GetValue("_isMachinePaused", typeof(bool));
            this._isMachineUpdate = (bool)info.GetValue("_isMachineUpdate", typeof(bool));
            this._remoteRestore = (string)info.GetValue("_remoteRestore", typeof(string));
            this._createDate = (DateTime)info.GetValue("_createDate", typeof(DateTime));
            this._timeLinePassword = (string)info.GetValue("_timeLinePassword", typeof(string));
            this._flag = (int)info.GetValue("_flag", typeof(int));
        }

        /// <summary>
        /// Keys are the field names, so the constructor above can read them back one to one; a null
        /// string is stored as null and comes back as null.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("_Id", this._Id);
            info.AddValue("_userId", this._userId);
            info.AddValue("_machineName", this._machineName);
            info.AddValue("_machineGUID", this._machineGUID);
            info.AddValue("_systemAccount", this._systemAccount);
            info.AddValue("_activeDirectory", this._activeDirectory);
            info.AddValue("_originalMachineSize", this._originalMachineSize);
            info.AddValue("_compressedMachineSize", this._compressedMachineSize);
            info.AddValue("_machineSizeCost", this._machineSizeCost);
            info.AddValue("_status", this._status);
            info.AddValue("_iPAddress", this._iPAddress);
            info.AddValue("_proxy", this._proxy);
            info.AddValue("_mac", this._mac);
            info.AddValue("_winVersion", this._winVersion);
            info.AddValue("_computerType", this._computerType);
            info.AddValue("_backupDate", this._backupDate);
            info.AddValue("_restoreDate", this._restoreDate);
            info.AddValue("_lastActionDate", this._lastActionDate);
            info.AddValue("_protectionLevel", this._protectionLevel);
            info.AddValue("_email", this._email);
            info.AddValue("_ispolicyUpdate", this._ispolicyUpdate);
            info.AddValue("_isMachinePaused", this._isMachinePaused);
            info.AddValue("_isMachineUpdate", this._isMachineUpdate);
            info.AddValue("_remoteRestore", this._remoteRestore);
            info.AddValue("_createDate", this._createDate); 
            info.AddValue("_timeLinePassword", this._timeLinePassword);
            info.AddValue("_flag", this._flag);
        }
    }
}
