namespace GartaZo
{
	/// <summary>
	/// Order of the items of a folder listing.
	/// </summary>
	public enum FolderSortCode
	{
		ByName
	}

	/// <summary>
	/// Kind of file a file system search is limited to.
	/// </summary>
	public enum FileType
	{
		All
	}

	/// <summary>
	/// Format of the mail sent to a contact (ContactInfo).
	/// </summary>
	public enum EmailFormat
	{
	}

	/// <summary>
	/// Country of a contact, read from its CountryID (ContactInfo).
	/// </summary>
	public enum Countries
	{
	}

	/// <summary>
	/// Options an audio transcoding can take (AudioTranscodingOptions).
	/// </summary>
	public enum AudioTranscodingOptionList
	{
	}

	/// <summary>
	/// Options a video transcoding can take (VideoTranscodingOptions).
	/// </summary>
	public enum VideoTranscodingOptionList
	{
	}
}
