/*
 * Runs a full-screen form that copies an installation package to a controller and then starts the
 * system install. The constructor starts a background thread at once. That thread reads the system
 * manifest and copies the precheck files into the inbox. It then asks the controller to validate
 * them and copies root files, volume licenses, UAS settings and manifest items, and after the user
 * confirms it calls the controller's install. The worker and the UI thread share the CancelState,
 * ErrorState, StartedFileOperation and InstallUpdate flags, and the worker updates the UI through
 * Invoke or BeginInvoke. A Cancel button sets CancelState and queues an abort of file operations,
 * and the worker checks that flag between steps and clears the inbox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.BootServer
{
    /// <summary>
    /// Borderless, maximized, topmost form with no control box, so the Cancel button is the only
    /// way for the user to leave it. The window is closed by setting DialogResult to Cancel, either
    /// from the worker's finally block or from OnCancel.
    /// </summary>
    public class InstallSystemCopyFiles : Form
    {

        private MultiLineButton btnCancel;
        private GroupBox gbContainer;
        private Panel pnlButtons;
        private Label lblHint;
        /// <summary>
        /// Step text; the worker changes it only through UpdateUIText, which marshals to the UI
        /// thread.
        /// </summary>
        private Label lblSteps;
        /// <summary>
        /// Shows movement, not real progress: UpdateProgress moves it in steps of 5 on every timer
        /// tick.
        /// </summary>
        private ProgressBar pbCopyFiles;

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so UpdateProgress can set the
        /// progress bar directly while the copy runs on another thread.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
 
        /// <summary>
        /// Tick interval in milliseconds. From the default value 0, twenty ticks of +5 reach 100,
        /// so one sweep takes about twenty seconds before it wraps to 5.
        /// </summary>
        private int _pollTime = 1000;
        private String txt = String.Empty;

        /// <summary>
        /// Manifest items filled by ReadSystemManifest through SystemProperties; CopyPrecheckFiles
        /// and CopyInstallationPackage both walk this list.
        /// </summary>
        private List<ManifestProperty> _sysFileList = null;

        /// <summary>
        /// True while ParseAndCopy is running its copy phase; set back to false on each exit path
        /// and again in its finally block, so InProgress drops once the worker is done.
        /// </summary>
        internal bool StartedFileOperation = false;
        /// <summary>
        /// True only while InstallNewSystem runs; it keeps InProgress true during the install call
        /// even though StartedFileOperation is already false.
        /// </summary>
        internal bool InstallUpdate = false;
        /// <summary>
        /// Set when validation, copying, manifest reading or installation fails; ParseAndCopy uses
        /// it to skip the success message and go to cleanup.
        /// </summary>
        internal bool ErrorState = false;
        /// <summary>
        /// Written by Cancel on the UI thread and polled by the worker before each step and inside
        /// each copy loop; once true it is never reset by this class.
        /// </summary>
        internal bool CancelState = false;
        private Label lblTurnOffMsg;
        /// <summary>
        /// Background thread so it does not keep the process alive if the application exits while a
        /// copy is running.
        /// </summary>
        private Thread _copyThread = null;

        /// <summary>
        /// Non-null only while the cancel confirmation dialog is open, so the worker can dismiss it
        /// through CloseCancelMessage before showing its own message.
        /// </summary>
        private MessageFrm _cancelMsg;
        /// <summary>
        /// Non-null only while the rejection dialog is open; OnViewClick reads it to fill and
        /// toggle the log details.
        /// </summary>
        private DetailsMessageFrm _errorMsg;

        private List<ManifestProperty> SystemProperties
        {
            get
            {
                return _sysFileList;
            }

            set
            {
                _sysFileList = value;
            }
        }

        /// <summary>
        /// OnCancel reads this to choose between closing the window now and waiting for the worker
        /// to finish its cleanup.
        /// </summary>
        public bool InProgress
        {
            get
            {
                return (StartedFileOperation || InstallUpdate);
            }
        }

        /// <summary>
        /// The background work starts in the constructor, before the form is shown. Because of
        /// this, the window handle that the worker's BeginInvoke and Invoke calls need is created
        /// first.
        /// </summary>
        public InstallSystemCopyFiles()
        {
            // Controls must exist before the worker starts, because the worker writes to lblSteps
            // through UpdateUI.
            InitializeComponent();

            // Created disabled; OnContinueClick enables it after the worker thread starts.
            CreateTimer();

            CreateHandle();
            // Starts the worker directly; there is no separate Continue step for the user.
            OnContinueClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// The null check makes repeat calls harmless: only one timer and one Tick handler are ever
        /// attached.
        /// </summary>
        private void CreateTimer()
        {
            try
            {
                if (_timer == null)
                {
                    _timer = new System.Windows.Forms.Timer();
                    _timer.Tick += new EventHandler(UpdateProgress);
                    _timer.Interval = _pollTime;

                    _timer.Enabled = false;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "CreateTimer", e);
            }
        }

        /// <summary>
        /// Restarts the progress animation; InstallNewSystem calls it again after the copy phase
        /// has stopped the timer.
        /// </summary>
        private void ActivateTimer()
        {
            try
            {
                if (_timer != null)
                {
                    _timer.Enabled = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "ActivateTimer", e);
            }
        }

        /// <summary>
        /// A null timer, as after Dispose, is simply skipped.
        /// </summary>
        private void DeactivateTimer()
        {
            try
            {
                if (_timer != null)
                {
                    _timer.Enabled = false;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "DeactivateTimer", e);
            }
        }

        /// <summary>
        /// Disposes the controls, timer, manifest list and thread reference through Common.Dispose
        /// and nulls the fields that UpdateUI and UpdateProgress check for null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Common.Dispose(pnlButtons);
                    Common.Dispose(btnCancel);
                    Common.Dispose(gbContainer);

                    Common.Dispose(lblSteps);
                    lblSteps = null;

                    Common.Dispose(pbCopyFiles);
                    pbCopyFiles = null;

                    Common.Dispose(lblHint);

                    Common.Dispose(_timer);
                    _timer = null;

                    Common.Dispose(_sysFileList);

                    Common.Dispose(lblTurnOffMsg);

                    Common.Dispose(_copyThread);
                }

                // Clearing both flags makes InProgress false after disposal whether or not
                // disposing is true.
                StartedFileOperation = false;
                InstallUpdate = false;
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "Dispose", e);
            }
            // Runs even if the cleanup above throws, because that exception is caught and logged
            // first.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
           this.pnlButtons = new System.Windows.Forms.Panel();
           this.btnCancel = new DRAVEVIO.Robotics.BootServer.MultiLineButton();
           this.gbContainer = new GroupBox();
           this.pbCopyFiles = new System.Windows.Forms.ProgressBar();
           this.lblHint = new System.Windows.Forms.Label();
           this.lblSteps = new System.Windows.Forms.Label();
           this.lblTurnOffMsg = new System.Windows.Forms.Label();
           this.pnlButtons.SuspendLayout();
           this.gbContainer.SuspendLayout();
           this.SuspendLayout();
           // 
           // pnlButtons
           // 
           this.pnlButtons.BackColor = System.Drawing.Color.WhiteSmoke;
           this.pnlButtons.Controls.Add(this.btnCancel);
           this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
           this.pnlButtons.Location = new System.Drawing.Point(0, 396);
           this.pnlButtons.Name = "pnlButtons";
           this.pnlButtons.Size = new System.Drawing.Size(640, 84);
           // 
           // btnCancel
           // 
           this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
           this.btnCancel.BackColor = System.Drawing.Color.WhiteSmoke;
           this.btnCancel.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
           this.btnCancel.Location = new System.Drawing.Point(495, 12);
           this.btnCancel.MultiLine = false;
           this.btnCancel.Name = "btnCancel";
           this.btnCancel.Size = new System.Drawing.Size(118, 56);
           this.btnCancel.TabIndex = 7;
           this.btnCancel.Text = "Cancel";
           this.btnCancel.Click += new System.EventHandler(this.OnCancelClick);
           // 
           // gbContainer
           // 
           this.gbContainer.BackColor = System.Drawing.Color.WhiteSmoke;
           this.gbContainer.Controls.Add(this.lblTurnOffMsg);
           this.gbContainer.Controls.Add(this.pbCopyFiles);
           this.gbContainer.Controls.Add(this.lblHint);
           this.gbContainer.Controls.Add(this.lblSteps);
           this.gbContainer.Location = new System.Drawing.Point(25, 6);
           this.gbContainer.Name = "gbContainer";
           this.gbContainer.Size = new System.Drawing.Size(590, 378);
           this.gbContainer.Title = "Install System";
           // 
           // pbCopyFiles
           // 
           this.pbCopyFiles.Location = new System.Drawing.Point(61, 163);
           this.pbCopyFiles.Name = "pbCopyFiles";
           this.pbCopyFiles.Size = new System.Drawing.Size(467, 32);
           // 
           // lblHint
           // 
           this.lblHint.BackColor = System.Drawing.Color.WhiteSmoke;
           this.lblHint.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
           this.lblHint.Location = new System.Drawing.Point(61, 60);
           this.lblHint.Name = "lblHint";
           this.lblHint.Size = new System.Drawing.Size(480, 51);
           this.lblHint.Text = "This operation will validate the installation package and copy all installation files to the controller.";
           // 
           // lblSteps
           // 
           this.lblSteps.BackColor = System.Drawing.Color.WhiteSmoke;
           this.lblSteps.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
           this.lblSteps.Location = new System.Drawing.Point(61, 135);
           this.lblSteps.Name = "lblSteps";
           this.lblSteps.Size = new System.Drawing.Size(467, 23);
           this.lblSteps.Text = "Validating installation package files...";
           // 
           // lblTurnOffMsg
           // 
           this.lblTurnOffMsg.BackColor = System.Drawing.Color.WhiteSmoke;
           this.lblTurnOffMsg.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
           this.lblTurnOffMsg.Location = new System.Drawing.Point(61, 247);
           this.lblTurnOffMsg.Name = "lblTurnOffMsg";
           this.lblTurnOffMsg.Size = new System.Drawing.Size(467, 23);
           this.lblTurnOffMsg.Text = "Do not turn off controller.";
           this.lblTurnOffMsg.Visible = false;
           // 
           // InstallSystemCopyFiles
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
           this.Name = "InstallSystemCopyFiles";
           this.TopMost = true;
           this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
           this.pnlButtons.ResumeLayout(false);
           this.gbContainer.ResumeLayout(false);
           this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The user must confirm with Yes first. Because ShowCancelMessage returns None on an
        /// exception and Cancel for any other answer, only an explicit OK leads to OnCancel.
        /// </summary>
        private void OnCancelClick(Object sender, EventArgs e)
        {
            try
            {
                DialogResult ret = ShowCancelMessage();

                if (ret == DialogResult.OK)
                {
                    OnCancel(sender, e);
                }
            }
            catch (Exception excep)
            {
                ExceptionHelp.HandleException(this, "OnCancelClick", excep);
            }

        }

        /// <summary>
        /// The order matters: CancelState is set first so the worker's loops stop at their next
        /// check, then the file system cancel is queued, and only then is the window closed or left
        /// open.
        /// </summary>
        private void OnCancel(Object sender, EventArgs e)
        {
            try
            {
                Cancel();

                AbortFileOperations();

                // If neither the copy nor the install is running, nothing remains to clean up, so
                // the window closes at once.
                if (!InProgress)
                {
                    DeactivateTimer();

                    CloseWindow();
                }
                else
                {
                    // Otherwise the window stays open with a canceling message, and the worker's
                    // finally block closes it once its inbox cleanup ends.
                    WaitForClose(sender, e);
                }
            }
            catch (Exception excep)
            {
                ExceptionHelp.HandleException(this, "OnCancel", excep);
            }
        }

        /// <summary>
        /// Wait for the file cleanup to finish before closing the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WaitForClose(Object sender, EventArgs e)
        {
            try
            {
                // Called directly, so this method must run on the UI thread; the worker reaches it
                // through Invoke when the user declines to continue.
                ShowCancelInfo(this, EventArgs.Empty);
                // The button is disabled so a second cancel cannot be requested while cleanup
                // runs.
                EnableCancel(false);
            }
            catch (Exception excep)
            {
                ExceptionHelp.HandleException(this, "WaitForClose", excep);
            }
        }

        /// <summary>
        /// Called from the worker before it shows a message. Invoke is synchronous, so the
        /// confirmation dialog has been told to close before the next message appears.
        /// </summary>
        private void CloseCancelMessage()
        {
            try
            {
                if (InvokeRequired)
                {
                    // Binds to the (Object, EventArgs) overload below, which does the actual work
                    // on the UI thread.
                    EventHandler eh = new EventHandler(CloseCancelMessage);

                    Invoke(eh, new object[] { this, EventArgs.Empty });
                }
                else
                {
                    CloseCancelMessage(this, EventArgs.Empty);
                }
            }
            catch (Exception excep)
            {
                ExceptionHelp.HandleException(this, "CloseCancelMessage", excep);
            }
        }

        /// <summary>
        /// Event for closing the cancel message window
        /// </summary>
        /// <param name="sender"></param>
        private void CloseCancelMessage(Object sender, EventArgs args)
        {
            try
            {
                if (_cancelMsg != null)
                {
                    // Setting DialogResult ends the modal ShowDialog loop. ShowCancelMessage then
                    // maps this to Cancel, so OnCancelClick does not go on to cancel: the worker's
                    // message replaces the question.
                    _cancelMsg.DialogResult = DialogResult.Cancel;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "CloseCancelMessage", e);
            }
        }

        /// <summary>
        /// Returns OK only when the user pressed Yes; No, or a close forced by CloseCancelMessage,
        /// gives Cancel, and an exception leaves None.
        /// </summary>
        private System.Windows.Forms.DialogResult ShowCancelMessage()
        {
            DialogResult res = DialogResult.None;

            try
            {
                using (MessageFrm msgFrm = new MessageFrm())
                {
                    // The field is published before ShowDialog blocks, so the worker can find and
                    // close this dialog while it is open.
                    _cancelMsg = msgFrm;

                    msgFrm.Title = "Install System";
                    msgFrm.Summary = "Do you want to cancel the installation process?";
                    msgFrm.Description = "Press YES to cancel the installation, NO to continue.";
                    msgFrm.ActionText = String.Empty;
                    msgFrm.OKText = "Yes";
                    msgFrm.ActionEnabled = true;
                    msgFrm.CancelText = "No";
                    msgFrm.CancelEnabled = true;

                    msgFrm.ShowDialog();

                    // Cleared after the dialog ends, so a later CloseCancelMessage does nothing.
                    _cancelMsg = null;

                    res = msgFrm.DialogResult == System.Windows.Forms.DialogResult.OK ? DialogResult.OK : DialogResult.Cancel;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "ShowCancelMessage", e);
            }

            return res;
        }

        /// <summary>
        /// Shown from ParseAndCopy when validation failed; the caller stores the result but does
        /// not act on it beyond closing the window.
        /// </summary>
        private System.Windows.Forms.DialogResult ShowRejectMessage()
        {
            DialogResult res = DialogResult.None;

            try
            {
                using (DetailsMessageFrm msgFrm = new DetailsMessageFrm())
                {
                    _errorMsg = msgFrm;

                    msgFrm.Title = "Install System - Error";
                    msgFrm.Summary = "The installation package was rejected by the controller.";
                    msgFrm.Description = "Details can be found in file:\r\n'/hd0a/TEMP/deployment.log'.";
                    msgFrm.ActionText = "Do you want to view this file now?";
                    msgFrm.OKText = "Yes";
                    msgFrm.ActionEnabled = true;
                    msgFrm.CancelText = "No";
                    msgFrm.CancelEnabled = true;
                    // DialogResult.None on the action button keeps the dialog open when it is
                    // clicked; OnViewClick shows the log in place instead.
                    msgFrm.ActionButton.DialogResult = System.Windows.Forms.DialogResult.None;
                    msgFrm.ActionButton.Click += new EventHandler(OnViewClick);

                    res = msgFrm.ShowDialog();

                    _errorMsg = null;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "ShowRejectMessage", e);
            }

            return res;
        }
        
        /// <summary>
        /// The first click loads the log if no details are present yet, shows it, relabels Cancel
        /// as Close and disables the action button. The else branch hides details that are already
        /// shown.
        /// </summary>
        private void OnViewClick(Object sender, EventArgs args)
        {
            // Toggle state between showing details and not showing details
            try
            {
                DetailsMessageFrm frm = _errorMsg;

                if (frm != null)
                {
                    if (!frm.ShowDetails)
                    {
                        // GetLog returns an empty string when no log could be read, so the details
                        // pane can open empty.
                        if (String.IsNullOrEmpty(frm.Details))
                        {
                            frm.Details = GetLog();
                        }

                        frm.ShowDetails = true;
                        frm.CancelText = "Close";
                        frm.ActionEnabled = false;
                    }
                    else
                    {
                        frm.ShowDetails = false;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "OnViewClick", e);
            }
        }

        /// <summary>
        /// Called from the constructor. The worker starts before the timer is enabled, and both
        /// happen before the form is shown.
        /// </summary>
        private void OnContinueClick(Object sender, EventArgs e)
        {
            try
            {
                _copyThread = new Thread(ParseAndCopy);
                _copyThread.IsBackground = true;
                _copyThread.Start();

                ActivateTimer();
            }
            catch (Exception excep)
            {
                ExceptionHelp.HandleException(this, "OnContinueClick", excep);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. A fresh FileSystem instance is created only to call Cancel
        /// on it, and the call is traced with tick counts before and after.
        /// </summary>
        private void AbortFileOperations(Object state)
        {
            try
            {
                NetTrace.Write("[InstallSystem] AbortFileOperations .... [{0}]\n", System.Environment.TickCount);

                using (FileSystem fs = new FileSystem())
                {
                    fs.Cancel();
                }

                NetTrace.Write("[InstallSystem] AbortFileOperations done [{0}]\n", System.Environment.TickCount);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "AbortFileOperations", e);
            }
        }

        /// <summary>
        /// Queued to the thread pool so the UI thread does not wait on the file system cancel call.
        /// </summary>
        public void AbortFileOperations()
        {
            try
            {
                NetTrace.Write("[InstallSystem] Requesting to abort file transfer .... [{0}]\n", System.Environment.TickCount);

                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(AbortFileOperations), this);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "AbortFileOperations", e);
            }
        }

        /// <summary>
        /// Only sets the flag and writes a trace entry. Running transfers are interrupted
        /// separately by AbortFileOperations, and the worker reacts at its next CancelState check.
        /// </summary>
        public void Cancel()
        {
            try
            {
                CancelState = true;

                NetTrace.Write("[InstallSystem] Cancel() .... [{0}]\n", System.Environment.TickCount);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "Cancel", e);
            }
        }

        /// <summary>
        /// Copies the controller's log to a local temp path if it exists there, then reads the
        /// local copy. If the controller file is missing but an earlier local copy exists, that
        /// copy is read. Failure gives an empty string.
        /// </summary>
        private string GetLog()
        {
            string log = String.Empty;
            try
            {
                using (FileSystem fs = new FileSystem())
                {
                    string fileInController = "/hd0a/temp/deployment.log";
                    string localFile = "/temp/deployment.log";

                    if (fs.FileExists(fileInController))
                    {
                        fs.GetFileUsingPath(fileInController, localFile);
                    }

                    if (File.Exists(localFile))
                    {
                        using (StreamReader sr = File.OpenText(localFile))
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append("Installation information:\r\n\r\n");

                            string buf = "";
                            // Each line is re-terminated with CRLF, so the text shows line breaks
                            // in the details control whatever endings the file had.
                            while ((buf = sr.ReadLine()) != null)
                            {
                                sb.Append(buf);
                                sb.Append("\r\n");
                            }

                            log = sb.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "GetLog", e);
            }

            return log;
        }
        
        /// <summary>
        /// A new list each time, so a repeated manifest read does not add items to entries from an
        /// earlier run.
        /// </summary>
        private void ResetSystemData()
        {
            SystemProperties = new List<ManifestProperty>();
        }

        /// <summary>
        /// Worker thread body. Its steps are: parse the manifest, clear the inbox, copy and
        /// validate the precheck files, copy the full package, ask to continue, then install or
        /// clean up. Every exit, including early returns, goes through the finally block, which
        /// stops the timer and closes the window.
        /// </summary>
        private void ParseAndCopy()
        {
            DialogResult res = DialogResult.None;

            try
            {
                StartedFileOperation = true;

                NetTrace.Write("\n[InstallSystem] Background processing ....\n");

                // A false result skips the whole using block and falls to the manifest error
                // message below.
                if (ReadSystemManifest())
                {
                    using (FileSystem fs = new FileSystem())
                    {
                        // The inbox is cleared before any copy; the later cancel cleanups call the
                        // same method with false instead of true.
                        Common.ClearInbox(fs, true);
                        // A cancel here returns with nothing new copied; the finally block still
                        // stops the timer and closes the window.
                        if (CancelState)
                        {
                            return;
                        }

                        // A false result here goes to the else-if below, which clears the inbox
                        // only when the false result came from a cancel.
                        if (CopyPrecheckFiles())
                        {
                            if (CancelState)
                            {
                                Common.ClearInbox(fs, false);
                                return;
                            }

                            NetTrace.Write("- Precheck .... [{0}]\n", System.Environment.TickCount);

                            DclFileInfo[] inf;

                            // Indicates whether Validate returned
                            // without throwing an exception.
                            bool precheckOk = false;

                            try
                            {
                                UpdateUIText("Validating installation package files...");

                                // Validate reports rejection by throwing; precheckOk becomes true
                                // only when this call returns.
                                Common.Controller.Validate(Common.InboxPath);

                                precheckOk = true;
                                UpdateUIText("Validation successful.");

                                NetTrace.Write("- Precheck done [{0}]\n", System.Environment.TickCount);
                            }
                            catch (Exception e)
                            {
                                ExceptionHelp.HandleException(this, "PreCheckFiles operation failed", e);
                                precheckOk = false;
                            }

                            // Checked before the validation result, so a cancel during validation
                            // wins over the rejection dialog and just clears the inbox.
                            if (CancelState)
                            {
                                Common.ClearInbox(fs, false);
                                return;
                            }

                            // On rejection the timer is stopped before the modal dialog, so the
                            // bar does not keep moving behind it; the window closes after the user
                            // answers.
                            if (!precheckOk)
                            {
                                ErrorState = true;
                                StartedFileOperation = false;

                                DeactivateTimer();
                                
                                res = ShowRejectMessage();
                                
                                CloseWindow();

                                return;
                            }


                            // Called after the precheck files have been validated and before the
                            // full package copy starts.
                            Common.CreateInbox(fs);

                            UpdateUIText("Copying installation package to the controller...");

                            try
                            {
                                fs.CurrentDirectory = Common.RootFolder;
                                // Lists the package root once. The same array feeds
                                // CopyRootFolderFiles and is passed on to CopyInstallationPackage.
                                fs.GetFiles(String.Empty, out inf);

                                NetTrace.Write("- Copy installation files .... [{0}]\n", System.Environment.TickCount);

                                // The four copy steps run in a fixed order: root files, volume
                                // licenses, UAS settings, then the manifest items. Each step is
                                // skipped once CancelState is set.
                                if (!CancelState)
                                {
                                    CopyRootFolderFiles(fs, inf);
                                }

                                if (!CancelState)
                                {
                                    CopyVolumeLicenses(fs);
                                }

                                if (!CancelState)
                                {
                                    CopyUASSettingsFiles(fs);
                                }
                                
                                if (!CancelState)
                                {
                                    CopyInstallationPackage(fs, inf);
                                }

                                NetTrace.Write("- Copy installation files done [{0}]\n", System.Environment.TickCount);
                            }
                            catch (Exception e)
                            {
                                // An exception during a cancel is expected from the aborted
                                // transfers, so it is not reported or marked as an error.
                                if (!CancelState)
                                {
                                    ExceptionHelp.HandleException(this, "Error in copying file", e);
                                    ErrorState = true;

                                    // Closes a cancel question that may still be open, so the
                                    // error message is not hidden behind it.
                                    CloseCancelMessage();

                                    res = Common.ShowMessage("Install System - Error", string.Format("Could not copy files to controller."), String.Empty, String.Empty, "OK", String.Empty, false);
                                }
                            }
                            StartedFileOperation = false;

                            // Success path: any open cancel question is closed, then the user is
                            // asked whether to start the installation, which cannot be canceled.
                            if (!CancelState && !ErrorState)
                            {
                                CloseCancelMessage();

                                res = Common.ShowMessage("Install System - Copy Complete", "The installation package has been successfully copied to the controller.\r\nYou can safely remove the USB device.", "Tap Continue to start the installation of the system.\r\nThis operation cannot be cancelled.", "Do you want to continue?", "Continue", "Cancel", true);
                                if (res == DialogResult.Cancel)
                                {
                                    // Declining is treated as a cancel. WaitForClose goes through
                                    // Invoke because it changes labels and the button, which
                                    // belong to the UI thread.
                                    Cancel();

                                    this.Invoke(new EventHandler(WaitForClose), new object[] { this, EventArgs.Empty });
                                }
                            }
                            else
                            {
                                // After an error or cancel the result is forced to Cancel, so the
                                // cleanup branch below clears the inbox.
                                res = DialogResult.Cancel;
                            }


                            // Check if we should start the installation; a cancel from the form
                            // while the question was open stops it too.
                            if (res == DialogResult.OK && !CancelState)
                            {
                                try
                                {
                                    // The Cancel button stays disabled for the whole install call
                                    // and is enabled again in the finally block, even if the
                                    // install throws.
                                    EnableCancel(false);

                                    InstallNewSystem();
                                }
                                finally
                                {
                                    EnableCancel(true);
                                }
                            }
                            else
                            {                                

                                // Cleanup
                                Cursor.Current = Cursors.WaitCursor;
                                try
                                {
                                    // Clears the copied files after a decline, error or cancel;
                                    // the wait cursor is restored even if clearing throws.
                                    Common.ClearInbox(fs, false);
                                }
                                finally
                                {
                                    Cursor.Current = Cursors.Default;
                                }
                            }
                        }
                        else if (CancelState)
                        {
                            // A cancel during the precheck copy clears what it copied.
                            Common.ClearInbox(fs, false);
                        }
                        // Both branches end here, so the manifest error code below runs only when
                        // ReadSystemManifest returned false.
                        return;
                    } //using
                }

                // Manifest failure: the error is flagged, any cancel question is closed, and the
                // user is told before the window is asked to close.
                ErrorState = true;

                CloseCancelMessage();

                res = Common.ShowMessage("Install System - Error", string.Format("Failed to read system manifest file."), String.Empty, String.Empty, "OK", String.Empty, false);
                
                StartedFileOperation = false;
                
                CloseWindow();
            }
            catch (Exception e)
            {
                // Any unexpected exception is logged; the finally block still closes the window.
                ExceptionHelp.HandleException(this, "ParseAndCopy", e);
            }
            finally
            {
                // Runs on every exit path, so the window always gets a close request when the
                // worker ends, including after a successful install.
                StartedFileOperation = false;

                DeactivateTimer();
                CloseWindow();

                NetTrace.Write("\n[InstallSystem] Background processing done\n");
            }
        }

        /// <summary>
        /// Passes the Boolean as the sender argument, so the value can travel through an
        /// EventHandler delegate when marshalled with BeginInvoke.
        /// </summary>
        private void EnableCancel(Boolean enable)
        {
            EnableCancel(enable, EventArgs.Empty);
        }

        private void EnableCancel(Object sender, EventArgs args)
        {
            try
            {
                if (InvokeRequired)
                {
                    EventHandler eh = new EventHandler(EnableCancel);

                    BeginInvoke(eh, new object[] { sender, EventArgs.Empty });
                }
                else
                {
                    // Unboxes the Boolean that EnableCancel(Boolean) placed in sender; any other
                    // sender type would throw here and be caught below.
                    btnCancel.Enabled = (Boolean)sender;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "EnableCancel", e);
            }
        }

        /// <summary>
        /// Runs on the worker after the user confirms. It sets InstallUpdate, switches the labels
        /// to the unpacking text and restarts the progress animation before calling the
        /// controller's install.
        /// </summary>
        private void InstallNewSystem()
        {
            InstallUpdate = true;
            DialogResult ret = DialogResult.None;
            ShowInstallationProgress();
            ActivateTimer();

            try
            {
                String folderInInbox = Common.SystemPath;
                String logFileName = Common.InboxPath;
                String systemName = string.Empty;
                String controllerId = string.Empty;

                // Exactly one of controllerId and systemName can be filled. For example, if
                // Common.ControllerId matches the manifest's ControllerId, the id is passed with
                // an empty name; if they differ, the controller name is passed with an empty id.
                // If no controller was found, both stay empty.
                if (Common.ControllerFound)
                {
                    if (!String.IsNullOrEmpty(Common.ControllerId) && Common.ControllerId == Common.ControllerManifest.ControllerId)
                    {
                        controllerId = Common.ControllerId;
                    }
                    else
                    {
                        systemName = Common.ControllerName;
                    }
                }

                // Installs from the system folder in the inbox; the inbox path is passed as the
                // log location.
                Common.Controller.InstallSystem(folderInInbox, systemName, controllerId, logFileName);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "Could not install the new system with this installation package", e);
                
                ErrorState = true;
                // On failure the user is told, and the window is asked to close once OK is
                // pressed; the finally block clears InstallUpdate in every case.
                ret = Common.ShowMessage("Install System - Error", string.Format("Could not install new system '{0}' with this installation package.", Common.SystemName), string.Empty, string.Empty, "OK", string.Empty, false);

                if (ret == DialogResult.OK)
                {
                    InstallUpdate = false;

                    CloseWindow();
                }
            }
            finally
            {
                InstallUpdate = false;
            }
        }

        /// <summary>
        /// Every item is included except a Backup item when the controller manifest names a
        /// BackupPath. That folder is copied once at the end of CopyInstallationPackage instead.
        /// </summary>
        private Boolean IncludeSystemProperty(ManifestProperty item)
        {
            bool include = true;

            if (item.Type == ManifestPropertyType.Backup)
            {
                include = String.IsNullOrEmpty(Common.ControllerManifest.BackupPath);
            }

            return include;
        }

        /// <summary>
        /// Copies each included manifest item into the inbox under its own path and stops at the
        /// first CancelState check that finds a cancel. Items whose folder structure cannot be
        /// created are skipped.
        /// </summary>
        private void CopyInstallationPackage(FileSystem fs, DclFileInfo[] inf)
        {
            // Copy all target system folders and files (specified in system_manifest.xml)
            foreach (ManifestProperty item in SystemProperties)
            {
                if (CancelState) return;

                if (!IncludeSystemProperty(item))
                    continue;

                if (!Common.CreateFolderStructure(fs, item.Path))
                {
                    continue;
                }

                // Target path for the item: with an item path "a/b" it becomes the inbox path plus
                // "/a/b"; an empty item path targets the inbox root.
                String itemTargetPath = Common.InboxPath;
                if (!String.IsNullOrEmpty(item.Path))
                {
                    itemTargetPath = itemTargetPath + "/" + item.Path;
                }

               
                if (CancelState) return;

                switch (item.Type)
                {
                    // System items copy the contents of the package's system folder into the
                    // target, not the folder itself. Subfolders go through CopyDirectory and plain
                    // files through CopyFile.
                    case ManifestPropertyType.System:

                        // Copy directory content excluding directory
                        fs.CurrentDirectory = Common.RootFolder + "/" + Common.SystemPath;
                        fs.GetFiles(String.Empty, out inf);

                        foreach (DclFileInfo fileInf in inf)
                        {
                            if (CancelState) return;
                            if (fileInf.IsDirectory)
                            {
                                Common.CopyDirectory(fs, fileInf.Path, itemTargetPath, item.Type.ToString());
                            }
                            else
                            {
                                String srcFile = fileInf.Path + "/" + fileInf.Name;
                                String dest2File = itemTargetPath + "/" + fileInf.Name;
                                Common.CopyFile(fs, srcFile, dest2File, "File");
                            }
                        } //foreach
                        break;

                    // Backup and Product items copy the whole source folder of the same relative
                    // path. An empty path is only traced and nothing is copied.
                    case ManifestPropertyType.Backup:
                    case ManifestPropertyType.Product:

                        if (!String.IsNullOrEmpty(item.Path))
                        {
                            String srcFolder = Common.RootFolder + "/" + item.Path;

                            if (!fs.DirectoryExists(itemTargetPath))
                            {
                                Common.CreateFolderStructure(fs, item.Path);
                            }

                            Common.CopyDirectory(fs, srcFolder, itemTargetPath, item.Type.ToString());
                        }
                        else
                        {
                            NetTrace.Write("  Invalid path for {0}\n", item.Type);
                        }

                        break;

                    // Each listed file is relative to the package root, and its subfolder is kept
                    // under the item's target. For item path "p" and file "d/f.x", the source is
                    // the root plus "/d/f.x" and the target is the inbox plus "/p/d/f.x", with
                    // "p/d" created first if missing.
                    case ManifestPropertyType.AdditionalFiles:
                    case ManifestPropertyType.Licenses:

                        if (item.Files != null)
                        {
                            foreach (String file in item.Files)
                            {
                                if (CancelState) return;

                                String srcFile = Common.RootFolder + "/" + file;

                                String name = Common.GetFileName(file);
                                String path = Common.GetDirectoryName(file);
                                // Entries for which GetFileName returns nothing are skipped
                                // without a trace.
                                if (!String.IsNullOrEmpty(name))
                                {
                                    String dest2File = itemTargetPath + "/" + file;
                                    String dest2Path = itemTargetPath + "/" + path;

                                    if (!fs.DirectoryExists(dest2Path))
                                    {
                                        Common.CreateFolderStructure(fs, item.Path + "/" + path);
                                    }
                                    Common.CopyFile(fs, srcFile, dest2File, item.Type.ToString());
                                }
                            }
                        }

                        break;
                } //switch
            } //foreach


            // Check if we should abort
            if (CancelState) return;

            // Copy AutoPowerUp BackUp folder
            String backupPath = Common.ControllerManifest.BackupPath;
            // The backup folder named by the controller manifest is copied here, once, which is
            // why IncludeSystemProperty leaves out Backup items in that case.
            if (!String.IsNullOrEmpty(backupPath))
            {
                String srcFolder = Common.RootFolder + "/" + backupPath;
                String dest2Path = Common.InboxPath + "/" + backupPath;
                if (!fs.DirectoryExists(dest2Path))
                {
                    Common.CreateFolderStructure(fs, backupPath);
                }

                Common.CopyDirectory(fs, srcFolder, dest2Path, "Backup");
            }
        }

        /// <summary>
        /// Copies the UAS settings folder only when its target folder does not exist yet. If the
        /// folder is already in the inbox nothing is copied, and an empty path skips the step.
        /// </summary>
        private void CopyUASSettingsFiles(FileSystem fs)
        {
            // Check if we should abort
            if (CancelState) return;

            // Copy UASSettings folder
            String uasSettingsPath = Common.ControllerManifest.UASSettingsPath;
            if (!String.IsNullOrEmpty(uasSettingsPath))
            {
                String srcFolder = Common.RootFolder + "/" + uasSettingsPath;
                String dest2Path = Common.InboxPath + "/" + uasSettingsPath;
                if (!fs.DirectoryExists(dest2Path))
                {
                    Common.CreateFolderStructure(fs, uasSettingsPath);
                    Common.CopyDirectory(fs, srcFolder, dest2Path, "UAS");
                }
            }
        }

        /// <summary>
        /// Each volume license path is relative to the package root and keeps its folder under the
        /// inbox. For "x/y.z" the file goes to the inbox plus "/x/y.z", with folder "x" created
        /// first if it is missing.
        /// </summary>
        private void CopyVolumeLicenses(FileSystem fs)
        {
            // Check if we should abort
            if (CancelState) return;

            // Copy Volume License files
            ControllerManifest cm = Common.ControllerManifest;
            if (cm.VolumeLicenses != null)
            {
                foreach (String item in cm.VolumeLicenses)
                {
                    if (CancelState) return;

                    String name = Common.GetFileName(item);
                    String path = Common.GetDirectoryName(item);

                    String dest2Path = Common.InboxPath + "/" + path;
                    String srcFile = Common.RootFolder + "/" + item;
                    String dest2File = dest2Path + "/" + name;

                    if (!fs.DirectoryExists(dest2Path))
                    {
                        Common.CreateFolderStructure(fs, path);
                    }
                    Common.CopyFile(fs, srcFile, dest2File, "VolumeLicense");
                }
            }
        }

        /// <summary>
        /// Copies only plain files from the root listing, flat into the inbox root; directories are
        /// skipped. On cancel the loop keeps running but copies nothing more.
        /// </summary>
        private void CopyRootFolderFiles(FileSystem fs, DclFileInfo[] inf)
        {
            foreach (DclFileInfo fileInf in inf)
            {
                if (!CancelState)
                {
                    if (fileInf.Type == FileType.File)
                    {
                        String srcFile = fileInf.Path + "/" + fileInf.Name;
                        String dest2File = Common.InboxPath + "/" + fileInf.Name;
                        Common.CopyFile(fs, srcFile, dest2File, "File");
                    }
                }
            }
        }

        /// <summary>
        /// Must run on the UI thread; setting DialogResult is what ends the form's modal loop.
        /// </summary>
        private void CloseWindow(Object sender, EventArgs args)
        {
            try
            {
                this.DialogResult = DialogResult.Cancel;
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "CloseWindow", e);
            }
        }

        /// <summary>
        /// Uses BeginInvoke rather than Invoke, so the worker does not wait for the UI thread when
        /// it asks the window to close.
        /// </summary>
        private void CloseWindow()
        {
            try
            {
                if (InvokeRequired)
                {
                    EventHandler eh = new EventHandler(CloseWindow);

                    BeginInvoke(eh, new object[] { this, EventArgs.Empty });
                }
                else
                {
                    CloseWindow(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "CloseWindow", e);
            }
        }

        /// <summary>
        /// Runs on the UI thread only. It also hides the "do not turn off" warning, which
        /// ShowInstallationProgress may have shown.
        /// </summary>
        private void ShowCancelInfo(Object sender, EventArgs args)
        {
            try
            {
                lblHint.Text = "The installation process is being canceled.";
                lblSteps.Text = "Canceling installation...";
                lblTurnOffMsg.Visible = false;
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "ShowCancelInfo", e);
            }
        }

        /// <summary>
        /// Shows the unpacking text and the warning not to turn off the controller while the
        /// install runs.
        /// </summary>
        private void ShowInstallationProgress(Object sender, EventArgs args)
        {
            try
            {
                lblHint.Text = "This operation will unpack the system files and restart controller if required.";
                lblSteps.Text = "Unpacking system files...";
                lblTurnOffMsg.Visible = true; 
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "ShowInstallationProgress", e);
            }
        }

        /// <summary>
        /// Called from the worker in InstallNewSystem, so it normally takes the BeginInvoke path
        /// and returns before the labels change.
        /// </summary>
        private void ShowInstallationProgress()
        {
            try
            {
                if (InvokeRequired)
                {
                    EventHandler eh = new EventHandler(ShowInstallationProgress);

                    BeginInvoke(eh, new object[] { this, EventArgs.Empty });
                }
                else
                {
                    ShowInstallationProgress(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "ShowInstallationProgress", e);
            }
        }

        /// <summary>
        /// Passes the text as the sender argument so it fits the EventHandler signature used for
        /// marshalling.
        /// </summary>
        private void UpdateUIText(string text)
        {
            UpdateUI(text, EventArgs.Empty);
        }

        /// <summary>
        /// Update lblSteps UI
        /// </summary>
        /// <param name="o"></param>
        private void UpdateUI(Object o, EventArgs args)
        {
            try
            {
                if (InvokeRequired)
                {
                    EventHandler eh = new EventHandler(UpdateUI);

                    // Asynchronous, so the worker goes on copying while the label update is queued
                    // for the UI thread.
                    BeginInvoke(eh, new object[] { o, args });
                }
                else
                {
                    // lblSteps is null after Dispose, so an update that arrives late does nothing.
                    if (lblSteps != null)
                    {
                        lblSteps.Text = (String)o;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "UpdateUI", e);
            }
        }

        /// <summary>
        /// Reads the PreCheckFiles element of the package manifest and uses its list as a name
        /// filter. Files that match are copied from the root, from each volume license path and
        /// from each eligible manifest item. Returns true only when every loop finishes; a missing
        /// manifest or element, a cancel or an exception gives false.
        /// </summary>
        private bool CopyPrecheckFiles()
        {
            bool ret = false;

            try
            {
                NetTrace.Write("- Copy precheck files .... [{0}]\n", System.Environment.TickCount);

                using (FileSystem fs = new FileSystem())
                {
                    if (Common.FileExists(fs, Common.RootFolder + "/installationpackage_manifest.xml"))
                    {
                        Common.CreateDirectory(Common.LocalPath);

                        String src = String.Format("{0}/{1}", Common.RootFolder, Common.InstallPackageXml);
                        String dst = String.Format("{0}/{1}", Common.LocalPath, Common.InstallPackageXml);

                        // A local source is copied with overwrite; otherwise the manifest is
                        // fetched from the controller into the same local path.
                        if (Common.IsLocal(src))
                        {
                            System.IO.File.Copy(src, dst, true);
                        }
                        else
                        {
                            fs.GetFileUsingPath(src, dst);
                        }

                        using (XmlReader reader = XmlReader.Create(dst))
                        {
                            // The reader stops at the first PreCheckFiles element. If there is
                            // none, the method returns false without copying anything.
                            if (reader.ReadToFollowing("PreCheckFiles"))
                            {
                                ret = false;

                                String text = reader.ReadString();
                                String[] files = text.Split(';');

                                // Wildcards are removed, so matching becomes a substring test. For
                                // "Sample.*;b.cfg" the filters are "Sample." and "b.cfg", and
                                // "Sample." matches both "Sample.txt" and "MySample.cfg". An empty
                                // entry, as from a trailing ';', matches every name.
                                for (int i = 0; i < files.Length; i++)
                                {                                    
                                    if (files[i].IndexOf('*') > -1)
                                    { 
                                        //Replace "*" with a empty like "Sample.*"
                                        files[i] = files[i].Replace("*", "");
                                    }
                                }

                                Send(fs, files, Common.RootFolder);

                                if (Common.ControllerManifest.VolumeLicenses != null)
                                {
                                    foreach (String item in Common.ControllerManifest.VolumeLicenses)
                                    {
                                        if (CancelState) return ret;

                                        Send(fs, files, Common.RootFolder + "/" + item);
                                    }
                                }

                                foreach (ManifestProperty mp in SystemProperties)
                                {                                    
                                    if (CancelState) return ret;
                                    // AdditionalFiles and Backup items are not searched for
                                    // precheck files; every other type searches its folder and its
                                    // listed files.
                                    if (mp.Type != ManifestPropertyType.AdditionalFiles && mp.Type != ManifestPropertyType.Backup)
                                    {
                                        if (!String.IsNullOrEmpty(mp.Path))
                                        {
                                            String path = Common.RootFolder + "/" + mp.Path;

                                            Send(fs, files, path);
                                        }
                                        if (mp.Files != null)
                                        {
                                            foreach (String item in mp.Files)
                                            {
                                                if (CancelState) return ret;

                                                Send(fs, files, Common.RootFolder + "/" + item);
                                            }
                                        }
                                    }
                                }

                                ret = true;
                            }
                        }
                    }
                }

                NetTrace.Write("- Copy precheck files done [{0}]\n", System.Environment.TickCount);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "CopyPrecheckFiles", e);
            }

            return ret;
        }

        /// <summary>
        /// A directory path is listed and each file whose name passes the filter is copied. A path
        /// to a single file is copied without the filter. A path that is neither copies nothing.
        /// All copies land flat in the inbox root under their own names.
        /// </summary>
        private void Send(FileSystem fs, String[] filter, String path)
        {
            try
            {
                DclFileInfo[] inf = new DclFileInfo[0];

                fs.CurrentDirectory = path;

                if (fs.DirectoryExists(path))
                {
                    if (CancelState) return;

                    fs.GetFiles(String.Empty, out inf);
                }
                else if (fs.FileExists(path))
                {
                    if (CancelState) return;

                    String name = Common.GetFileName(path);
                    if (!String.IsNullOrEmpty(name))
                    {
                        String dest2File = Common.InboxPath + "/" + name;
                        Common.CopyFile(fs, path, dest2File, "File");
                    }
                    else
                    {
                        NetTrace.Write("[InstallSystemCopyfiles] CopyFile invalid argument\n");
                    }
                }

                foreach (DclFileInfo fileInf in inf)
                {
                    if (CancelState) return;

                    if (fileInf.Type == FileType.File)
                    {
                        if (CheckIfFileRequired(filter, fileInf.Name))
                        {
                            String fullNameSrcFilePath = fileInf.FullName;

                            // Each file is wrapped in its own try, so one failed copy is logged
                            // and the rest of the folder is still sent.
                            try
                            {
                                if (!String.IsNullOrEmpty(fullNameSrcFilePath))
                                {
                                    String dest2File = Common.InboxPath + "/" + fileInf.Name;
                                    Common.CopyFile(fs, fullNameSrcFilePath, dest2File, "File");
                                }
                                else
                                {
                                    NetTrace.Write("[InstallSystemCopyfiles] CopyFile invalid argument\n");
                                }
                            }
                            catch (Exception ex)
                            {
                                ExceptionHelp.HandleException("[InstallSystemCopyfiles]", "Send -> CopyFile", ex);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("[InstallSystemCopyfiles]", "Send", e);
            }
            finally
            {
                if (CancelState)
                {
                    NetTrace.Write("[InstallSystemCopyfiles] Send was canceled by user\n");
                }
            }
        }

        /// <summary>
        /// True if any filter entry occurs anywhere in the name, using a case-sensitive substring
        /// search. An empty filter array gives false.
        /// </summary>
        private static Boolean CheckIfFileRequired(String[] filter, String fileName)
        {
            Boolean checkIfInUse = false;
            try
            {
                foreach (String item in filter)
                {
                    if (fileName.IndexOf(item) > -1)
                    {
                        checkIfInUse = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("[InstallSystemCopyfiles]", "CheckIfFileRequired", e);
            }

            return checkIfInUse;
        }

        /// <summary>
        /// Copies the system manifest from the package's system folder to the local path, then lets
        /// Manifest.Parse fill the freshly reset list. It returns Parse's result, or false if any
        /// step throws.
        /// </summary>
        private bool ReadSystemManifest()
        {
            bool ret = false;

            try
            {
                NetTrace.Write("- Parsing system manifest .... [{0}]\n", System.Environment.TickCount);

                ResetSystemData();

                Common.CreateDirectory(Common.LocalPath);

                String src = String.Format("{0}/{1}/{2}", Common.RootFolder, Common.SystemPath, Common.SystemXml);
                String dst = String.Format("{0}/{1}", Common.LocalPath, Common.SystemXml);

                if (Common.IsLocal(src))
                {
                    System.IO.File.Copy(src, dst, true);
                }
                else
                {
                    using (FileSystem fs = new FileSystem())
                    {
                        fs.GetFileUsingPath(src, dst);
                    }
                }

                using (XmlReader reader = XmlReader.Create(dst))
                {
                    ret = Manifest.Parse(reader, SystemProperties);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "ReadSystemManifest", e);
            }
            finally
            {
                NetTrace.Write("- Parsing system manifest done [{0}]\n", System.Environment.TickCount);
            }

            return ret;
        }

        /// <summary>
        /// Requests the window close without waiting, then clears the inbox under a wait cursor
        /// that is restored even if clearing throws.
        /// </summary>
        private void CloseAndClearInbox(FileSystem fs)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                CloseWindow();
                Common.ClearInbox(fs, false);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Animates the bar on each tick. Normally it climbs by 5 and wraps from 100 to 5; after a
        /// cancel it falls by 5 and jumps to 100 once at 5 or below, so 10 goes to 5 and then to
        /// 100.
        /// </summary>
        private void UpdateProgress(Object sender, EventArgs args)
        {
            try
            {
                if (pbCopyFiles != null)
                {
                    if (CancelState)
                    {
                        if (pbCopyFiles.Value > 5)
                        {
                            pbCopyFiles.Value -= 5;
                        }
                        else
                        {
                            pbCopyFiles.Value = 100;
                        }
                    }
                    else
                    {
                        if (pbCopyFiles.Value < 100)
                        {
                            pbCopyFiles.Value += 5;
                        }
                        else
                        {
                            pbCopyFiles.Value = 5;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "UpdateProgress", e);
            }
        }

    }

}
