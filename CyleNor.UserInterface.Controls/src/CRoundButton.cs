/*
 * A round push button: a CRoundedButton whose corner radius follows half its smaller side, so a
 * square button is a circle. It shows the Button's Image; LockedImageFileName loads the image that
 * is shown instead while Locked.
 */
using System;
using CyleNor.Core.Imaging;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Circular push button.
    /// </summary>
    public class CRoundButton : CRoundedButton
    {
        private string _LockedImageFileName;

        /// <summary>
        /// File of the image shown while the button is locked.
        /// </summary>
        public string LockedImageFileName
        {
            get { return _LockedImageFileName; }
            set
            {
                _LockedImageFileName = value;
                LockedImage = string.IsNullOrEmpty(value) ? null : CImageLoader.Load(value);
            }
        }

        protected override void OnResize(EventArgs p_E)
        {
            CornerRadius = Math.Min(Width, Height) / 2;
            base.OnResize(p_E);
        }
    }
}
