/*
 * Holds a folder's details as display strings for a property grid, much like the file variant but
 * with file, folder and size totals in place of a single size and storage class. The parameterless
 * constructor shows a placeholder in all ten fields, and the array constructor fills them from a
 * ten-entry array.
 */
using System.ComponentModel;

namespace amazon
{
    [DefaultProperty("Name")]
    public class CustomPropertyGridFolder
    {
        /// <summary>
        /// Placeholder text keeps every row filled while the real values are not yet known.
        /// </summary>
        public CustomPropertyGridFolder()
        {
            Bucket_Name = "Retrieving data ...";
            Last_Modified = "Retrieving data ...";
            Name = "Retrieving data ...";
            Object_Key = "Retrieving data ...";
            Owner_ID = "Retrieving data ...";
            Owner_Name = "Retrieving data ...";
            Total_Files = "Retrieving data ...";
            Total_Folders = "Retrieving data ...";
            Total_Size = "Retrieving data ...";
            Web_Url = "Retrieving data ...";
        }

        /// <summary>
        /// Indices follow the property names alphabetically: 0 is Bucket_Name, 6 is Total_Files, 7
        /// is Total_Folders, 8 is Total_Size and 9 is Web_Url. An array with fewer than ten entries
        /// throws IndexOutOfRangeException, and any entries past index 9 are ignored.
        /// </summary>
        public CustomPropertyGridFolder(string[] properties)
        {
            Bucket_Name = properties[0];
            Last_Modified = properties[1];
            Name = properties[2];
            Object_Key = properties[3];
            Owner_ID = properties[4];
            Owner_Name = properties[5];
            Total_Files = properties[6];
            Total_Folders = properties[7];
            Total_Size = properties[8];
            Web_Url = properties[9];

        }

        [Description("Name of the selected object")]
        [Category("General")]
        public string Name { get; set; }

        [Category("General")]
        [Description("Name of the bucket this object belongs to")]
        public string Bucket_Name { get; set; }

        /// <summary>
        /// The counts and size are strings, so the grid shows them as given, with no numeric
        /// formatting applied here.
        /// </summary>
        [Description("Size of selected object")]
        [Category("General")]
        public string Total_Files { get; set; }

        [Category("General"), Description("Last modified date of selected object")]
        public string Last_Modified { get; set; }

        [Description("Unique identifier of the bucket owner")]
        [Category("General")]
        public string Owner_ID { get; set; }

        [Description("Path to the selected object inside the bucket")]
        [Category("General")]
        public string Object_Key { get; set; }

        [Description("Name of the bucket owner")]
        [Category("General")]
        public string Owner_Name { get; set; }

        [Category("General"), Description("Amazon S3 storage class for selected file")]
        public string Total_Folders { get; set; }

        [Description("Amazon S3 storage class for selected file")]
        [Category("General")]
        public string Total_Size { get; set; }

        [Description("Address of the selected file in the web")]
        [Category("General")]
        public string Web_Url { get; set; }
    }
}
