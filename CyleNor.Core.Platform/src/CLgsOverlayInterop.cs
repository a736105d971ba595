/*
 * Declares P/Invoke bindings to the native liblgsoverlay library for opening an overlay, writing
 * pixel data from a raw pointer, drawing transparency, closing it and fetching a frame buffer
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

// <summary>Overlay C interface</summary>
namespace CyleNor.Core.Platform
{
    internal static class CLgsOverlayInterop
    {
        /// <summary>
        /// Values after RGBN8888 count up from 0, so NRGB8888 is 1 through UYVY8888 at 4, and COUNT
        /// equals 5, the number of real formats.
        /// </summary>
        internal enum LgsPixelFormat
        {
            LGS_PXFMT_INVALID = -1,
            LGS_PXFMT_RGBN8888 = 0,
            LGS_PXFMT_NRGB8888,
            LGS_PXFMT_RGB888,
            LGS_PXFMT_BGR888,
            LGS_PXFMT_UYVY8888,
            LGS_PXFMT_COUNT
        }

        [DllImport("liblgsoverlay")]
        internal static extern int LgsOverlayOpen(int p_Wx, int p_Wy, int p_Ww, int p_Wh, int p_Ix, int p_Iy, int p_Iw, int p_Ih, LgsPixelFormat p_PixelFormat);
        [DllImport("liblgsoverlay")]
        internal static extern int LgsOverlayDrawTransparency();
        [DllImport("liblgsoverlay")]
        internal static extern int LgsOverlayWrite(IntPtr p_Scan0);
        [DllImport("liblgsoverlay")]
        internal static extern int LgsOverlay2Write(IntPtr p_Scan0);
        [DllImport("liblgsoverlay")]
        internal static extern int LgsOverlayClose();
        /// <summary>
        /// Because the pointer is passed by ref, the native function can store an address into the
        /// caller's variable.
        /// </summary>
        [DllImport("liblgsoverlay")]
        internal static extern int LgsOverlayGetFbVideoPtr(ref IntPtr p_FrameBufferPointer);
    }
}
