using System;
using System.Collections.Generic;
using System.Xml;

namespace GartaZo
{
	/// <summary>
	/// The items a file system search found.
	/// </summary>
	public class SearchResults
	{
		private List<SearchItem> items = new List<SearchItem>();

		public List<SearchItem> Items
		{
			get { return items; }
		}

		internal SearchResults(XmlNode node)
		{
			foreach (XmlNode itemNode in node.SelectNodes("SearchItem"))
				items.Add(new SearchItem(itemNode));
		}
	}

	/// <summary>
	/// One file or folder found by a search. ItemPath is the item's path from the user's root,
	/// name included ("/docs/a.txt").
	/// </summary>
	public class SearchItem
	{
		private bool isFile;
		private string itemName;
		private string itemPath;
		private long sizeBytes;
		private DateTime createdDate;

		public bool IsFile
		{
			get { return isFile; }
		}

		public string ItemName
		{
			get { return itemName; }
		}

		public string ItemPath
		{
			get { return itemPath; }
		}

		/// <summary>
		/// The file's size (in bytes); 0 for a folder.
		/// </summary>
		public long SizeBytes
		{
			get { return sizeBytes; }
		}

		public DateTime CreatedDate
		{
			get { return createdDate; }
		}

		/// <summary>
		/// Every child element must be present, as in FSItemAttributes.
		/// </summary>
		internal SearchItem(XmlNode node)
		{
			isFile = bool.Parse(node.SelectSingleNode("IsFile").InnerText);
			itemName = node.SelectSingleNode("ItemName").InnerText;
			itemPath = node.SelectSingleNode("ItemPath").InnerText;
			sizeBytes = Int64.Parse(node.SelectSingleNode("SizeBytes").InnerText);
			createdDate = DateTime.Parse(node.SelectSingleNode("CreatedDate").InnerText);
		}
	}
}
