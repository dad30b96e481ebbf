/*
 * Runs a full-screen dialog where the user browses storage devices and their folders, one level at
 * a time, to pick an installation package and a system inside it. Init fills the list with devices
 * through GetDevices. Each selection goes through OnItemSelected, which edits the slash-separated
 * path in tbPath and calls CheckDirectories; that method either rebuilds the list through
 * ShowFiles or ends the search. The first folder that holds the install manifest becomes
 * Common.RootFolder, and its version decides whether a Boot Application upgrade (copy to inbox,
 * upgrade, reset) must come first. Otherwise a controller or system manifest identifies the
 * system, the list gives way to a summary and OK is enabled, while a Cancel result clears the
 * inbox and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;


namespace DRAVEVIO.Robotics.BootServer
{
	public class InstallSystemSelectPath : System.Windows.Forms.Form
    {
        /// <summary>
        /// Entry put at the top of each folder listing except the root folder; selecting it moves
        /// up one level.
        /// </summary>
        private const string _dotdot = "..";
        private MultiLineButton btnCancel;
        private GroupBox gbContainer;
        private System.Windows.Forms.Label lblHint;
        private System.Windows.Forms.Panel pnlButtons;
        private MultiLineButton btnOK;
        private System.Windows.Forms.TextBox tbPath;
        private System.Windows.Forms.ListBox lbFiles;
        /// <summary>
        /// Set by CheckBootServerUpgrade when the package's major version differs from the
        /// controller's; CheckDirectories then shows an error and cancels instead of offering an
        /// upgrade.
        /// </summary>
        private bool _bootServError = false;
        private System.Windows.Forms.Label lblInfo;

        private System.Windows.Forms.TextBox tbSummary;
        /// <summary>
        /// Becomes true once a selected folder holds the install package manifest. From then on
        /// RootFolder is not taken from that manifest again, and every later CheckDirectories call
        /// runs the version check and system lookup. Only Dispose resets it.
        /// </summary>
        private bool _installManifestFound;


        /// <summary>
        /// Thin wrappers over the label and text box texts that CheckDirectories updates when the
        /// search state changes.
        /// </summary>
        private string HintText
        {
            get
            {
                return lblHint.Text;
            }
            set
            {
                lblHint.Text = value;
            }
        }


        private string InfoText
        {
            get
            {
                return lblInfo.Text;
            }
            set
            {
                lblInfo.Text = value;
            }
        }


        private string SummaryText
        {
            get
            {
                return tbSummary.Text;
            }
            set
            {
                tbSummary.Text = value;
            }
        }


        public InstallSystemSelectPath()
		{
			InitializeComponent();

            // Makes sure the local folder exists before ReadSystemManifest, FindController or
            // GetVersionFromFile copy manifests into it.
            Common.CreateDirectory(Common.LocalPath);

            // The info line stays blank until a root folder is known.
            InfoText = string.Empty;
		}
		

		/// <summary>
		/// Child controls are released through Common.Dispose and both search flags are cleared. An
		/// exception is reported and swallowed, so base.Dispose still runs.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
                    Common.Dispose(pnlButtons);
                    Common.Dispose(btnCancel);
                    Common.Dispose(gbContainer);
                    Common.Dispose(lblHint);
                    Common.Dispose(btnOK);
                    Common.Dispose(tbPath);
                    Common.Dispose(lbFiles);
                    Common.Dispose(lblInfo);
                    Common.Dispose(tbSummary);
				}

                _bootServError = false;
                _installManifestFound = false;
            }
			catch(Exception ex)
			{
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "Dispose", ex);
			}
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnCancel = new DRAVEVIO.Robotics.BootServer.MultiLineButton();
            this.btnOK = new DRAVEVIO.Robotics.BootServer.MultiLineButton();
            this.gbContainer = new GroupBox();
            this.lblInfo = new System.Windows.Forms.Label();
            this.lbFiles = new System.Windows.Forms.ListBox();
            this.tbPath = new System.Windows.Forms.TextBox();
            this.lblHint = new System.Windows.Forms.Label();
            this.tbSummary = new System.Windows.Forms.TextBox();
            this.pnlButtons.SuspendLayout();
            this.gbContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Controls.Add(this.btnOK);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 396);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(640, 84);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.btnCancel.Location = new System.Drawing.Point(495, 12);
            this.btnCancel.MultiLine = false;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(118, 56);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.btnOK.Location = new System.Drawing.Point(339, 12);
            this.btnOK.MultiLine = false;
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(118, 56);
            this.btnOK.TabIndex = 8;
            this.btnOK.Tag = "1";
            this.btnOK.Text = "OK";
            // 
            // gbContainer
            // 
            this.gbContainer.BackColor = System.Drawing.Color.WhiteSmoke;
            this.gbContainer.Controls.Add(this.lblInfo);
            this.gbContainer.Controls.Add(this.lbFiles);
            this.gbContainer.Controls.Add(this.tbPath);
            this.gbContainer.Controls.Add(this.lblHint);
            this.gbContainer.Controls.Add(this.tbSummary);
            this.gbContainer.Location = new System.Drawing.Point(25, 12);
            this.gbContainer.Name = "gbContainer";
            this.gbContainer.Size = new System.Drawing.Size(590, 378);
            this.gbContainer.Title = "Install System";
            // 
            // lblInfo
            // 
            this.lblInfo.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblInfo.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblInfo.Location = new System.Drawing.Point(63, 335);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(468, 28);
            this.lblInfo.Text = "... info about selection ...";
            // 
            // lbFiles
            // 
            this.lbFiles.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbFiles.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.lbFiles.Location = new System.Drawing.Point(63, 136);
            this.lbFiles.Name = "lbFiles";
            this.lbFiles.Size = new System.Drawing.Size(468, 186);
            this.lbFiles.TabIndex = 21;
            this.lbFiles.SelectedIndexChanged += new System.EventHandler(this.OnItemSelected);
            // 
            // tbPath
            // 
            this.tbPath.BackColor = System.Drawing.Color.White;
            this.tbPath.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.tbPath.ForeColor = System.Drawing.Color.DarkBlue;
            this.tbPath.Location = new System.Drawing.Point(63, 90);
            this.tbPath.Multiline = true;
            this.tbPath.Name = "tbPath";
            this.tbPath.Size = new System.Drawing.Size(468, 34);
            this.tbPath.TabIndex = 17;
            this.tbPath.TabStop = false;
            // 
            // lblHint
            // 
            this.lblHint.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblHint.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.lblHint.Location = new System.Drawing.Point(61, 60);
            this.lblHint.Name = "lblHint";
            this.lblHint.Size = new System.Drawing.Size(470, 28);
            this.lblHint.Text = "Select installation package";
            // 
            // tbSummary
            // 
            this.tbSummary.BackColor = System.Drawing.Color.White;
            this.tbSummary.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbSummary.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.tbSummary.Location = new System.Drawing.Point(61, 150);
            this.tbSummary.Multiline = true;
            this.tbSummary.Name = "tbSummary";
            this.tbSummary.Size = new System.Drawing.Size(470, 160);
            this.tbSummary.TabIndex = 23;
            // 
            // InstallSystemSelectPath
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.ControlBox = false;
            this.Controls.Add(this.gbContainer);
            this.Controls.Add(this.pnlButtons);
            this.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallSystemSelectPath";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.pnlButtons.ResumeLayout(false);
            this.gbContainer.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion



        /// <summary>
        /// Moves through the tree. tbPath holds the current location, with the device name as its
        /// first segment, and '..' removes the last segment. For example, '/Usb/pkg' goes back to
        /// '/Usb', and '/Usb', whose only slash is the leading one, returns to the device list.
        /// </summary>
        private void OnItemSelected(object sender, EventArgs e)
        {
            try
            {
                // Clearing the list while navigating raises this with no item selected; that is
                // ignored.
                if (lbFiles.SelectedItem == null)
                {
                    return;
                }
                string item = lbFiles.SelectedItem.ToString();
                string sPath = tbPath.Text;

                // '..' with an empty path means the device list is already shown, so there is
                // nothing to go back to.
                if (item == _dotdot &&
                    string.IsNullOrEmpty(sPath))
                {
                    return;
                }

                if (item == _dotdot &&
                    !string.IsNullOrEmpty(sPath))
                {
                    // A last slash at index 0 means only the device segment is left, so the path
                    // is cleared and the devices are listed again instead of folders.
                    if (sPath.LastIndexOf('/') == 0)
                    {
                        tbPath.Text = string.Empty;
                        GetDevices();
                    }
                    else
                    {
                        int index = sPath.LastIndexOf('/');
                        tbPath.Text = sPath.Substring(0, index);
                        CheckDirectories();
                    }
                }
                else
                {
                    // The first segment is added without a separator. Selecting 'dev' on an empty
                    // path gives 'dev', and then selecting 'pkg' gives 'dev/pkg'.
                    if (tbPath.Text == string.Empty)
                    {
                        tbPath.Text += item;
                    }
                    else
                    {
                        tbPath.Text += "/" + item;
                    }
                    CheckDirectories();
                }
            }
            catch (Exception ex)
            {
                // Any failure while navigating is reported here and the form stays open.
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnClick", ex);
            }
        }

        /// <summary>
        /// Callers use this after construction to fill the list with devices; errors are reported
        /// rather than thrown.
        /// </summary>
        public void Init(Form parent)
        {
            try
            {
                GetDevices();
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "Init", ex);
            }
        }

        /// <summary>
        /// Lists only removable and TPU storage devices, sorted by name. When the controller
        /// reports no devices at all, the list is left as it was.
        /// </summary>
        private void GetDevices()
        {
            try
            {
                // The wait cursor is restored in finally, even when the device query throws.
                Cursor.Current = Cursors.WaitCursor;
                List<StorageDeviceInfo> devices = Common.Controller.GetStorageDevices(true);
                if (devices.Count > 0)
                {
                    lbFiles.Items.Clear();
                    List<string> list = new List<string>();
                    foreach (StorageDeviceInfo device in devices)
                    {
                        if (device.Type == StorageDeviceType.Removable ||
                            device.Type == StorageDeviceType.TPU)
                        {
                            list.Add(device.Name);
                        }
                    }

                    if (list.Count > 0)
                    {
                        list.Sort();
                        foreach (string s in list)
                        {
                            lbFiles.Items.Add(s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "GetDevices", ex);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Checks the folder now in tbPath. The install-manifest test comes first, so the folder
        /// that first holds it becomes RootFolder in the same call that then checks versions. The
        /// local found flag decides at the end between showing the summary with OK enabled and
        /// listing the next level.
        /// </summary>
        private void CheckDirectories()
        {
            bool found = false;

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                using (FileSystem fs = new FileSystem())
                {
                    // search installation manifest if root folder has not yet been determined
                    string fPath = string.Format("{0}/{1}", tbPath.Text, Common.InstallPackageXml);
                    // Example: selecting 'dev/pkg' where 'dev/pkg' holds the install manifest sets
                    // RootFolder to 'dev/pkg'. Selections below it skip this test because the flag
                    // is already set.
                    if (_installManifestFound == false &&
                        Common.FileExists(fs, fPath))
                    {
                        Common.RootFolder = tbPath.Text;
                        // Run again once RootFolder is assigned, so the local folder exists for
                        // the manifest copies later in this call.
                        Common.CreateDirectory(Common.LocalPath);
                        _installManifestFound = true;
                    }


                    //
                    //  Root folder determined
                    //
                    if (_installManifestFound)
                    {
                        // _installManifestFound indicates "Root folder" is found ...
                        // .. so root folder will not be read again even if current selection contains another "installationpackage_manifest.xml"

                        bool upgradeBoot = CheckBootServerUpgrade(fs);
                        // True either for a major-version mismatch, which is an error, or for a
                        // newer minor version in the package, which means an upgrade is offered.
                        if (upgradeBoot)
                        {
                            Cursor.Current = Cursors.Default;

                            // Boot Application version differs from controller's one
                            // Boot Application must be upgraded

                            if (_bootServError == true)
                            {
                                // Major mismatch: the user can only acknowledge. Setting Cancel
                                // makes the UI step below clear the inbox and close the dialog.
                                using (MessageFrm mf = new MessageFrm())
                                {
                                    mf.CancelEnabled = false;
                                    mf.Title = "Install System - Error";
                                    mf.Summary = "There is mismatch between Boot Application version from controller to selected deployment package.";
                                    mf.Description = "Install System process will be stopped.";
                                    mf.ShowDialog();
                                    this.DialogResult = DialogResult.Cancel;
                                    // Skip copying files etc. just update UI
                                }
                            }
                            else
                            {
                                // Newer minor version: the user confirms before anything is
                                // copied, because the upgrade restarts the controller.
                                using (MessageFrm mf = new MessageFrm())
                                {
                                    mf.Title = "Boot Application Upgrade";
                                    mf.Summary = "To continue with installing new system, upgrade of Boot Application is required. This operation will restart the controller.";
                                    mf.ActionText = "Tap Continue to proceed, Cancel to abort.";
                                    mf.OKText = "Continue";
                                    mf.ShowDialog();
                                    if (mf.DialogResult == DialogResult.OK)
                                    {
                                        Cursor.Current = Cursors.WaitCursor;

                                        // Upgrade order: copy the package's BootServerUpgrade
                                        // folder into the controller inbox, ask the controller to
                                        // upgrade from that inbox folder, then reset the device.
                                        // Any failure shows an error and cancels.
                                        bool copied = CopyFilesToController(fs);
                                        if (copied == true)
                                        {
                                            bool failed = false;
                                            try
                                            {
                                                string sourceDir = Common.InboxPath + "/BootServerUpgrade";
                                                if (Common.Controller.UpgradeBootServer(sourceDir))
                                                {
                                                    // After a successful upgrade the device is reset.
                                                    // DialogResult is not changed on this path.
                                                    Common.ResetDevice();
                                                }
                                                else
                                                {
                                                    failed = true;
                                                }
                                            }
                                            catch (Exception ex2)
                                            {
                                                // A throwing upgrade call is treated the same as one
                                                // that returns false.
                                                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "UpgradeBootServer", ex2);
                                                failed = true;
                                            }

                                            Cursor.Current = Cursors.Default;

                                            if (failed == true)
                                            {
                                                Common.ShowMessage("Install System - Error", "The Boot Application could not be upgraded.",
                                                    string.Empty, string.Empty, "OK", string.Empty, false);
                                                this.DialogResult = DialogResult.Cancel;
                                            }
                                        }
                                        else
                                        {
                                            Cursor.Current = Cursors.Default;
                                            Common.ShowMessage("Install System - Error", "The Boot Application cannot be upgraded.", 
                                                "The files could not be copied to the controller.",
                                                string.Empty, "OK", string.Empty, false);
                                            // If the copy fails, no upgrade is tried and the
                                            // dialog is cancelled.
                                            this.DialogResult = DialogResult.Cancel;
                                        }
                                    }
                                    else
                                    {
                                        // Declining the upgrade cancels the whole installation.
                                        this.DialogResult = DialogResult.Cancel;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //
                            //  Boot Application does not need to be upgraded
                            //
                            string controllerManifestPath = string.Format("{0}/{1}", tbPath.Text, Common.ControllerXml);
                            // No upgrade is needed, so the current folder is checked for a
                            // controller manifest, which is tried only until a controller has been
                            // matched, and for a system manifest.
                            string systemManifestPath = string.Format("{0}/{1}", tbPath.Text, Common.SystemXml);

                            // Common.ControllerFound is shared state. Once it is set, later
                            // folders are checked only for a system manifest.
                            if (Common.ControllerFound == false)
                            {
                                if (Common.FileExists(fs, controllerManifestPath))
                                {
                                    // FindController matches this controller by serial number or
                                    // name. On a match RootFolder moves to this folder, so later
                                    // SystemPath values are taken relative to it.
                                    found = FindController();
                                    if (found)
                                    {
                                        Common.RootFolder = tbPath.Text;
                                        Common.ControllerFound = true;
                                    }
                                }
                                else    // controllers manifest is not found
                                {
                                    // A folder with no controller manifest can still identify the
                                    // system directly through its system manifest.
                                    if (Common.FileExists(fs, systemManifestPath))
                                    {
                                        found = ReadSystemManifest(fs, systemManifestPath);
                                    }
                                }
                            }
                            else
                            {
                                if (Common.FileExists(fs, systemManifestPath))
                                {
                                    found = ReadSystemManifest(fs, systemManifestPath);
                                }
                            }
                        }


                        //
                        //   U I    U P D A T E
                        //
                        if (this.DialogResult == DialogResult.Cancel)
                        {
                            // The cancel path traces, clears the inbox and returns without
                            // updating the UI; finally still restores the cursor.
                            Dcl.NetTrace.Write(string.Format("[InstallSystem] CheckDirectories - closing dialog [{0}]\n", Environment.TickCount));

                            Common.ClearInbox(fs, false);
                            return;
                        }
                        else
                        {
                            //  I N F O   S T R I N G
                            string s = string.Empty;
                            if (_installManifestFound)
                            {
                                s = string.Format("- Root folder: '{0}'", Common.RootFolder);
                                HintText = "Select system";
                            }


                            //  S U M M A R Y
                            if (found == true)
                            {
                                // tbSummary occupies the same area as lbFiles, so hiding the list
                                // and the info line leaves the summary in their place.
                                HintText = "System found";
                                lbFiles.Visible = false;
                                lblInfo.Visible = false;

                                SummaryText = string.Format("Root folder: '{0}'\r\n\r\nSystem name: '{1}'", Common.RootFolder, Common.SystemName);
                                tbSummary.Visible = true;
                            }
                            else
                            {
                                // No system here yet: list this folder's subfolders so the user
                                // can go deeper.
                                ShowFiles(fs);
                            }

                            // OK is enabled only when a system has been identified in this folder.
                            btnOK.Enabled = found;
                            InfoText = s;
                        }
                    }
                    else
                    {
                        // Before any root is known, only subfolders are shown and OK stays
                        // disabled.
                        ShowFiles(fs);
                        btnOK.Enabled = false;
                        // installation manifest was not found so far
                        // => go deeper and describe next level
                    }
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "CheckDirectories", ex);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Copies the system manifest into the local folder, using File.Copy for a local path and
        /// the controller file system otherwise. It then reads the name of the first System element
        /// that has attributes. Returns false if the copy produced no file or no such element
        /// exists.
        /// </summary>
        private bool ReadSystemManifest(FileSystem fs, string sPath)
        {
            bool found = false;

            string svPath = string.Format("{0}/{1}", Common.LocalPath, Common.SystemXml);

            if (Common.IsLocal(tbPath.Text))
            {
                File.Copy(sPath, svPath, true);
            }
            else
            {
                fs.GetFileUsingPath(sPath, svPath);
            }

            // If the copy produced no local file, found stays false.
            if (File.Exists(svPath))
            {
                using (XmlReader reader = XmlReader.Create(svPath))
                {
                    while (reader.Read())
                    {
                        // ReadToFollowing moves to the next System element, so a System element
                        // without attributes is skipped and the search goes on.
                        if (reader.ReadToFollowing("System"))
                        {
                            if (reader.HasAttributes)
                            {
                                Common.SystemName = XmlAttributeReader.ReadAttributeValue(reader, "name");
                                // The path relative to the root. Example: tbPath 'dev/pkg/sys1'
                                // with RootFolder 'dev/pkg' gives '/sys1'.
                                Common.SystemPath = tbPath.Text.Replace(Common.RootFolder, "");
                                found = true;
                                break;
                            }
                        }
                    }
                }
            }

            return found;
        }
 

        /// <summary>
        /// Determinates if the current path is Root path. Storage device from which 
        /// installation package is used is Root path. First Path that contains 
        /// installation package root is marked as Root folder.
        /// </summary>
        /// <param name="path">Path to be checked.</param>
        /// <returns>True if Root path.</returns>
        private bool IsRoot(string path)
        {
            // Before a root is found this compares against whatever RootFolder holds at the time.
            return (Common.RootFolder == path);
        }

        /// <summary>
        /// Fills the list with the non-hidden subfolders of tbPath, sorted together with the '..'
        /// entry. '..' is left out only when the current folder is the root.
        /// </summary>
        private void ShowFiles(FileSystem fs)
        {
            try
            {
                DclFileInfo[] info;
                string  sPath = tbPath.Text;

                // The listing is taken relative to the current directory, so that directory is set
                // to tbPath first and an empty pattern is passed.
                fs.CurrentDirectory = sPath;
                fs.GetFiles(string.Empty, out info);
                 
                 // The list is cleared only after GetFiles succeeds, so a failed listing leaves
                 // the previous entries visible.
                 lbFiles.Items.Clear();

                 List<string> list = new List<string>();

                 if (IsRoot(sPath) == false)
                {
                    list.Add(_dotdot);
                }

                foreach (DclFileInfo f in info)
                {
                    if (f.IsDirectory && f.IsHidden == false)
                    {
                        list.Add(f.Name);
                    }
                }

                if (list.Count > 0)
                {
                    list.Sort();
                    foreach (string s in list)
                    {
                        lbFiles.Items.Add(s);
                    }
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ShowFiles", ex);
            }
        }

        /// <summary>
        /// Creates the controller inbox and copies RootFolder/BootServerUpgrade into the same
        /// relative folder under it. Returns false when that source folder does not exist or any
        /// step throws.
        /// </summary>
        private bool CopyFilesToController(FileSystem fs)
        {
            bool success = false;

            try
            {
                Common.CreateInbox(fs);

                string folderName = "/BootServerUpgrade";
                string pathSource = Common.RootFolder + folderName;

                if (fs.DirectoryExists(pathSource))
                {
                    // The destination folder structure under the inbox is created before the
                    // directory is copied into it.
                    Common.CreateFolderStructure(fs, folderName);
                    string pathDest = Common.InboxPath + folderName;
                    Common.CopyDirectory(fs, pathSource, pathDest, "BootServer");
                    success = true;
                }
                else
                {
                    Dcl.NetTrace.Write(string.Format("[InstallSystem] CopyFilesToController - '{0}' does not exist\n", pathSource));
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "CopyFilesToController", ex);
            }

            return success;
        }


        /// <summary>
        /// Compares the package version with the controller's inbox version, both as
        /// 'major.minor.build', and only major and minor decide. Examples: package 3.0.0 against
        /// 2.9.9 sets the error flag and returns true; 2.3.0 against 2.1.5 returns true; 2.1.9
        /// against 2.1.0 and 2.0.0 against 2.1.0 both return false.
        /// </summary>
        private bool CheckBootServerUpgrade(FileSystem fs)
        {
            bool upgrade = false;
            // Reset on each call so a mismatch from an earlier folder does not carry over.
            _bootServError = false;

            try
            {
                string sourceVersion = GetVersionFromFile(fs);
                // An empty version, when the manifest is missing or has no version attribute,
                // means no upgrade.
                if (string.IsNullOrEmpty(sourceVersion) == false)
                {

                    //
                    //  CHECK MAJOR AND MINOR VERSION OF BOOT APPLICATION ON CONTROLLER AGAINST VERSION ON INSTALL PACKAGE
                    //  If different then all files will be copied to controller and Boot Application will be upgraded
                    //  Otherwise Install System can be started
                    string targetVersion = Common.Controller.GetInboxVersion(InboxFileType.InstallPackage);
                    // Each version needs at least three numeric parts. Fewer parts or non-numeric
                    // text throws, is reported, and the method returns false.
                    string[] current = targetVersion.Split(new char[] { '.' });
                    string[] source = sourceVersion.Split(new char[] { '.' });

                    int currentMajor = int.Parse(current[0]);
                    int currentMinor = int.Parse(current[1]);
                    int currentBuild = int.Parse(current[2]);

                    int sourceMajor = int.Parse(source[0]);
                    int sourceMinor = int.Parse(source[1]);
                    int sourceBuild = int.Parse(source[2]);

                    if (sourceMajor != currentMajor)
                    {
                        _bootServError = true;
                        upgrade = true;
                    }
                    else if (sourceMinor > currentMinor)
                    {
                        upgrade = true;
                    }
                    else if (sourceMinor < currentMinor)
                    {
                        upgrade = false;
                    }
                    else
                    {
                        upgrade = false;
                    }                 
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "CheckBootServerUpgrade", ex);
            }

            return upgrade;
        }

        /// <summary>
        /// Copies the install manifest from the current folder into the local folder and returns
        /// the version attribute of the first InstallationPackageManifest element that has
        /// attributes. Returns an empty string when the file is missing or reading fails.
        /// </summary>
        private string GetVersionFromFile(FileSystem fs)
        {
            string version = string.Empty;

            try
            {
                bool opened = false;

                string sPath = string.Format("{0}/{1}", tbPath.Text, Common.InstallPackageXml);
                string svPath = string.Format("{0}/{1}", Common.LocalPath, Common.InstallPackageXml);

                if (Common.IsLocal(tbPath.Text))
                {
                    // The assignment inside the condition records whether the source file exists;
                    // the read below depends on it.
                    if (opened = File.Exists(sPath))
                    {
                        File.Copy(sPath, svPath, true);
                    }
                }
                else
                {
                    if (opened = fs.FileExists(sPath))
                    {
                        fs.GetFileUsingPath(sPath, svPath);
                    }
                }

                if (opened == true)
                {
                    using (XmlReader reader = XmlReader.Create(svPath))
                    {
                        while (reader.Read())
                        {
                            if (reader.ReadToFollowing("InstallationPackageManifest"))
                            {
                                if (reader.HasAttributes)
                                {
                                    version = XmlAttributeReader.ReadAttributeValue(reader, "version");
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Dcl.NetTrace.Write(string.Format("[InstallSystem] GetVersionFromFile - '{0}' does not exist\n", sPath));
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "GetVersionFromFile", ex);
            }

            return version;
            
        }


        /// <summary>
        /// Lower-cases each listed name but not fileName, so fileName must already be lower case to
        /// match. An exception is reported and counts as not found.
        /// </summary>
        private bool FileExists(DclFileInfo[] info, string fileName)
        {
            bool exists = false;

            try
            {
                foreach (DclFileInfo fi in info)
                {
                    if (fi.Name.ToLower() == fileName)
                    {
                        exists = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "GetInstallPackage", ex);
            }

            return exists;
        }

        /// <summary>
        /// True only when the manifest's attribute value equals the controller's value exactly. An
        /// empty manifest value is neither matched nor traced.
        /// </summary>
        private bool IsMatch(string identity, string attribute, string value)
        {
            bool result = false;
            if (string.IsNullOrEmpty(value) == false)
            {
                result = (value == identity);
                Dcl.NetTrace.Write(string.Format("[InstallSystem]  <Controller {0}=\"{1}\" > ... {2}\n", attribute, value, result ? "found" : "discarded"));
            }

            return result;
        }

        /// <summary>
        /// Tries the serial number against Common.ControllerId first, then falls back to comparing
        /// the name with Common.ControllerName. Empty inputs are skipped.
        /// </summary>
        private bool IsMatch(string serial, string name)
        {
            bool result = false;

            if (string.IsNullOrEmpty(serial) == false)
            {
                result = (serial == Common.ControllerId);
                if (result)
                {
                    Dcl.NetTrace.Write(string.Format("[InstallSystem] Controller - '{0}' was found in manifest\n", serial));
                }
            }

            if (result == false && string.IsNullOrEmpty(name) == false)
            {
                result = (name == Common.ControllerName);
                if (result)
                {
                    Dcl.NetTrace.Write(string.Format("[InstallSystem] Controller - '{0}' was found in manifest\n", name));
                }
            }

            return result;         
        }

        /// <summary>
        /// Copies the controller manifest locally, then searches it by serialNumber and then by
        /// name. The first Controller element whose attribute matches is parsed into Manifest and
        /// the search stops. Returns false when nothing matches or an error occurs.
        /// </summary>
        private bool FindController()
        {
            bool found = false;

            try
            {
                string sPath = string.Format("{0}/{1}", tbPath.Text, Common.ControllerXml);
                string tPath = string.Format("{0}/{1}", Common.LocalPath, Common.ControllerXml);

                if (Common.IsLocal(tbPath.Text))
                {
                    File.Copy(sPath, tPath, true);
                }
                else
                {
                    // The remote copy uses its own FileSystem instance, opened and disposed here.
                    using (FileSystem fileSystem = new FileSystem())
                    {
                        fileSystem.GetFileUsingPath(sPath, tPath);
                    }
                }

                string id = Common.ControllerId;
                string name = Common.ControllerName;

				Dcl.NetTrace.Write(string.Format("[InstallSystem] FindController - id: '{0}' name: '{1}'\n", id, name));

				List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>(2);
				attributes.Add(new KeyValuePair<string, string>("serialNumber", id));
				attributes.Add(new KeyValuePair<string, string>("name", name));

				foreach (var item in attributes)
				{
					string attribute = item.Key;
					string value     = item.Value;
					Dcl.NetTrace.Write(string.Format("[InstallSystem] Searching for '{0}=\"{1}\"'\n", attribute, value));

					// A controller value that is not set cannot be matched, so that attribute's
					// pass is skipped.
					if (string.IsNullOrEmpty(value))
					{
						Dcl.NetTrace.Write(string.Format("[InstallSystem] Search for '{0}' skipped - the value of the controller is not set.\n", attribute));
						continue;
					}

					//Assert: one of them (id/name) should apply

					using (XmlReader reader = XmlReader.Create(tPath))
					{
						// Each pass reopens the local copy, so the name search scans from the
						// start again.
						while (reader.ReadToFollowing("Controller"))
						{
							if (reader.HasAttributes)
							{
								string availableValue = XmlAttributeReader.ReadAttributeValue(reader, attribute);
								found = IsMatch(value, attribute, availableValue);
								if (found)
								{
									// ReadSubtree limits parsing to the matched Controller
									// element; the break leaves the while loop over Controller
									// elements.
									using (XmlReader subReader = reader.ReadSubtree())
									{
										Manifest.ParseControllerManifest(subReader);
										break;
									}
								}
							}
						}
					}

					// A serial-number match ends the search before the name pass.
					if (found)
					{
						break;
					}
                } // foreach
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "FindController", ex);
            }

            return found;
        }
	}
}
