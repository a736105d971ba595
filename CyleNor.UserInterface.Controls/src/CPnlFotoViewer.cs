/*
 * Shows an image in a picture box with fixed zoom steps of 1, 2, 4 and 8 and lets the user pan by
 * dragging while zoomed. The image is first fitted into an envelope rectangle that has the picture
 * box's aspect ratio; the zoom area is a source rectangle in image pixels, the envelope's size
 * divided by the zoom value, which is redrawn into a new bitmap of the picture box's size on every
 * change. Zoom buttons resize the zoom area around its centre through UpdateZoom, while mouse
 * down, move and up drag it, with the Paint handler throttling how often a drag redraws. Cancel is
 * wired to a handler supplied by the creator.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Class defining a photo viewer panel
    /// </summary>
    public partial class CPnlFotoViewer : UserControl
    {
        #region private constants

        private const string _IconPath = "./images/popup/special";

        /// <summary>
        /// Zoom doubles and halves between these bounds, so only 1, 2, 4 and 8 occur.
        /// </summary>
        private const int _MaxZoom = 8;
        private const int _MinZoom = 1;

        #endregion

        #region private members

        /// <summary>
        /// Source image, owned by the caller; Dispose leaves it alone.
        /// </summary>
        private Image _LoadedImage;

        /// <summary>
        /// Part of the image, in image pixel coordinates, currently drawn into the picture box.
        /// </summary>
        private Rectangle _ZoomArea;

        /// <summary>
        /// Rectangle of the picture box's aspect ratio that just encloses the image; at zoom 1 the
        /// zoom area has exactly this size.
        /// </summary>
        private Rectangle _EnvelopeImageRectangle;

        /// <summary>
        /// Current zoom factor; the zoom area is the envelope divided by this value.
        /// </summary>
        private int _ZoomValue;

        /// <summary>
        /// True between mouse down and mouse up on the picture box, i.e. while a drag is in
        /// progress.
        /// </summary>
        private bool _Clicked;

        /// <summary>
        /// Mouse position at mouse down; drag offsets are measured from this point, not from the
        /// previous move.
        /// </summary>
        private int _OldX;

        private int _OldY;

        /// <summary>
        /// Set after a drag frame is drawn and cleared by the Paint handler, so mouse moves are
        /// skipped until the previous frame has been painted.
        /// </summary>
        private bool _ImageUnpainted;

        /// <summary>
        /// Last drag offset in screen pixels; mouse up reuses it to commit the final position.
        /// </summary>
        private int _CurrentdX;

        private int _CurrentdY;


        #endregion

        #region Construction / Destruction

        /// <summary>
        /// initializes a new instance of the CPnlFotoViewer class.
        /// </summary>
        public CPnlFotoViewer(EventHandler p_Cancel, Image p_Image)
        {
            InitializeComponent();

            // The creator's handler is attached directly, so the panel does nothing of its own on
            // Cancel.
            _BtnCancel.Click += p_Cancel;

            _LoadedImage = p_Image;
            _ZoomValue = _MinZoom;

            _ZoomArea.X = 0;
            _ZoomArea.Y = 0;

            // Must run after InitializeComponent, because it reads the picture box's client size.
            _EnvelopeImageRectangle = CalculateEnvelopeImageRecangle();

            // Scales the panel and picture box for the platform and keeps the button column pinned
            // to the right edge.
            if (CConfiguration.Instance != null)
            {
                Size = CConfiguration.Instance.Platform.GetScaledSize(Size);
                _PictureBox1.Size = CConfiguration.Instance.Platform.GetScaledSize(_PictureBox1.Size);
                _TableLayoutPanel.Width = CConfiguration.Instance.Platform.GetScaledDimension(_TableLayoutPanel.Width);
                _TableLayoutPanel.Left = Width - _TableLayoutPanel.Width;
            }


            // Draws the image at zoom 1 before the panel is first shown.
            UpdateZoom();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// called after loading of the dialog box
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private void OnLoad(object sender, System.EventArgs e)
        {
            if (CConfiguration.Instance != null)
            {
                _BtnCancel.IconImage = CImageLoader.Load(_IconPath, "fotoviewer0.png");
                _BtnZoomIn.IconImage = CImageLoader.Load(_IconPath, "fotoviewer1.png");
                _BtnZoomOut.IconImage = CImageLoader.Load(_IconPath, "fotoviewer2.png");
                _BtnCancel.Text = string.Empty;
                _BtnZoomIn.Text = string.Empty;
                _BtnZoomOut.Text = string.Empty;
            }
        }

        /// <summary>
        /// 
        /// Handles a click on the ZoomIn-Button.
        /// 
        /// </summary>
        /// <param name="sender">The _BtnZoomIn button.</param>
        /// <param name="e">Not used.</param>
        private void _BtnZoomIn_Click(object sender, EventArgs e)
        {
            // Zoom in is disabled at 8, so the clamp below only guards against being called there
            // anyway.
            _ZoomValue *= 2;
            if (_ZoomValue > _MaxZoom)
            {
                _ZoomValue = _MaxZoom;
            }
            else
            {
                // Keeps the centre fixed: the new area is half as wide, so moving X by a quarter
                // of the old width keeps the midpoint. Example: X 0, width 1000 gives X 250, width
                // 500, centre 500 in both.
                _ZoomArea.X = _ZoomArea.X + _ZoomArea.Width/4;
                _ZoomArea.Y = _ZoomArea.Y + _ZoomArea.Height/4;
            }
            UpdateZoom();
        }

        /// <summary>
        /// 
        /// Handles a click on the ZoomOut-Button.
        /// 
        /// </summary>
        /// <param name="sender">The _BtnZoomOut button.</param>
        /// <param name="e">Not used.</param>
        private void _BtnZoomOut_Click(object sender, EventArgs e)
        {
            // At zoom 1, 1/2 is 0 in integer division, so the clamp brings it back to 1 without
            // moving the area.
            _ZoomValue /= 2;
            if (_ZoomValue < _MinZoom)
            {
                _ZoomValue = _MinZoom;
            }
            else
            {
                // The area doubles in size, so moving back by half the old width keeps the centre.
                // Example: X 250, width 500 gives X 0, width 1000, centre 500.
                _ZoomArea.X = _ZoomArea.X - _ZoomArea.Width*1/2;
                _ZoomArea.Y = _ZoomArea.Y - _ZoomArea.Height*1/2;
            }
            UpdateZoom();
        }

        /// <summary>
        /// 
        /// Handles the mouse-move event over the PictureBox.
        /// 
        /// </summary>
        /// <param name="sender">Sender of the mouse-move-event.</param>
        /// <param name="e">The mouse-move-event.</param>
        private void _PictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            // Redraws at most once per paint, so fast mouse movement does not pile up re-renders.
            if ((_Clicked) && (!_ImageUnpainted))
            {
                _ImageUnpainted = true;
                // The offset is the press point minus the current point, so dragging left moves
                // the view right and the image follows the mouse.
                _CurrentdX = (_OldX - e.X);
                _CurrentdY = (_OldY - e.Y);
                CalculateMoveAndShowPic(_CurrentdX, _CurrentdY, false);
            }
        }

        /// <summary>
        /// 
        /// Handles the mouse-down event on the PictureBox.
        /// 
        /// </summary>
        /// <param name="sender">Sender of the mouse-down event.</param>
        /// <param name="e">The mouse-down event.</param>
        private void _PictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            if (!_Clicked)
            {
                // Ignores a second mouse down while a drag is already active.
                _Clicked = true;
                _OldX = e.X;
                _OldY = e.Y;
                _CurrentdX = 0;
                _CurrentdY = 0;
                Cursor = Cursors.SizeAll;
            }
        }

        /// <summary>
        /// 
        /// Handles the MouseUp-Event of the PictureBox.
        /// 
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse-event.</param>
        private void _PictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            if (_Clicked)
            {
                // Commits the last drawn position as the new zoom area; moves only preview it.
                CalculateMoveAndShowPic(_CurrentdX, _CurrentdY, true);
                _Clicked = false;
            
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// 
        /// Handles the Paint-Event of the PictureBox.
        /// 
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The PaintEvent.</param>
        private void _PictureBox1_Paint(object sender, PaintEventArgs e)
        {
            // Lets the next mouse move draw again once this frame has been painted.
            _ImageUnpainted = false;
        }

        /// <summary>
        /// 
        /// Calculates and shows the new Image after one or more mouse-move/mouse-down-event(s).
        /// 
        /// </summary>
        /// <param name="x">The X-coordinate of the new destination.</param>
        /// <param name="y">The Y-coordinate of the new destination.</param>
        /// <param name="changeZoomArea">Indicates, whether the ZoomArea should be changed or not. If changeZoomArea == true, the ZoomArea is replaced by the Calculated ZoomArea after all movement operations are done; if changeZoomArea == false, the ZoomArea isn't changed.</param>
        private void CalculateMoveAndShowPic(Int32 x, Int32 y, bool changeZoomArea)
        {
            // At zoom 1 the whole envelope is shown, so dragging has no effect.
            if (_ZoomValue > _MinZoom)
            {
                Rectangle tempZoomArea = new Rectangle();
                
                // Converts screen pixels to image pixels. Example: zoom area 500 wide in a 427
                // pixel box gives about 1.17, so a 100 pixel drag moves the area by 117 image
                // pixels.
                double zoomFactor = (double)_ZoomArea.Width / (double)_PictureBox1.Width;
                tempZoomArea.Y = _ZoomArea.Y + (int)(y * zoomFactor);
                tempZoomArea.X = _ZoomArea.X + (int)(x * zoomFactor);
                tempZoomArea.Height = _ZoomArea.Height;
                tempZoomArea.Width = _ZoomArea.Width;
                // Keeps the dragged area inside the image before drawing it.
                SetZoomAreaLimitXY(ref tempZoomArea);
                SetImageInPictureBox(ZoomImage(_LoadedImage, tempZoomArea, _PictureBox1.ClientRectangle));
                if (changeZoomArea)
                {
                    // Only mouse up stores the result, so each move during a drag is measured from
                    // the area as it was at mouse down.
                    _ZoomArea = tempZoomArea;
                }
            }
        }

        /// <summary>
        /// 
        /// Calculates the coordinates of the ZoomArea (including ScollBars).
        /// 
        /// </summary>
        /// <param name="tempZoomArea">The tempZoomArea.</param>
        private void SetZoomAreaLimitXY(ref Rectangle tempZoomArea)
        {
            if (_ZoomValue > _MinZoom)
            {
                // When zoomed in, the area is pushed back inside the image; the right and bottom
                // checks run last, so they win if the area is larger than the image.
                if (tempZoomArea.Y < 0)
                {
                    tempZoomArea.Y = 0;
                }
                if (tempZoomArea.X < 0)
                {
                    tempZoomArea.X = 0;
                }
                if ((tempZoomArea.Y + tempZoomArea.Height) > _LoadedImage.Height)
                {
                    tempZoomArea.Y = _LoadedImage.Height - tempZoomArea.Height;
                }
                if ((tempZoomArea.X + tempZoomArea.Width) > _LoadedImage.Width)
                {
                    tempZoomArea.X = _LoadedImage.Width - tempZoomArea.Width;
                }
            }
            else
            {
                // At zoom 1 the area equals the envelope and is centred on the image, so the extra
                // space is split evenly. Example: image 1000x500 with envelope 1000x749 gives X 0
                // and Y -124.
                tempZoomArea.X = (_LoadedImage.Width - _EnvelopeImageRectangle.Width) / 2;
                tempZoomArea.Y = (_LoadedImage.Height - _EnvelopeImageRectangle.Height) / 2;
            }
        }

        /// <summary>
        /// 
        /// Creates a new ScaledImage from the original image.
        /// 
        /// </summary>
        /// <param name="input">The original Image.</param>
        /// <param name="zoomArea">The area to show.</param>
        /// <param name="sourceArea">The target area.</param>
        /// <returns>The new Image.</returns>
        private Image ZoomImage(Image input, Rectangle zoomArea, Rectangle sourceArea)
        {
            // Returns a new bitmap of the target size each time; SetImageInPictureBox takes
            // ownership and disposes the previous one.
            Bitmap visibleRange = new Bitmap(sourceArea.Width, sourceArea.Height);
            using (Graphics gVisibleRange = Graphics.FromImage(visibleRange))
            {
                // Scales the zoom area of the source onto the whole target rectangle.
                gVisibleRange.DrawImage(input, sourceArea, zoomArea, GraphicsUnit.Pixel);
            }
            return visibleRange;
        }

        /// <summary>
        /// 
        /// Sets the given image in the DetailGraph-Image.
        /// 
        /// </summary>
        /// <param name="img">Image to be set in the picture box.</param>
        private void SetImageInPictureBox(Image img)
        {
            // The previous frame was created by ZoomImage and is owned here, so it is disposed
            // before being replaced.
            if (_PictureBox1.Image != null)
            {
                _PictureBox1.Image.Dispose();
                _PictureBox1.Image = null;
            }
            _PictureBox1.Image = img;
            // Refresh repaints at once, which also raises Paint and clears _ImageUnpainted.
            _PictureBox1.Refresh();
        }



        /// <summary>
        /// 
        /// Updates the zoom of the image.
        /// 
        /// </summary>
        private void UpdateZoom()
        {
            UpdateButtons();
            if (_LoadedImage != null)
            {
                // X and Y are kept while the size follows the zoom; zoom in/out have already moved
                // X and Y to keep the centre.
                _ZoomArea = new Rectangle(_ZoomArea.X,
                                          _ZoomArea.Y,
                                          _EnvelopeImageRectangle.Width/_ZoomValue,
                                          _EnvelopeImageRectangle.Height/_ZoomValue);

                SetZoomAreaLimitXY(ref _ZoomArea);
                SetImageInPictureBox(ZoomImage(_LoadedImage, _ZoomArea, _PictureBox1.ClientRectangle));
            }
        }

        /// <summary>
        /// 
        /// Calculates the EnvelopeImageRecangle.
        /// 
        /// </summary>
        /// <returns>The EnvelopeImageRecangle.</returns>
        private Rectangle CalculateEnvelopeImageRecangle()
        {
            // Starts from the image size; one side is then stretched to match the picture box's
            // aspect ratio.
            Rectangle envelopeImage = new Rectangle(new Point(0, 0), _LoadedImage.Size);
            double imageratio = (double) _LoadedImage.Width/_LoadedImage.Height;

            double targetratio = (double)_PictureBox1.ClientRectangle.Width / _PictureBox1.ClientRectangle.Height;

            // A wider image keeps its width and gets a taller envelope. Example: a 1000x500 image
            // in a 427x320 box (ratio about 1.33) gives 1000x749; a narrower image keeps its
            // height and gets a wider envelope.
            if (imageratio > targetratio)
            {
                envelopeImage.Width = _LoadedImage.Width;
                envelopeImage.Height = (int) (_LoadedImage.Width/targetratio);
            }
            else
            {
                envelopeImage.Width = (int) (_LoadedImage.Height*targetratio);
                envelopeImage.Height = _LoadedImage.Height;
            }
            return envelopeImage;
        }

        /// <summary>
        /// 
        /// Updates the buttons zoom in/out.
        /// 
        /// </summary>
        private void UpdateButtons()
        {
            // Zoom out is disabled at 1 and zoom in at 8; in between both stay enabled.
            if (_ZoomValue <= _MinZoom)
            {
                _BtnZoomOut.Enabled = false;
                _BtnZoomIn.Enabled = true;
            }
            else if (_ZoomValue >= _MaxZoom)
            {
                _BtnZoomIn.Enabled = false;
                _BtnZoomOut.Enabled = true;
            }
            else
            {
                _BtnZoomIn.Enabled = true;
                _BtnZoomOut.Enabled = true;
            }
        }

        /// <summary>
        /// 
        /// Cleans up any resources being used.
        /// 
        /// </summary>
        /// <param name="disposing">True > managed and unmanaged resources; false > otherwise</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // Disposes the button and picture box images; the picture box image is the last
                // frame made by ZoomImage.
                if (_BtnCancel.Image != null)
                {
                    _BtnCancel.Image.Dispose();
                    _BtnCancel.Image = null;
                }
                if (_BtnZoomIn.Image != null)
                {
                    _BtnZoomIn.Image.Dispose();
                    _BtnZoomIn.Image = null;
                }
                if (_BtnZoomOut.Image != null)
                {
                    _BtnZoomOut.Image.Dispose();
                    _BtnZoomOut.Image = null;
                }
                if (_PictureBox1.Image != null)
                {
                    _PictureBox1.Image.Dispose();
                    _PictureBox1.Image = null;
                }

                //Don't dispose _LoadedImage in this class, as it references objects created outside of this dialog, with a shared lifespan
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
