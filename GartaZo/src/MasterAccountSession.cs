using System.Collections.Generic;
using System.Xml;

namespace GartaZo
{
	/// <summary>
	/// A signed-in account seen as the master of its child accounts.
	/// </summary>
	public class MasterAccountSession
	{
		private AccountLogin accountLogin;

		internal MasterAccountSession(AccountLogin accountLogin)
		{
			this.accountLogin = accountLogin;
		}

		/// <summary>
		/// Returns the user names of one page of this account's children. Pages start at 1.
		/// </summary>
		public string[] ListChildAccounts(int pageNumber, int pageSize)
		{
			APIParam[] parms = new APIParam[] {
				new APIParam("pageNumber", pageNumber.ToString()),
				new APIParam("pageSize", pageSize.ToString())
			};
			XmlDocument retDoc = Transport.ExecuteCommand(APICommands.LIST_CHILD_ACCOUNTS, parms, accountLogin);
			List<string> children = new List<string>();
			foreach (XmlNode node in retDoc.SelectNodes("Response/ChildAccounts/UserName"))
				children.Add(node.InnerText);
			return children.ToArray();
		}

		/// <summary>
		/// Creates a child account of this account in the same application. It can then sign in
		/// with the application's key, userName and password. A name already taken throws
		/// BrasavexException.
		/// </summary>
		public void CreateChildAccount(string userName, string password)
		{
			APIParam[] parms = new APIParam[] {
				new APIParam("userName", userName),
				new APIParam("password", password)
			};
			Transport.ExecuteCommand(APICommands.CREATE_CHILD_ACCOUNT, parms, accountLogin);
		}

		public void Logout()
		{
			Transport.ExecuteCommand(APICommands.LOGOUT, new APIParam[0], accountLogin);
		}
	}
}
