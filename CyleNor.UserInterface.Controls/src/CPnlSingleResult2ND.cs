/*
 * Shows one measured result as right-aligned label text, with a rounded icon button docked at the
 * right. Clicks on the label and on the button are raised again as ValueClick and IconClick, with
 * the panel itself as sender. When a configuration instance exists, the constructor shifts the
 * label by the platform's X offset and applies the headline font. ResultType is only stored here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.Controls
{
    public partial class CPnlSingleResult2ND : System.Windows.Forms.UserControl
    {
        #region Event Handlers
        /// <summary>
        /// Backing delegates for the custom add/remove accessors; they are null while nobody
        /// subscribes, hence the null checks before raising.
        /// </summary>
        private EventHandler EH_Icon_Click;
        private EventHandler EH_Value_Click;

        public event EventHandler IconClick
        {
            add { EH_Icon_Click += value; }
            remove { EH_Icon_Click -= value; }
        } // IconClick

        public event EventHandler ValueClick
        {
            add { EH_Value_Click += value; }
            remove { EH_Value_Click -= value; }
        } // ValueClick

        private void OnIconClick(object sender, EventArgs e)
        {
            if(EH_Icon_Click != null)
            {
                // Passes this rather than the inner button, so subscribers see the panel as
                // sender.
                EH_Icon_Click(this,e);
            }
        }// OnIconClick

        private void OnValueClick(object sender, EventArgs e)
        {
            if(EH_Value_Click != null)
            {
                EH_Value_Click(this,e);
            }
        }// OnValueClick
        #endregion

        #region Properties
        public string ResultText
        {
          get { return _LblResult.Text; }
          set { _LblResult.Text = value; }
        } // ResultText

        public Image Icon
        {
            get { return _BtnIcon.IconImage; }
            set { _BtnIcon.IconImage = value; }
        } // Icon


        public EResultValueType ResultType
        {
            get { return _ResultType; }
            set { _ResultType = value; }
        } // ResultType

        public Font ResultFont
        {
            get { return _LblResult.Font; }
            set { _LblResult.Font = value; }
        } // ResultFont

        public int IconButtonWidth
        {
            get { return _BtnIcon.Width; }
            set 
            { 
                // dx is how much the button grows, and the label moves left by the same amount so
                // its text stays clear of the wider button. For example, setting width 50 to 70
                // gives dx 20, so a label at X -161 moves to -181.
                int dx = value - _BtnIcon.Width;
                _LblResult.Location = new Point(_LblResult.Location.X - dx, _LblResult.Location.Y);
                _BtnIcon.Width = value; 
            }
        } // IconButtonWidth

        public int IconButtonHeight
        {
            get { return _BtnIcon.Height; }
            set { _BtnIcon.Height = value; }
        } // IconButtonHeight
        #endregion

        private EResultValueType _ResultType;

        public CPnlSingleResult2ND()
        {
            InitializeComponent();

            // Without a configuration instance, the label keeps its InitializeComponent position
            // and font.
            if (CConfiguration.Instance != null)
            {
                _LblResult.Location = new Point(_LblResult.Location.X + CConfiguration.Instance.Platform.LabelOffsetX, _LblResult.Location.Y);
            }

            // Replaces the null Text set in InitializeComponent with an empty string.
            _BtnIcon.Text = string.Empty;

            if(CConfiguration.Instance != null)
            {
                _LblResult.Font = CConfiguration.Instance.SystemSettings.HeadlineFont;
            }
        } // constructor
    } // CPnlSingleResult2ND
} // CyleNor.UserInterface.Controls
