namespace CyleNor.Sensor.Simulator
{
    partial class CSimulatorMainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary> Required method for Designer support - do not modify
        /// the contents of this method with the code editor. </summary>
        private void InitializeComponent()
        {
          components = new System.ComponentModel.Container();
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CSimulatorMainForm));
          this._GrpServer = new System.Windows.Forms.GroupBox();
          this._TxtEventPort = new System.Windows.Forms.TextBox();
          this._LblEventPort = new System.Windows.Forms.Label();
          this._LblCommandPort = new System.Windows.Forms.Label();
          this._TxtCommandPort = new System.Windows.Forms.TextBox();
          this._BtnStop = new System.Windows.Forms.Button();
          this._BtnStart = new System.Windows.Forms.Button();
          this._TxtCommunication = new System.Windows.Forms.TextBox();
          this._PnlSplit = new System.Windows.Forms.SplitContainer();
          this._GrpCommunication = new System.Windows.Forms.GroupBox();
          this._GrpStandardOut = new System.Windows.Forms.GroupBox();
          this._ChkImageMessages = new System.Windows.Forms.CheckBox();
          this._TxtStandardOut = new CyleNor.UserInterface.Controls.CCrossThreadTextBox();
          this._GrpSensorData = new System.Windows.Forms.GroupBox();
          this._PnlSensorData = new System.Windows.Forms.Panel();
          this._VProgressNeg = new System.Windows.Forms.ProgressBar();
          this._VProgressPos = new System.Windows.Forms.ProgressBar();
          this._HzProgressNeg = new System.Windows.Forms.ProgressBar();
          this._HzProgressPos = new System.Windows.Forms.ProgressBar();
          this._PnlBrightness = new System.Windows.Forms.Panel();
          this._LblBrightness = new System.Windows.Forms.Label();
          this._ImgZoom = new System.Windows.Forms.PictureBox();
          this._LblZoom = new System.Windows.Forms.Label();
          this._PnlLaser = new System.Windows.Forms.Panel();
          this.label1 = new System.Windows.Forms.Label();
          this._PnlCamera = new System.Windows.Forms.Panel();
          this._LblCamera = new System.Windows.Forms.Label();
          this._LblState = new System.Windows.Forms.Label();
          this._LblV = new System.Windows.Forms.Label();
          this._LblVValue = new System.Windows.Forms.Label();
          this._LblHz = new System.Windows.Forms.Label();
          this._LblHzValue = new System.Windows.Forms.Label();
          this._PnlState = new System.Windows.Forms.Panel();
          this._ToolTip = new System.Windows.Forms.ToolTip( this.components );
          this._ImgListZoom = new System.Windows.Forms.ImageList( this.components );
          this._GrpModel = new System.Windows.Forms.GroupBox();
          this._GrpModelProps = new System.Windows.Forms.GroupBox();
          this._ChkIgnoreUdpRequests = new System.Windows.Forms.CheckBox();
          this._TxtRadius = new System.Windows.Forms.TextBox();
          this._LblRadius = new System.Windows.Forms.Label();
          this._CbxModelKind = new System.Windows.Forms.ComboBox();
          this._GrpServer.SuspendLayout();
          this._PnlSplit.Panel1.SuspendLayout();
          this._PnlSplit.Panel2.SuspendLayout();
          this._PnlSplit.SuspendLayout();
          this._GrpCommunication.SuspendLayout();
          this._GrpStandardOut.SuspendLayout();
          this._GrpSensorData.SuspendLayout();
          this._PnlSensorData.SuspendLayout();
          ((System.ComponentModel.ISupportInitialize)(this._ImgZoom)).BeginInit();
          this._GrpModel.SuspendLayout();
          this._GrpModelProps.SuspendLayout();
          this.SuspendLayout();
          // 
          // _GrpServer
          // 
          this._GrpServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this._GrpServer.Controls.Add(this._TxtEventPort);
          this._GrpServer.Controls.Add(this._LblEventPort);
          this._GrpServer.Controls.Add(this._LblCommandPort);
          this._GrpServer.Controls.Add(this._TxtCommandPort);
          this._GrpServer.Controls.Add(this._BtnStop);
          this._GrpServer.Controls.Add(this._BtnStart);
          this._GrpServer.Location = new System.Drawing.Point(12, 12);
          this._GrpServer.Name = "_GrpServer";
          this._GrpServer.Size = new System.Drawing.Size(509, 80);
          this._GrpServer.TabIndex = 0;
          this._GrpServer.TabStop = false;
          this._GrpServer.Text = "Server Settings";
          // 
          // _TxtEventPort
          // 
          this._TxtEventPort.Location = new System.Drawing.Point(92, 48);
          this._TxtEventPort.Name = "_TxtEventPort";
          this._TxtEventPort.Size = new System.Drawing.Size(74, 20);
          this._TxtEventPort.TabIndex = 5;
          // 
          // _LblEventPort
          // 
          this._LblEventPort.AutoSize = true;
          this._LblEventPort.Location = new System.Drawing.Point(10, 52);
          this._LblEventPort.Name = "_LblEventPort";
          this._LblEventPort.Size = new System.Drawing.Size(60, 13);
          this._LblEventPort.TabIndex = 4;
          this._LblEventPort.Text = "Event Port:";
          // 
          // _LblCommandPort
          // 
          this._LblCommandPort.AutoSize = true;
          this._LblCommandPort.Location = new System.Drawing.Point(10, 16);
          this._LblCommandPort.Name = "_LblCommandPort";
          this._LblCommandPort.Size = new System.Drawing.Size(79, 13);
          this._LblCommandPort.TabIndex = 3;
          this._LblCommandPort.Text = "Command Port:";
          // 
          // _TxtCommandPort
          // 
          this._TxtCommandPort.Location = new System.Drawing.Point(92, 13);
          this._TxtCommandPort.Name = "_TxtCommandPort";
          this._TxtCommandPort.Size = new System.Drawing.Size(75, 20);
          this._TxtCommandPort.TabIndex = 2;
          // 
          // _BtnStop
          // 
          this._BtnStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this._BtnStop.Location = new System.Drawing.Point(426, 51);
          this._BtnStop.Name = "_BtnStop";
          this._BtnStop.Size = new System.Drawing.Size(75, 23);
          this._BtnStop.TabIndex = 1;
          this._BtnStop.Text = "Stop";
          this._BtnStop.UseVisualStyleBackColor = true;
          this._BtnStop.Click += new System.EventHandler(this.OnBtnStopClick);
          // 
          // _BtnStart
          // 
          this._BtnStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this._BtnStart.Location = new System.Drawing.Point(340, 51);
          this._BtnStart.Name = "_BtnStart";
          this._BtnStart.Size = new System.Drawing.Size(75, 23);
          this._BtnStart.TabIndex = 0;
          this._BtnStart.Text = "Start";
          this._BtnStart.UseVisualStyleBackColor = true;
          this._BtnStart.Click += new System.EventHandler(this.OnBtnStartClick);
          // 
          // _TxtCommunication
          // 
          this._TxtCommunication.Dock = System.Windows.Forms.DockStyle.Fill;
          this._TxtCommunication.Location = new System.Drawing.Point(3, 16);
          this._TxtCommunication.Multiline = true;
          this._TxtCommunication.Name = "_TxtCommunication";
          this._TxtCommunication.ReadOnly = true;
          this._TxtCommunication.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
          this._TxtCommunication.Size = new System.Drawing.Size(163, 283);
          this._TxtCommunication.TabIndex = 1;
          // 
          // _PnlSplit
          // 
          this._PnlSplit.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this._PnlSplit.Location = new System.Drawing.Point(12, 316);
          this._PnlSplit.Name = "_PnlSplit";
          // 
          // _PnlSplit.Panel1
          // 
          this._PnlSplit.Panel1.Controls.Add(this._GrpCommunication);
          // 
          // _PnlSplit.Panel2
          // 
          this._PnlSplit.Panel2.Controls.Add(this._GrpStandardOut);
          this._PnlSplit.Size = new System.Drawing.Size(512, 302);
          this._PnlSplit.SplitterDistance = 169;
          this._PnlSplit.TabIndex = 3;
          // 
          // _GrpCommunication
          // 
          this._GrpCommunication.Controls.Add(this._TxtCommunication);
          this._GrpCommunication.Dock = System.Windows.Forms.DockStyle.Fill;
          this._GrpCommunication.Location = new System.Drawing.Point(0, 0);
          this._GrpCommunication.Name = "_GrpCommunication";
          this._GrpCommunication.Size = new System.Drawing.Size(169, 302);
          this._GrpCommunication.TabIndex = 2;
          this._GrpCommunication.TabStop = false;
          this._GrpCommunication.Text = "Communication log";
          // 
          // _GrpStandardOut
          // 
          this._GrpStandardOut.Controls.Add(this._ChkImageMessages);
          this._GrpStandardOut.Controls.Add(this._TxtStandardOut);
          this._GrpStandardOut.Dock = System.Windows.Forms.DockStyle.Fill;
          this._GrpStandardOut.Location = new System.Drawing.Point(0, 0);
          this._GrpStandardOut.Name = "_GrpStandardOut";
          this._GrpStandardOut.Size = new System.Drawing.Size(339, 302);
          this._GrpStandardOut.TabIndex = 1;
          this._GrpStandardOut.TabStop = false;
          this._GrpStandardOut.Text = "Standard out";
          // 
          // _ChkImageMessages
          // 
          this._ChkImageMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
          this._ChkImageMessages.AutoSize = true;
          this._ChkImageMessages.Location = new System.Drawing.Point(6, 282);
          this._ChkImageMessages.Name = "_ChkImageMessages";
          this._ChkImageMessages.Size = new System.Drawing.Size(144, 17);
          this._ChkImageMessages.TabIndex = 1;
          this._ChkImageMessages.Text = "Log live image messages";
          this._ChkImageMessages.UseVisualStyleBackColor = true;
          this._ChkImageMessages.CheckedChanged += new System.EventHandler(this.OnChkImageMessagesChanged);
          // 
          // _TxtStandardOut
          // 
          this._TxtStandardOut.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this._TxtStandardOut.Location = new System.Drawing.Point(3, 16);
          this._TxtStandardOut.Multiline = true;
          this._TxtStandardOut.Name = "_TxtStandardOut";
          this._TxtStandardOut.ReadOnly = true;
          this._TxtStandardOut.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
          this._TxtStandardOut.Size = new System.Drawing.Size(333, 260);
          this._TxtStandardOut.TabIndex = 0;
          // 
          // _GrpSensorData
          // 
          this._GrpSensorData.Controls.Add(this._PnlSensorData);
          this._GrpSensorData.Location = new System.Drawing.Point(12, 98);
          this._GrpSensorData.Name = "_GrpSensorData";
          this._GrpSensorData.Size = new System.Drawing.Size(333, 212);
          this._GrpSensorData.TabIndex = 4;
          this._GrpSensorData.TabStop = false;
          this._GrpSensorData.Text = "Sensor Data";
          // 
          // _PnlSensorData
          // 
          this._PnlSensorData.Controls.Add(this._VProgressNeg);
          this._PnlSensorData.Controls.Add(this._VProgressPos);
          this._PnlSensorData.Controls.Add(this._HzProgressNeg);
          this._PnlSensorData.Controls.Add(this._HzProgressPos);
          this._PnlSensorData.Controls.Add(this._PnlBrightness);
          this._PnlSensorData.Controls.Add(this._LblBrightness);
          this._PnlSensorData.Controls.Add(this._ImgZoom);
          this._PnlSensorData.Controls.Add(this._LblZoom);
          this._PnlSensorData.Controls.Add(this._PnlLaser);
          this._PnlSensorData.Controls.Add(this.label1);
          this._PnlSensorData.Controls.Add(this._PnlCamera);
          this._PnlSensorData.Controls.Add(this._LblCamera);
          this._PnlSensorData.Controls.Add(this._LblState);
          this._PnlSensorData.Controls.Add(this._LblV);
          this._PnlSensorData.Controls.Add(this._LblVValue);
          this._PnlSensorData.Controls.Add(this._LblHz);
          this._PnlSensorData.Controls.Add(this._LblHzValue);
          this._PnlSensorData.Controls.Add(this._PnlState);
          this._PnlSensorData.Dock = System.Windows.Forms.DockStyle.Fill;
          this._PnlSensorData.Location = new System.Drawing.Point(3, 16);
          this._PnlSensorData.Name = "_PnlSensorData";
          this._PnlSensorData.Size = new System.Drawing.Size(327, 193);
          this._PnlSensorData.TabIndex = 0;
          // 
          // _VProgressNeg
          // 
          this._VProgressNeg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this._VProgressNeg.ForeColor = System.Drawing.Color.Green;
          this._VProgressNeg.Location = new System.Drawing.Point(148, 115);
          this._VProgressNeg.Maximum = 3;
          this._VProgressNeg.Name = "_VProgressNeg";
          this._VProgressNeg.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
          this._VProgressNeg.RightToLeftLayout = true;
          this._VProgressNeg.Size = new System.Drawing.Size(79, 23);
          this._VProgressNeg.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
          this._VProgressNeg.TabIndex = 17;
          // 
          // _VProgressPos
          // 
          this._VProgressPos.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this._VProgressPos.ForeColor = System.Drawing.Color.Green;
          this._VProgressPos.Location = new System.Drawing.Point(230, 115);
          this._VProgressPos.Maximum = 3;
          this._VProgressPos.Name = "_VProgressPos";
          this._VProgressPos.Size = new System.Drawing.Size(79, 23);
          this._VProgressPos.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
          this._VProgressPos.TabIndex = 16;
          // 
          // _HzProgressNeg
          // 
          this._HzProgressNeg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this._HzProgressNeg.ForeColor = System.Drawing.Color.Green;
          this._HzProgressNeg.Location = new System.Drawing.Point(148, 45);
          this._HzProgressNeg.Maximum = 3;
          this._HzProgressNeg.Name = "_HzProgressNeg";
          this._HzProgressNeg.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
          this._HzProgressNeg.RightToLeftLayout = true;
          this._HzProgressNeg.Size = new System.Drawing.Size(79, 23);
          this._HzProgressNeg.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
          this._HzProgressNeg.TabIndex = 15;
          // 
          // _HzProgressPos
          // 
          this._HzProgressPos.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this._HzProgressPos.ForeColor = System.Drawing.Color.Green;
          this._HzProgressPos.Location = new System.Drawing.Point(230, 45);
          this._HzProgressPos.Maximum = 3;
          this._HzProgressPos.Name = "_HzProgressPos";
          this._HzProgressPos.Size = new System.Drawing.Size(79, 23);
          this._HzProgressPos.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
          this._HzProgressPos.TabIndex = 14;
          // 
          // _PnlBrightness
          // 
          this._PnlBrightness.Location = new System.Drawing.Point(106, 119);
          this._PnlBrightness.Name = "_PnlBrightness";
          this._PnlBrightness.Size = new System.Drawing.Size(30, 30);
          this._PnlBrightness.TabIndex = 12;
          // 
          // _LblBrightness
          // 
          this._LblBrightness.AutoSize = true;
          this._LblBrightness.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this._LblBrightness.Location = new System.Drawing.Point(3, 119);
          this._LblBrightness.Name = "_LblBrightness";
          this._LblBrightness.Size = new System.Drawing.Size(95, 25);
          this._LblBrightness.TabIndex = 13;
          this._LblBrightness.Text = "Brightness:";
          // 
          // _ImgZoom
          // 
          this._ImgZoom.Location = new System.Drawing.Point(106, 83);
          this._ImgZoom.Name = "_ImgZoom";
          this._ImgZoom.Size = new System.Drawing.Size(30, 30);
          this._ImgZoom.TabIndex = 11;
          this._ImgZoom.TabStop = false;
          // 
          // _LblZoom
          // 
          this._LblZoom.AutoSize = true;
          this._LblZoom.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this._LblZoom.Location = new System.Drawing.Point(3, 84);
          this._LblZoom.Name = "_LblZoom";
          this._LblZoom.Size = new System.Drawing.Size(58, 25);
          this._LblZoom.TabIndex = 10;
          this._LblZoom.Text = "Zoom:";
          // 
          // _PnlLaser
          // 
          this._PnlLaser.Location = new System.Drawing.Point(106, 154);
          this._PnlLaser.Name = "_PnlLaser";
          this._PnlLaser.Size = new System.Drawing.Size(30, 30);
          this._PnlLaser.TabIndex = 7;
          // 
          // label1
          // 
          this.label1.AutoSize = true;
          this.label1.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.label1.Location = new System.Drawing.Point(5, 153);
          this.label1.Name = "label1";
          this.label1.Size = new System.Drawing.Size(56, 25);
          this.label1.TabIndex = 8;
          this.label1.Text = "Laser:";
          // 
          // _PnlCamera
          // 
          this._PnlCamera.Location = new System.Drawing.Point(106, 48);
          this._PnlCamera.Name = "_PnlCamera";
          this._PnlCamera.Size = new System.Drawing.Size(30, 30);
          this._PnlCamera.TabIndex = 1;
          // 
          // _LblCamera
          // 
          this._LblCamera.AutoSize = true;
          this._LblCamera.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this._LblCamera.Location = new System.Drawing.Point(3, 48);
          this._LblCamera.Name = "_LblCamera";
          this._LblCamera.Size = new System.Drawing.Size(73, 25);
          this._LblCamera.TabIndex = 6;
          this._LblCamera.Text = "Camera:";
          // 
          // _LblState
          // 
          this._LblState.AutoSize = true;
          this._LblState.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this._LblState.Location = new System.Drawing.Point(3, 13);
          this._LblState.Name = "_LblState";
          this._LblState.Size = new System.Drawing.Size(56, 25);
          this._LblState.TabIndex = 5;
          this._LblState.Text = "State:";
          // 
          // _LblV
          // 
          this._LblV.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this._LblV.Font = new System.Drawing.Font("Arial Narrow", 15.75F);
          this._LblV.Location = new System.Drawing.Point(141, 80);
          this._LblV.Name = "_LblV";
          this._LblV.Size = new System.Drawing.Size(58, 29);
          this._LblV.TabIndex = 4;
          this._LblV.Text = "V:";
          // 
          // _LblVValue
          // 
          this._LblVValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this._LblVValue.Font = new System.Drawing.Font("Arial Narrow", 15.75F);
          this._LblVValue.Location = new System.Drawing.Point(205, 84);
          this._LblVValue.Name = "_LblVValue";
          this._LblVValue.Size = new System.Drawing.Size(119, 25);
          this._LblVValue.TabIndex = 3;
          this._LblVValue.Text = "0.000°";
          this._LblVValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
          // 
          // _LblHz
          // 
          this._LblHz.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this._LblHz.Font = new System.Drawing.Font("Arial Narrow", 15.75F);
          this._LblHz.Location = new System.Drawing.Point(141, 13);
          this._LblHz.Name = "_LblHz";
          this._LblHz.Size = new System.Drawing.Size(58, 25);
          this._LblHz.TabIndex = 2;
          this._LblHz.Text = "Hz:";
          // 
          // _LblHzValue
          // 
          this._LblHzValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this._LblHzValue.Font = new System.Drawing.Font("Arial Narrow", 15.75F);
          this._LblHzValue.Location = new System.Drawing.Point(205, 13);
          this._LblHzValue.Name = "_LblHzValue";
          this._LblHzValue.Size = new System.Drawing.Size(120, 25);
          this._LblHzValue.TabIndex = 1;
          this._LblHzValue.Text = "0.000°";
          this._LblHzValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
          // 
          // _PnlState
          // 
          this._PnlState.Location = new System.Drawing.Point(106, 13);
          this._PnlState.Name = "_PnlState";
          this._PnlState.Size = new System.Drawing.Size(30, 30);
          this._PnlState.TabIndex = 0;
          // 
          // _ImgListZoom
          // 
          this._ImgListZoom.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_ImgListZoom.ImageStream")));
          this._ImgListZoom.TransparentColor = System.Drawing.Color.Transparent;
          this._ImgListZoom.Images.SetKeyName(0, "1x.png");
          this._ImgListZoom.Images.SetKeyName(1, "2x.png");
          this._ImgListZoom.Images.SetKeyName(2, "4x.png");
          this._ImgListZoom.Images.SetKeyName(3, "8x.png");
          // 
          // _GrpModel
          // 
          this._GrpModel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this._GrpModel.Controls.Add(this._GrpModelProps);
          this._GrpModel.Controls.Add(this._CbxModelKind);
          this._GrpModel.Location = new System.Drawing.Point(351, 98);
          this._GrpModel.Name = "_GrpModel";
          this._GrpModel.Size = new System.Drawing.Size(170, 212);
          this._GrpModel.TabIndex = 5;
          this._GrpModel.TabStop = false;
          this._GrpModel.Text = "Model";
          // 
          // _GrpModelProps
          // 
          this._GrpModelProps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this._GrpModelProps.Controls.Add(this._ChkIgnoreUdpRequests);
          this._GrpModelProps.Controls.Add(this._TxtRadius);
          this._GrpModelProps.Controls.Add(this._LblRadius);
          this._GrpModelProps.Location = new System.Drawing.Point(6, 61);
          this._GrpModelProps.Name = "_GrpModelProps";
          this._GrpModelProps.Size = new System.Drawing.Size(158, 138);
          this._GrpModelProps.TabIndex = 1;
          this._GrpModelProps.TabStop = false;
          this._GrpModelProps.Text = "Properties";
          // 
          // _ChkIgnoreUdpRequests
          // 
          this._ChkIgnoreUdpRequests.AutoSize = true;
          this._ChkIgnoreUdpRequests.Location = new System.Drawing.Point(6, 108);
          this._ChkIgnoreUdpRequests.Name = "_ChkIgnoreUdpRequests";
          this._ChkIgnoreUdpRequests.Size = new System.Drawing.Size(154, 17);
          this._ChkIgnoreUdpRequests.TabIndex = 2;
          this._ChkIgnoreUdpRequests.Text = "Ignore Live-Image requests";
          this._ChkIgnoreUdpRequests.UseVisualStyleBackColor = true;
          this._ChkIgnoreUdpRequests.CheckedChanged += new System.EventHandler(this.OnChkIgnoreLiveImageRequestsChanged);
          // 
          // _TxtRadius
          // 
          this._TxtRadius.Location = new System.Drawing.Point(52, 16);
          this._TxtRadius.Name = "_TxtRadius";
          this._TxtRadius.Size = new System.Drawing.Size(78, 20);
          this._TxtRadius.TabIndex = 1;
          this._TxtRadius.Text = "10.0";
          this._TxtRadius.TextChanged += new System.EventHandler(this.OnTxtRadiusTextChanged);
          // 
          // _LblRadius
          // 
          this._LblRadius.AutoSize = true;
          this._LblRadius.Location = new System.Drawing.Point(6, 19);
          this._LblRadius.Name = "_LblRadius";
          this._LblRadius.Size = new System.Drawing.Size(40, 13);
          this._LblRadius.TabIndex = 0;
          this._LblRadius.Text = "Radius";
          // 
          // _CbxModelKind
          // 
          this._CbxModelKind.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this._CbxModelKind.FormattingEnabled = true;
          this._CbxModelKind.Items.AddRange(new object[] {
            "Sphere",
            "Room",
            "Room2",
            "Room3"});
          this._CbxModelKind.Location = new System.Drawing.Point(6, 29);
          this._CbxModelKind.Name = "_CbxModelKind";
          this._CbxModelKind.Size = new System.Drawing.Size(158, 21);
          this._CbxModelKind.TabIndex = 0;
          this._CbxModelKind.SelectedIndexChanged += new System.EventHandler(this.OnCbxModelKindSelectedIndexChanged);
          // 
          // CSimulatorMainForm
          // 
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
          this.ClientSize = new System.Drawing.Size(536, 634);
          this.Controls.Add(this._GrpModel);
          this.Controls.Add(this._GrpSensorData);
          this.Controls.Add(this._PnlSplit);
          this.Controls.Add(this._GrpServer);
          this.MinimumSize = new System.Drawing.Size(552, 672);
          this.Name = "CSimulatorMainForm";
          this.Text = "Sensor Simulator";
          this.Load += new System.EventHandler(this.OnFormLoad);
          this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
          this._GrpServer.ResumeLayout(false);
          this._GrpServer.PerformLayout();
          this._PnlSplit.Panel1.ResumeLayout(false);
          this._PnlSplit.Panel2.ResumeLayout(false);
          this._PnlSplit.ResumeLayout(false);
          this._GrpCommunication.ResumeLayout(false);
          this._GrpCommunication.PerformLayout();
          this._GrpStandardOut.ResumeLayout(false);
          this._GrpStandardOut.PerformLayout();
          this._GrpSensorData.ResumeLayout(false);
          this._PnlSensorData.ResumeLayout(false);
          this._PnlSensorData.PerformLayout();
          ((System.ComponentModel.ISupportInitialize)(this._ImgZoom)).EndInit();
          this._GrpModel.ResumeLayout(false);
          this._GrpModelProps.ResumeLayout(false);
          this._GrpModelProps.PerformLayout();
          this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox _GrpServer;
        private System.Windows.Forms.Button _BtnStop;
        private System.Windows.Forms.Button _BtnStart;
        private System.Windows.Forms.TextBox _TxtCommandPort;
        private System.Windows.Forms.Label _LblCommandPort;
        private System.Windows.Forms.TextBox _TxtCommunication;
        private System.Windows.Forms.SplitContainer _PnlSplit;
        private CyleNor.UserInterface.Controls.CCrossThreadTextBox _TxtStandardOut;
        private System.Windows.Forms.GroupBox _GrpCommunication;
        private System.Windows.Forms.GroupBox _GrpStandardOut;
        private System.Windows.Forms.CheckBox _ChkImageMessages;
        private System.Windows.Forms.GroupBox _GrpSensorData;
        private System.Windows.Forms.Panel _PnlSensorData;
        private System.Windows.Forms.Label _LblHzValue;
        private System.Windows.Forms.Panel _PnlState;
        private System.Windows.Forms.Label _LblV;
        private System.Windows.Forms.Label _LblVValue;
        private System.Windows.Forms.Label _LblHz;
        private System.Windows.Forms.Panel _PnlLaser;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel _PnlCamera;
        private System.Windows.Forms.Label _LblCamera;
        private System.Windows.Forms.Label _LblState;
        private System.Windows.Forms.ToolTip _ToolTip;
        private System.Windows.Forms.PictureBox _ImgZoom;
        private System.Windows.Forms.Label _LblZoom;
        private System.Windows.Forms.ImageList _ImgListZoom;
        private System.Windows.Forms.Panel _PnlBrightness;
        private System.Windows.Forms.Label _LblBrightness;
        private System.Windows.Forms.ProgressBar _HzProgressNeg;
        private System.Windows.Forms.ProgressBar _HzProgressPos;
        private System.Windows.Forms.ProgressBar _VProgressNeg;
        private System.Windows.Forms.ProgressBar _VProgressPos;
        private System.Windows.Forms.GroupBox _GrpModel;
        private System.Windows.Forms.ComboBox _CbxModelKind;
        private System.Windows.Forms.GroupBox _GrpModelProps;
        private System.Windows.Forms.Label _LblRadius;
        private System.Windows.Forms.TextBox _TxtRadius;
        private System.Windows.Forms.TextBox _TxtEventPort;
        private System.Windows.Forms.Label _LblEventPort;
        private System.Windows.Forms.CheckBox _ChkIgnoreUdpRequests;
    }
}
