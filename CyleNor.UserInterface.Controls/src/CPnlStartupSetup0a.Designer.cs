namespace CyleNor.UserInterface.Controls
{
    partial class CPnlStartupSetup0a
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._LblCheckTochCalibration = new System.Windows.Forms.Label();
            this._Dummy = new System.Windows.Forms.ComboBox();
            this._TimerResetTouch = new System.Windows.Forms.Timer(this.components);
            this._LblResetTimer = new System.Windows.Forms.Label();
            this._LblDrawArea = new System.Windows.Forms.Label();
            this.cPnlPaintControl1 = new CPnlPaintControl();
            this._BtnRepeat = new CRoundedButton();
            this._BtnReset = new CRoundedButton();
            this._BtnNextScreen = new CRoundedButton();
            this.SuspendLayout();
            // 
            // _LblCheckTochCalibration
            // 
            this._LblCheckTochCalibration.Font = new System.Drawing.Font("Arial Narrow", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblCheckTochCalibration.Location = new System.Drawing.Point(13, 92);
            this._LblCheckTochCalibration.Name = "_LblCheckTochCalibration";
            this._LblCheckTochCalibration.Size = new System.Drawing.Size(431, 167);
            this._LblCheckTochCalibration.TabIndex = 5;
            this._LblCheckTochCalibration.Text = "Check Touch Screen Calibration";
            // 
            // _Dummy
            // 
            this._Dummy.FormattingEnabled = true;
            this._Dummy.Location = new System.Drawing.Point(722, 358);
            this._Dummy.Name = "_Dummy";
            this._Dummy.Size = new System.Drawing.Size(10, 21);
            this._Dummy.TabIndex = 20;
            // 
            // _TimerResetTouch
            // 
            this._TimerResetTouch.Interval = 1000;
            this._TimerResetTouch.Tick += new System.EventHandler(this.OnResetTouchTimer);
            // 
            // _LblResetTimer
            // 
            this._LblResetTimer.AutoSize = true;
            this._LblResetTimer.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblResetTimer.Location = new System.Drawing.Point(13, 262);
            this._LblResetTimer.Name = "_LblResetTimer";
            this._LblResetTimer.Size = new System.Drawing.Size(216, 25);
            this._LblResetTimer.TabIndex = 23;
            this._LblResetTimer.Text = "Calibration will be reset in";
            // 
            // _LblDrawArea
            // 
            this._LblDrawArea.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblDrawArea.Location = new System.Drawing.Point(444, 262);
            this._LblDrawArea.Name = "_LblDrawArea";
            this._LblDrawArea.Size = new System.Drawing.Size(343, 30);
            this._LblDrawArea.TabIndex = 25;
            this._LblDrawArea.Text = "Drawing area";
            this._LblDrawArea.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // cPnlPaintControl1
            // 
            this.cPnlPaintControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cPnlPaintControl1.Location = new System.Drawing.Point(444, 92);
            this.cPnlPaintControl1.Name = "cPnlPaintControl1";
            this.cPnlPaintControl1.Size = new System.Drawing.Size(343, 167);
            this.cPnlPaintControl1.TabIndex = 24;
            // 
            // _BtnRepeat
            // 
            this._BtnRepeat.AdditionalSymbol = null;
            this._BtnRepeat.ButtonIndex = 1;
            this._BtnRepeat.Font = new System.Drawing.Font("Arial Narrow", 26.25F);
            this._BtnRepeat.IconImage = null;
            this._BtnRepeat.Location = new System.Drawing.Point(348, 340);
            this._BtnRepeat.Name = "_BtnRepeat";
            this._BtnRepeat.RecessDepth = 0;
            this._BtnRepeat.Size = new System.Drawing.Size(100, 75);
            this._BtnRepeat.TabIndex = 22;
            this._BtnRepeat.Text = "Rep";
            this._BtnRepeat.UseVisualStyleBackColor = true;
            this._BtnRepeat.Click += new System.EventHandler(this.OnBtnRepeat);
            // 
            // _BtnReset
            // 
            this._BtnReset.AdditionalSymbol = null;
            this._BtnReset.ButtonIndex = 1;
            this._BtnReset.Font = new System.Drawing.Font("Arial Narrow", 26.25F);
            this._BtnReset.IconImage = null;
            this._BtnReset.Location = new System.Drawing.Point(20, 340);
            this._BtnReset.Name = "_BtnReset";
            this._BtnReset.RecessDepth = 0;
            this._BtnReset.Size = new System.Drawing.Size(100, 75);
            this._BtnReset.TabIndex = 21;
            this._BtnReset.Text = "Reset";
            this._BtnReset.UseVisualStyleBackColor = true;
            this._BtnReset.Click += new System.EventHandler(this.OnBtnReset);
            // 
            // _BtnNextScreen
            // 
            this._BtnNextScreen.AdditionalSymbol = null;
            this._BtnNextScreen.ButtonIndex = 1;
            this._BtnNextScreen.Font = new System.Drawing.Font("Arial Narrow", 26.25F);
            this._BtnNextScreen.IconImage = null;
            this._BtnNextScreen.Location = new System.Drawing.Point(687, 340);
            this._BtnNextScreen.Name = "_BtnNextScreen";
            this._BtnNextScreen.RecessDepth = 0;
            this._BtnNextScreen.Size = new System.Drawing.Size(100, 75);
            this._BtnNextScreen.TabIndex = 7;
            this._BtnNextScreen.Text = "NEXT";
            this._BtnNextScreen.UseVisualStyleBackColor = true;
            this._BtnNextScreen.Click += new System.EventHandler(this.OnBtnNextScreen);
            // 
            // CPnlStartupSetup0a
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this._LblDrawArea);
            this.Controls.Add(this.cPnlPaintControl1);
            this.Controls.Add(this._LblResetTimer);
            this.Controls.Add(this._BtnRepeat);
            this.Controls.Add(this._BtnReset);
            this.Controls.Add(this._LblCheckTochCalibration);
            this.Controls.Add(this._BtnNextScreen);
            this.Controls.Add(this._Dummy);
            this.Name = "CPnlStartupSetup0a";
            this.Size = new System.Drawing.Size(800, 450);
            this.Load += new System.EventHandler(this.OnLoad);
            this.VisibleChanged += new System.EventHandler(this.OnVisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label _LblCheckTochCalibration;
        private CRoundedButton _BtnNextScreen;
        private System.Windows.Forms.ComboBox _Dummy;
        private CRoundedButton _BtnReset;
        private CRoundedButton _BtnRepeat;
        private System.Windows.Forms.Timer _TimerResetTouch;
        private System.Windows.Forms.Label _LblResetTimer;
        private CPnlPaintControl cPnlPaintControl1;
        private System.Windows.Forms.Label _LblDrawArea;
    }
}
