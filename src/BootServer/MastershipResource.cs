/*
 * Names mastership resources in declared order, with Rapid as the zero default.
 */
namespace DRAVEVIO.Robotics.BootServer
{
	public enum MastershipResource
	{
		Rapid,
		Cfg,
		Motion,
		InfoStream,
		Controller
	}
}
