/*
 * Declares the callback signature that receives a single EventServerMsg argument.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public delegate void EventServerHandler(EventServerMsg msg);
}
