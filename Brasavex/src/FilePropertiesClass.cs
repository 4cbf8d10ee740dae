using System.ComponentModel;

namespace Brasavex
{
    /// <summary>
    /// Shown in a property grid for a selected file; Name is the row the grid selects first.
    /// </summary>
    [DefaultProperty("Name")]
    public class FilePropertiesClass
    {
        /// <summary>
        /// Positional mapping, in the order FileProperties builds the array: name, created date,
        /// size text, path relative to the account root, download URL.
        /// </summary>
        public FilePropertiesClass(string[] properties)
        {
            Name = properties[0];
            Created_Date = properties[1];
            Size = properties[2];
            Path = properties[3];
            Download_Url = properties[4];
        }

        [Description("Name of the selected file")]
        [Category("General")]
        public string Name { get; set; }

        [Category("General"), Description("Date the selected file was created")]
        public string Created_Date { get; set; }

        [Description("Size of the selected file")]
        [Category("General")]
        public string Size { get; set; }

        [Category("General"), Description("Path to the selected file inside the account")]
        public string Path { get; set; }

        [Category("General"), Description("Address the selected file can be downloaded from")]
        public string Download_Url { get; set; }
    }
}
