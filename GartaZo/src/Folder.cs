using System.Collections.Generic;
using System.Xml;

namespace GartaZo
{
	/// <summary>
	/// A folder, with one page of its subfolders and files when it comes from a listing.
	/// </summary>
	public class Folder : ItemBase
	{
		private List<Folder> folders = new List<Folder>();
		private List<File> files = new List<File>();

		/// <summary>
		/// Subfolders on the listed page. Empty for a folder that is itself an entry of a listing.
		/// </summary>
		public List<Folder> Folders
		{
			get { return folders; }
		}

		/// <summary>
		/// Files on the listed page. Empty for a folder that is itself an entry of a listing.
		/// </summary>
		public List<File> Files
		{
			get { return files; }
		}

		/// <summary>
		/// The node holds the folder's own attributes, followed by one Folder element for each
		/// subfolder and one File element for each file on the page.
		/// </summary>
		internal Folder(AccountLogin accountLogin, XmlNode node)
			: base(accountLogin, new FSFolderAttributes(node))
		{
			foreach (XmlNode folderNode in node.SelectNodes("Folder"))
				folders.Add(new Folder(accountLogin, folderNode));
			foreach (XmlNode fileNode in node.SelectNodes("File"))
				files.Add(new File(accountLogin, fileNode));
		}

		/// <summary>
		/// Creates folders, each path taken from the root this folder lies in ("docs/new" makes
		/// "new" inside "docs"). Missing parents are created too; a folder that already exists
		/// throws BrasavexException with code 70008.
		/// </summary>
		public void CreateFolders(string[] folderPaths)
		{
			List<APIParam> parms = new List<APIParam>();
			foreach (string folderPath in folderPaths)
				parms.Add(new APIParam("folderPath", Utilities.MakeAbsolutePath(pathRoot, folderPath)));
			Transport.ExecuteCommand(APICommands.CREATE_FOLDERS, parms.ToArray(), accountLogin);
		}

		/// <summary>
		/// Moves the files into this folder, keeping their names.
		/// </summary>
		public void MoveFiles(List<File> files)
		{
			List<APIParam> parms = new List<APIParam>();
			foreach (File file in files)
				parms.Add(new APIParam("srcFilePath", file.Path));
			parms.Add(new APIParam("destFolderPath", path));
			Transport.ExecuteCommand(APICommands.MOVE_FILES, parms.ToArray(), accountLogin);
		}

		/// <summary>
		/// Gives the folder a new name in the same parent.
		/// </summary>
		public void Rename(string newName)
		{
			APIParam[] parms = new APIParam[] {
				new APIParam("folderPath", path),
				new APIParam("newFolderName", newName)
			};
			Transport.ExecuteCommand(APICommands.RENAME_FOLDER, parms, accountLogin);
		}
	}
}
