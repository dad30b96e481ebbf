/*
 * Names three connection states, with Connected as the zero default value.
 */
namespace DRAVEVIO.Robotics.BootServer
{
    public enum ConnectionStatus { Connected, Disconnected, Restarting }
}
