/*
 * Lays out a fixed 726 by 309 pixel touch keyboard. InitializeComponent builds a read-only,
 * right-aligned text line across the top and 51 rounded buttons in rows at y 39, 92, 145, 198 and
 * 251. Keys are 52 pixels square on a 53-pixel pitch, leaving a one-pixel gap. Row starts step
 * right (x 6, 32, 59, 85), and wide keys end at x 720 to square the right edge. Two-symbol keys
 * show the shifted symbol above the base one through "\r\n", and letters use a larger font.
 * AutoScaleMode None keeps these pixel positions unscaled.
 */
#region


#endregion

namespace CyleNor.UserInterface.Controls
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using log4net;

    using CyleNor.Application.Common;
    using CyleNor.Application.MainController;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Configuration;
    using CyleNor.Core.ExceptionManagement;
    using CyleNor.Core.GeoMath;
    using CyleNor.Core.Localization;
    using CyleNor.Core.Messaging;
    using CyleNor.Core.Platform;
    using CyleNor.GeoModel.Common;
    using CyleNor.GeoModel.Persistence;
    using CyleNor.ImportExport.Common;
    using CyleNor.ImportExport.Interface;
    using CyleNor.UserInterface.Common;
    using CyleNor.UserInterface.Controls;


    // ------------------------------------------------------------------------
    /// <summary>
    /// Panel holding the layout of an on-screen text keyboard
    /// </summary>
    public class CPnlDataTextKeyboardLayout : UserControl
    {
        /// <summary>
        /// Container released by Dispose; it stays null until something assigns it, which the check
        /// in Dispose allows for.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Sits at the same point (3, 0) as textBox1 but is added last to Controls, so it lies
        /// beneath the text box in z-order; its auto-size width is zero while it has no text.
        /// </summary>
        private Label _LblDescription;
        /// <summary>
        /// The "! 1" key at (6, 39) has TabIndex 30, the lowest of any key, so tabbing starts here.
        /// Each key sets ButtonIndex 0 and AdditionalSymbol null, so InitializeComponent tells keys
        /// apart only by field, Name, Text, font and placement.
        /// </summary>
        private CRoundedButton cRoundedButton1;
        /// <summary>
        /// Spans 720 pixels to match the key area from x 6 to 720; read-only and out of the tab
        /// order, so only code changes its text.
        /// </summary>
        private TextBox textBox1;
        /// <summary>
        /// Fields 2 to 10 are the digit keys 2 to 0, placed at x = 59 + 53 × (n − 2). So the 0 key
        /// (field 10) lands at 59 + 8 × 53 = 483, and their TabIndex runs 32 to 40 in the same
        /// order.
        /// </summary>
        private CRoundedButton cRoundedButton2;
        private CRoundedButton cRoundedButton3;
        private CRoundedButton cRoundedButton4;
        private CRoundedButton cRoundedButton5;
        private CRoundedButton cRoundedButton6;
        private CRoundedButton cRoundedButton7;
        private CRoundedButton cRoundedButton8;
        private CRoundedButton cRoundedButton9;
        private CRoundedButton cRoundedButton10;
        private CRoundedButton cRoundedButton11;
        /// <summary>
        /// Backspace at x 642 follows the "+ =" key at 589, which is cRoundedButton52. Its TabIndex
        /// 42 therefore comes straight after the "_ -" key's 41.
        /// </summary>
        private CRoundedButton cRoundedButton12;
        /// <summary>
        /// The "{ [" key sits at x 562 on the y 92 row, after P at 509. With "} ]" at 615 as the
        /// last key, this row ends at 667, the only key row that stops short of 720.
        /// </summary>
        private CRoundedButton cRoundedButton14;
        /// <summary>
        /// Fields 15 to 24 hold P back to Q, right to left. Q (field 24) sits at x 32 with TabIndex
        /// 43, and P (field 15) sits at 32 + 9 × 53 = 509 with TabIndex 52, so tab order runs
        /// against the field numbers.
        /// </summary>
        private CRoundedButton cRoundedButton15;
        private CRoundedButton cRoundedButton16;
        private CRoundedButton cRoundedButton17;
        private CRoundedButton cRoundedButton18;
        private CRoundedButton cRoundedButton19;
        private CRoundedButton cRoundedButton20;
        private CRoundedButton cRoundedButton21;
        private CRoundedButton cRoundedButton22;
        private CRoundedButton cRoundedButton23;
        private CRoundedButton cRoundedButton24;
        private CRoundedButton cRoundedButton25;
        /// <summary>
        /// Enter sits at x 642 on the y 145 row. Before it come Caps Lock (field 36, at x 6), A at
        /// 59 through L at 483, and ": ;" at 536, with TabIndex 55 to 66 from left to right. The
        /// quote key at 589 is field 50.
        /// </summary>
        private CRoundedButton cRoundedButton26;
        private CRoundedButton cRoundedButton27;
        private CRoundedButton cRoundedButton28;
        private CRoundedButton cRoundedButton29;
        private CRoundedButton cRoundedButton30;
        private CRoundedButton cRoundedButton31;
        private CRoundedButton cRoundedButton32;
        private CRoundedButton cRoundedButton33;
        private CRoundedButton cRoundedButton34;
        private CRoundedButton cRoundedButton35;
        private CRoundedButton cRoundedButton36;
        /// <summary>
        /// Right Shift, 105 wide from x 615, so it ends at x 720 like Enter and Backspace, which
        /// are both 78 wide from x 642.
        /// </summary>
        private CRoundedButton cRoundedButton38;
        /// <summary>
        /// Fields 39 to 47 run right to left on the y 198 row, from "&gt; ." at 509 (TabIndex 76)
        /// down to Z at 85 (TabIndex 68). Left Shift, field 48, is 78 wide from x 6, so it ends at
        /// 84, one pixel before Z.
        /// </summary>
        private CRoundedButton cRoundedButton39;
        private CRoundedButton cRoundedButton40;
        private CRoundedButton cRoundedButton41;
        private CRoundedButton cRoundedButton42;
        private CRoundedButton cRoundedButton43;
        private CRoundedButton cRoundedButton44;
        private CRoundedButton cRoundedButton45;
        private CRoundedButton cRoundedButton46;
        private CRoundedButton cRoundedButton47;
        private CRoundedButton cRoundedButton48;
        /// <summary>
        /// Space bar, 370 wide from x 165, alone on the bottom row at y 251.
        /// </summary>
        private CRoundedButton cRoundedButton37;
        /// <summary>
        /// Fields 49 to 52 are punctuation keys near the right end of the four key rows. Their
        /// TabIndex runs from 79 on the top row (field 52) to 82 on the y 198 row (field 49), so
        /// tabbing reaches them last, after Space at 78.
        /// </summary>
        private CRoundedButton cRoundedButton49;
        private CRoundedButton cRoundedButton50;
        private CRoundedButton cRoundedButton51;
        private CRoundedButton cRoundedButton52;

        // ------------------------------------------------------------------------
        public CPnlDataTextKeyboardLayout()
        {
        }

        #region ----  Methodss  ----

        // ------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // When disposing is false the call comes from finalization, so other managed objects
            // are left alone.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Always runs, so the base control still disposes its child buttons, text box and
            // label when components is null.
            base.Dispose(disposing);
        }

        // ------------------------------------------------------------------------
        private void InitializeComponent()
        {
            this._LblDescription = new Label();
            this.textBox1 = new TextBox();
            this.cRoundedButton49 = new CRoundedButton();
            this.cRoundedButton50 = new CRoundedButton();
            this.cRoundedButton51 = new CRoundedButton();
            this.cRoundedButton52 = new CRoundedButton();
            this.cRoundedButton37 = new CRoundedButton();
            this.cRoundedButton38 = new CRoundedButton();
            this.cRoundedButton39 = new CRoundedButton();
            this.cRoundedButton40 = new CRoundedButton();
            this.cRoundedButton41 = new CRoundedButton();
            this.cRoundedButton42 = new CRoundedButton();
            this.cRoundedButton43 = new CRoundedButton();
            this.cRoundedButton44 = new CRoundedButton();
            this.cRoundedButton45 = new CRoundedButton();
            this.cRoundedButton46 = new CRoundedButton();
            this.cRoundedButton47 = new CRoundedButton();
            this.cRoundedButton48 = new CRoundedButton();
            this.cRoundedButton25 = new CRoundedButton();
            this.cRoundedButton26 = new CRoundedButton();
            this.cRoundedButton27 = new CRoundedButton();
            this.cRoundedButton28 = new CRoundedButton();
            this.cRoundedButton29 = new CRoundedButton();
            this.cRoundedButton30 = new CRoundedButton();
            this.cRoundedButton31 = new CRoundedButton();
            this.cRoundedButton32 = new CRoundedButton();
            this.cRoundedButton33 = new CRoundedButton();
            this.cRoundedButton34 = new CRoundedButton();
            this.cRoundedButton35 = new CRoundedButton();
            this.cRoundedButton36 = new CRoundedButton();
            this.cRoundedButton14 = new CRoundedButton();
            this.cRoundedButton15 = new CRoundedButton();
            this.cRoundedButton16 = new CRoundedButton();
            this.cRoundedButton17 = new CRoundedButton();
            this.cRoundedButton18 = new CRoundedButton();
            this.cRoundedButton19 = new CRoundedButton();
            this.cRoundedButton20 = new CRoundedButton();
            this.cRoundedButton21 = new CRoundedButton();
            this.cRoundedButton22 = new CRoundedButton();
            this.cRoundedButton23 = new CRoundedButton();
            this.cRoundedButton24 = new CRoundedButton();
            this.cRoundedButton12 = new CRoundedButton();
            this.cRoundedButton11 = new CRoundedButton();
            this.cRoundedButton10 = new CRoundedButton();
            this.cRoundedButton9 = new CRoundedButton();
            this.cRoundedButton8 = new CRoundedButton();
            this.cRoundedButton7 = new CRoundedButton();
            this.cRoundedButton6 = new CRoundedButton();
            this.cRoundedButton5 = new CRoundedButton();
            this.cRoundedButton4 = new CRoundedButton();
            this.cRoundedButton3 = new CRoundedButton();
            this.cRoundedButton2 = new CRoundedButton();
            this.cRoundedButton1 = new CRoundedButton();
            this.SuspendLayout();
            // 
            // _LblDescription
            // 
            this._LblDescription.AutoSize = true;
            this._LblDescription.Font = new Font("Arial Narrow", 15.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this._LblDescription.Location = new Point(3, 0);
            this._LblDescription.Name = "_LblDescription";
            this._LblDescription.Size = new Size(0, 25);
            this._LblDescription.TabIndex = 2;
            // 
            // textBox1
            // 
            this.textBox1.Font = new Font("Arial Narrow", 15.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.textBox1.Location = new Point(3, 0);
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new Size(720, 33);
            this.textBox1.TabIndex = 31;
            this.textBox1.TabStop = false;
            this.textBox1.TextAlign = HorizontalAlignment.Right;
            // 
            // cRoundedButton49
            // 
            this.cRoundedButton49.AdditionalSymbol = null;
            this.cRoundedButton49.BackColor = Color.Gainsboro;
            this.cRoundedButton49.ButtonIndex = 0;
            this.cRoundedButton49.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton49.IconImage = null;
            this.cRoundedButton49.Location = new Point(562, 198);
            this.cRoundedButton49.Name = "cRoundedButton49";
            this.cRoundedButton49.RecessDepth = 0;
            this.cRoundedButton49.Size = new Size(52, 52);
            this.cRoundedButton49.TabIndex = 82;
            this.cRoundedButton49.Text = "?\r\n/";
            this.cRoundedButton49.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton50
            // 
            this.cRoundedButton50.AdditionalSymbol = null;
            this.cRoundedButton50.BackColor = Color.Gainsboro;
            this.cRoundedButton50.ButtonIndex = 0;
            this.cRoundedButton50.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton50.IconImage = null;
            this.cRoundedButton50.Location = new Point(589, 145);
            this.cRoundedButton50.Name = "cRoundedButton50";
            this.cRoundedButton50.RecessDepth = 0;
            this.cRoundedButton50.Size = new Size(52, 52);
            this.cRoundedButton50.TabIndex = 81;
            this.cRoundedButton50.Text = "\"\r\n'";
            this.cRoundedButton50.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton51
            // 
            this.cRoundedButton51.AdditionalSymbol = null;
            this.cRoundedButton51.BackColor = Color.Gainsboro;
            this.cRoundedButton51.ButtonIndex = 0;
            this.cRoundedButton51.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton51.IconImage = null;
            this.cRoundedButton51.Location = new Point(615, 92);
            this.cRoundedButton51.Name = "cRoundedButton51";
            this.cRoundedButton51.RecessDepth = 0;
            this.cRoundedButton51.Size = new Size(52, 52);
            this.cRoundedButton51.TabIndex = 80;
            this.cRoundedButton51.Text = "}\r\n]";
            this.cRoundedButton51.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton52
            // 
            this.cRoundedButton52.AdditionalSymbol = null;
            this.cRoundedButton52.BackColor = Color.Gainsboro;
            this.cRoundedButton52.ButtonIndex = 0;
            this.cRoundedButton52.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton52.IconImage = null;
            this.cRoundedButton52.Location = new Point(589, 39);
            this.cRoundedButton52.Name = "cRoundedButton52";
            this.cRoundedButton52.RecessDepth = 0;
            this.cRoundedButton52.Size = new Size(52, 52);
            this.cRoundedButton52.TabIndex = 79;
            this.cRoundedButton52.Text = "+\r\n=";
            this.cRoundedButton52.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton37
            // 
            this.cRoundedButton37.AdditionalSymbol = null;
            this.cRoundedButton37.BackColor = Color.Gainsboro;
            this.cRoundedButton37.ButtonIndex = 0;
            this.cRoundedButton37.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton37.IconImage = null;
            this.cRoundedButton37.Location = new Point(165, 251);
            this.cRoundedButton37.Name = "cRoundedButton37";
            this.cRoundedButton37.RecessDepth = 0;
            this.cRoundedButton37.Size = new Size(370, 52);
            this.cRoundedButton37.TabIndex = 78;
            this.cRoundedButton37.Text = "Space";
            this.cRoundedButton37.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton38
            // 
            this.cRoundedButton38.AdditionalSymbol = null;
            this.cRoundedButton38.BackColor = Color.Gainsboro;
            this.cRoundedButton38.ButtonIndex = 0;
            this.cRoundedButton38.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton38.IconImage = null;
            this.cRoundedButton38.Location = new Point(615, 198);
            this.cRoundedButton38.Name = "cRoundedButton38";
            this.cRoundedButton38.RecessDepth = 0;
            this.cRoundedButton38.Size = new Size(105, 52);
            this.cRoundedButton38.TabIndex = 77;
            this.cRoundedButton38.Text = "Shift";
            this.cRoundedButton38.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton39
            // 
            this.cRoundedButton39.AdditionalSymbol = null;
            this.cRoundedButton39.BackColor = Color.Gainsboro;
            this.cRoundedButton39.ButtonIndex = 0;
            this.cRoundedButton39.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton39.IconImage = null;
            this.cRoundedButton39.Location = new Point(509, 198);
            this.cRoundedButton39.Name = "cRoundedButton39";
            this.cRoundedButton39.RecessDepth = 0;
            this.cRoundedButton39.Size = new Size(52, 52);
            this.cRoundedButton39.TabIndex = 76;
            this.cRoundedButton39.Text = ">\r\n.";
            this.cRoundedButton39.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton40
            // 
            this.cRoundedButton40.AdditionalSymbol = null;
            this.cRoundedButton40.BackColor = Color.Gainsboro;
            this.cRoundedButton40.ButtonIndex = 0;
            this.cRoundedButton40.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton40.IconImage = null;
            this.cRoundedButton40.Location = new Point(456, 198);
            this.cRoundedButton40.Name = "cRoundedButton40";
            this.cRoundedButton40.RecessDepth = 0;
            this.cRoundedButton40.Size = new Size(52, 52);
            this.cRoundedButton40.TabIndex = 75;
            this.cRoundedButton40.Text = "<\r\n,";
            this.cRoundedButton40.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton41
            // 
            this.cRoundedButton41.AdditionalSymbol = null;
            this.cRoundedButton41.BackColor = Color.Gainsboro;
            this.cRoundedButton41.ButtonIndex = 0;
            this.cRoundedButton41.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton41.IconImage = null;
            this.cRoundedButton41.Location = new Point(403, 198);
            this.cRoundedButton41.Name = "cRoundedButton41";
            this.cRoundedButton41.RecessDepth = 0;
            this.cRoundedButton41.Size = new Size(52, 52);
            this.cRoundedButton41.TabIndex = 74;
            this.cRoundedButton41.Text = "M";
            this.cRoundedButton41.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton42
            // 
            this.cRoundedButton42.AdditionalSymbol = null;
            this.cRoundedButton42.BackColor = Color.Gainsboro;
            this.cRoundedButton42.ButtonIndex = 0;
            this.cRoundedButton42.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton42.IconImage = null;
            this.cRoundedButton42.Location = new Point(350, 198);
            this.cRoundedButton42.Name = "cRoundedButton42";
            this.cRoundedButton42.RecessDepth = 0;
            this.cRoundedButton42.Size = new Size(52, 52);
            this.cRoundedButton42.TabIndex = 73;
            this.cRoundedButton42.Text = "N";
            this.cRoundedButton42.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton43
            // 
            this.cRoundedButton43.AdditionalSymbol = null;
            this.cRoundedButton43.BackColor = Color.Gainsboro;
            this.cRoundedButton43.ButtonIndex = 0;
            this.cRoundedButton43.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton43.IconImage = null;
            this.cRoundedButton43.Location = new Point(297, 198);
            this.cRoundedButton43.Name = "cRoundedButton43";
            this.cRoundedButton43.RecessDepth = 0;
            this.cRoundedButton43.Size = new Size(52, 52);
            this.cRoundedButton43.TabIndex = 72;
            this.cRoundedButton43.Text = "B";
            this.cRoundedButton43.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton44
            // 
            this.cRoundedButton44.AdditionalSymbol = null;
            this.cRoundedButton44.BackColor = Color.Gainsboro;
            this.cRoundedButton44.ButtonIndex = 0;
            this.cRoundedButton44.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton44.IconImage = null;
            this.cRoundedButton44.Location = new Point(244, 198);
            this.cRoundedButton44.Name = "cRoundedButton44";
            this.cRoundedButton44.RecessDepth = 0;
            this.cRoundedButton44.Size = new Size(52, 52);
            this.cRoundedButton44.TabIndex = 71;
            this.cRoundedButton44.Text = "V";
            this.cRoundedButton44.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton45
            // 
            this.cRoundedButton45.AdditionalSymbol = null;
            this.cRoundedButton45.BackColor = Color.Gainsboro;
            this.cRoundedButton45.ButtonIndex = 0;
            this.cRoundedButton45.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton45.IconImage = null;
            this.cRoundedButton45.Location = new Point(191, 198);
            this.cRoundedButton45.Name = "cRoundedButton45";
            this.cRoundedButton45.RecessDepth = 0;
            this.cRoundedButton45.Size = new Size(52, 52);
            this.cRoundedButton45.TabIndex = 70;
            this.cRoundedButton45.Text = "C";
            this.cRoundedButton45.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton46
            // 
            this.cRoundedButton46.AdditionalSymbol = null;
            this.cRoundedButton46.BackColor = Color.Gainsboro;
            this.cRoundedButton46.ButtonIndex = 0;
            this.cRoundedButton46.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton46.IconImage = null;
            this.cRoundedButton46.Location = new Point(138, 198);
            this.cRoundedButton46.Name = "cRoundedButton46";
            this.cRoundedButton46.RecessDepth = 0;
            this.cRoundedButton46.Size = new Size(52, 52);
            this.cRoundedButton46.TabIndex = 69;
            this.cRoundedButton46.Text = "X";
            this.cRoundedButton46.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton47
            // 
            this.cRoundedButton47.AdditionalSymbol = null;
            this.cRoundedButton47.BackColor = Color.Gainsboro;
            this.cRoundedButton47.ButtonIndex = 0;
            this.cRoundedButton47.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton47.IconImage = null;
            this.cRoundedButton47.Location = new Point(85, 198);
            this.cRoundedButton47.Name = "cRoundedButton47";
            this.cRoundedButton47.RecessDepth = 0;
            this.cRoundedButton47.Size = new Size(52, 52);
            this.cRoundedButton47.TabIndex = 68;
            this.cRoundedButton47.Text = "Z";
            this.cRoundedButton47.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton48
            // 
            this.cRoundedButton48.AdditionalSymbol = null;
            this.cRoundedButton48.BackColor = Color.Gainsboro;
            this.cRoundedButton48.ButtonIndex = 0;
            this.cRoundedButton48.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton48.IconImage = null;
            this.cRoundedButton48.Location = new Point(6, 198);
            this.cRoundedButton48.Name = "cRoundedButton48";
            this.cRoundedButton48.RecessDepth = 0;
            this.cRoundedButton48.Size = new Size(78, 52);
            this.cRoundedButton48.TabIndex = 67;
            this.cRoundedButton48.Text = "Shift";
            this.cRoundedButton48.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton25
            // 
            this.cRoundedButton25.AdditionalSymbol = null;
            this.cRoundedButton25.BackColor = Color.Gainsboro;
            this.cRoundedButton25.ButtonIndex = 0;
            this.cRoundedButton25.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton25.IconImage = null;
            this.cRoundedButton25.Location = new Point(642, 145);
            this.cRoundedButton25.Name = "cRoundedButton25";
            this.cRoundedButton25.RecessDepth = 0;
            this.cRoundedButton25.Size = new Size(78, 52);
            this.cRoundedButton25.TabIndex = 66;
            this.cRoundedButton25.Text = "Enter";
            this.cRoundedButton25.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton26
            // 
            this.cRoundedButton26.AdditionalSymbol = null;
            this.cRoundedButton26.BackColor = Color.Gainsboro;
            this.cRoundedButton26.ButtonIndex = 0;
            this.cRoundedButton26.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton26.IconImage = null;
            this.cRoundedButton26.Location = new Point(536, 145);
            this.cRoundedButton26.Name = "cRoundedButton26";
            this.cRoundedButton26.RecessDepth = 0;
            this.cRoundedButton26.Size = new Size(52, 52);
            this.cRoundedButton26.TabIndex = 65;
            this.cRoundedButton26.Text = ":\r\n;";
            this.cRoundedButton26.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton27
            // 
            this.cRoundedButton27.AdditionalSymbol = null;
            this.cRoundedButton27.BackColor = Color.Gainsboro;
            this.cRoundedButton27.ButtonIndex = 0;
            this.cRoundedButton27.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton27.IconImage = null;
            this.cRoundedButton27.Location = new Point(483, 145);
            this.cRoundedButton27.Name = "cRoundedButton27";
            this.cRoundedButton27.RecessDepth = 0;
            this.cRoundedButton27.Size = new Size(52, 52);
            this.cRoundedButton27.TabIndex = 64;
            this.cRoundedButton27.Text = "L";
            this.cRoundedButton27.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton28
            // 
            this.cRoundedButton28.AdditionalSymbol = null;
            this.cRoundedButton28.BackColor = Color.Gainsboro;
            this.cRoundedButton28.ButtonIndex = 0;
            this.cRoundedButton28.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton28.IconImage = null;
            this.cRoundedButton28.Location = new Point(430, 145);
            this.cRoundedButton28.Name = "cRoundedButton28";
            this.cRoundedButton28.RecessDepth = 0;
            this.cRoundedButton28.Size = new Size(52, 52);
            this.cRoundedButton28.TabIndex = 63;
            this.cRoundedButton28.Text = "K";
            this.cRoundedButton28.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton29
            // 
            this.cRoundedButton29.AdditionalSymbol = null;
            this.cRoundedButton29.BackColor = Color.Gainsboro;
            this.cRoundedButton29.ButtonIndex = 0;
            this.cRoundedButton29.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton29.IconImage = null;
            this.cRoundedButton29.Location = new Point(377, 145);
            this.cRoundedButton29.Name = "cRoundedButton29";
            this.cRoundedButton29.RecessDepth = 0;
            this.cRoundedButton29.Size = new Size(52, 52);
            this.cRoundedButton29.TabIndex = 62;
            this.cRoundedButton29.Text = "J";
            this.cRoundedButton29.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton30
            // 
            this.cRoundedButton30.AdditionalSymbol = null;
            this.cRoundedButton30.BackColor = Color.Gainsboro;
            this.cRoundedButton30.ButtonIndex = 0;
            this.cRoundedButton30.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton30.IconImage = null;
            this.cRoundedButton30.Location = new Point(324, 145);
            this.cRoundedButton30.Name = "cRoundedButton30";
            this.cRoundedButton30.RecessDepth = 0;
            this.cRoundedButton30.Size = new Size(52, 52);
            this.cRoundedButton30.TabIndex = 61;
            this.cRoundedButton30.Text = "H";
            this.cRoundedButton30.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton31
            // 
            this.cRoundedButton31.AdditionalSymbol = null;
            this.cRoundedButton31.BackColor = Color.Gainsboro;
            this.cRoundedButton31.ButtonIndex = 0;
            this.cRoundedButton31.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton31.IconImage = null;
            this.cRoundedButton31.Location = new Point(271, 145);
            this.cRoundedButton31.Name = "cRoundedButton31";
            this.cRoundedButton31.RecessDepth = 0;
            this.cRoundedButton31.Size = new Size(52, 52);
            this.cRoundedButton31.TabIndex = 60;
            this.cRoundedButton31.Text = "G";
            this.cRoundedButton31.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton32
            // 
            this.cRoundedButton32.AdditionalSymbol = null;
            this.cRoundedButton32.BackColor = Color.Gainsboro;
            this.cRoundedButton32.ButtonIndex = 0;
            this.cRoundedButton32.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton32.IconImage = null;
            this.cRoundedButton32.Location = new Point(218, 145);
            this.cRoundedButton32.Name = "cRoundedButton32";
            this.cRoundedButton32.RecessDepth = 0;
            this.cRoundedButton32.Size = new Size(52, 52);
            this.cRoundedButton32.TabIndex = 59;
            this.cRoundedButton32.Text = "F";
            this.cRoundedButton32.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton33
            // 
            this.cRoundedButton33.AdditionalSymbol = null;
            this.cRoundedButton33.BackColor = Color.Gainsboro;
            this.cRoundedButton33.ButtonIndex = 0;
            this.cRoundedButton33.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton33.IconImage = null;
            this.cRoundedButton33.Location = new Point(165, 145);
            this.cRoundedButton33.Name = "cRoundedButton33";
            this.cRoundedButton33.RecessDepth = 0;
            this.cRoundedButton33.Size = new Size(52, 52);
            this.cRoundedButton33.TabIndex = 58;
            this.cRoundedButton33.Text = "D";
            this.cRoundedButton33.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton34
            // 
            this.cRoundedButton34.AdditionalSymbol = null;
            this.cRoundedButton34.BackColor = Color.Gainsboro;
            this.cRoundedButton34.ButtonIndex = 0;
            this.cRoundedButton34.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton34.IconImage = null;
            this.cRoundedButton34.Location = new Point(112, 145);
            this.cRoundedButton34.Name = "cRoundedButton34";
            this.cRoundedButton34.RecessDepth = 0;
            this.cRoundedButton34.Size = new Size(52, 52);
            this.cRoundedButton34.TabIndex = 57;
            this.cRoundedButton34.Text = "S";
            this.cRoundedButton34.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton35
            // 
            this.cRoundedButton35.AdditionalSymbol = null;
            this.cRoundedButton35.BackColor = Color.Gainsboro;
            this.cRoundedButton35.ButtonIndex = 0;
            this.cRoundedButton35.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton35.IconImage = null;
            this.cRoundedButton35.Location = new Point(59, 145);
            this.cRoundedButton35.Name = "cRoundedButton35";
            this.cRoundedButton35.RecessDepth = 0;
            this.cRoundedButton35.Size = new Size(52, 52);
            this.cRoundedButton35.TabIndex = 56;
            this.cRoundedButton35.Text = "A";
            this.cRoundedButton35.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton36
            // 
            this.cRoundedButton36.AdditionalSymbol = null;
            this.cRoundedButton36.BackColor = Color.Gainsboro;
            this.cRoundedButton36.ButtonIndex = 0;
            this.cRoundedButton36.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton36.IconImage = null;
            this.cRoundedButton36.Location = new Point(6, 145);
            this.cRoundedButton36.Name = "cRoundedButton36";
            this.cRoundedButton36.RecessDepth = 0;
            this.cRoundedButton36.Size = new Size(52, 52);
            this.cRoundedButton36.TabIndex = 55;
            this.cRoundedButton36.Text = "Caps\r\nLock";
            this.cRoundedButton36.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton14
            // 
            this.cRoundedButton14.AdditionalSymbol = null;
            this.cRoundedButton14.BackColor = Color.Gainsboro;
            this.cRoundedButton14.ButtonIndex = 0;
            this.cRoundedButton14.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton14.IconImage = null;
            this.cRoundedButton14.Location = new Point(562, 92);
            this.cRoundedButton14.Name = "cRoundedButton14";
            this.cRoundedButton14.RecessDepth = 0;
            this.cRoundedButton14.Size = new Size(52, 52);
            this.cRoundedButton14.TabIndex = 53;
            this.cRoundedButton14.Text = "{\r\n[";
            this.cRoundedButton14.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton15
            // 
            this.cRoundedButton15.AdditionalSymbol = null;
            this.cRoundedButton15.BackColor = Color.Gainsboro;
            this.cRoundedButton15.ButtonIndex = 0;
            this.cRoundedButton15.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton15.IconImage = null;
            this.cRoundedButton15.Location = new Point(509, 92);
            this.cRoundedButton15.Name = "cRoundedButton15";
            this.cRoundedButton15.RecessDepth = 0;
            this.cRoundedButton15.Size = new Size(52, 52);
            this.cRoundedButton15.TabIndex = 52;
            this.cRoundedButton15.Text = "P";
            this.cRoundedButton15.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton16
            // 
            this.cRoundedButton16.AdditionalSymbol = null;
            this.cRoundedButton16.BackColor = Color.Gainsboro;
            this.cRoundedButton16.ButtonIndex = 0;
            this.cRoundedButton16.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton16.IconImage = null;
            this.cRoundedButton16.Location = new Point(456, 92);
            this.cRoundedButton16.Name = "cRoundedButton16";
            this.cRoundedButton16.RecessDepth = 0;
            this.cRoundedButton16.Size = new Size(52, 52);
            this.cRoundedButton16.TabIndex = 51;
            this.cRoundedButton16.Text = "O";
            this.cRoundedButton16.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton17
            // 
            this.cRoundedButton17.AdditionalSymbol = null;
            this.cRoundedButton17.BackColor = Color.Gainsboro;
            this.cRoundedButton17.ButtonIndex = 0;
            this.cRoundedButton17.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton17.IconImage = null;
            this.cRoundedButton17.Location = new Point(403, 92);
            this.cRoundedButton17.Name = "cRoundedButton17";
            this.cRoundedButton17.RecessDepth = 0;
            this.cRoundedButton17.Size = new Size(52, 52);
            this.cRoundedButton17.TabIndex = 50;
            this.cRoundedButton17.Text = "I";
            this.cRoundedButton17.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton18
            // 
            this.cRoundedButton18.AdditionalSymbol = null;
            this.cRoundedButton18.BackColor = Color.Gainsboro;
            this.cRoundedButton18.ButtonIndex = 0;
            this.cRoundedButton18.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton18.IconImage = null;
            this.cRoundedButton18.Location = new Point(350, 92);
            this.cRoundedButton18.Name = "cRoundedButton18";
            this.cRoundedButton18.RecessDepth = 0;
            this.cRoundedButton18.Size = new Size(52, 52);
            this.cRoundedButton18.TabIndex = 49;
            this.cRoundedButton18.Text = "U";
            this.cRoundedButton18.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton19
            // 
            this.cRoundedButton19.AdditionalSymbol = null;
            this.cRoundedButton19.BackColor = Color.Gainsboro;
            this.cRoundedButton19.ButtonIndex = 0;
            this.cRoundedButton19.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton19.IconImage = null;
            this.cRoundedButton19.Location = new Point(297, 92);
            this.cRoundedButton19.Name = "cRoundedButton19";
            this.cRoundedButton19.RecessDepth = 0;
            this.cRoundedButton19.Size = new Size(52, 52);
            this.cRoundedButton19.TabIndex = 48;
            this.cRoundedButton19.Text = "Y";
            this.cRoundedButton19.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton20
            // 
            this.cRoundedButton20.AdditionalSymbol = null;
            this.cRoundedButton20.BackColor = Color.Gainsboro;
            this.cRoundedButton20.ButtonIndex = 0;
            this.cRoundedButton20.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton20.IconImage = null;
            this.cRoundedButton20.Location = new Point(244, 92);
            this.cRoundedButton20.Name = "cRoundedButton20";
            this.cRoundedButton20.RecessDepth = 0;
            this.cRoundedButton20.Size = new Size(52, 52);
            this.cRoundedButton20.TabIndex = 47;
            this.cRoundedButton20.Text = "T";
            this.cRoundedButton20.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton21
            // 
            this.cRoundedButton21.AdditionalSymbol = null;
            this.cRoundedButton21.BackColor = Color.Gainsboro;
            this.cRoundedButton21.ButtonIndex = 0;
            this.cRoundedButton21.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton21.IconImage = null;
            this.cRoundedButton21.Location = new Point(191, 92);
            this.cRoundedButton21.Name = "cRoundedButton21";
            this.cRoundedButton21.RecessDepth = 0;
            this.cRoundedButton21.Size = new Size(52, 52);
            this.cRoundedButton21.TabIndex = 46;
            this.cRoundedButton21.Text = "R";
            this.cRoundedButton21.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton22
            // 
            this.cRoundedButton22.AdditionalSymbol = null;
            this.cRoundedButton22.BackColor = Color.Gainsboro;
            this.cRoundedButton22.ButtonIndex = 0;
            this.cRoundedButton22.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton22.IconImage = null;
            this.cRoundedButton22.Location = new Point(138, 92);
            this.cRoundedButton22.Name = "cRoundedButton22";
            this.cRoundedButton22.RecessDepth = 0;
            this.cRoundedButton22.Size = new Size(52, 52);
            this.cRoundedButton22.TabIndex = 45;
            this.cRoundedButton22.Text = "E";
            this.cRoundedButton22.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton23
            // 
            this.cRoundedButton23.AdditionalSymbol = null;
            this.cRoundedButton23.BackColor = Color.Gainsboro;
            this.cRoundedButton23.ButtonIndex = 0;
            this.cRoundedButton23.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton23.IconImage = null;
            this.cRoundedButton23.Location = new Point(85, 92);
            this.cRoundedButton23.Name = "cRoundedButton23";
            this.cRoundedButton23.RecessDepth = 0;
            this.cRoundedButton23.Size = new Size(52, 52);
            this.cRoundedButton23.TabIndex = 44;
            this.cRoundedButton23.Text = "W";
            this.cRoundedButton23.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton24
            // 
            this.cRoundedButton24.AdditionalSymbol = null;
            this.cRoundedButton24.BackColor = Color.Gainsboro;
            this.cRoundedButton24.ButtonIndex = 0;
            this.cRoundedButton24.Font = new Font("Arial Narrow", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton24.IconImage = null;
            this.cRoundedButton24.Location = new Point(32, 92);
            this.cRoundedButton24.Name = "cRoundedButton24";
            this.cRoundedButton24.RecessDepth = 0;
            this.cRoundedButton24.Size = new Size(52, 52);
            this.cRoundedButton24.TabIndex = 43;
            this.cRoundedButton24.Text = "Q";
            this.cRoundedButton24.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton12
            // 
            this.cRoundedButton12.AdditionalSymbol = null;
            this.cRoundedButton12.BackColor = Color.Gainsboro;
            this.cRoundedButton12.ButtonIndex = 0;
            this.cRoundedButton12.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton12.IconImage = null;
            this.cRoundedButton12.Location = new Point(642, 39);
            this.cRoundedButton12.Name = "cRoundedButton12";
            this.cRoundedButton12.RecessDepth = 0;
            this.cRoundedButton12.Size = new Size(78, 52);
            this.cRoundedButton12.TabIndex = 42;
            this.cRoundedButton12.Text = "Back-\r\nspace";
            this.cRoundedButton12.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton11
            // 
            this.cRoundedButton11.AdditionalSymbol = null;
            this.cRoundedButton11.BackColor = Color.Gainsboro;
            this.cRoundedButton11.ButtonIndex = 0;
            this.cRoundedButton11.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton11.IconImage = null;
            this.cRoundedButton11.Location = new Point(536, 39);
            this.cRoundedButton11.Name = "cRoundedButton11";
            this.cRoundedButton11.RecessDepth = 0;
            this.cRoundedButton11.Size = new Size(52, 52);
            this.cRoundedButton11.TabIndex = 41;
            this.cRoundedButton11.Text = "_\r\n-";
            this.cRoundedButton11.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton10
            // 
            this.cRoundedButton10.AdditionalSymbol = null;
            this.cRoundedButton10.BackColor = Color.Gainsboro;
            this.cRoundedButton10.ButtonIndex = 0;
            this.cRoundedButton10.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton10.IconImage = null;
            this.cRoundedButton10.Location = new Point(483, 39);
            this.cRoundedButton10.Name = "cRoundedButton10";
            this.cRoundedButton10.RecessDepth = 0;
            this.cRoundedButton10.Size = new Size(52, 52);
            this.cRoundedButton10.TabIndex = 40;
            this.cRoundedButton10.Text = ")\r\n0";
            this.cRoundedButton10.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton9
            // 
            this.cRoundedButton9.AdditionalSymbol = null;
            this.cRoundedButton9.BackColor = Color.Gainsboro;
            this.cRoundedButton9.ButtonIndex = 0;
            this.cRoundedButton9.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton9.IconImage = null;
            this.cRoundedButton9.Location = new Point(430, 39);
            this.cRoundedButton9.Name = "cRoundedButton9";
            this.cRoundedButton9.RecessDepth = 0;
            this.cRoundedButton9.Size = new Size(52, 52);
            this.cRoundedButton9.TabIndex = 39;
            this.cRoundedButton9.Text = "(\r\n9";
            this.cRoundedButton9.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton8
            // 
            this.cRoundedButton8.AdditionalSymbol = null;
            this.cRoundedButton8.BackColor = Color.Gainsboro;
            this.cRoundedButton8.ButtonIndex = 0;
            this.cRoundedButton8.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton8.IconImage = null;
            this.cRoundedButton8.Location = new Point(377, 39);
            this.cRoundedButton8.Name = "cRoundedButton8";
            this.cRoundedButton8.RecessDepth = 0;
            this.cRoundedButton8.Size = new Size(52, 52);
            this.cRoundedButton8.TabIndex = 38;
            this.cRoundedButton8.Text = "*\r\n8";
            this.cRoundedButton8.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton7
            // 
            this.cRoundedButton7.AdditionalSymbol = null;
            this.cRoundedButton7.BackColor = Color.Gainsboro;
            this.cRoundedButton7.ButtonIndex = 0;
            this.cRoundedButton7.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton7.IconImage = null;
            this.cRoundedButton7.Location = new Point(324, 39);
            this.cRoundedButton7.Name = "cRoundedButton7";
            this.cRoundedButton7.RecessDepth = 0;
            this.cRoundedButton7.Size = new Size(52, 52);
            this.cRoundedButton7.TabIndex = 37;
            this.cRoundedButton7.Text = "&\r\n7";
            this.cRoundedButton7.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton6
            // 
            this.cRoundedButton6.AdditionalSymbol = null;
            this.cRoundedButton6.BackColor = Color.Gainsboro;
            this.cRoundedButton6.ButtonIndex = 0;
            this.cRoundedButton6.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton6.IconImage = null;
            this.cRoundedButton6.Location = new Point(271, 39);
            this.cRoundedButton6.Name = "cRoundedButton6";
            this.cRoundedButton6.RecessDepth = 0;
            this.cRoundedButton6.Size = new Size(52, 52);
            this.cRoundedButton6.TabIndex = 36;
            this.cRoundedButton6.Text = "^\r\n6";
            this.cRoundedButton6.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton5
            // 
            this.cRoundedButton5.AdditionalSymbol = null;
            this.cRoundedButton5.BackColor = Color.Gainsboro;
            this.cRoundedButton5.ButtonIndex = 0;
            this.cRoundedButton5.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton5.IconImage = null;
            this.cRoundedButton5.Location = new Point(218, 39);
            this.cRoundedButton5.Name = "cRoundedButton5";
            this.cRoundedButton5.RecessDepth = 0;
            this.cRoundedButton5.Size = new Size(52, 52);
            this.cRoundedButton5.TabIndex = 35;
            this.cRoundedButton5.Text = "%\r\n5";
            this.cRoundedButton5.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton4
            // 
            this.cRoundedButton4.AdditionalSymbol = null;
            this.cRoundedButton4.BackColor = Color.Gainsboro;
            this.cRoundedButton4.ButtonIndex = 0;
            this.cRoundedButton4.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton4.IconImage = null;
            this.cRoundedButton4.Location = new Point(165, 39);
            this.cRoundedButton4.Name = "cRoundedButton4";
            this.cRoundedButton4.RecessDepth = 0;
            this.cRoundedButton4.Size = new Size(52, 52);
            this.cRoundedButton4.TabIndex = 34;
            this.cRoundedButton4.Text = "$\r\n4";
            this.cRoundedButton4.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton3
            // 
            this.cRoundedButton3.AdditionalSymbol = null;
            this.cRoundedButton3.BackColor = Color.Gainsboro;
            this.cRoundedButton3.ButtonIndex = 0;
            this.cRoundedButton3.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton3.IconImage = null;
            this.cRoundedButton3.Location = new Point(112, 39);
            this.cRoundedButton3.Name = "cRoundedButton3";
            this.cRoundedButton3.RecessDepth = 0;
            this.cRoundedButton3.Size = new Size(52, 52);
            this.cRoundedButton3.TabIndex = 33;
            this.cRoundedButton3.Text = "#\r\n3";
            this.cRoundedButton3.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton2
            // 
            this.cRoundedButton2.AdditionalSymbol = null;
            this.cRoundedButton2.BackColor = Color.Gainsboro;
            this.cRoundedButton2.ButtonIndex = 0;
            this.cRoundedButton2.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton2.IconImage = null;
            this.cRoundedButton2.Location = new Point(59, 39);
            this.cRoundedButton2.Name = "cRoundedButton2";
            this.cRoundedButton2.RecessDepth = 0;
            this.cRoundedButton2.Size = new Size(52, 52);
            this.cRoundedButton2.TabIndex = 32;
            this.cRoundedButton2.Text = "@\r\n2";
            this.cRoundedButton2.UseVisualStyleBackColor = false;
            // 
            // cRoundedButton1
            // 
            this.cRoundedButton1.AdditionalSymbol = null;
            this.cRoundedButton1.BackColor = Color.Gainsboro;
            this.cRoundedButton1.ButtonIndex = 0;
            this.cRoundedButton1.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cRoundedButton1.IconImage = null;
            this.cRoundedButton1.Location = new Point(6, 39);
            this.cRoundedButton1.Name = "cRoundedButton1";
            this.cRoundedButton1.RecessDepth = 0;
            this.cRoundedButton1.Size = new Size(52, 52);
            this.cRoundedButton1.TabIndex = 30;
            this.cRoundedButton1.Text = "!\r\n1";
            this.cRoundedButton1.UseVisualStyleBackColor = false;
            // 
            // CPnlDataTextKeyboardLayout
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.Controls.Add(this.cRoundedButton49);
            this.Controls.Add(this.cRoundedButton50);
            this.Controls.Add(this.cRoundedButton51);
            this.Controls.Add(this.cRoundedButton52);
            this.Controls.Add(this.cRoundedButton37);
            this.Controls.Add(this.cRoundedButton38);
            this.Controls.Add(this.cRoundedButton39);
            this.Controls.Add(this.cRoundedButton40);
            this.Controls.Add(this.cRoundedButton41);
            this.Controls.Add(this.cRoundedButton42);
            this.Controls.Add(this.cRoundedButton43);
            this.Controls.Add(this.cRoundedButton44);
            this.Controls.Add(this.cRoundedButton45);
            this.Controls.Add(this.cRoundedButton46);
            this.Controls.Add(this.cRoundedButton47);
            this.Controls.Add(this.cRoundedButton48);
            this.Controls.Add(this.cRoundedButton25);
            this.Controls.Add(this.cRoundedButton26);
            this.Controls.Add(this.cRoundedButton27);
            this.Controls.Add(this.cRoundedButton28);
            this.Controls.Add(this.cRoundedButton29);
            this.Controls.Add(this.cRoundedButton30);
            this.Controls.Add(this.cRoundedButton31);
            this.Controls.Add(this.cRoundedButton32);
            this.Controls.Add(this.cRoundedButton33);
            this.Controls.Add(this.cRoundedButton34);
            this.Controls.Add(this.cRoundedButton35);
            this.Controls.Add(this.cRoundedButton36);
            this.Controls.Add(this.cRoundedButton14);
            this.Controls.Add(this.cRoundedButton15);
            this.Controls.Add(this.cRoundedButton16);
            this.Controls.Add(this.cRoundedButton17);
            this.Controls.Add(this.cRoundedButton18);
            this.Controls.Add(this.cRoundedButton19);
            this.Controls.Add(this.cRoundedButton20);
            this.Controls.Add(this.cRoundedButton21);
            this.Controls.Add(this.cRoundedButton22);
            this.Controls.Add(this.cRoundedButton23);
            this.Controls.Add(this.cRoundedButton24);
            this.Controls.Add(this.cRoundedButton12);
            this.Controls.Add(this.cRoundedButton11);
            this.Controls.Add(this.cRoundedButton10);
            this.Controls.Add(this.cRoundedButton9);
            this.Controls.Add(this.cRoundedButton8);
            this.Controls.Add(this.cRoundedButton7);
            this.Controls.Add(this.cRoundedButton6);
            this.Controls.Add(this.cRoundedButton5);
            this.Controls.Add(this.cRoundedButton4);
            this.Controls.Add(this.cRoundedButton3);
            this.Controls.Add(this.cRoundedButton2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.cRoundedButton1);
            this.Controls.Add(this._LblDescription);
            this.Font = new Font("Arial Narrow", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Name = "CPnlDataTextKeyboardLayout";
            this.Size = new Size(726, 309);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
