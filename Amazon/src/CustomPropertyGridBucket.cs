/*
 * Holds a bucket's details as display strings for a property grid. The parameterless constructor
 * puts a placeholder in every field, and the array constructor fills all twelve fields at once
 * from values listed in alphabetical order of the property names. All properties sit under one
 * "General" category, and the grid opens on Name.
 */
using System.ComponentModel;

namespace amazon
{
    /// <summary>
    /// DefaultProperty makes the grid select the Name row first when an instance is shown.
    /// </summary>
    [DefaultProperty("Name")]
    public class CustomPropertyGridBucket
    {
        /// <summary>
        /// Every field gets the same placeholder text, so a grid bound before the real values are
        /// known shows text in every row rather than blanks.
        /// </summary>
        public CustomPropertyGridBucket()
        {
            Date_Modified = "Retrieving data ...";
            Location = "Retrieving data ...";
            Logging = "Retrieving data ...";
            Name = "Retrieving data ...";
            Owner_ID = "Retrieving data ...";
            Owner_Name = "Retrieving data ...";
            Requester_Pays = "Retrieving data ...";
            Total_Files = "Retrieving data ...";
            total_Folders = "Retrieving data ...";
            Total_Size = "Retrieving data ...";
            Versioning = "Retrieving data ...";
            Web_Url = "Retrieving data ...";

        }

        /// <summary>
        /// Indices 0 to 11 follow the property names alphabetically with case ignored, so
        /// properties[3] is Name and properties[9] is Total_Size. A shorter array throws
        /// IndexOutOfRangeException, entries past index 11 are ignored, and null entries are stored
        /// as null.
        /// </summary>
        public CustomPropertyGridBucket(string[] properties)
        {
            Date_Modified = properties[0];
            Location = properties[1];
            Logging = properties[2];
            Name = properties[3];
            Owner_ID = properties[4];
            Owner_Name = properties[5];
            Requester_Pays = properties[6];
            Total_Files = properties[7];
            total_Folders = properties[8];
            Total_Size = properties[9];
            Versioning = properties[10];
            Web_Url = properties[11];
        }

        [Category("General"), Description("Name of the selected bucket")]
        public string Name { get; set; }

        /// <summary>
        /// An empty description leaves the grid's help pane blank for this row.
        /// </summary>
        [Category("General"), Description("")]
        public string Location { get; set; }

        [Category("General"), Description("")]
        public string Total_Size { get; set; }

        [Category("General"), Description("Last modified date of selected bucket")]
        public string Date_Modified { get; set; }

        [Description("Unique identifier of the bucket owner")]
        [Category("General")]
        public string Owner_ID { get; set; }

        [Category("General"), Description("")]
        public string Logging { get; set; }

        [Description("Name of the bucket owner")]
        [Category("General")]
        public string Owner_Name { get; set; }

        [Description("Address of the selected file in the web")]
        [Category("General")]
        public string Web_Url { get; set; }

        [Description("Number of folders and sub folders")]
        [Category("General")]
        public string total_Folders { get; set; }

        [Category("General"), Description("")]
        public string Total_Files { get; set; }

        [Category("General"), Description("")]
        public string Requester_Pays { get; set; }

        [Category("General"), Description("")]
        public string Versioning { get; set; }
    }
}
