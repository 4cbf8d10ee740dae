/*
 * Holds one shared APICommand for each ASP.NET handler path the code can name, each built from a
 * path relative to some base with no leading slash, plus a flag that every entry here sets to
 * false. The fields are static readonly, so each is created once when the type is first used and
 * cannot be reassigned afterwards. Callers read them by name instead of writing path strings. The
 * comment headings group them by the first path segment, with exceptions noted below.
 */
namespace GartaZo
{
    /// <summary>
    /// Instances of this struct carry no data. Every member is static and is reached through the
    /// type name, as in APICommands.LOGIN.
    /// </summary>
    struct APICommands
    {
        // Login/Logout
        public static readonly APICommand LOGIN = new APICommand("Authentication/Login.ashx", false);
        public static readonly APICommand LOGOUT = new APICommand("Authentication/Logout.ashx", false);

        // File system
        public static readonly APICommand LIST_FOLDER = new APICommand("IMFS/ListFolder.ashx", false);
        /// <summary>
        /// Every path in this group begins with IMFS/. A new file-system command should keep that
        /// prefix and the same relative form ending in .ashx.
        /// </summary>
        public static readonly APICommand CREATE_FOLDERS = new APICommand("IMFS/CreateFolders.ashx", false);
        public static readonly APICommand DELETE_FOLDERS = new APICommand("IMFS/DeleteFolders.ashx", false);
        public static readonly APICommand COPY_FOLDERS = new APICommand("IMFS/CopyFolders.ashx", false);
        public static readonly APICommand MOVE_FOLDERS = new APICommand("IMFS/MoveFolders.ashx", false);
        public static readonly APICommand COPY_FILES = new APICommand("IMFS/CopyFiles.ashx", false);
        public static readonly APICommand MOVE_FILES = new APICommand("IMFS/MoveFiles.ashx", false);
        public static readonly APICommand RENAME_FOLDER = new APICommand("IMFS/RenameFolder.ashx", false);
        public static readonly APICommand RENAME_FILE = new APICommand("IMFS/RenameFile.ashx", false);
        public static readonly APICommand DELETE_FILES = new APICommand("IMFS/DeleteFiles.ashx", false);

        // Upload/Download
        public static readonly APICommand GET_DOWNLOAD_NODES = new APICommand("IMFS/GetDownloadNodes.ashx", false);
        /// <summary>
        /// The download entry's name and path are plural while the upload entry's are singular. Use
        /// each name exactly as it stands.
        /// </summary>
        public static readonly APICommand GET_UPLOAD_NODE = new APICommand("IMFS/GetUploadNode.ashx", false);

        // Search
        public static readonly APICommand SEARCH_FILE_SYSTEM = new APICommand("IMFS/SearchFileSystem.ashx", false);

        // Sharing
        public static readonly APICommand GET_DOWNLOAD_LINKS = new APICommand("IMFS/GetDownloadLinks.ashx", false);
        /// <summary>
        /// This entry sits under the sharing heading, yet its path uses the IMFS/ prefix like the
        /// file-system entries, not the Sharing/ prefix used further down.
        /// </summary>
        public static readonly APICommand SIDELOAD_URL = new APICommand("IMFS/Sideload.ashx", false);

        // Metadata
        public static readonly APICommand DELETE_ALL_METADATA = new APICommand("Metadata/DeleteAllMetadata.ashx", false);
        /// <summary>
        /// Paths in this block all start with Metadata/. Tag and metadata operations come in
        /// matching delete, get, set and search pairs.
        /// </summary>
        public static readonly APICommand DELETE_ALL_TAGS = new APICommand("Metadata/DeleteAllTags.ashx", false);
        public static readonly APICommand DELETE_METADATA = new APICommand("Metadata/DeleteMetadata.ashx", false);
        public static readonly APICommand DELETE_TAGS = new APICommand("Metadata/DeleteTags.ashx", false);
        public static readonly APICommand GET_METADATA = new APICommand("Metadata/GetMetadata.ashx", false);
        public static readonly APICommand GET_TAGS = new APICommand("Metadata/GetTags.ashx", false);
        public static readonly APICommand SET_METADATA = new APICommand("Metadata/SetMetadata.ashx", false);
        public static readonly APICommand SET_TAGS = new APICommand("Metadata/SetTags.ashx", false);
        public static readonly APICommand SEARCH_METADATA = new APICommand("Metadata/SearchMetadata.ashx", false);
        public static readonly APICommand SEARCH_TAGS = new APICommand("Metadata/SearchTags.ashx", false);

        // Hosting sharing
        public static readonly APICommand CREATE_HOSTED_ITEM = new APICommand("Sharing/CreateHostedItem.ashx", false);
        /// <summary>
        /// Unlike the sharing heading above, this group's paths really do begin with Sharing/.
        /// </summary>
        public static readonly APICommand REMOVE_HOSTED_ITEM = new APICommand("Sharing/RemoveHostedItem.ashx", false);
        public static readonly APICommand LIST_HOSTED_ITEMS = new APICommand("Sharing/ListHostedItems.ashx", false);

        // Accounting
        public static readonly APICommand CREATE_CHILD_ACCOUNT = new APICommand("Accounting/CreateChildAccount.ashx", false);
        /// <summary>
        /// Every path in this group begins with Accounting/, including those for child accounts.
        /// </summary>
        public static readonly APICommand DELETE_CHILD_ACCOUNT = new APICommand("Accounting/DeleteChildAccount.ashx", false);
        public static readonly APICommand GET_ACCOUNT_INFO = new APICommand("Accounting/GetAccountInfo.ashx", false);
        public static readonly APICommand GET_ACCOUNT_NOTES = new APICommand("Accounting/GetAccountNotes.ashx", false);
        public static readonly APICommand GET_ACCOUNT_LIMITS = new APICommand("Accounting/GetAccountLimits.ashx", false);
        public static readonly APICommand GET_ACCOUNT_USAGE = new APICommand("Accounting/GetAccountUsage.ashx", false);
        public static readonly APICommand SET_ACCOUNT_INFO = new APICommand("Accounting/SetAccountInfo.ashx", false);
        public static readonly APICommand SET_ACCOUNT_LIMITS = new APICommand("Accounting/SetAccountLimits.ashx", false);
        public static readonly APICommand SET_ACCOUNT_NOTES = new APICommand("Accounting/SetAccountNotes.ashx", false);
        public static readonly APICommand SET_ACCOUNT_PASSWORD = new APICommand("Accounting/SetAccountPassword.ashx", false);
        public static readonly APICommand LIST_CHILD_ACCOUNTS = new APICommand("Accounting/ListChildAccounts.ashx", false);

        // Image transformations
        public static readonly APICommand IMAGE_RESIZE = new APICommand("Image/Resize.ashx", false);
        public static readonly APICommand IMAGE_ROTATE_FLIP = new APICommand("Image/RotateFlip.ashx", false);
        /// <summary>
        /// These two sit under the image heading, but their paths begin with Audio/ and Video/.
        /// Group a new entry by its path prefix, not by the heading above it.
        /// </summary>
        public static readonly APICommand AUDIO_TRANSCODE = new APICommand("Audio/Transcode.ashx", false);
        public static readonly APICommand VIDEO_TRANSCODE = new APICommand("Video/Transcode.ashx", false);
    }
}
