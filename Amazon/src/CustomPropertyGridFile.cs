/*
 * Holds an object's details as display strings for a property grid, grouped under "General" with
 * Name selected first. The parameterless constructor fills all nine fields with a placeholder, and
 * the array constructor copies them from a nine-entry array.
 */
using System.ComponentModel;

namespace amazon
{
    [DefaultProperty("Name")]
    public class CustomPropertyGridFile
    {
        /// <summary>
        /// The same placeholder goes into every field, so no row appears empty while the values are
        /// not yet known.
        /// </summary>
        public CustomPropertyGridFile()
        {
            Bucket_Name = "Retrieving data ...";
            Last_Modified = "Retrieving data ...";
            Name = "Retrieving data ...";
            Object_Key = "Retrieving data ...";
            Owner_ID = "Retrieving data ...";
            Owner_Name = "Retrieving data ...";
            Size = "Retrieving data ...";
            Storage_Class = "Retrieving data ...";
            Web_Url = "Retrieving data ...";

        }

        /// <summary>
        /// Indices run in alphabetical order of the property names, so 0 is Bucket_Name, 2 is Name
        /// and 8 is Web_Url. Fewer than nine entries throws IndexOutOfRangeException, and extra
        /// ones are ignored.
        /// </summary>
        public CustomPropertyGridFile(string[] properties)
        {
            Bucket_Name = properties[0];
            Last_Modified = properties[1];
            Name = properties[2];
            Object_Key = properties[3];
            Owner_ID = properties[4];
            Owner_Name = properties[5];
            Size = properties[6];
            Storage_Class = properties[7];
            Web_Url = properties[8];
        }

        /// <summary>
        /// Category groups the rows under one heading in the grid, and Description supplies the
        /// help text shown for the selected row.
        /// </summary>
        [Description("Name of the selected object")]
        [Category("General")]
        public string Name { get; set; }

        [Category("General")]
        [Description("Name of the bucket this object belongs to")]
        public string Bucket_Name { get; set; }

        [Description("Size of selected object")]
        [Category("General")]
        public string Size { get; set; }

        [Category("General"), Description("Last modified date of selected object")]
        public string Last_Modified { get; set; }

        [Description("Unique identifier of the bucket owner")]
        [Category("General")]
        public string Owner_ID { get; set; }

        [Category("General"), Description("Path to the selected object inside the bucket")]
        public string Object_Key { get; set; }

        [Category("General"), Description("Name of the bucket owner")]
        public string Owner_Name { get; set; }

        [Description("Amazon S3 storage class for selected file")]
        [Category("General")]
        public string Storage_Class { get; set; }

        [Category("General"), Description("Address of the selected file in the web")]
        public string Web_Url { get; set; }
    }
}
