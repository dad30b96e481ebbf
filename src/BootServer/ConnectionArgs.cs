namespace DRAVEVIO.Robotics.BootServer
{
    using System;
    using DRAVEVIO.Robotics.Dcl;
    /// <summary>
    /// Type for the connection state event arguments.
    /// </summary>    
    public class ConnectionArgs : DclEventArgs
    {
        private ConnectionStatus _status;
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="status">Connection status.</param>
        /// <param name="time">Time.</param>
        public ConnectionArgs(ConnectionStatus status, DateTime time) : base(time)
        {
            _status = status;
        }
        
        /// <summary>
        /// Connection status.
        /// </summary>
        public ConnectionStatus Status
        {
            get
            {
                return _status;
            }
        }  
    }
}
