using System.Windows.Forms;

namespace DRAVEVIO.Robotics.BootServer
{
	/// <summary>
	/// Drives an installation: the path selection dialog, then on OK the copy and install dialog.
	/// It is never shown itself; each run uses fresh dialogs.
	/// </summary>
	public class InstallSystemBrowseForm : Form
	{
		private Form _parent;

		/// <summary>
		/// Resets the shared install state and presets the root folder, system path and name.
		/// </summary>
		public void Init(Form parent, string rootFolder, string systemPath, string systemName)
		{
			_parent = parent;
			Common.ResetControllerData();
			Common.RootFolder = rootFolder;
			Common.SystemPath = systemPath;
			Common.SystemName = systemName;
		}

		public new DialogResult ShowDialog()
		{
			DialogResult result;
			using (InstallSystemSelectPath selectPath = new InstallSystemSelectPath())
			{
				selectPath.Init(_parent);
				result = selectPath.ShowDialog();
			}
			if (result == DialogResult.OK)
			{
				using (InstallSystemCopyFiles copyFiles = new InstallSystemCopyFiles())
				{
					copyFiles.ShowDialog();
				}
			}
			DialogResult = result;
			return result;
		}
	}
}
