namespace DRAVEVIO.Robotics.BootServer
{
    /// <summary>
    /// Information about a storage device.
    /// </summary>    
    public class StorageDeviceInfo
    {
        string _name;
        StorageDeviceType _type;
        bool _bEnabled;
        bool _bReadOnly;
        bool _show;
    
        /// <summary>
        /// The constructor .
        /// </summary>
        /// <param name="name">The name of the storage device.</param>
        /// <param name="devType">The type of storage device.</param>
        /// <param name="enabled">The device is enabled or not.</param>
        /// <param name="readOnly">The device is readonly or not.</param>
        /// <param name="show">The device is to be shown or not.</param>
        public StorageDeviceInfo(string name, StorageDeviceType devType, bool enabled, 
                                 bool readOnly, bool show)
        {
            _name = name;
            _type = devType;
            _bEnabled = enabled;
            _bReadOnly = readOnly;
            _show = show;
        }
        /// <summary>
        /// The name of the storage device.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// The type of the storage device.
        /// </summary>
        public StorageDeviceType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// The device is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _bEnabled;
            }
        }

        /// <summary>
        /// Is the device is ReadOnly or not.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return _bReadOnly;
            }
        }

        /// <summary>
        /// Is the device Hidden or not.
        /// </summary>
        public bool Hidden
        {
            get
            {
                return (_show == false);
            }
        }

        /// <summary>
        /// The device is to be shown or not.
        /// </summary>
        public bool Show
        {
            get
            {
                return _show;
            }
        }
    }
}
