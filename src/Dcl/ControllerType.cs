/*
 * Lists controller kinds, with Unknown as the zero default value.
 */
namespace DRAVEVIO.Robotics.Dcl
{
	public enum ControllerType
	{
		Unknown,
		RC,
		VC,
		RemoteVC
	}
}
