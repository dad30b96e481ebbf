namespace DRAVEVIO.Robotics.BootServer
{
	/// <summary>
	/// Shows the startup error report in the scrolling details box; OK only.
	/// </summary>
	public class ErrorFrm : DetailsMessageFrm
	{
		public ErrorFrm(string text)
		{
			Title = "System Startup Error";
			Details = text;
			ShowDetails = true;
			CancelEnabled = false;
		}
	}
}
