using System.Xml;

namespace GartaZo
{
	/// <summary>
	/// A file as listed in its folder.
	/// </summary>
	public class File : ItemBase
	{
		private static readonly int DOWNLOAD_LINK_EXPIRATION_DEFAULT = 1024;
		private long sizeBytes;

		/// <summary>
		/// The file's size (in bytes).
		/// </summary>
		public long SizeBytes
		{
			get { return sizeBytes; }
		}

		internal File(AccountLogin accountLogin, XmlNode node)
			: this(accountLogin, new FSFileAttributes(node))
		{
		}

		private File(AccountLogin accountLogin, FSFileAttributes fileAttributes)
			: base(accountLogin, fileAttributes)
		{
			sizeBytes = fileAttributes.SizeBytes;
		}

		/// <summary>
		/// Returns a URL that downloads the file with a plain HTTP GET until the link expires.
		/// </summary>
		public string GetDownloadURL()
		{
			return Utilities.GetFileDownloadLinks(accountLogin, new string[] { path }, DOWNLOAD_LINK_EXPIRATION_DEFAULT, null)[0];
		}

		/// <summary>
		/// Gives the file a new name in the same folder.
		/// </summary>
		public void Rename(string newName)
		{
			APIParam[] parms = new APIParam[] {
				new APIParam("filePath", path),
				new APIParam("newFileName", newName)
			};
			Transport.ExecuteCommand(APICommands.RENAME_FILE, parms, accountLogin);
		}
	}
}
