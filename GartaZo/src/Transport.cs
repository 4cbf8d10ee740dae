using System;
using System.Net;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace GartaZo
{
	public class Transport
	{
		// The "BrasavexUrl" appSetting of the host's config, when set, replaces the service address.
		private static readonly string REST_API_URL = System.Configuration.ConfigurationManager.AppSettings["BrasavexUrl"] ?? "services.storageapi.example/ws/";

		/// <summary>
		/// Empty parameter strings are dropped, the rest are joined with "&amp;", and the session
		/// token goes last. For example, "a=1", "" and token T give "a=1&amp;sessionToken=T". A
		/// null login adds no token.
		/// </summary>
		private static string MakeParameterPOSTString(APIParam[] parms, AccountLogin accountLogin)
		{
			//Create the POST string
			StringBuilder postString = new StringBuilder();
			List<string> cmdParts = new List<string>();
			string tmp;

			//Step through all params and append them to the post string
			foreach (APIParam parm in parms)
			{
				tmp = parm.ToString();
				if (!string.IsNullOrEmpty(tmp))
					cmdParts.Add(tmp);
			}
			postString.Append(string.Join("&", cmdParts.ToArray()));

			if (accountLogin != null)
			{
				tmp = "sessionToken=" + accountLogin.SessionToken;
				if (postString.Length == 0)
					postString.Append(tmp);
				else
					postString.Append("&" + tmp);
			}

			return postString.ToString();
		}

		/// <summary>
		/// A reply code of 80006 means the session has expired. The loop logs in again and resends
		/// the same command, and any other code ends the loop.
		/// </summary>
		internal static XmlDocument ExecuteCommand(APICommand apiCommand, APIParam[] parms, AccountLogin accountLogin)
		{
			int resultCode = -1;

			XmlDocument retDoc = new XmlDocument();
			XmlNode resp;
			do
			{

				//Generate the URL for the command
				UriBuilder url = new UriBuilder(REST_API_URL + apiCommand.CmdPath);
				if (apiCommand.IsSecure)
					url.Scheme = "HTTPS";
				url.Port = -1; // Setting to "default" for whatever selected scheme, needed to avoid invalid port exceptions on Mono

				//Prepare the POST string
				string postString = MakeParameterPOSTString(parms, accountLogin);
				byte[] data = System.Text.Encoding.UTF8.GetBytes(postString);

				//Create the HTTP request and pass the POST string

				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url.ToString());
				req.Method = "POST";
				req.ContentType = "application/x-www-form-urlencoded";
				req.ContentLength = data.Length;
				Stream strm = req.GetRequestStream();
				strm.Write(data, 0, data.Length);
				strm.Close();

				//Return the results from Brasavex
				WebResponse webResponse = req.GetResponse();
				using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
					retDoc.Load(reader);
				// The reply must have a Response root holding an integer ResponseCode, or parsing
				// fails here.
				resp = retDoc.SelectSingleNode("Response");
				XmlNode code = resp.SelectSingleNode("ResponseCode");
				resultCode = int.Parse(code.InnerText);
				if (resultCode == 80006)
				{
					// authentication token was expired, reauthenticate
					accountLogin.Login();
				}
				else
					break;
			} while (true);

			// Zero is success. Any other code, apart from 80006 which was handled above, raises
			// BrasavexException with the reply's ErrorMessage.
			if (resultCode != 0)
			{
				XmlNode node = resp.SelectSingleNode("ErrorMessage");
				throw new BrasavexException(resultCode, node.InnerText);
			}
			return retDoc;
		}
	}
}
