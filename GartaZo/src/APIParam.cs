using System.Web;

namespace GartaZo
{
	/// <summary>
	/// One name/value pair of a command's POST string.
	/// </summary>
	public class APIParam
	{
		private string name;
		private string value;

		public APIParam(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		/// <summary>
		/// Gives the URL-encoded "name=value". A null value means the parameter is left out, so
		/// the result is "" and Transport skips it.
		/// </summary>
		public override string ToString()
		{
			if (value == null)
				return "";
			return HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(value);
		}
	}
}
