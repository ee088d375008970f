namespace MELVEBEX.Properties
{
    /// <summary>
    /// Strongly-typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("MELVEBEX.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        internal static string ApplicationTitle => Get("ApplicationTitle");
    }
}
