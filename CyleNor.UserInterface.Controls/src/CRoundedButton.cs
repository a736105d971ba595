/*
 * An owner-drawn push button with rounded corners. The face is filled with BackColor, framed by a
 * light bevel at the top and left (BevelHeight pixels) and a dark bevel at the bottom and right
 * (BevelDepth pixels); a press swaps the two. RecessDepth draws a dark ring around the face, as if
 * the button sat in a hollow. The icon (IconImage, else the Button's Image; LockedImage instead
 * while Locked) is drawn in the middle, scaled down to fit inside the corners, the text is centred
 * above it, and AdditionalSymbol is drawn at the right edge. A disabled button is drawn faded.
 * ButtonIndex is free for the owner, e.g. the position of the button in a bar.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Push button with rounded corners, bevel, icon and an optional symbol.
    /// </summary>
    public class CRoundedButton : Button
    {
        #region Private members

        private int _CornerRadius = 8;
        private int _BevelHeight = 2;
        private int _BevelDepth = 2;
        private int _RecessDepth;
        private int _ButtonIndex;
        private bool _Locked;
        private bool _Pressed;
        private Image _IconImage;
        private Image _LockedImage;
        private Image _AdditionalSymbol;

        #endregion

        #region Construction

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public CRoundedButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Radius of the rounded corners in pixels.
        /// </summary>
        public int CornerRadius
        {
            get { return _CornerRadius; }
            set { _CornerRadius = Math.Max(0, value); Invalidate(); }
        }

        /// <summary>
        /// Width of the light bevel at the top and left edge.
        /// </summary>
        public int BevelHeight
        {
            get { return _BevelHeight; }
            set { _BevelHeight = Math.Max(0, value); Invalidate(); }
        }

        /// <summary>
        /// Width of the dark bevel at the bottom and right edge.
        /// </summary>
        public int BevelDepth
        {
            get { return _BevelDepth; }
            set { _BevelDepth = Math.Max(0, value); Invalidate(); }
        }

        /// <summary>
        /// Width of the dark ring around the face.
        /// </summary>
        public int RecessDepth
        {
            get { return _RecessDepth; }
            set { _RecessDepth = Math.Max(0, value); Invalidate(); }
        }

        /// <summary>
        /// Index of the button, kept for its owner.
        /// </summary>
        public int ButtonIndex
        {
            get { return _ButtonIndex; }
            set { _ButtonIndex = value; }
        }

        /// <summary>
        /// Icon drawn in the middle of the face.
        /// </summary>
        public Image IconImage
        {
            get { return _IconImage; }
            set { _IconImage = value; Invalidate(); }
        }

        /// <summary>
        /// Icon drawn instead of IconImage while the button is locked.
        /// </summary>
        public Image LockedImage
        {
            get { return _LockedImage; }
            set { _LockedImage = value; Invalidate(); }
        }

        /// <summary>
        /// True shows the LockedImage.
        /// </summary>
        public bool Locked
        {
            get { return _Locked; }
            set { _Locked = value; Invalidate(); }
        }

        /// <summary>
        /// Small image drawn at the right edge of the face; null draws none.
        /// </summary>
        public Image AdditionalSymbol
        {
            get { return _AdditionalSymbol; }
            set { _AdditionalSymbol = value; Invalidate(); }
        }

        #endregion

        #region Overrides

        protected override void OnMouseDown(MouseEventArgs p_E)
        {
            _Pressed = p_E.Button == MouseButtons.Left;
            Invalidate();
            base.OnMouseDown(p_E);
        }

        protected override void OnMouseUp(MouseEventArgs p_E)
        {
            _Pressed = false;
            Invalidate();
            base.OnMouseUp(p_E);
        }

        protected override void OnMouseLeave(EventArgs p_E)
        {
            _Pressed = false;
            Invalidate();
            base.OnMouseLeave(p_E);
        }

        protected override void OnPaint(PaintEventArgs p_E)
        {
            Graphics l_Graphics = p_E.Graphics;
            l_Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            l_Graphics.Clear(Parent != null ? Parent.BackColor : BackColor);

            Rectangle l_Rect = new Rectangle(0, 0, Width - 1, Height - 1);
            if (l_Rect.Width <= 0 || l_Rect.Height <= 0)
            {
                return;
            }

            Color l_Face = Enabled ? BackColor : ControlPaint.Light(BackColor);
            Color l_Light = ControlPaint.LightLight(l_Face);
            Color l_Dark = ControlPaint.Dark(l_Face);
            if (_Pressed)
            {
                Color l_Swap = l_Light;
                l_Light = l_Dark;
                l_Dark = l_Swap;
                l_Face = ControlPaint.Dark(l_Face, 0.05f);
            }

            if (_RecessDepth > 0)
            {
                FillRounded(l_Graphics, ControlPaint.Dark(Parent != null ? Parent.BackColor : BackColor), l_Rect);
                l_Rect.Inflate(-_RecessDepth, -_RecessDepth);
            }

            // Dark bevel at the bottom and right, light bevel at the top and left, face on top.
            FillRounded(l_Graphics, l_Dark, l_Rect);
            FillRounded(l_Graphics, l_Light, new Rectangle(l_Rect.X, l_Rect.Y, l_Rect.Width - _BevelDepth, l_Rect.Height - _BevelDepth));
            Rectangle l_FaceRect = new Rectangle(l_Rect.X + _BevelHeight, l_Rect.Y + _BevelHeight,
                                                 l_Rect.Width - _BevelHeight - _BevelDepth, l_Rect.Height - _BevelHeight - _BevelDepth);
            FillRounded(l_Graphics, l_Face, l_FaceRect);

            Image l_Icon = (_Locked && _LockedImage != null) ? _LockedImage : (_IconImage ?? Image);
            if (l_Icon != null)
            {
                // Scaled down (never up) to fit inside the corners, aspect ratio kept.
                int l_MaxWidth = Math.Max(1, l_FaceRect.Width - _CornerRadius);
                int l_MaxHeight = Math.Max(1, l_FaceRect.Height - _CornerRadius);
                float l_Scale = Math.Min(1f, Math.Min((float)l_MaxWidth / l_Icon.Width, (float)l_MaxHeight / l_Icon.Height));
                int l_Width = (int)(l_Icon.Width * l_Scale);
                int l_Height = (int)(l_Icon.Height * l_Scale);
                DrawImage(l_Graphics, l_Icon, new Rectangle(l_FaceRect.X + (l_FaceRect.Width - l_Width) / 2,
                                                            l_FaceRect.Y + (l_FaceRect.Height - l_Height) / 2, l_Width, l_Height));
            }

            if (!string.IsNullOrEmpty(Text) && Text.Trim().Length > 0)
            {
                TextRenderer.DrawText(l_Graphics, Text, Font, l_FaceRect, Enabled ? ForeColor : SystemColors.GrayText,
                                      TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }

            if (_AdditionalSymbol != null)
            {
                DrawImage(l_Graphics, _AdditionalSymbol, new Rectangle(l_FaceRect.Right - _CornerRadius / 2 - _AdditionalSymbol.Width,
                                                                       l_FaceRect.Y + (l_FaceRect.Height - _AdditionalSymbol.Height) / 2,
                                                                       _AdditionalSymbol.Width, _AdditionalSymbol.Height));
            }
        }

        #endregion

        #region Private methods

        private void DrawImage(Graphics p_Graphics, Image p_Image, Rectangle p_Target)
        {
            if (Enabled)
            {
                p_Graphics.DrawImage(p_Image, p_Target);
                return;
            }

            // Disabled: the image is drawn at 40 percent opacity.
            ColorMatrix l_Matrix = new ColorMatrix();
            l_Matrix.Matrix33 = 0.4f;
            using (ImageAttributes l_Attributes = new ImageAttributes())
            {
                l_Attributes.SetColorMatrix(l_Matrix);
                p_Graphics.DrawImage(p_Image, p_Target, 0, 0, p_Image.Width, p_Image.Height, GraphicsUnit.Pixel, l_Attributes);
            }
        }

        private void FillRounded(Graphics p_Graphics, Color p_Color, Rectangle p_Rect)
        {
            if (p_Rect.Width <= 0 || p_Rect.Height <= 0)
            {
                return;
            }

            using (GraphicsPath l_Path = GetRoundedPath(p_Rect))
            using (SolidBrush l_Brush = new SolidBrush(p_Color))
            {
                p_Graphics.FillPath(l_Brush, l_Path);
            }
        }

        private GraphicsPath GetRoundedPath(Rectangle p_Rect)
        {
            GraphicsPath l_Path = new GraphicsPath();
            int l_Diameter = Math.Min(2 * _CornerRadius, Math.Min(p_Rect.Width, p_Rect.Height));
            if (l_Diameter <= 0)
            {
                l_Path.AddRectangle(p_Rect);
                return l_Path;
            }

            l_Path.AddArc(p_Rect.X, p_Rect.Y, l_Diameter, l_Diameter, 180, 90);
            l_Path.AddArc(p_Rect.Right - l_Diameter, p_Rect.Y, l_Diameter, l_Diameter, 270, 90);
            l_Path.AddArc(p_Rect.Right - l_Diameter, p_Rect.Bottom - l_Diameter, l_Diameter, l_Diameter, 0, 90);
            l_Path.AddArc(p_Rect.X, p_Rect.Bottom - l_Diameter, l_Diameter, l_Diameter, 90, 90);
            l_Path.CloseFigure();
            return l_Path;
        }

        #endregion
    }
}
