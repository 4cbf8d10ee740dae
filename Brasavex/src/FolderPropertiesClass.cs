using System.ComponentModel;

namespace Brasavex
{
    /// <summary>
    /// Shown in a property grid for a selected folder; every value is a preformatted string.
    /// </summary>
    [DefaultProperty("Name")]
    public class FolderPropertiesClass
    {
        /// <summary>
        /// Positional mapping, in the order FolderProperties builds the array: name, relative
        /// path, created date, count of subfolders, count of files, total size text.
        /// </summary>
        public FolderPropertiesClass(string[] properties)
        {
            Name = properties[0];
            Path = properties[1];
            Created_Date = properties[2];
            Total_Folders = properties[3];
            Total_Files = properties[4];
            Total_Size = properties[5];
        }

        [Description("Name of the selected folder")]
        [Category("General")]
        public string Name { get; set; }

        [Category("General"), Description("Path to the selected folder inside the account")]
        public string Path { get; set; }

        [Category("General"), Description("Date the selected folder was created")]
        public string Created_Date { get; set; }

        [Description("Number of folders under the selected folder, at any depth")]
        [Category("General")]
        public string Total_Folders { get; set; }

        [Description("Number of files under the selected folder, at any depth")]
        [Category("General")]
        public string Total_Files { get; set; }

        [Description("Total size of the files under the selected folder")]
        [Category("General")]
        public string Total_Size { get; set; }
    }
}
