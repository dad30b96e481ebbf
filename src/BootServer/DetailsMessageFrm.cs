using System.Windows.Forms;

namespace DRAVEVIO.Robotics.BootServer
{
	/// <summary>
	/// Message form with an optional details text box.
	/// </summary>
	public class DetailsMessageFrm : MessageFrm
	{
        #region private variables

        /// <summary>
        /// Lives in the base container next to the message labels and starts hidden.
        /// </summary>
        private TextBox _details;

        #endregion

        #region properties
        /// <summary>
        /// Gets or sets a value indicating whether [show details].
        /// </summary>
        /// <value><c>true</c> if [show details]; otherwise, <c>false</c>.</value>
        public bool ShowDetails
        {
            get
            {
                return _details.Visible;
            }
            set
            {
                _details.Visible = value;
                if(value)
                {
                    // The box at (20, 42), 550x320, covers the label area, so it must be on top to
                    // be seen.
                    _details.BringToFront();
                }
            }
        }
        /// <summary>
        /// Gets or sets the details.
        /// </summary>
        /// <value>The details.</value>
        public string Details
        {
            get
            {
                return _details.Text;
            }
            set
            {
                _details.Text = value;
            }
        }
        #endregion

        /// <summary>
        /// The base constructor runs first, so Panel already exists when the text box is added to
        /// it.
        /// </summary>
        public DetailsMessageFrm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            base.Dispose(disposing);
		}

        #region Windows Form Designer generated code

		private void InitializeComponent()
		{
            _details = new TextBox();
            _details.BorderStyle = BorderStyle.None;
            _details.Multiline = true;
            _details.ScrollBars = ScrollBars.Vertical;
            _details.Size = new System.Drawing.Size(550,320);
            _details.Font = new System.Drawing.Font( "Tahoma", 10F, System.Drawing.FontStyle.Regular );
			_details.Location =  new System.Drawing.Point(20, 42);
            _details.Text = string.Empty;
            _details.Visible = false;
            this.Panel.Controls.Add(_details);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		}
        #endregion
    }
}
