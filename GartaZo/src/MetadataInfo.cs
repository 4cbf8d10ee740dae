using System;
using System.Xml;

namespace GartaZo
{
	public class MetadataInfo
	{
		private string type;
		/// <summary>
		/// Type of Metadata for this item
		/// </summary>
		public string Type
		{
			get
			{
				return type;
			}
		}

		private string value;
		/// <summary>
		/// Metadata Value for that type.
		/// </summary>
		public string Value
		{
			get
			{
				return value;
			}
		}

        /// <summary>
        /// Both Type and Value child elements must be present, or the constructor throws.
        /// </summary>
        internal MetadataInfo(XmlNode node)
        {
            type = node.SelectSingleNode("Type").InnerText;
            value = node.SelectSingleNode("Value").InnerText;
        }

        public MetadataInfo(string type, string value)
        {
            this.type = type;
            this.value = value;
        }

        /// <summary>
        /// The result has the form "type : value", so type "Color" and value "Red" give "Color :
        /// Red".
        /// </summary>
        public override string ToString()
        {
            return type + " : " + value;
        }
	}
}
