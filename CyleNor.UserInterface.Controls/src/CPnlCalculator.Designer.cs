namespace CyleNor.UserInterface.Controls
{
    partial class CPnlCalculator
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._BtnBar = new CyleNor.UserInterface.Controls.CPnlPopupButtonBar();
            this._LblDescription = new System.Windows.Forms.Label();
            this.cCmd7 = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmd8 = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmd9 = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmd4 = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmd5 = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmd6 = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmd1 = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmd2 = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmd3 = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmd0 = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdSign = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdDecimal = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdInverse = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdSqrt = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdPercent = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdDivide = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdMultiply = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdSubtract = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdAdd = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdEqual = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdClearAll = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._TxtUserInput = new System.Windows.Forms.TextBox();
            this.cCmdMemPlus = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdMemMinus = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdMemRead = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.cCmdMemClear = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._MemState = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _BtnBar
            // 
            this._BtnBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._BtnBar.BackColor = System.Drawing.Color.Transparent;
            this._BtnBar.Location = new System.Drawing.Point(4, 278);
            this._BtnBar.Name = "_BtnBar";
            this._BtnBar.Size = new System.Drawing.Size(351, 48);
            this._BtnBar.TabIndex = 0;
            this._BtnBar.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            // 
            // _LblDescription
            // 
            this._LblDescription.AutoSize = true;
            this._LblDescription.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblDescription.Location = new System.Drawing.Point(71, 0);
            this._LblDescription.Name = "_LblDescription";
            this._LblDescription.Size = new System.Drawing.Size(0, 25);
            this._LblDescription.TabIndex = 2;
            // 
            // cCmd7
            // 
            this.cCmd7.AdditionalSymbol = null;
            this.cCmd7.BackColor = System.Drawing.Color.White;
            this.cCmd7.ButtonIndex = 0;
            this.cCmd7.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmd7.IconImage = null;
            this.cCmd7.Location = new System.Drawing.Point(71, 58);
            this.cCmd7.Margin = new System.Windows.Forms.Padding(1);
            this.cCmd7.Name = "cCmd7";
            this.cCmd7.RecessDepth = 0;
            this.cCmd7.Size = new System.Drawing.Size(52, 52);
            this.cCmd7.TabIndex = 4;
            this.cCmd7.Text = "7";
            this.cCmd7.UseVisualStyleBackColor = false;
            this.cCmd7.Click += new System.EventHandler(this.cCmd7_Click);
            this.cCmd7.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmd7.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmd8
            // 
            this.cCmd8.AdditionalSymbol = null;
            this.cCmd8.BackColor = System.Drawing.Color.White;
            this.cCmd8.ButtonIndex = 0;
            this.cCmd8.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmd8.IconImage = null;
            this.cCmd8.Location = new System.Drawing.Point(125, 58);
            this.cCmd8.Margin = new System.Windows.Forms.Padding(1);
            this.cCmd8.Name = "cCmd8";
            this.cCmd8.RecessDepth = 0;
            this.cCmd8.Size = new System.Drawing.Size(52, 52);
            this.cCmd8.TabIndex = 5;
            this.cCmd8.Text = "8";
            this.cCmd8.UseVisualStyleBackColor = false;
            this.cCmd8.Click += new System.EventHandler(this.cCmd8_Click);
            this.cCmd8.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmd8.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmd9
            // 
            this.cCmd9.AdditionalSymbol = null;
            this.cCmd9.BackColor = System.Drawing.Color.White;
            this.cCmd9.ButtonIndex = 0;
            this.cCmd9.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmd9.IconImage = null;
            this.cCmd9.Location = new System.Drawing.Point(179, 58);
            this.cCmd9.Margin = new System.Windows.Forms.Padding(1);
            this.cCmd9.Name = "cCmd9";
            this.cCmd9.RecessDepth = 0;
            this.cCmd9.Size = new System.Drawing.Size(52, 52);
            this.cCmd9.TabIndex = 6;
            this.cCmd9.Text = "9";
            this.cCmd9.UseVisualStyleBackColor = false;
            this.cCmd9.Click += new System.EventHandler(this.cCmd9_Click);
            this.cCmd9.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmd9.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmd4
            // 
            this.cCmd4.AdditionalSymbol = null;
            this.cCmd4.BackColor = System.Drawing.Color.White;
            this.cCmd4.ButtonIndex = 0;
            this.cCmd4.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmd4.IconImage = null;
            this.cCmd4.Location = new System.Drawing.Point(71, 112);
            this.cCmd4.Margin = new System.Windows.Forms.Padding(1);
            this.cCmd4.Name = "cCmd4";
            this.cCmd4.RecessDepth = 0;
            this.cCmd4.Size = new System.Drawing.Size(52, 52);
            this.cCmd4.TabIndex = 7;
            this.cCmd4.Text = "4";
            this.cCmd4.UseVisualStyleBackColor = false;
            this.cCmd4.Click += new System.EventHandler(this.cCmd4_Click);
            this.cCmd4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmd4.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmd5
            // 
            this.cCmd5.AdditionalSymbol = null;
            this.cCmd5.BackColor = System.Drawing.Color.White;
            this.cCmd5.ButtonIndex = 0;
            this.cCmd5.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmd5.IconImage = null;
            this.cCmd5.Location = new System.Drawing.Point(125, 112);
            this.cCmd5.Margin = new System.Windows.Forms.Padding(1);
            this.cCmd5.Name = "cCmd5";
            this.cCmd5.RecessDepth = 0;
            this.cCmd5.Size = new System.Drawing.Size(52, 52);
            this.cCmd5.TabIndex = 8;
            this.cCmd5.Text = "5";
            this.cCmd5.UseVisualStyleBackColor = false;
            this.cCmd5.Click += new System.EventHandler(this.cCmd5_Click);
            this.cCmd5.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmd5.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmd6
            // 
            this.cCmd6.AdditionalSymbol = null;
            this.cCmd6.BackColor = System.Drawing.Color.White;
            this.cCmd6.ButtonIndex = 0;
            this.cCmd6.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmd6.IconImage = null;
            this.cCmd6.Location = new System.Drawing.Point(179, 112);
            this.cCmd6.Margin = new System.Windows.Forms.Padding(1);
            this.cCmd6.Name = "cCmd6";
            this.cCmd6.RecessDepth = 0;
            this.cCmd6.Size = new System.Drawing.Size(52, 52);
            this.cCmd6.TabIndex = 9;
            this.cCmd6.Text = "6";
            this.cCmd6.UseVisualStyleBackColor = false;
            this.cCmd6.Click += new System.EventHandler(this.cCmd6_Click);
            this.cCmd6.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmd6.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmd1
            // 
            this.cCmd1.AdditionalSymbol = null;
            this.cCmd1.BackColor = System.Drawing.Color.White;
            this.cCmd1.ButtonIndex = 0;
            this.cCmd1.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmd1.IconImage = null;
            this.cCmd1.Location = new System.Drawing.Point(71, 166);
            this.cCmd1.Margin = new System.Windows.Forms.Padding(1);
            this.cCmd1.Name = "cCmd1";
            this.cCmd1.RecessDepth = 0;
            this.cCmd1.Size = new System.Drawing.Size(52, 52);
            this.cCmd1.TabIndex = 10;
            this.cCmd1.Text = "1";
            this.cCmd1.UseVisualStyleBackColor = false;
            this.cCmd1.Click += new System.EventHandler(this.cCmd1_Click);
            this.cCmd1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmd1.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmd2
            // 
            this.cCmd2.AdditionalSymbol = null;
            this.cCmd2.BackColor = System.Drawing.Color.White;
            this.cCmd2.ButtonIndex = 0;
            this.cCmd2.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmd2.IconImage = null;
            this.cCmd2.Location = new System.Drawing.Point(125, 166);
            this.cCmd2.Margin = new System.Windows.Forms.Padding(1);
            this.cCmd2.Name = "cCmd2";
            this.cCmd2.RecessDepth = 0;
            this.cCmd2.Size = new System.Drawing.Size(52, 52);
            this.cCmd2.TabIndex = 11;
            this.cCmd2.Text = "2";
            this.cCmd2.UseVisualStyleBackColor = false;
            this.cCmd2.Click += new System.EventHandler(this.cCmd2_Click);
            this.cCmd2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmd2.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmd3
            // 
            this.cCmd3.AdditionalSymbol = null;
            this.cCmd3.BackColor = System.Drawing.Color.White;
            this.cCmd3.ButtonIndex = 0;
            this.cCmd3.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmd3.IconImage = null;
            this.cCmd3.Location = new System.Drawing.Point(179, 166);
            this.cCmd3.Margin = new System.Windows.Forms.Padding(1);
            this.cCmd3.Name = "cCmd3";
            this.cCmd3.RecessDepth = 0;
            this.cCmd3.Size = new System.Drawing.Size(52, 52);
            this.cCmd3.TabIndex = 12;
            this.cCmd3.Text = "3";
            this.cCmd3.UseVisualStyleBackColor = false;
            this.cCmd3.Click += new System.EventHandler(this.cCmd3_Click);
            this.cCmd3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmd3.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmd0
            // 
            this.cCmd0.AdditionalSymbol = null;
            this.cCmd0.BackColor = System.Drawing.Color.White;
            this.cCmd0.ButtonIndex = 0;
            this.cCmd0.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmd0.IconImage = null;
            this.cCmd0.Location = new System.Drawing.Point(125, 220);
            this.cCmd0.Margin = new System.Windows.Forms.Padding(1);
            this.cCmd0.Name = "cCmd0";
            this.cCmd0.RecessDepth = 0;
            this.cCmd0.Size = new System.Drawing.Size(52, 52);
            this.cCmd0.TabIndex = 13;
            this.cCmd0.Text = "0";
            this.cCmd0.UseVisualStyleBackColor = false;
            this.cCmd0.Click += new System.EventHandler(this.cCmd0_Click);
            this.cCmd0.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmd0.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdSign
            // 
            this.cCmdSign.AdditionalSymbol = null;
            this.cCmdSign.BackColor = System.Drawing.Color.White;
            this.cCmdSign.ButtonIndex = 0;
            this.cCmdSign.Font = new System.Drawing.Font("Arial Narrow", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdSign.IconImage = null;
            this.cCmdSign.Location = new System.Drawing.Point(71, 220);
            this.cCmdSign.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdSign.Name = "cCmdSign";
            this.cCmdSign.RecessDepth = 0;
            this.cCmdSign.Size = new System.Drawing.Size(52, 52);
            this.cCmdSign.TabIndex = 14;
            this.cCmdSign.Text = "±";
            this.cCmdSign.UseVisualStyleBackColor = false;
            this.cCmdSign.Click += new System.EventHandler(this.cCmdSign_ButtonClick);
            this.cCmdSign.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdSign.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdDecimal
            // 
            this.cCmdDecimal.AdditionalSymbol = null;
            this.cCmdDecimal.BackColor = System.Drawing.Color.White;
            this.cCmdDecimal.ButtonIndex = 0;
            this.cCmdDecimal.Font = new System.Drawing.Font("Arial Narrow", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdDecimal.IconImage = null;
            this.cCmdDecimal.Location = new System.Drawing.Point(179, 220);
            this.cCmdDecimal.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdDecimal.Name = "cCmdDecimal";
            this.cCmdDecimal.RecessDepth = 0;
            this.cCmdDecimal.Size = new System.Drawing.Size(52, 52);
            this.cCmdDecimal.TabIndex = 15;
            this.cCmdDecimal.Text = ".";
            this.cCmdDecimal.UseVisualStyleBackColor = false;
            this.cCmdDecimal.Click += new System.EventHandler(this.cCmdDecimal_ButtonClick);
            this.cCmdDecimal.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdDecimal.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdInverse
            // 
            this.cCmdInverse.AdditionalSymbol = null;
            this.cCmdInverse.BackColor = System.Drawing.Color.White;
            this.cCmdInverse.ButtonIndex = 0;
            this.cCmdInverse.Font = new System.Drawing.Font("Arial Narrow", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdInverse.IconImage = null;
            this.cCmdInverse.Location = new System.Drawing.Point(299, 58);
            this.cCmdInverse.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdInverse.Name = "cCmdInverse";
            this.cCmdInverse.RecessDepth = 0;
            this.cCmdInverse.Size = new System.Drawing.Size(52, 52);
            this.cCmdInverse.TabIndex = 16;
            this.cCmdInverse.Text = "1/X";
            this.cCmdInverse.UseVisualStyleBackColor = false;
            this.cCmdInverse.Click += new System.EventHandler(this.cCmdInverse_ButtonClick);
            this.cCmdInverse.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdInverse.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdSqrt
            // 
            this.cCmdSqrt.AdditionalSymbol = null;
            this.cCmdSqrt.BackColor = System.Drawing.Color.White;
            this.cCmdSqrt.ButtonIndex = 0;
            this.cCmdSqrt.Font = new System.Drawing.Font("Arial Narrow", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdSqrt.IconImage = null;
            this.cCmdSqrt.Location = new System.Drawing.Point(299, 112);
            this.cCmdSqrt.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdSqrt.Name = "cCmdSqrt";
            this.cCmdSqrt.RecessDepth = 0;
            this.cCmdSqrt.Size = new System.Drawing.Size(52, 52);
            this.cCmdSqrt.TabIndex = 17;
            this.cCmdSqrt.Text = "√";
            this.cCmdSqrt.UseVisualStyleBackColor = false;
            this.cCmdSqrt.Click += new System.EventHandler(this.cCmdSqrt_ButtonClick);
            this.cCmdSqrt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdSqrt.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdPercent
            // 
            this.cCmdPercent.AdditionalSymbol = null;
            this.cCmdPercent.BackColor = System.Drawing.Color.White;
            this.cCmdPercent.ButtonIndex = 0;
            this.cCmdPercent.Font = new System.Drawing.Font("Arial Narrow", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdPercent.IconImage = null;
            this.cCmdPercent.Location = new System.Drawing.Point(299, 166);
            this.cCmdPercent.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdPercent.Name = "cCmdPercent";
            this.cCmdPercent.RecessDepth = 0;
            this.cCmdPercent.Size = new System.Drawing.Size(52, 52);
            this.cCmdPercent.TabIndex = 18;
            this.cCmdPercent.Text = "%";
            this.cCmdPercent.UseVisualStyleBackColor = false;
            this.cCmdPercent.Click += new System.EventHandler(this.cCmdPercent_Click);
            this.cCmdPercent.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdPercent.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdDivide
            // 
            this.cCmdDivide.AdditionalSymbol = null;
            this.cCmdDivide.BackColor = System.Drawing.Color.White;
            this.cCmdDivide.ButtonIndex = 0;
            this.cCmdDivide.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdDivide.IconImage = null;
            this.cCmdDivide.Location = new System.Drawing.Point(245, 58);
            this.cCmdDivide.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdDivide.Name = "cCmdDivide";
            this.cCmdDivide.RecessDepth = 0;
            this.cCmdDivide.Size = new System.Drawing.Size(52, 52);
            this.cCmdDivide.TabIndex = 19;
            this.cCmdDivide.Text = "/";
            this.cCmdDivide.UseVisualStyleBackColor = false;
            this.cCmdDivide.Click += new System.EventHandler(this.cCmdDivide_Click);
            this.cCmdDivide.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdDivide.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdMultiply
            // 
            this.cCmdMultiply.AdditionalSymbol = null;
            this.cCmdMultiply.BackColor = System.Drawing.Color.White;
            this.cCmdMultiply.ButtonIndex = 0;
            this.cCmdMultiply.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdMultiply.IconImage = null;
            this.cCmdMultiply.Location = new System.Drawing.Point(245, 112);
            this.cCmdMultiply.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdMultiply.Name = "cCmdMultiply";
            this.cCmdMultiply.RecessDepth = 0;
            this.cCmdMultiply.Size = new System.Drawing.Size(52, 52);
            this.cCmdMultiply.TabIndex = 20;
            this.cCmdMultiply.Text = "*";
            this.cCmdMultiply.UseVisualStyleBackColor = false;
            this.cCmdMultiply.Click += new System.EventHandler(this.cCmdMultiply_Click);
            this.cCmdMultiply.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdMultiply.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdSubtract
            // 
            this.cCmdSubtract.AdditionalSymbol = null;
            this.cCmdSubtract.BackColor = System.Drawing.Color.White;
            this.cCmdSubtract.ButtonIndex = 0;
            this.cCmdSubtract.Font = new System.Drawing.Font("Arial Narrow", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdSubtract.IconImage = null;
            this.cCmdSubtract.Location = new System.Drawing.Point(245, 166);
            this.cCmdSubtract.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdSubtract.Name = "cCmdSubtract";
            this.cCmdSubtract.RecessDepth = 0;
            this.cCmdSubtract.Size = new System.Drawing.Size(52, 52);
            this.cCmdSubtract.TabIndex = 21;
            this.cCmdSubtract.Text = "−";
            this.cCmdSubtract.UseVisualStyleBackColor = false;
            this.cCmdSubtract.Click += new System.EventHandler(this.cCmdSubtract_Click);
            this.cCmdSubtract.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdSubtract.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdAdd
            // 
            this.cCmdAdd.AdditionalSymbol = null;
            this.cCmdAdd.BackColor = System.Drawing.Color.White;
            this.cCmdAdd.ButtonIndex = 0;
            this.cCmdAdd.Font = new System.Drawing.Font("Arial Narrow", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdAdd.IconImage = null;
            this.cCmdAdd.Location = new System.Drawing.Point(245, 220);
            this.cCmdAdd.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdAdd.Name = "cCmdAdd";
            this.cCmdAdd.RecessDepth = 0;
            this.cCmdAdd.Size = new System.Drawing.Size(52, 52);
            this.cCmdAdd.TabIndex = 22;
            this.cCmdAdd.Text = "+";
            this.cCmdAdd.UseVisualStyleBackColor = false;
            this.cCmdAdd.Click += new System.EventHandler(this.cCmdAdd_Click);
            this.cCmdAdd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdAdd.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdEqual
            // 
            this.cCmdEqual.AdditionalSymbol = null;
            this.cCmdEqual.BackColor = System.Drawing.Color.White;
            this.cCmdEqual.ButtonIndex = 0;
            this.cCmdEqual.Font = new System.Drawing.Font("Arial Narrow", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdEqual.IconImage = null;
            this.cCmdEqual.Location = new System.Drawing.Point(299, 220);
            this.cCmdEqual.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdEqual.Name = "cCmdEqual";
            this.cCmdEqual.RecessDepth = 0;
            this.cCmdEqual.Size = new System.Drawing.Size(52, 52);
            this.cCmdEqual.TabIndex = 23;
            this.cCmdEqual.Text = "=";
            this.cCmdEqual.UseVisualStyleBackColor = false;
            this.cCmdEqual.Click += new System.EventHandler(this.cCmdEqual_Click);
            this.cCmdEqual.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdEqual.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdClearAll
            // 
            this.cCmdClearAll.AdditionalSymbol = null;
            this.cCmdClearAll.BackColor = System.Drawing.Color.White;
            this.cCmdClearAll.ButtonIndex = 0;
            this.cCmdClearAll.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdClearAll.IconImage = null;
            this.cCmdClearAll.Location = new System.Drawing.Point(299, 0);
            this.cCmdClearAll.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdClearAll.Name = "cCmdClearAll";
            this.cCmdClearAll.RecessDepth = 0;
            this.cCmdClearAll.Size = new System.Drawing.Size(52, 52);
            this.cCmdClearAll.TabIndex = 24;
            this.cCmdClearAll.Text = "C";
            this.cCmdClearAll.UseVisualStyleBackColor = false;
            this.cCmdClearAll.Click += new System.EventHandler(this.cCmdClearAll_ButtonClick);
            this.cCmdClearAll.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdClearAll.Enter += new System.EventHandler(this.OnEnter);
            // 
            // _TxtUserInput
            // 
            this._TxtUserInput.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._TxtUserInput.Location = new System.Drawing.Point(72, 7);
            this._TxtUserInput.Name = "_TxtUserInput";
            this._TxtUserInput.ReadOnly = true;
            this._TxtUserInput.Size = new System.Drawing.Size(225, 40);
            this._TxtUserInput.TabIndex = 0;
            this._TxtUserInput.TabStop = false;
            this._TxtUserInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._TxtUserInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this._TxtUserInput.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdMemPlus
            // 
            this.cCmdMemPlus.AdditionalSymbol = null;
            this.cCmdMemPlus.BackColor = System.Drawing.Color.White;
            this.cCmdMemPlus.ButtonIndex = 0;
            this.cCmdMemPlus.IconImage = null;
            this.cCmdMemPlus.Location = new System.Drawing.Point(4, 220);
            this.cCmdMemPlus.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdMemPlus.Name = "cCmdMemPlus";
            this.cCmdMemPlus.RecessDepth = 0;
            this.cCmdMemPlus.Size = new System.Drawing.Size(52, 52);
            this.cCmdMemPlus.TabIndex = 28;
            this.cCmdMemPlus.Text = "M+";
            this.cCmdMemPlus.UseVisualStyleBackColor = false;
            this.cCmdMemPlus.Click += new System.EventHandler(this.cCmdMemPlus_Click);
            this.cCmdMemPlus.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdMemPlus.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdMemMinus
            // 
            this.cCmdMemMinus.AdditionalSymbol = null;
            this.cCmdMemMinus.BackColor = System.Drawing.Color.White;
            this.cCmdMemMinus.ButtonIndex = 0;
            this.cCmdMemMinus.Font = new System.Drawing.Font("Arial Narrow", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdMemMinus.IconImage = null;
            this.cCmdMemMinus.Location = new System.Drawing.Point(4, 166);
            this.cCmdMemMinus.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdMemMinus.Name = "cCmdMemMinus";
            this.cCmdMemMinus.RecessDepth = 0;
            this.cCmdMemMinus.Size = new System.Drawing.Size(52, 52);
            this.cCmdMemMinus.TabIndex = 27;
            this.cCmdMemMinus.Text = "M−";
            this.cCmdMemMinus.UseVisualStyleBackColor = false;
            this.cCmdMemMinus.Click += new System.EventHandler(this.cCmdMemMinus_Click);
            this.cCmdMemMinus.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdMemMinus.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdMemRead
            // 
            this.cCmdMemRead.AdditionalSymbol = null;
            this.cCmdMemRead.BackColor = System.Drawing.Color.White;
            this.cCmdMemRead.ButtonIndex = 0;
            this.cCmdMemRead.Font = new System.Drawing.Font("Arial Narrow", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdMemRead.IconImage = null;
            this.cCmdMemRead.Location = new System.Drawing.Point(3, 112);
            this.cCmdMemRead.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdMemRead.Name = "cCmdMemRead";
            this.cCmdMemRead.RecessDepth = 0;
            this.cCmdMemRead.Size = new System.Drawing.Size(52, 52);
            this.cCmdMemRead.TabIndex = 26;
            this.cCmdMemRead.Text = "MR";
            this.cCmdMemRead.UseVisualStyleBackColor = false;
            this.cCmdMemRead.Click += new System.EventHandler(this.cCmdMemRead_Click);
            this.cCmdMemRead.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdMemRead.Enter += new System.EventHandler(this.OnEnter);
            // 
            // cCmdMemClear
            // 
            this.cCmdMemClear.AdditionalSymbol = null;
            this.cCmdMemClear.BackColor = System.Drawing.Color.White;
            this.cCmdMemClear.ButtonIndex = 0;
            this.cCmdMemClear.Font = new System.Drawing.Font("Arial Narrow", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cCmdMemClear.IconImage = null;
            this.cCmdMemClear.Location = new System.Drawing.Point(3, 58);
            this.cCmdMemClear.Margin = new System.Windows.Forms.Padding(1);
            this.cCmdMemClear.Name = "cCmdMemClear";
            this.cCmdMemClear.RecessDepth = 0;
            this.cCmdMemClear.Size = new System.Drawing.Size(52, 52);
            this.cCmdMemClear.TabIndex = 25;
            this.cCmdMemClear.Text = "MC";
            this.cCmdMemClear.UseVisualStyleBackColor = false;
            this.cCmdMemClear.Click += new System.EventHandler(this.cCmdMemClear_Click);
            this.cCmdMemClear.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.cCmdMemClear.Enter += new System.EventHandler(this.OnEnter);
            // 
            // _MemState
            // 
            this._MemState.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._MemState.Location = new System.Drawing.Point(4, 7);
            this._MemState.Name = "_MemState";
            this._MemState.ReadOnly = true;
            this._MemState.Size = new System.Drawing.Size(51, 40);
            this._MemState.TabIndex = 29;
            this._MemState.TabStop = false;
            this._MemState.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this._MemState.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this._MemState.Enter += new System.EventHandler(this.OnEnter);
            // 
            // CPnlCalculator
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this._MemState);
            this.Controls.Add(this.cCmdMemPlus);
            this.Controls.Add(this.cCmdMemMinus);
            this.Controls.Add(this.cCmdMemRead);
            this.Controls.Add(this.cCmdMemClear);
            this.Controls.Add(this._TxtUserInput);
            this.Controls.Add(this.cCmdClearAll);
            this.Controls.Add(this.cCmdEqual);
            this.Controls.Add(this.cCmdAdd);
            this.Controls.Add(this.cCmdSubtract);
            this.Controls.Add(this.cCmdMultiply);
            this.Controls.Add(this.cCmdDivide);
            this.Controls.Add(this.cCmdPercent);
            this.Controls.Add(this.cCmdSqrt);
            this.Controls.Add(this.cCmdInverse);
            this.Controls.Add(this.cCmdDecimal);
            this.Controls.Add(this.cCmdSign);
            this.Controls.Add(this.cCmd0);
            this.Controls.Add(this.cCmd3);
            this.Controls.Add(this.cCmd2);
            this.Controls.Add(this.cCmd1);
            this.Controls.Add(this.cCmd6);
            this.Controls.Add(this.cCmd5);
            this.Controls.Add(this.cCmd4);
            this.Controls.Add(this.cCmd9);
            this.Controls.Add(this.cCmd8);
            this.Controls.Add(this.cCmd7);
            this.Controls.Add(this._LblDescription);
            this.Controls.Add(this._BtnBar);
            this.Name = "CPnlCalculator";
            this.Size = new System.Drawing.Size(357, 336);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CPnlPopupButtonBar _BtnBar;
        private System.Windows.Forms.Label _LblDescription;
        private CRoundedButton cCmd7;
        private CRoundedButton cCmd8;
        private CRoundedButton cCmd9;
        private CRoundedButton cCmd4;
        private CRoundedButton cCmd5;
        private CRoundedButton cCmd6;
        private CRoundedButton cCmd1;
        private CRoundedButton cCmd2;
        private CRoundedButton cCmd3;
        private CRoundedButton cCmd0;
        private CRoundedButton cCmdSign;
        private CRoundedButton cCmdDecimal;
        private CRoundedButton cCmdInverse;
        private CRoundedButton cCmdSqrt;
        private CRoundedButton cCmdPercent;
        private CRoundedButton cCmdDivide;
        private CRoundedButton cCmdMultiply;
        private CRoundedButton cCmdSubtract;
        private CRoundedButton cCmdAdd;
        private CRoundedButton cCmdEqual;
        private CRoundedButton cCmdClearAll;
        private System.Windows.Forms.TextBox _TxtUserInput;
        private CRoundedButton cCmdMemPlus;
        private CRoundedButton cCmdMemMinus;
        private CRoundedButton cCmdMemRead;
        private CRoundedButton cCmdMemClear;
        private System.Windows.Forms.TextBox _MemState;
    }
}
