using IIXCapLib.Base;
using System.Drawing;
using Xunit;

namespace Tests
{
    public class BitmapConverterTests
    {
        // Every channel of every pixel gets a value that no other one has.
        static Bitmap MakeSource(int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int v = 3 * (y * width + x) + 1;
                    bmp.SetPixel(x, y, Color.FromArgb(255, v, v + 1, v + 2));
                }
            return bmp;
        }

        // Sub-pixel k of a result row comes from source pixel k / 2 of the same row:
        // R g b g ... on even rows, b g R g ... on odd rows.
        static void AssertRow(Bitmap src, Bitmap dst, int y, int dstPixels)
        {
            for (int x = 0; x < dstPixels; x++)
            {
                Color d = dst.GetPixel(x, y);
                byte[] got = { d.R, d.G, d.B };
                for (int c = 0; c < 3; c++)
                {
                    int k = 3 * x + c;
                    Color s = src.GetPixel(k / 2, y);
                    byte want = k % 2 == 1 ? s.G : (k % 4 == 0) == (y % 2 == 0) ? s.R : s.B;
                    Assert.True(want == got[c], $"pixel ({x},{y}) channel {c}: want {want}, got {got[c]}");
                }
            }
        }

        static Bitmap Convert(Bitmap src)
        {
            IPluginBaseBmpConverter plugin = new Plugin_RemapRGBG_02E8Xr2.Plugin_RemapRGBG_02E8Xr2();
            plugin.Begin();
            Bitmap dst = plugin.BitmapConverter(src);
            plugin.End();
            return dst;
        }

        [Fact]
        public void ConvertsTwelveWideRowsToEightWideRgbg()
        {
            Bitmap src = MakeSource(12, 2);
            Bitmap dst = Convert(src);

            Assert.Equal(new Size(8, 2), dst.Size);
            AssertRow(src, dst, 0, 8);
            AssertRow(src, dst, 1, 8);
        }

        [Fact]
        public void StartsEachRowAtItsOwnFirstPixelWhenWidthIsNotAMultipleOfSix()
        {
            Bitmap src = MakeSource(14, 3);
            Bitmap dst = Convert(src);

            Assert.Equal(new Size(16, 3), dst.Size);
            // Result pixels 0..8 take sub-pixels from source pixels 0..13 only.
            for (int y = 0; y < 3; y++)
                AssertRow(src, dst, y, 9);

            // Narrower than one six-pixel group: result pixels 0..1 take source pixels 0..2 only.
            src = MakeSource(3, 3);
            dst = Convert(src);
            Assert.Equal(new Size(8, 3), dst.Size);
            for (int y = 0; y < 3; y++)
                AssertRow(src, dst, y, 2);
        }
    }
}
