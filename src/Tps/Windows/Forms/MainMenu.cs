/*
 * A Menu that can be linked to a CommandBar through an internal field, which is null at
 * construction.
 */
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	public class MainMenu : Menu
	{
		internal CommandBar _commandBar;
		
		internal CommandBar CommandBar
		{
			get
			{
				return _commandBar;
			}
		}

		public MainMenu() :base()
		{
			_commandBar = null;
		}
	}
}
