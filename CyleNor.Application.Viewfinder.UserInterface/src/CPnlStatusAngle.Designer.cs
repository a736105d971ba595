namespace CyleNor.Application.Viewfinder.UserInterface
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>Display the direction with icons.</summary>
    public class CPnlStatusAngle : System.Windows.Forms.UserControl
    {
        #region Properties

        /// <summary>Icon to be displayed on the panel.</summary>
        public System.Drawing.Image Icon
        {
            get
            {
                return _Icon.Image;
            }
            set
            {
                _Icon.Image = value;
            }
        }

        /// <summary>Text (angle) displayed on the panel.</summary>
        public string AngleText
        {
            get
            {
                return _LblAngle.Text;
            }
            set
            {
                _LblAngle.Text = value;
            }
        }

        #endregion

        #region Contruction
        /// <summary>Default contructor.</summary>
        public CPnlStatusAngle()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        /// <summary>Paint methode override</summary>
        /// <param name="e">paint event argument</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (Core.Configuration.CConfiguration.Instance != null)
            {
                _LblAngle.Font = Core.Configuration.CConfiguration.Instance.SystemSettings.StatusAngleFont;
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Handle the OnLoad event.
        /// </summary>
        /// <param name="sender">Sender objekt</param>
        /// <param name="e">Event arguments</param>
        private void OnLoad(object sender, System.EventArgs e)
        {
            if (Core.Configuration.CConfiguration.Instance != null)
            {
                _LblAngle.Location = new System.Drawing.Point(_LblAngle.Location.X + Core.Configuration.CConfiguration.Instance.Platform.LabelOffsetX, _LblAngle.Location.Y);
                this.Width = (Core.Configuration.CConfiguration.Instance.Platform.GetScaledDimension(this.Width));
                _LblAngle.Font = Core.Configuration.CConfiguration.Instance.SystemSettings.StatusAngleFont;
            }
        }

        #endregion

        #region Component Designer generierter Code


        /// <summary>
        /// Bereinigung aller verwendeten Ressourcen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(null != components)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this._Icon = new System.Windows.Forms.PictureBox();
            this._LblAngle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._Icon)).BeginInit();
            this.SuspendLayout();
            // 
            // _Icon
            // 
            this._Icon.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._Icon.BackColor = System.Drawing.Color.Transparent;
            this._Icon.Location = new System.Drawing.Point(114, 0);
            this._Icon.Margin = new System.Windows.Forms.Padding(3, 3, 1, 3);
            this._Icon.Name = "_Icon";
            this._Icon.Size = new System.Drawing.Size(32, 32);
            this._Icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._Icon.TabIndex = 0;
            this._Icon.TabStop = false;
            // 
            // _LblAngle
            // 
            this._LblAngle.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._LblAngle.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblAngle.Location = new System.Drawing.Point(0, 0);
            this._LblAngle.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this._LblAngle.Name = "_LblAngle";
            this._LblAngle.Size = new System.Drawing.Size(118, 32);
            this._LblAngle.TabIndex = 1;
            this._LblAngle.Text = "–000°00\'00\"";
            this._LblAngle.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CPnlStatusAngle
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this._Icon);
            this.Controls.Add(this._LblAngle);
            this.Name = "CPnlStatusAngle";
            this.Size = new System.Drawing.Size(144, 32);
            this.Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this._Icon)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>Designer components.</summary>
        private System.ComponentModel.IContainer components;
        /// <summary>Icon represents the direction.</summary>
        private System.Windows.Forms.PictureBox _Icon;
        /// <summary>Show the direction.</summary>
        private System.Windows.Forms.Label _LblAngle;

        #endregion
}

}
