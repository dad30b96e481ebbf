namespace DRAVEVIO.Robotics.Tps.Resources
{
    using System;
    using System.Drawing;
    using System.Resources;
    using DRAVEVIO.Robotics.BootServer.Properties;    

    /// <summary>
    /// Looks strings and images up in the project resources first, then in the resources of the
    /// type given to the constructor.
    /// </summary>
    public class XResourceManager : ResourceManager
    {
        /// <summary>
        /// Constructor for ResourceManager.
        /// </summary>
        public XResourceManager()
        {        
        }

        /// <summary>
        /// XResourceManager.
        /// </summary>
        public XResourceManager(Type type)
          : base(type)
        {        
        }

        /// <summary>
        /// Loads a string resource by its name.
        /// </summary>
        /// <param name="name">The name of a resource.</param>
        /// <returns>A string (null if not found).</returns>
        public override string GetString(string name)
        {
            string text = null;
            if (string.IsNullOrEmpty(name) == false)
            {
                text = Resources.ResourceManager.GetString(name);
                if (text == null)
                    text = base.GetString(name);                

                if (text == null)
                    text = name;
            }
            return text;
        }

        /// <summary>
        /// Loads an image resource by its name.
        /// </summary>
        /// <param name="name">The name of a resource.</param>
        /// <returns>An Image.</returns>
        public Image GetImage(string name)
        {
            Image image = null;
            if (string.IsNullOrEmpty(name) == false)
            {
                string baseName = RemoveExtension(name);
                image = Resources.ResourceManager.GetObject(baseName) as Image;
                if (image == null)
                    image = base.GetObject(name) as Image;
            }
            return image;
        }

        /// <summary>
        /// Only the last dot counts and a leading dot is kept: "a.b.png" gives "a.b", ".png" stays
        /// ".png".
        /// </summary>
        private string RemoveExtension(string name)
        {
            string baseName = name;
            int i = name.LastIndexOf('.');
            if(i > 0)
                baseName = name.Substring(0, i);            
            return baseName;
        }
    }
}
