namespace BaseLib
{
    /// <summary>
    /// The images of BaseLabels.resx: the icons that GetHistory shows beside each action.
    /// </summary>
    internal class BaseLabels
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("BaseLib.BaseLabels", typeof(BaseLabels).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap upload
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("upload"); }
        }

        internal static global::System.Drawing.Bitmap download
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("download"); }
        }

        internal static global::System.Drawing.Bitmap delete
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("delete"); }
        }
    }
}
