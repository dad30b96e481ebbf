/*
 * Internal contract whose implementers add and remove pending objects, one per call.
 */
namespace DRAVEVIO.Robotics
{
	internal interface IPendingEventHandlerObjects
	{
		void AddPendingObject(object obj);
		void RemovePendingObject(object obj);
	}
}
