namespace EvraVia.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the images in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("EvraVia.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap arrowDown
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("arrowDown", CultureInfo.CurrentUICulture); }
        }

        internal static System.Drawing.Bitmap arrowUp
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("arrowUp", CultureInfo.CurrentUICulture); }
        }

        internal static System.Drawing.Bitmap balken
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("balken", CultureInfo.CurrentUICulture); }
        }
    }
}
