namespace DRAVEVIO.Robotics.BootServer
{
    /// <summary>
    /// Notices passed to EventServerHandler subscribers.
    /// </summary>
    public enum EventServerMsg { PreDelete, PreSkip, PreRestart }

    public delegate void EventServerHandler(EventServerMsg msg);
}
