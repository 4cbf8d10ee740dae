namespace Amazon
{
    /// <summary>
    /// The strings of AmazonLabels.resx: the texts that amazonS3 and FormMetadataManager show to
    /// the user.
    /// </summary>
    internal class AmazonLabels
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Amazon.AmazonLabels", typeof(AmazonLabels).Assembly);
                return resourceMan;
            }
        }

        internal static string amazonS3_CreateNewBucket_Failed___
        {
            get { return ResourceManager.GetString("amazonS3_CreateNewBucket_Failed___"); }
        }

        internal static string amazonS3_List_Connection_error_
        {
            get { return ResourceManager.GetString("amazonS3_List_Connection_error_"); }
        }

        internal static string amazonS3_List_There_is_a_problem_with_connection_to_server___
        {
            get { return ResourceManager.GetString("amazonS3_List_There_is_a_problem_with_connection_to_server___"); }
        }

        internal static string FormMetadataManager_InitializeComponent_Close
        {
            get { return ResourceManager.GetString("FormMetadataManager_InitializeComponent_Close"); }
        }

        internal static string FormMetadataManager_InitializeComponent_Delete
        {
            get { return ResourceManager.GetString("FormMetadataManager_InitializeComponent_Delete"); }
        }

        internal static string FormMetadataManager_InitializeComponent_Save
        {
            get { return ResourceManager.GetString("FormMetadataManager_InitializeComponent_Save"); }
        }

        internal static string FormMetadataManager_SaveFolderHeaders_Applying_headers_for_
        {
            get { return ResourceManager.GetString("FormMetadataManager_SaveFolderHeaders_Applying_headers_for_"); }
        }

        internal static string FormMetadataManager_SaveFolderHeaders_Complete
        {
            get { return ResourceManager.GetString("FormMetadataManager_SaveFolderHeaders_Complete"); }
        }

        internal static string FormMetadataManager_SaveFolderHeaders_Failed_to_set_headers_for_all_or_some_files__
        {
            get { return ResourceManager.GetString("FormMetadataManager_SaveFolderHeaders_Failed_to_set_headers_for_all_or_some_files__"); }
        }

        internal static string FormMetadataManager_SaveObjectHeaders_Failed
        {
            get { return ResourceManager.GetString("FormMetadataManager_SaveObjectHeaders_Failed"); }
        }
    }
}
