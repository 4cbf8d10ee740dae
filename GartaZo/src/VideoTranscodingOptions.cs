namespace GartaZo
{
	public class VideoTranscodingOptions
	{
		private VideoTranscodingOptionList option;
		/// <summary>
		/// Video Transcoding Option that you want user to be able to select on your VideoDetail.aspx page
		/// </summary>
		public VideoTranscodingOptionList VideoTranscodingOptionList
		{
			get { return option; }
		}

		private string value;
		/// <summary>
		/// Bitrate or Duration string that you would like the option to use (advanced users only)
		/// </summary>
		public string Value
		{
			get
			{
				return this.value;
			}
		}

		/// <summary>
		/// The option and value are fixed at construction, and Value is stored exactly as given
		/// without any check.
		/// </summary>
		public VideoTranscodingOptions(VideoTranscodingOptionList videoTranscodingOptionList, string value)
		{
			this.option = videoTranscodingOptionList;
			this.value = value;
		}
	}
}
