/*
 * Centres a 24×24 picture box on a bordered face whose background follows ButtonColor. Pressing
 * the face darkens it, and releasing restores ButtonColor. A click on the icon is passed on as the
 * button's own Click. The icon image is loaded only when the configuration instance exists;
 * otherwise the face shows no icon.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.Controls
{
	public class CBtnExit : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The mouse handlers read this field, not BackColor, so set ButtonColor rather than
		/// BackColor, or the next release brings back the old colour.
		/// </summary>
		private System.Drawing.Color _ButtonColor;
		private System.Windows.Forms.PictureBox _Icon;

		public System.Drawing.Color ButtonColor
		{
			get{return _ButtonColor;}
			set
			{
				_ButtonColor = value;
				this.BackColor = _ButtonColor;
			}
		}

		#region Konstruktor etc.
		public CBtnExit()
		{
			// Diese Code wird von der Form-Designer über Aufrufe der Methode InitializeComponent() benötigt.

			InitializeComponent();

			if(null != CyleNor.Core.Configuration.CConfiguration.Instance)
				_Icon.Image = CyleNor.Core.Imaging.CImageLoader.Load("./images/app/exit.png");
		}
		#endregion

		#region Mausereignisse
		private void OnResize(object sender, System.EventArgs e)
		{
			// At 88×30: Top = (30-24)/2 = 3, Left = (88-24)/2 = 32. Resize is attached after Size
			// is set, so the initial 33,4 stays until the first resize.
			_Icon.Top = (this.Height - _Icon.Height) / 2;
			_Icon.Left = (this.Width - _Icon.Width) / 2;
		}
		#endregion

		#region Events
		private void _Icon_Click(object sender, System.EventArgs e)
		{
			// Forwards the icon's arguments so Click subscribers on the button also fire when the
			// central icon is clicked.
			this.OnClick(e);
		}
		#endregion

		#region Maus-Ereignisse
		private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Color c = ControlPaint.Dark(_ButtonColor);
			this.BackColor = c;
		}

		private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.BackColor = _ButtonColor;
		}
		#endregion

		#region Vom Komponenten-Designer generierter Code
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Bereinigen aller verwendeten Ressourcen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			((System.ComponentModel.ISupportInitialize)(this._Icon)).BeginInit();
			this.SuspendLayout();
			// 
			// _Icon
			// 
			this._Icon.Location = new System.Drawing.Point(33, 4);
			this._Icon.Margin = new System.Windows.Forms.Padding(0);
			this._Icon.Name = "_Icon";
			this._Icon.Size = new System.Drawing.Size(24, 24);
			this._Icon.TabIndex = 0;
			this._Icon.TabStop = false;
			this._Icon.Click += new System.EventHandler(this._Icon_Click);
			// 
			// CBtnExit
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this._Icon);
			this.Name = "CBtnExit";
			this.Size = new System.Drawing.Size(88, 30);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.Resize += new System.EventHandler(this.OnResize);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			((System.ComponentModel.ISupportInitialize)(this._Icon)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
