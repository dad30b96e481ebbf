using DRAVEVIO.Robotics.Diagnostics;


namespace DRAVEVIO.Robotics
{
    /// <summary>
    /// FPBase is a base class whose instances are registered with the object tracker.
    /// </summary>
    public class FPBase
    {
        /// <summary>
        /// Gets called by derived classes.
        /// </summary>
        public FPBase()
        {
			// Runs before any derived constructor body, so every instance, including derived ones,
			// is registered.
			ObjectTracker.Add(this);
        }

    }
}
