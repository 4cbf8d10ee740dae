using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace GartaZo
{
	/// <summary>
	/// A signed-in user of an application. Paths given to its methods are relative to the user's
	/// root ("docs/a.txt", "/docs") or absolute ("//appName/userName/docs").
	/// </summary>
	public class Session
	{
		private AccountLogin accountLogin;

		/// <summary>
		/// Signs in at once; a refused login throws BrasavexException.
		/// </summary>
		public Session(string appKey, string userName, string password, string appName)
		{
			// AccountLogin takes the application name before the password.
			accountLogin = new AccountLogin(appKey, userName, appName, password);
			accountLogin.Login();
		}

		private string MakeAbsolutePath(string path)
		{
			return Utilities.MakeAbsolutePath(accountLogin.AppName, accountLogin.Username, path);
		}

		/// <summary>
		/// Lists one page of the user's root folder.
		/// </summary>
		public Folder GetRootFolder(int pageNumber, int pageSize, FolderSortCode sortCode, bool sortDescending)
		{
			return GetFolder("/", pageNumber, pageSize, sortCode, sortDescending);
		}

		/// <summary>
		/// Lists one page of a folder. Pages start at 1 and count the subfolders first, then the
		/// files; a page past the end comes back empty.
		/// </summary>
		public Folder GetFolder(string folderPath, int pageNumber, int pageSize, FolderSortCode sortCode, bool sortDescending)
		{
			APIParam[] parms = new APIParam[] {
				new APIParam("folderPath", MakeAbsolutePath(folderPath)),
				new APIParam("pageNumber", pageNumber.ToString()),
				new APIParam("pageSize", pageSize.ToString()),
				new APIParam("sortCode", sortCode.ToString()),
				new APIParam("sortDescending", sortDescending.ToString())
			};
			XmlDocument retDoc = Transport.ExecuteCommand(APICommands.LIST_FOLDER, parms, accountLogin);
			return new Folder(accountLogin, retDoc.SelectSingleNode("Response/ListFolder"));
		}

		/// <summary>
		/// Gets an uploader into folderPath that starts at offset bytes into the file. The user's
		/// root may be given as "".
		/// </summary>
		public Uploader GetFileUploader(string folderPath, long offset)
		{
			return new Uploader(accountLogin, MakeAbsolutePath(folderPath), offset);
		}

		/// <summary>
		/// Gets a downloader that starts offset bytes into the file.
		/// </summary>
		public FileDownloader GetFileDownloader(long offset)
		{
			return new FileDownloader(accountLogin, offset);
		}

		public void DeleteFiles(string[] filePaths)
		{
			Transport.ExecuteCommand(APICommands.DELETE_FILES, MakePathParams("filePath", filePaths), accountLogin);
		}

		/// <summary>
		/// Deletes each folder with everything in it.
		/// </summary>
		public void DeleteFolders(string[] folderPaths)
		{
			Transport.ExecuteCommand(APICommands.DELETE_FOLDERS, MakePathParams("folderPath", folderPaths), accountLogin);
		}

		private APIParam[] MakePathParams(string name, string[] paths)
		{
			List<APIParam> parms = new List<APIParam>();
			foreach (string path in paths)
				parms.Add(new APIParam(name, MakeAbsolutePath(path)));
			return parms.ToArray();
		}

		/// <summary>
		/// Searches the user's whole tree for items whose name matches the pattern ('*' and '?'
		/// wildcards, case ignored), with sizes and created dates inside the given bounds, and
		/// returns at most maxResults items.
		/// </summary>
		public SearchResults SearchFileSystem(string pattern, FileType fileType, long minSizeBytes, long maxSizeBytes, DateTime createdFrom, DateTime createdTo, int maxResults)
		{
			APIParam[] parms = new APIParam[] {
				new APIParam("name", pattern),
				new APIParam("fileType", fileType.ToString()),
				new APIParam("minSize", minSizeBytes.ToString()),
				new APIParam("maxSize", maxSizeBytes.ToString()),
				new APIParam("createdFrom", createdFrom.ToString("s", CultureInfo.InvariantCulture)),
				new APIParam("createdTo", createdTo.ToString("s", CultureInfo.InvariantCulture)),
				new APIParam("maxResults", maxResults.ToString())
			};
			XmlDocument retDoc = Transport.ExecuteCommand(APICommands.SEARCH_FILE_SYSTEM, parms, accountLogin);
			return new SearchResults(retDoc.SelectSingleNode("Response/SearchResults"));
		}

		/// <summary>
		/// The same signed-in user, for the commands that manage its child accounts.
		/// </summary>
		public MasterAccountSession GetMasterAccountSession()
		{
			return new MasterAccountSession(accountLogin);
		}

		/// <summary>
		/// Ends the session on the service; its token is no longer accepted.
		/// </summary>
		public void Logout()
		{
			Transport.ExecuteCommand(APICommands.LOGOUT, new APIParam[0], accountLogin);
		}
	}
}
