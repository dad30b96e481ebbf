namespace DRAVEVIO.Robotics.BootServer
{
    /// <summary>
    /// RobMediaVersion.
    /// </summary>
    public class RobMediaVersion
    {
        /// <summary>
        /// The major version.
        /// </summary>
        public string Major;
        /// <summary>
        /// The minor version.
        /// </summary>
        public string Minor;
        /// <summary>
        /// The revision version.
        /// </summary>
        public string Revision;
        /// <summary>
        /// The build version.
        /// </summary>
        public string Build;
        /// <summary>
        /// The subrevision version.
        /// </summary>
        public string SubRevision;
        /// <summary>
        /// The version name.
        /// </summary>
        public string VersionName;
              
        /// <summary>
        /// The constructor.
        /// </summary>
        public RobMediaVersion()
        {
        }
    }
}
