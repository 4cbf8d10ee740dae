namespace Brasavex
{
    /// <summary>
    /// The strings and images of BrasavexLabels.resx that the metadata dialog shows.
    /// </summary>
    internal class BrasavexLabels
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Brasavex.BrasavexLabels", typeof(BrasavexLabels).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to "Are you sure you want to delete all metadata ?".
        /// </summary>
        internal static string FormMetaDataManager_btnDeleteAll_Click_Are_you_sure_you_want_to_delete_all_metadata__
        {
            get { return ResourceManager.GetString("FormMetaDataManager_btnDeleteAll_Click_Are_you_sure_you_want_to_delete_all_metadata__"); }
        }

        /// <summary>
        /// Looks up a localized string similar to "Are you sure ?".
        /// </summary>
        internal static string FormMetaDataManager_btnDeleteAll_Click_Are_you_sure__
        {
            get { return ResourceManager.GetString("FormMetaDataManager_btnDeleteAll_Click_Are_you_sure__"); }
        }

        /// <summary>
        /// Looks up a localized string similar to "Are you sure you want to delete".
        /// </summary>
        internal static string FormMetaDataManager_Delete_Are_you_sure_you_want_to_delete_
        {
            get { return ResourceManager.GetString("FormMetaDataManager_Delete_Are_you_sure_you_want_to_delete_"); }
        }

        /// <summary>
        /// Looks up a localized string similar to "metadata ?".
        /// </summary>
        internal static string FormMetaDataManager_Delete__metadata__
        {
            get { return ResourceManager.GetString("FormMetaDataManager_Delete__metadata__"); }
        }

        /// <summary>
        /// Looks up a localized string similar to "Add new metadata".
        /// </summary>
        internal static string FormMetaDataManager_InitializeComponent_Add_new_metadata
        {
            get { return ResourceManager.GetString("FormMetaDataManager_InitializeComponent_Add_new_metadata"); }
        }

        /// <summary>
        /// Looks up a localized string similar to "Delete all metadata".
        /// </summary>
        internal static string FormMetaDataManager_InitializeComponent_Delete_all_metadata
        {
            get { return ResourceManager.GetString("FormMetaDataManager_InitializeComponent_Delete_all_metadata"); }
        }

        /// <summary>
        /// Looks up a localized string similar to "Metadata Manager".
        /// </summary>
        internal static string FormMetaDataManager_InitializeComponent_Metadata_Manager
        {
            get { return ResourceManager.GetString("FormMetaDataManager_InitializeComponent_Metadata_Manager"); }
        }

        /// <summary>
        /// Looks up a localized string similar to "Cancel".
        /// </summary>
        internal static string FormMetaDataManager_ViewMetadata_Cancel
        {
            get { return ResourceManager.GetString("FormMetaDataManager_ViewMetadata_Cancel"); }
        }

        /// <summary>
        /// Looks up a localized string similar to "Delete".
        /// </summary>
        internal static string FormMetaDataManager_ViewMetadata_Delete
        {
            get { return ResourceManager.GetString("FormMetaDataManager_ViewMetadata_Delete"); }
        }

        /// <summary>
        /// Looks up a localized string similar to "Save".
        /// </summary>
        internal static string FormMetaDataManager_ViewMetadata_Save
        {
            get { return ResourceManager.GetString("FormMetaDataManager_ViewMetadata_Save"); }
        }

        internal static global::System.Drawing.Bitmap rightArrow
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("rightArrow"); }
        }

        internal static global::System.Drawing.Bitmap downArrow
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("downArrow"); }
        }
    }
}
