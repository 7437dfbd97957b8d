/*
 * Converts a bitmap into one two-thirds as wide for an RGBG-style layout: each run of six source
 * pixels becomes four 32bpp destination pixels, and their twelve channels hold each source pixel's
 * red-or-blue value followed by its green value. Red and blue alternate from pixel to pixel, and
 * the row parity decides which comes first, so adjacent rows start with opposite colours.
 * BitmapConverter does all the work in one pass over raw bytes, moving a source cursor and a
 * destination cursor in step, one group per loop iteration. Begin and End do nothing, and Name and
 * Caption return fixed strings.
 */
using IIXCapLib.Base;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Plugin_RemapRGBG_02E8Xr2
{
    /// <summary>
    /// Converter with no state of its own: each call to BitmapConverter allocates and returns a new
    /// bitmap, and the source is only locked for reading.
    /// </summary>
    public class Plugin_RemapRGBG_02E8Xr2 : IPluginBaseBmpConverter
    {
        /// <summary>
        /// Begin and End are empty, so nothing needs to happen before or after a conversion.
        /// </summary>
        public void Begin() { }

        /// <summary>
        /// Returns a new bitmap of the same height whose width is ceil(width/12)*12*2/3.
        /// </summary>
        public Bitmap BitmapConverter(Bitmap srcBmp)
        {
            Bitmap dstBmp = null;
            int srcWidth, dstWidth, dstHeight;

            double internalCoefficient;
            int eachPixelByteCount = 4; // 32bpp
            // Six source pixels are consumed per loop iteration and turned into four destination
            // pixels, which gives the 2/3 width ratio.
            int patternTimes = 6;
            int patternPixelWidth = 4; // Width of "RGB"-Pixels
            // 12 --> Lowest common multiple of [B port count 2타 ( 2 + 1) * 4 = 12], and [ G port count 6타 ( 6 )]
            int patternWidth = 12; 

            /// Picture Info
            srcWidth = srcBmp.Width;
            // Source width padded up to a multiple of 12, so the padded row splits into whole
            // six-pixel groups and two-thirds of it is a whole number; for example, 100 pixels
            // pads to 108.
            int tmpSrcWidth = ((int)Math.Ceiling((double)srcWidth / patternWidth)) * patternWidth;
            /// Internal variable-value cal.
            internalCoefficient = ((double)tmpSrcWidth * patternPixelWidth) / patternTimes;
            // tmpSrcWidth*4/6 is exact because tmpSrcWidth is a multiple of 12, so dstWidth is a
            // multiple of 8; 108 gives 72, which is 18 groups of four, matching the 18 source
            // groups of six.
            dstWidth = (int)Math.Ceiling(internalCoefficient);
            dstHeight = srcBmp.Height;

            /// Instantiate dstBmp
            dstBmp = new Bitmap(dstWidth, dstHeight);

            // Get Bitmap meta data
            BitmapData srcData = srcBmp.LockBits(new Rectangle(0, 0, srcWidth, srcBmp.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            BitmapData dstData = dstBmp.LockBits(new Rectangle(0, 0, dstBmp.Width, dstBmp.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            // Get bytes of the source bitmap 
            int srcByteCount, dstByteCount;
            // Byte counts take each locked row as exactly width*4 bytes, which a 32bpp format
            // gives, so both arrays hold rows back to back with no gap between them.
            srcByteCount = srcWidth * srcBmp.Height * eachPixelByteCount;
            dstByteCount = dstWidth * dstHeight * eachPixelByteCount;
            byte[] srcBytes = new byte[srcByteCount];
            byte[] dstBytes = new byte[dstByteCount];
            // Only the source is copied in; dstBytes starts zeroed, so any byte the loop does not
            // write stays zero in the output.
            Marshal.Copy(srcData.Scan0, srcBytes, 0, srcBytes.Length);

            // srcBytesPosition and dstBytesPosition are byte cursors. eachHorizCnt counts the
            // bytes covered in the current padded source row, modulo4Cnt does the same for the
            // current destination row, and switcher counts finished source rows to pick the
            // parity.
            int srcBytesPosition = 0;
            int dstBytesPosition = 0;
            double eachHorizCnt = 0;
            double modulo4Cnt = 0;
            int switcher = 0;
            int srcBytesLen = srcBytes.Length;
            int dstBytesLen = dstBytes.Length;

            // Channel values of the current six-pixel group; they persist across iterations, so a
            // slot that cannot be read at the end of the buffer keeps the previous group's value.
            byte pix1R = 0, pix2R = 0, pix3R = 0, pix4R = 0, pix5R = 0, pix6R = 0;
            byte pix1G = 0, pix2G = 0, pix3G = 0, pix4G = 0, pix5G = 0, pix6G = 0;
            byte pix1B = 0, pix2B = 0, pix3B = 0, pix4B = 0, pix5B = 0, pix6B = 0;

            // The loop ends as soon as the source cursor reaches the buffer end, which happens
            // right after the final row's last real group, so any padding groups of that row are
            // not written and stay zero.
            while (srcBytesPosition < srcBytesLen) // re-sampling count coverage  = src bitmap
            {
                /// process source bitmap
                if (srcBytesPosition <= srcBytesLen - eachPixelByteCount)
                {
                    // Within the 32bpp layout, byte 2 is red, byte 1 is green and byte 0 is blue.
                    pix1R = srcBytes[srcBytesPosition + 2];
                    pix1G = srcBytes[srcBytesPosition + 1];
                    pix1B = srcBytes[srcBytesPosition + 0];
                }
                // These guards only stop reads past the end of the whole buffer; in any other row
                // whose width is not a multiple of six, the last group's extra slots read the
                // first pixels of the next row.
                if (srcBytesPosition <= srcBytesLen - eachPixelByteCount * 2)
                {
                    pix2R = srcBytes[srcBytesPosition + 2 + eachPixelByteCount * 1];
                    pix2G = srcBytes[srcBytesPosition + 1 + eachPixelByteCount * 1];
                    pix2B = srcBytes[srcBytesPosition + 0 + eachPixelByteCount * 1];
                }
                if (srcBytesPosition <= srcBytesLen - eachPixelByteCount * 3)
                {
                    pix3R = srcBytes[srcBytesPosition + 2 + eachPixelByteCount * 2];
                    pix3G = srcBytes[srcBytesPosition + 1 + eachPixelByteCount * 2];
                    pix3B = srcBytes[srcBytesPosition + 0 + eachPixelByteCount * 2];
                }
                if (srcBytesPosition <= srcBytesLen - eachPixelByteCount * 4)
                {
                    pix4R = srcBytes[srcBytesPosition + 2 + eachPixelByteCount * 3];
                    pix4G = srcBytes[srcBytesPosition + 1 + eachPixelByteCount * 3];
                    pix4B = srcBytes[srcBytesPosition + 0 + eachPixelByteCount * 3];
                }
                if (srcBytesPosition <= srcBytesLen - eachPixelByteCount * 5)
                {
                    pix5R = srcBytes[srcBytesPosition + 2 + eachPixelByteCount * 4];
                    pix5G = srcBytes[srcBytesPosition + 1 + eachPixelByteCount * 4];
                    pix5B = srcBytes[srcBytesPosition + 0 + eachPixelByteCount * 4];
                }
                if (srcBytesPosition <= srcBytesLen - eachPixelByteCount * 6)
                {
                    pix6R = srcBytes[srcBytesPosition + 2 + eachPixelByteCount * 5];
                    pix6G = srcBytes[srcBytesPosition + 1 + eachPixelByteCount * 5];
                    pix6B = srcBytes[srcBytesPosition + 0 + eachPixelByteCount * 5];
                }

                /// generate dest bitmap
                // RGB format for LCD
                // This processing is a bit tricky, since spec. is BGRG

                if (switcher % 2 == 0) // if Line number is even
                {
                    // Even parity: across the four outputs the channel order is R1 G1 B2 G2 R3 G3
                    // B4 G4 R5 G5 B6 G6, filling each output's red, green, then blue byte, so
                    // output pixel 2's red byte holds source pixel 2's green.
                    if (dstBytesPosition <= dstBytesLen - eachPixelByteCount)
                    {
                        dstBytes[dstBytesPosition + 2] = pix1R;
                        dstBytes[dstBytesPosition + 1] = pix1G;
                        dstBytes[dstBytesPosition + 0] = pix2B;
                    }
                    if (dstBytesPosition <= dstBytesLen - eachPixelByteCount * 2)
                    {
                        dstBytes[dstBytesPosition + 2 + eachPixelByteCount] = pix2G;
                        dstBytes[dstBytesPosition + 1 + eachPixelByteCount] = pix3R;
                        dstBytes[dstBytesPosition + 0 + eachPixelByteCount] = pix3G;
                    }
                    if (dstBytesPosition <= dstBytesLen - eachPixelByteCount * 3)
                    {
                        dstBytes[dstBytesPosition + 2 + eachPixelByteCount * 2] = pix4B;
                        dstBytes[dstBytesPosition + 1 + eachPixelByteCount * 2] = pix4G;
                        dstBytes[dstBytesPosition + 0 + eachPixelByteCount * 2] = pix5R;
                    }
                    if (dstBytesPosition <= dstBytesLen - eachPixelByteCount * 4)
                    {
                        dstBytes[dstBytesPosition + 2 + eachPixelByteCount * 3] = pix5G;
                        dstBytes[dstBytesPosition + 1 + eachPixelByteCount * 3] = pix6B;
                        dstBytes[dstBytesPosition + 0 + eachPixelByteCount * 3] = pix6G;
                    }
                }
                else // if Line number is odd
                {
                    // Odd parity uses the same slots with red and blue swapped: B1 G1 R2 G2 B3 G3
                    // R4 G4 B5 G5 R6 G6.
                    if (dstBytesPosition <= dstBytesLen - eachPixelByteCount)
                    {
                        dstBytes[dstBytesPosition + 2] = pix1B;
                        dstBytes[dstBytesPosition + 1] = pix1G;
                        dstBytes[dstBytesPosition + 0] = pix2R;
                    }
                    if (dstBytesPosition <= dstBytesLen - eachPixelByteCount * 2)
                    {
                        dstBytes[dstBytesPosition + 2 + eachPixelByteCount] = pix2G;
                        dstBytes[dstBytesPosition + 1 + eachPixelByteCount] = pix3B;
                        dstBytes[dstBytesPosition + 0 + eachPixelByteCount] = pix3G;
                    }
                    if (dstBytesPosition <= dstBytesLen - eachPixelByteCount * 3)
                    {
                        dstBytes[dstBytesPosition + 2 + eachPixelByteCount * 2] = pix4R;
                        dstBytes[dstBytesPosition + 1 + eachPixelByteCount * 2] = pix4G;
                        dstBytes[dstBytesPosition + 0 + eachPixelByteCount * 2] = pix5B;
                    }
                    if (dstBytesPosition <= dstBytesLen - eachPixelByteCount * 4)
                    {
                        dstBytes[dstBytesPosition + 2 + eachPixelByteCount * 3] = pix5G;
                        dstBytes[dstBytesPosition + 1 + eachPixelByteCount * 3] = pix6R;
                        dstBytes[dstBytesPosition + 0 + eachPixelByteCount * 3] = pix6G;
                    }
                }


                
                // The source cursor moves only while eachHorizCnt is inside the real row; during
                // padding groups it stays put, so those groups re-encode the pixels at the start
                // of the next row.
                if (eachHorizCnt < srcWidth * eachPixelByteCount)
                {
                    // A group that reaches the row end advances only by the pixels left: for width
                    // 100 the group at byte 384 has 100%6=4 pixels, so the cursor moves 16 bytes
                    // to 400, the next row's start, rather than 24.
                    if (Math.Floor((eachHorizCnt + eachPixelByteCount * patternTimes) / (srcWidth * eachPixelByteCount)) >= 1)
                    {
                        if (srcWidth % patternTimes == 0)
                        {
                            srcBytesPosition += eachPixelByteCount * patternTimes;
                        }
                        else
                        {
                            srcBytesPosition += eachPixelByteCount * (srcWidth % patternTimes);
                        }
                    }
                    else
                    {
                        srcBytesPosition += eachPixelByteCount * patternTimes;
                    }
                }

                // The row counter wraps on the padded width: with 108 padded pixels (432 bytes) it
                // resets when the next group would reach 432, after 18 iterations, and switcher
                // then flips the parity.
                if (Math.Floor((eachHorizCnt + eachPixelByteCount * patternTimes) / (tmpSrcWidth * eachPixelByteCount)) == 1)
                {
                    eachHorizCnt = 0;
                    switcher++;
                }
                else
                {
                    eachHorizCnt += eachPixelByteCount * patternTimes;
                }


                // Calc. dstBytes pointer

                if (Math.Floor((modulo4Cnt + eachPixelByteCount * patternPixelWidth) / (dstWidth * eachPixelByteCount)) == 1)
                {
                    // The destination row ends after dstWidth/4 groups, on the same iteration as
                    // the source row wraps (18 for width 100), so each source row lands on its own
                    // destination row.
                    if ((dstWidth % patternPixelWidth) == 0)
                    {
                        dstBytesPosition += eachPixelByteCount * patternPixelWidth;
                    }
                    else
                    {
                        dstBytesPosition += eachPixelByteCount * (dstWidth % patternPixelWidth);
                    }

                    modulo4Cnt = 0;
                }
                else
                {
                    dstBytesPosition += eachPixelByteCount * patternPixelWidth;
                    modulo4Cnt += eachPixelByteCount * patternPixelWidth;
                }
            }

            // Copy to bitmap
            Marshal.Copy(dstBytes, 0, dstData.Scan0, dstBytes.Length);
            // Unlock
            srcBmp.UnlockBits(srcData);
            // The destination is unlocked only after Marshal.Copy has filled its locked buffer,
            // since the pointer in dstData is valid only while the bits stay locked.
            dstBmp.UnlockBits(dstData);
            return dstBmp;
        }

        public string Caption
        {get
            {
                // Two caption lines joined with the platform newline.
                return "for RGBG-Bypass of COG driver" + Environment.NewLine 
                    +"Remap x2/3 for RGBG (8 multiples)";
            }
        }

        public void End(){}

        public string Name
        {
            get
            {
                return "Remap RGBG: 02E8Xr2";
            }
        }
    }
}
