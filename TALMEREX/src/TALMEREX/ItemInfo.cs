/*
 * Holds the metadata of one file or folder entry that XmlParser.GetItems builds from browse and
 * search responses. Its RelativePath, RelativeIndex, VersionNumber and UUID values are the kind of
 * input that BRIVIVEL_Account.GetFileDownloader passes on to download-link requests. Serialization
 * is custom: GetObjectData writes each field under its own field name, and the (SerializationInfo,
 * StreamingContext) constructor reads the same keys back, so the two lists must stay in step.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace TALMEREX
{
    /// <summary>
    /// Represents a blockfile metadata
    /// </summary>
    [Serializable]
    public class ItemInfo : ISerializable
    {
        private string _name;
        private DateTime _modificationDate;
        private string _UUID;
        private bool _isFolder;
        private bool _isBlockLevel;
        private long _size;
        private string _relativePath;
        private string _relativeIndex;
        private string _ParentUUID;
        private string _VersionNumber;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Filled from a Windows file-time attribute; it stays DateTime.MinValue when the server
        /// sends the attribute empty.
        /// </summary>
        public DateTime ModificationDate
        {
            get { return _modificationDate; }
            set { _modificationDate = value; }
        }

        public string UUID
        {
            get { return _UUID; }
            set { _UUID = value; }
        }

        /// <summary>
        /// Derived from bit 0x4 of the item's Flags attribute, so it stays false when Flags is
        /// missing, empty or not a number.
        /// </summary>
        public bool IsFolder
        {
            get { return _isFolder; }
            set { _isFolder = value; }
        }

        /// <summary>
        /// Set from the Size attribute, which GetItems requires; an empty attribute leaves 0.
        /// </summary>
        public long Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public string RelativePath
        {
            get { return _relativePath; }
            set { _relativePath = value; }
        }

        public string ParentUUID
        {
            get { return _ParentUUID; }
            set { _ParentUUID = value; }
        }

        public string RelativeIndex
        {
            get { return _relativeIndex; }
            set { _relativeIndex = value; }
        }

        public string VersionNumber
        {
            get { return _VersionNumber; }
            set { _VersionNumber = value; }
        }

        /// <summary>
        /// True only when the IsBlockLevel attribute parses to exactly 1; any other number or
        /// unparsable text leaves it false.
        /// </summary>
        public bool IsBlockLevel
        {
            get { return _isBlockLevel; }
            set { _isBlockLevel = value;}
        }

        public ItemInfo()
        {

        }

        /// <summary>
        /// GetValue throws a SerializationException for a key that is absent, so renaming or adding
        /// a key here without matching GetObjectData makes existing serialized items unreadable.
        /// </summary>
        public ItemInfo(SerializationInfo info, StreamingContext ctxt)
        {
            this._name = (string)info.GetValue("_name", typeof(string));
            this._modificationDate = (DateTime)info.GetValue("_modificationDate", typeof(DateTime));
            this._UUID = (string)info.GetValue("_UUID", typeof(string));
            this._isFolder = (bool)info.GetValue("_isFolder", typeof(bool));
            this._size = (long)info.GetValue("_size", typeof(long));
            this._relativePath = (string)info.GetValue("_relativePath", typeof(string));
            this._ParentUUID = (string)info.GetValue("_ParentUUID", typeof(string));
            this._relativeIndex = (string)info.GetValue("_relativeIndex", typeof(string));
            this._VersionNumber = (string)info.GetValue("_VersionNumber", typeof(string));
            this._isBlockLevel = (bool)info.GetValue("_isBlockLevel", typeof(bool));
        }

        /// <summary>
        /// The order of the AddValue calls does not matter to the reader; only the key strings must
        /// match the ones the constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("_name", this._name);
            info.AddValue("_modificationDate", this._modificationDate);
            info.AddValue("_UUID", this._UUID);
            info.AddValue("_isFolder", this._isFolder);
            info.AddValue("_size", this._size);
            info.AddValue("_relativePath", this._relativePath);
            info.AddValue("_ParentUUID", this._ParentUUID);
            info.AddValue("_relativeIndex", this._relativeIndex);
            info.AddValue("_VersionNumber", this._VersionNumber);
            info.AddValue("_isBlockLevel", this._isBlockLevel);
        }
    }
}
