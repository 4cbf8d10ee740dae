/*
 * Holds an account's key, name and password and, through Login, trades them for a session token;
 * Transport appends that token to later requests and calls Login again when a reply reports an
 * expired token.
 */
using System.Xml;

namespace GartaZo
{
	public class AccountLogin : Transport
	{
		protected string appKey;
		protected string appName;
		protected string sessionToken;
		protected string userName;
		protected string password;

		public string SessionToken
		{
			get
			{
				return sessionToken;
			}
		}

		public string Username
		{
			get
			{
				return userName;
			}
		}

		public string AppName
		{
			get { return this.appName; }
		}

		internal AccountLogin(string appKey, string userName, string appName, string password)
		{
			this.appKey = appKey;
			this.userName = userName;
			this.appName = appName;
			this.password = password;
		}

		public void Login()
		{

			APIParam[] parms = new APIParam[]{
				new APIParam("appKey",appKey),
				new APIParam("userName",userName),
				new APIParam("password",password)
			};

			// Passing null sends no sessionToken, since none exists yet, and an error reply throws
			// before sessionToken is assigned.
			XmlDocument retDoc = ExecuteCommand(APICommands.LOGIN, parms, null);
			sessionToken = retDoc.SelectSingleNode("Response/SessionToken").InnerText;
		}
	}
}
