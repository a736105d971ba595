/*
 * Popup content with a track bar between a min and a max icon, a description label and an
 * OK/Cancel button bar. The properties pass straight through to these child controls. A click on
 * either button calls the optional callback given to the constructor, with the panel as sender.
 * The owner then reads IsValid and SliderValue. Without a callback, clicks do nothing and IsValid
 * stays true.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.Configuration;

namespace CyleNor.UserInterface.Controls
{
    public partial class CPnlSlider : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Starts false, so IsValid reports true until a Cancel click arrives through
        /// OnButtonClick.
        /// </summary>
        bool _Cancelled = false;
        EventHandler _Callback = null;

        /// <summary>
        /// OnButtonClick tells Cancel from OK by comparing the clicked button's Name with
        /// _BtnIdCancel.
        /// </summary>
        private const string _BtnIdOk = "popups.button.ok";
        private const string _BtnIdCancel = "popups.button.cancel";

        public Image MinIcon
        {
            get { return _MinIcon.Image; }
            set { _MinIcon.Image = value; }
        } // MinIcon

        public Image MaxIcon
        {
            get { return _MaxIcon.Image; }
            set { _MaxIcon.Image = value; }
        } // MaxIcon

        public int SliderValue
        {
            get { return _TrackBar.Value; }
            // Set the range first, because TrackBar rejects a value outside Minimum..Maximum with
            // an ArgumentOutOfRangeException.
            set { _TrackBar.Value = value; }
        } // SliderValue

        public int SliderMinValue
        {
            get { return _TrackBar.Minimum; }
            set { _TrackBar.Minimum = value; }
        } // SliderMinValue

        public int SliderMaxValue
        {
            get { return _TrackBar.Maximum; }
            set { _TrackBar.Maximum = value; }
        } // SliderMaxValue

        public int SliderLargeChange
        {
            get { return _TrackBar.LargeChange; }
            set { _TrackBar.LargeChange = value; }
        } // SliderLargeChange

        public string Description
        {
            get { return _LblDescription.Text; }
            set { _LblDescription.Text = value; }
        } // Description

        public bool IsValid
        {
          get { return ! _Cancelled; }
        } // IsValid

        public CPnlSlider() : this(null)
        {
        } // constructor

        public CPnlSlider(EventHandler p_Callback)
            : base()
        {
            InitializeComponent();
            // Swaps the InitializeComponent font for the configured font family at the same 15.75
            // pt size.
            _LblDescription.Font = new System.Drawing.Font(CConfiguration.Instance.SystemSettings.FontFamily, 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _BtnBar.SetButtons(new string[] { _BtnIdOk, _BtnIdCancel });
            _BtnBar.ButtonClick += new EventHandler(OnButtonClick);
            _Callback = p_Callback;
        } // constructor

        private void OnButtonClick(object p_Sender, EventArgs p_E)
        {
            if(_Callback != null)
            {
                CRoundedButton button = (CRoundedButton)p_Sender;
                // Any button other than Cancel, including OK, counts as confirmed.
                _Cancelled = (button.Name == _BtnIdCancel);
                _Callback(this, p_E);
            }
        } // OnButtonClick
    } // CPnlSlider
} // CyleNor.UserInterface.Controls
