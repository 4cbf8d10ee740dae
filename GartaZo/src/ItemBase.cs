using System;
using System.Collections.Generic;
using System.Xml;

namespace GartaZo
{
	public abstract class ItemBase
	{
		protected AccountLogin accountLogin;
		protected DateTime createdDate;
		protected string metaData;
		protected string name;
		protected string path;
		protected string pathRoot;

		/// <summary>
		/// Returns the date the item was created.
		/// </summary>
		public DateTime CreatedDate
		{
			get { return createdDate; }
		}

		/// <summary>
		/// Get the name of the item.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Returns the full path of the item.
		/// </summary>
		public string Path
		{
			get { return path; }
		}

		protected ItemBase(AccountLogin accountLogin, FSItemAttributes itemAttributes)
		{
			this.accountLogin = accountLogin;
			this.createdDate = itemAttributes.CreatedDate;
			this.metaData = itemAttributes.MetaData;
			this.name = itemAttributes.Name;
			this.path = itemAttributes.Path;

			//Get the root of a shared folder if one exists
			if (path.IndexOf("//") == 0)
			{
				int i = 0;
				int j = 0;
				char c = path[i];
				while ((c == '/' && j < 3 && i < path.Length - 1) || (c != '/' && i < path.Length - 1))
				{
					if (c == '/')
						j++;
					c = path[++i];
				}
				pathRoot = path.Substring(0, i + 1);
			}
			else
				pathRoot = "/";
		}

		/// <summary>
		/// The search path is relative to pathRoot and is made absolute here. Search results carry
		/// no metadata, so it is set to empty.
		/// </summary>
		internal ItemBase(AccountLogin accountLogin, string pathRoot, SearchItem searchItem)
		{
			this.accountLogin = accountLogin;
			createdDate = searchItem.CreatedDate;
			metaData = string.Empty;
			name = searchItem.ItemName;
			path = Utilities.MakeAbsolutePath(pathRoot, searchItem.ItemPath);
			this.pathRoot = pathRoot;
		}

		/// <summary>
		/// Host this Brasavex file in a web-accessible way
		/// </summary>
		/// <exception cref="BrasavexException">If there was an error when trying to host the item.</exception>
		/// <exception cref="SDKException">If there was an error when parsing web command or file does not exists.</exception>
		public void HostItem()
		{
			// The full item path is sent as sharePath. Because the call goes through this item's
			// login, an expired session is renewed and the call retried.
			APIParam[] parms = new APIParam[] {
				new APIParam("sharePath",path)
			};
			Transport.ExecuteCommand(APICommands.CREATE_HOSTED_ITEM, parms, accountLogin);
		}

		/// <summary>
		/// Revoke the web-accessible public access for this Brasavex file
		/// </summary>
		/// <exception cref="BrasavexException">If there was an error when trying to remove the item host.</exception>
		/// <exception cref="SDKException">If there was an error when parsing web command.</exception>
		public void RemoveHostedItem()
		{
			// This uses the same sharePath and login handling as HostItem, with only the command
			// changed.
			APIParam[] parms = new APIParam[] {
				new APIParam("sharePath",path)
			};
			Transport.ExecuteCommand(APICommands.REMOVE_HOSTED_ITEM, parms, accountLogin);
		}

		/// <summary>
		/// Returns every metadata entry of the item, in the order they were first set.
		/// </summary>
		public MetadataInfo[] GetMetadata()
		{
			APIParam[] parms = new APIParam[] {
				new APIParam("path", path)
			};
			XmlDocument retDoc = Transport.ExecuteCommand(APICommands.GET_METADATA, parms, accountLogin);
			List<MetadataInfo> metadataInfos = new List<MetadataInfo>();
			foreach (XmlNode node in retDoc.SelectNodes("Response/Metadata/MetadataInfo"))
				metadataInfos.Add(new MetadataInfo(node));
			return metadataInfos.ToArray();
		}

		/// <summary>
		/// Sets each entry's value under its type, replacing a value already held for that type;
		/// other types are kept. Each entry is sent as "type:value".
		/// </summary>
		public void SetMetadata(MetadataInfo[] metadataInfos)
		{
			List<APIParam> parms = new List<APIParam>();
			parms.Add(new APIParam("path", path));
			foreach (MetadataInfo metadataInfo in metadataInfos)
				parms.Add(new APIParam("metadata", metadataInfo.Type + ":" + metadataInfo.Value));
			Transport.ExecuteCommand(APICommands.SET_METADATA, parms.ToArray(), accountLogin);
		}

		/// <summary>
		/// Deletes the entries of the given types.
		/// </summary>
		public void DeleteMetadata(string[] types)
		{
			List<APIParam> parms = new List<APIParam>();
			parms.Add(new APIParam("path", path));
			foreach (string type in types)
				parms.Add(new APIParam("metadata", type));
			Transport.ExecuteCommand(APICommands.DELETE_METADATA, parms.ToArray(), accountLogin);
		}

		public void DeleteAllMetadata()
		{
			APIParam[] parms = new APIParam[] {
				new APIParam("path", path)
			};
			Transport.ExecuteCommand(APICommands.DELETE_ALL_METADATA, parms, accountLogin);
		}
	}
}
