/*
 * Draws a bitmap onto a Graphics surface at one uniform opacity, using the native AlphaBlend
 * function from coredll.dll. Draw takes device contexts for the target and for a Graphics built on
 * the bitmap. It fills a BlendFunction and copies the whole bitmap, unscaled, to (x, y), then
 * releases both contexts.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms {
    
    internal static class AlphaDrawing
    {
        // constants
        public enum AlphaFormat : byte
        {
            AC_SRC_ALPHA = 0x01
        }
        public enum BlendFlags : byte
        {
            Zero = 0x00
        }
        public enum BlendOperation : byte
        {
            AC_SRC_OVER = 0x00
        }
        public enum SourceConstantAlpha : byte
        {
            Transparent = 0x00,
            Opaque = 0xff
        }

        /// <summary>
        /// Blends the source rectangle onto the destination. The BlendFunction goes by value as
        /// four bytes, so its field order must stay as declared.
        /// </summary>
        [DllImport("coredll.dll")] 
        internal static extern int AlphaBlend(IntPtr hdcDest, 
            int xDest, int yDest, int cxDest, int cyDest, 
            IntPtr hdcSrc, 
            int xSrc, int ySrc, int cxSrc, int cySrc, 
            BlendFunction blendFunction);

        // structure
        public struct BlendFunction
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        /// <summary>
        /// draw a bitmap using the GDI AlphaBlend function
        /// </summary>
        public static void Draw( Graphics gx, Bitmap image, byte transp, int x, int y )
        {
            using ( Graphics gxTmp = Graphics.FromImage(image) )
            {
                IntPtr hdcScreen = gx.GetHdc();
                IntPtr hdcBitmap = gxTmp.GetHdc();

                BlendFunction blend = new BlendFunction();
                blend.BlendOp = (byte)BlendOperation.AC_SRC_OVER;
                blend.BlendFlags = (byte)BlendFlags.Zero;
                // Constant opacity for every pixel: 0 leaves the target unchanged, 255 copies the
                // bitmap fully, and 128 mixes the two about half and half.
                blend.SourceConstantAlpha = transp;
                // Zero means any per-pixel alpha in the bitmap is ignored; only
                // SourceConstantAlpha controls transparency.
                blend.AlphaFormat = 0;

                AlphaBlend(hdcScreen, x, y, image.Width, image.Height, hdcBitmap, 0, 0, image.Width, image.Height, blend);

                gx.ReleaseHdc(hdcScreen);
                // Released here, before the using block disposes gxTmp at its end.
                gxTmp.ReleaseHdc(hdcBitmap);
            }
        }
    }

}
