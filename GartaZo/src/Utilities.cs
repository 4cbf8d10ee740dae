using System.Collections.Generic;
using System.Xml;

namespace GartaZo
{
	internal static class Utilities
	{
		/// <summary>
		/// Asks the service for the upload node that takes a file of sizeBytes bytes. The reply's
		/// UploadNode element holds the node's IPAddress and the AccessToken of the upload.
		/// </summary>
		internal static UploadNode GetUploadNode(AccountLogin accountLogin, long sizeBytes)
		{
			APIParam[] parms = new APIParam[] {
				new APIParam("sizeBytes", sizeBytes.ToString())
			};
			XmlDocument retDoc = Transport.ExecuteCommand(APICommands.GET_UPLOAD_NODE, parms, accountLogin);
			return new UploadNode(retDoc.SelectSingleNode("Response/UploadNode"));
		}

		/// <summary>
		/// Returns one download URL for each absolute file path, in the same order, each valid for
		/// expiration seconds. A null ipRestriction leaves the links open to any address.
		/// </summary>
		internal static string[] GetFileDownloadLinks(AccountLogin accountLogin, string[] filePaths, int expiration, string ipRestriction)
		{
			List<APIParam> parms = new List<APIParam>();
			foreach (string filePath in filePaths)
				parms.Add(new APIParam("filePath", filePath));
			parms.Add(new APIParam("expiration", expiration.ToString()));
			parms.Add(new APIParam("ipRestriction", ipRestriction));

			XmlDocument retDoc = Transport.ExecuteCommand(APICommands.GET_DOWNLOAD_LINKS, parms.ToArray(), accountLogin);
			List<string> links = new List<string>();
			foreach (XmlNode node in retDoc.SelectNodes("Response/Download/DownloadURL"))
				links.Add(node.InnerText);
			return links.ToArray();
		}

		/// <summary>
		/// Makes a path relative to the user's root absolute: "docs/a.txt" for application "app"
		/// and user "bob" gives "//app/bob/docs/a.txt". A path that already starts with "//" is
		/// absolute and comes back unchanged.
		/// </summary>
		internal static string MakeAbsolutePath(string appName, string userName, string path)
		{
			if (path.StartsWith("//"))
				return path;
			return MakeAbsolutePath("//" + appName + "/" + userName, path);
		}

		/// <summary>
		/// Joins a root and a path below it with exactly one '/': "//app/bob/" and "/docs" give
		/// "//app/bob/docs".
		/// </summary>
		internal static string MakeAbsolutePath(string pathRoot, string relPath)
		{
			return pathRoot.TrimEnd('/') + "/" + relPath.TrimStart('/');
		}
	}
}
