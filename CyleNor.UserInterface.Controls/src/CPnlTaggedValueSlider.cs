/*
 * Builds a popup slider that lets the user pick one entry from a tagged value collection: each
 * trackbar position is an index into that collection. After every move, the entry's tag is shown
 * above the thumb, as text if it is a string or as a picture if it is an image. The min and max
 * icons step the slider by one tick, and because the slider is moved in code, they redraw the tag
 * themselves. OK and Cancel from the button bar are passed to the caller's callback, and the
 * caller can then read IsValid and SliderValue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.UserInterface.Controls.Properties;

namespace CyleNor.UserInterface.Controls
{
    public partial class CPnlTaggedValueSlider : UserControl
    {
        /// <summary>
        /// OnButtonClick compares the clicked button's Name with the cancel ID, so any other button
        /// counts as OK.
        /// </summary>
        private const string _BtnIdOk = "popups.button.ok";
        private const string _BtnIdCancel = "popups.button.cancel";
        /// <summary>
        /// Added to every tag position so the tag lines up with the thumb rather than the
        /// trackbar's left edge.
        /// </summary>
        private const int _TrackbarMargin = 13;


        private readonly EventHandler _Callback;
        /// <summary>
        /// Stays false until a button is clicked, so IsValid is true before any choice is made.
        /// </summary>
        private bool _Cancelled;

        private CTaggedValueCollection _TaggedValues;


        public int SliderValue
        {
            get { return _TrackBar.Value; }
            set { _TrackBar.Value = value; }
        }
        public int SliderMinValue
        {
            get { return _TrackBar.Minimum; }
            set { _TrackBar.Minimum = value; }
        }
        public int SliderMaxValue
        {
            get { return _TrackBar.Maximum; }
            set { _TrackBar.Maximum = value; }
        }
        public int SliderLargeChange
        {
            get { return _TrackBar.LargeChange; }
            set { _TrackBar.LargeChange = value; }
        }
        public bool IsValid
        {
            get { return !_Cancelled; }
        }

        /// <summary>
        /// With a null collection the trackbar is never set up, and scrolling shows no tag.
        /// </summary>
        public CPnlTaggedValueSlider()
            : this(null, 0, null, null, null)
        {
        }

        /// <summary>
        /// p_DefaultValue is an index into the collection and must lie between 0 and its length
        /// minus one. The size is scaled only after the track bar is set up.
        /// </summary>
        public CPnlTaggedValueSlider(CTaggedValueCollection p_TaggedValues, int p_DefaultValue, EventHandler p_Callback, Image p_MinIcon, Image p_MaxIcon)
        {
            InitializeComponent();

            _Tag.Font = CConfiguration.Instance.SystemSettings.ItemLabelFont;

            _BtnBar.SetButtons(new string[] { _BtnIdOk, _BtnIdCancel });

            _MinIcon.Image = p_MinIcon;
            _MaxIcon.Image = p_MaxIcon;

            _BtnBar.ButtonClick += OnButtonClick;

            _Callback = p_Callback;
            if (p_TaggedValues != null)
            {
                InitTrackBar(p_TaggedValues, p_DefaultValue);
            }


            Size = CConfiguration.Instance.Platform.GetScaledSize(Size);
        }

        private void InitTrackBar(CTaggedValueCollection p_TaggedValues, int p_DefaultValue)
        {
            _TaggedValues = p_TaggedValues;
            _TrackBar.Minimum = 0;
            // Five tagged values give slider positions 0 to 4.
            _TrackBar.Maximum = p_TaggedValues.TaggedValues.Length - 1;
            // Minimum and Maximum are set before Value, because a TrackBar rejects a value outside
            // its current range.
            _TrackBar.Value = p_DefaultValue;
            _TrackBar.LargeChange = 1;

            // Places the tag for the default entry at once, since setting Value in code does not
            // raise Scroll.
            OnTrackBarScroll(null, null);
        }

        private void OnTrackBarScroll(object p_Sender, EventArgs p_EventArgs)
        {
            if (_TaggedValues != null)
            {
                // Spreads positions over the thumb's travel, Width less both margins, across Maximum
                // steps. For example, width 155, value 2 and Maximum 4 give 129 * 2 / 4 = 64; value 0
                // always gives 0.
                int l_Offset = (int)((_TrackBar.Width - 2 * _TrackbarMargin) * (double)_TrackBar.Value / Math.Max(_TrackBar.Maximum, 1));

                SetTag(_TaggedValues.TaggedValues[_TrackBar.Value].Tag, l_Offset);
            }
        }

        /// <summary>
        /// The "as" casts give null for the other type, so a string tag shows only the label, an
        /// image tag shows only the icon, and any other tag hides both.
        /// </summary>
        private void SetTag(object p_Tag, int p_Offset)
        {
            SetTagText(p_Tag as string, p_Offset);
            SetTagImage(p_Tag as Image, p_Offset);
        }

        private void SetTagText(string p_TagText, int p_Offset)
        {
            _Tag.Visible = !string.IsNullOrEmpty(p_TagText);
            _Tag.Text = _Tag.Visible ? p_TagText : string.Empty;
            // Text is set before Left is computed, so the auto-sized label width matches the new
            // text. For example, 40 + 13 + 64 - 43 / 2 = 96.
            _Tag.Left = _TrackBar.Left + _TrackbarMargin + p_Offset - _Tag.Width / 2;
        }

        private void SetTagImage(Image p_TagImage, int p_Offset)
        {
            _TagIcon.Visible = p_TagImage != null;
            _TagIcon.Image = _TagIcon.Visible ? p_TagImage : null;
            _TagIcon.Left = _TrackBar.Left + _TrackbarMargin + p_Offset - _TagIcon.Width / 2;
        }

        /// <summary>
        /// The sender must be a CRoundedButton, or the cast throws. Without a callback, _Cancelled
        /// is never updated.
        /// </summary>
        private void OnButtonClick(object p_Sender, EventArgs p_EventArgs)
        {
            if (_Callback != null)
            {
                CRoundedButton l_Button = (CRoundedButton)p_Sender;

                _Cancelled = l_Button.Name == _BtnIdCancel;

                _Callback(this, p_EventArgs);
            }
        }
        private void OnMaxIconClick(object p_Sender, EventArgs p_EventArgs)
        {
            // The value steps up only if a full tick still fits under Maximum; otherwise it stays
            // the same, but the tag is still refreshed.
            if (_TrackBar.Value + _TrackBar.TickFrequency <= _TrackBar.Maximum)
            {
                _TrackBar.Value += _TrackBar.TickFrequency;
            }

            OnTrackBarScroll(null, null);
        }

        private void OnMinIconClick(object p_Sender, EventArgs p_EventArgs)
        {
            // This mirrors the max icon: the value steps down only if it stays at or above
            // Minimum.
            if (_TrackBar.Value - _TrackBar.TickFrequency >= _TrackBar.Minimum)
            {
                _TrackBar.Value -= _TrackBar.TickFrequency;
            }

            OnTrackBarScroll(null, null);
        }

    }
}
