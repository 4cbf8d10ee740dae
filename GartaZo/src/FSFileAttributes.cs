using System;
using System.Xml;

namespace GartaZo
{
    /// <summary>
    /// Represents a file's attributes in the Cloud Storage file system.
    /// </summary>
    internal class FSFileAttributes : FSItemAttributes
    {
        private long sizeBytes;

        internal FSFileAttributes(XmlNode node)
            : base(node)
        {
            // SizeBytes is required: a missing node or non-numeric text throws during
            // construction.
            sizeBytes = Int64.Parse(node.SelectSingleNode("SizeBytes").InnerText);
        }

        /// <summary>
        /// Specifies the file's size (in bytes).
        /// </summary>
        public long SizeBytes
        {
            get { return sizeBytes; }
        }
    }
}
