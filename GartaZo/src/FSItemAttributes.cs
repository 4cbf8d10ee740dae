using System;
using System.Xml;

namespace GartaZo
{
	public class FSItemAttributes
	{
		private string name;
		/// <summary>
		/// The name of the File System item.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
		}

		private string path;
		/// <summary>
		/// The path of the File System item.
		/// </summary>
		public string Path
		{
			get
			{
				return path;
			}
		}

		private DateTime createdDate;
		/// <summary>
		/// The date of creation for this FSItem.
		/// </summary>
		public DateTime CreatedDate
		{
			get
			{
				return createdDate;
			}
		}

		private string metaData;
		/// <summary>
		/// The Metadata for this FSItem.
		/// </summary>
		public string MetaData
		{
			get
			{
				return metaData;
			}
		}

		private string fileTags;
		/// <summary>
		/// File tags for this FSItem.
		/// </summary>
		public string FileTags
		{
			get
			{
				return fileTags;
			}
		}

		/// <summary>
		/// Every child element read here must be present, or SelectSingleNode returns null and the
		/// constructor throws. CreatedDate is parsed with the current culture, and text it cannot
		/// read throws FormatException.
		/// </summary>
		internal FSItemAttributes(XmlNode node)
		{
			name = node.SelectSingleNode("Name").InnerText;
			path = node.SelectSingleNode("Path").InnerText;
			createdDate = DateTime.Parse(node.SelectSingleNode("CreatedDate").InnerText);
			metaData = node.SelectSingleNode("Metadata").InnerText;
			fileTags = node.SelectSingleNode("FileTags").InnerText;
		}

		/// <summary>
		/// Only name and path are set here, so CreatedDate stays DateTime.MinValue and MetaData and
		/// FileTags stay null.
		/// </summary>
		internal FSItemAttributes(string name, string path)
		{
			this.name = name;
			this.path = path;
		}
	}

	internal class FSFolderAttributes : FSItemAttributes
	{
		private int folderCount;
		/// <summary>
		/// Folder FolderCount.
		/// </summary>
		public int FolderCount
		{
			get
			{
				return folderCount;
			}
		}

		private int fileCount;
		/// <summary>
		/// Folder FileCount.
		/// </summary>
		public int FileCount
		{
			get
			{
				return fileCount;
			}
		}

		internal FSFolderAttributes(XmlNode node)
			: base(node)
		{
			// FolderCount and FileCount must be integer text, because int.Parse throws on empty or
			// non-numeric values.
			folderCount = int.Parse(node.SelectSingleNode("FolderCount").InnerText);
			fileCount = int.Parse(node.SelectSingleNode("FileCount").InnerText);
		}
	}
}
