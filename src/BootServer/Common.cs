/*
 * Shared static state and helpers for the boot server: cached controller identity and inbox path,
 * manifest bookkeeping, message dialogs, and file and folder operations on a controller
 * FileSystem. Controller must be read before InboxPath, ControllerId or ControllerName, since
 * those getters call into _ctrl directly and fail while it is still null. Most helpers catch every
 * exception and pass it to ExceptionHelp.HandleException, then return a default result (false,
 * DialogResult.None, or the old cached value). ResetControllerData clears the per-controller
 * counter, manifest and flag, but it keeps the cached Controller and its id, name and inbox
 * strings.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.BootServer
{
	internal static class Common
	{
		public const string LocalPath = "/temp/boottemp";
		public const string InstallPackageXml = "installationpackage_manifest.xml";
		public const string SystemXml = "system_manifest.xml";
		public const string ControllerXml = "controllers_manifest.xml";

		public static bool ControllerFound = false; // is set to true by ControllerInstaller::NotifyCallback
		
		static Controller _ctrl = null;
		static string _inboxPath = string.Empty;
		static string _ctrlId = null;
		static string _ctrlName = null;
		static ControllerManifest _cManifest = new ControllerManifest();
		/// <summary>
		/// Sequence number for CopyFile and CopyDirectory trace lines; it restarts at 1 in
		/// ResetControllerData.
		/// </summary>
		static int _count = 1;
		public static ControllerManifest ControllerManifest
		{
			get { return _cManifest; }
		}

		private static string _rootFolder;

		public static string RootFolder
		{
			get { return _rootFolder; }
			set { _rootFolder = value; }
		}

		private static string _systemName;

		public static string SystemName
		{
			get { return _systemName;}
			set { _systemName = value;}
		}

		private static string _systemPath;

		public static string SystemPath
		{
			get{return _systemPath;}
			set{_systemPath = value;}
		}

		/// <summary>
		/// Lazily cached; an empty result is not cached, so the next read asks the controller
		/// again.
		/// </summary>
		public static string InboxPath
		{
			get
			{
				try
				{
					if (string.IsNullOrEmpty(_inboxPath))
					{
						_inboxPath = _ctrl.GetInboxPath();
					}
				}
				catch (Exception e)
				{
					ExceptionHelp.HandleException("[Common]", "InboxPath", e);
				}
				return _inboxPath;
			}
		}

		public static string ControllerId
		{
			get
			{
				try
				{
					if (string.IsNullOrEmpty(_ctrlId))
					{
						_ctrlId = _ctrl.GetControllerId();
					}
				}
				catch (Exception e)
				{
					ExceptionHelp.HandleException("[Common]", "ControllerId", e);
				}

				return _ctrlId;
			}
		}

		public static string ControllerName
		{
			get
			{
				try
				{
					if (string.IsNullOrEmpty(_ctrlName))
					{
						_ctrlName = _ctrl.GetControllerName();
					}
				}
				catch (Exception e)
				{
					ExceptionHelp.HandleException("[Common]", "ControllerName", e);
				}

				return _ctrlName;
			}
		}

		/// <summary>
		/// Created on first read; the finally block attaches OnConnect to both connection events
		/// only when construction succeeded, so a failed attempt leaves _ctrl null and the next
		/// read tries again.
		/// </summary>
		internal static Controller Controller
		{
			get
			{
				if (_ctrl == null)
				{
					try
					{
						try
						{
							_ctrl = new Controller();
						}
						catch (Exception e)
						{
							ExceptionHelp.HandleException((string)null, "Controller", e);
						}
					}
					finally
					{
						if (_ctrl != null)
						{
							_ctrl.Connection += new Controller.ConnectionHandler(OnConnect);
							_ctrl.NetConnection += new Controller.ConnectionHandler(OnConnect);
						}
					}
				}
				return _ctrl;
			}
		}

		private static void OnConnect(object sender, ConnectionArgs args)
		{
			try
			{
				NetTrace.Write("[InstallSystem] OnConnect status: '{0}' [{1}]\n", args.Status, Environment.TickCount);
				// Any other status is only traced.
				if ((args.Status == ConnectionStatus.Disconnected) || (args.Status == ConnectionStatus.Restarting))
				{
					// Waits 50 ms before resetting the device.
					System.Threading.Thread.Sleep(50);
					ResetDevice();
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException((string)null, "OnConnect", e);
			}
		}

		internal static DialogResult ShowMessage(
			string title,
			string summary,
			string desc,
			string actionText,
			string okButtonText,
			string cancelButtonText,
			bool showCancelButton)
		{
			DialogResult result = DialogResult.None;
			try
			{
				using (MessageFrm msg = new MessageFrm())
				{
					msg.Title = title;
					msg.Summary = summary;
					msg.Description = desc;
					msg.ActionText = actionText;
					msg.OKText = okButtonText;
					// The action button is enabled only when OK text is given; an empty cancel
					// text keeps the form's own cancel label.
					msg.ActionEnabled = !string.IsNullOrEmpty(okButtonText);
					if (!string.IsNullOrEmpty(cancelButtonText))
					{
						msg.CancelText = cancelButtonText;
					}
					msg.CancelEnabled = showCancelButton;
					
					msg.ShowDialog();
					// OK maps to OK and any other close maps to Cancel; if the form throws, None
					// is returned.
					result = (msg.DialogResult == System.Windows.Forms.DialogResult.OK ? DialogResult.OK : DialogResult.Cancel);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException("[Common]", "ShowMessageWindow", e);
			}
			return result;
		}

		/// <summary>
		/// Shows a single-button dialog only for this one HResult and does nothing for any other;
		/// actionText becomes the description.
		/// </summary>
		internal static void ShowMessage(GeneralException ex, string title, string summary, string actionText)
		{
			// IDS_MSG_CRITICAL_FILE_SKIPPED == DNL_DNLOAD_SysCriticalFileAbort == HResult
			if (ex.HResult == -1073445851)
			{
				using (MessageFrm msg = new MessageFrm())
				{
					msg.Title = title;
					msg.Summary = summary;
					msg.Description = actionText;
					msg.CancelEnabled = false;
					msg.ShowDialog();
				}
			}
		}

		internal static void Dispose(object obj)
		{
			try
			{
				if ((obj != null) && (obj is IDisposable))
				{
					IDisposable disposable = obj as IDisposable;
					disposable.Dispose();
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException("[Common]", "Dispose", e);
			}
		}

		internal static bool FileExists(FileSystem fs, string path)
		{
			bool fileExists = false;
			try
			{
				// Paths that IsLocal accepts are checked on the local disk, and all others go
				// through the controller FileSystem.
				if (IsLocal(path))
				{
					if (File.Exists(path))
					{
						fileExists = true;
					}
				}
				else if (fs.FileExists(path))
				{
					fileExists = true;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException("Common.cs", "FileExists", e);
			}

			return fileExists;
		}

		internal static bool IsLocal(string path)
		{
			bool isLocal = false;
			// The prefix test is case-sensitive, so "/USB1/a.txt" counts as local and "/usb/a.txt"
			// does not; null is never local.
			if ((path != null) && path.StartsWith("/USB"))
			{
				isLocal = true;
			}
			return isLocal;
		}

		internal static bool IsDirectory(FileAttributes attr)
		{
			// True when the Directory bit is set, whatever other attribute bits are present.
			return (FileAttributes.Directory == (attr & FileAttributes.Directory));
		}

		internal static string GetFileName(string path)
		{
			return Path.GetFileName(path);
		}

		internal static string GetDirectoryName(string path)
		{
			string dir = Path.GetDirectoryName(path);
			// Backslashes in the result become '/', which matches the separator used by the other
			// paths here.
			dir = dir.Replace('\\', '/');
			return dir;
		}

		internal static void CreateInbox(FileSystem fs)
		{
			if (!fs.DirectoryExists(InboxPath))
			{
				fs.CreateDirectory(InboxPath);
			}
		}

		internal static bool CreateFolderStructure(FileSystem fs, string path)
		{
			bool status = false;
			try
			{
				// An empty or null path counts as success without creating the inbox.
				if (string.IsNullOrEmpty(path))
					return true;

				CreateInbox(fs);
				// Can not use fs.CreateDirectories(string.Format("{0}/{1}", InboxPath, path));
				// it does not accept '/' => error in FileTransfer
				string localPath = InboxPath;
				// Empty segments are skipped, so "a//b/" creates InboxPath/a and then
				// InboxPath/a/b, each one only if it is missing.
				string[] paths = path.Split('/');
				foreach (string s in paths)
				{
					if (!string.IsNullOrEmpty(s))
					{
						localPath = localPath + '/' + s;
						if (!fs.DirectoryExists(localPath))
						{
							fs.CreateDirectory(localPath);
						}
					}
				}
				status = true;
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException("Common.cs", "CreateFolderStructure", e);
			}
			return status;
		}

		internal static void ClearInbox(FileSystem fs, bool create)
		{
			try
			{
				NetTrace.Write("- Removing inbox .... [{0}]\n", Environment.TickCount);
				// Removes the whole inbox; when create is true, an empty inbox is created again in
				// its place.
				if (fs.DirectoryExists(InboxPath))
				{
					fs.RemoveDirectory(InboxPath);
				}
				if (create)
				{
					fs.CreateDirectory(InboxPath);
				}
				NetTrace.Write("- Removing inbox done [{0}]\n", Environment.TickCount);
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException("Common.cs", "ClearInbox", e);
			}
		}

		internal static void ResetDevice()
		{
			try
			{
				// The API is initialised before the reset call.
				KtpAPIInit();
				KtpReset();
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException("Common.cs", "ResetDevice", e);
			}
		}

		internal static void CreateDirectory(string path)
		{
			try
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException("[Common]", "CreateDirectory", e);
			}
		}

		private static string GetIdString()
		{
			int id = _count++;
			// Pads the number to width 3, so 7 gives "  #:  7"; numbers above 999 make the field
			// wider.
			return string.Format("  #:{0,3}", id);
		}

		private static string GetMsgString(string id, string type, string src, string dest)
		{
			return string.Format("{0} {1} '{2}' -> '{3}'\n", id, type, src, dest);
		}
		public static void CopyFile(FileSystem fs, string src, string dest, string type)
		{
			string id = GetIdString();
			string msg = GetMsgString(id, type, src, dest);
			NetTrace.Write(msg);
			fs.CopyFile(src, dest);
			// Written only if the copy returns; the shared id pairs this line with the start line.
			NetTrace.Write(id + " .... [{0}]\n", Environment.TickCount);
		}

		public static void CopyDirectory(FileSystem fs, string src, string dest, string type)
		{
			string id = GetIdString();
			string msg = GetMsgString(id, type, src, dest);
			NetTrace.Write(msg);
			fs.SetTimeout(600000); // 10 minutes because CopyDirectory is a very long process (at least with a large set of files)
			fs.CopyDirectory(src, dest);
			NetTrace.Write(id + " .... [{0}]\n", Environment.TickCount);
		}

		/// <summary>
		/// Call this before handling a new controller.
		/// </summary>
		internal static void ResetControllerData()
		{
			_count = 1;
			_cManifest = new ControllerManifest();
			ControllerFound = false;
		}

		[DllImport("KetopAPI.dll")]
		static extern int KtpReset();

		[DllImport("KetopAPI.dll")]
		static extern int KtpAPIInit();
	}

	#region XmlAttribute
	internal static class XmlAttributeReader
	{
		public static string ReadAttributeValue(System.Xml.XmlReader reader, string attr)
		{
			string val;

			if (reader.HasAttributes == true)
			{
				try
				{
					val = reader.GetAttribute(attr);
					// Returns string.Empty when the element has no attributes, or when the
					// attribute is missing or empty, so callers cannot tell these cases apart.
					if (!string.IsNullOrEmpty(val))
					{
						return val;
					}
				}
				catch (Exception e)
				{
					throw e;
				}
			}
			return string.Empty;
		}

		public static string GetString(System.Xml.XmlReader reader)
		{
			try
			{
				// Exceptions from ReadString reach the caller.
				return reader.ReadString();
			}
			catch (Exception e)
			{
				throw e;
			}
		}
	}
	#endregion
}
