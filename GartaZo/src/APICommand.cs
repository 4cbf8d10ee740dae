namespace GartaZo
{
	/// <summary>
	/// One service command: the handler path below the service address, and whether it is sent
	/// over HTTPS.
	/// </summary>
	public class APICommand
	{
		private string cmdPath;
		private bool isSecure;

		/// <summary>
		/// Path of the command's handler, for example "IMFS/ListFolder.ashx".
		/// </summary>
		public string CmdPath
		{
			get { return cmdPath; }
		}

		/// <summary>
		/// True when the command must be sent over HTTPS.
		/// </summary>
		public bool IsSecure
		{
			get { return isSecure; }
		}

		public APICommand(string cmdPath, bool isSecure)
		{
			this.cmdPath = cmdPath;
			this.isSecure = isSecure;
		}
	}
}
