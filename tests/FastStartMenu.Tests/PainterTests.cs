/*
 * Checks the painter and the HLS colour helper. A menu item's matched letters must be drawn in the
 * highlight colour with its luminance shifted by 0.3, darker if the highlight is light and lighter
 * otherwise. HLS conversion must round-trip colours, alpha included, and change luminance by the
 * expected amounts.
 */
using System.Drawing;
using Xunit;

namespace FastStartMenu.Tests
{
    public class PainterTests
    {
        [Fact]
        public void MenuItemMarksTheTypedLettersInTheMatchColour()
        {
            // Builds the expected match colour from the system highlight, so the test holds under
            // any colour scheme.
            HLSRGB hls = new HLSRGB(SystemColors.Highlight);
            if (hls.Luminance > 0.5)
                hls.DarkenColor(0.3f);
            else
                hls.LightenColor(0.3f);
            int match = hls.Color.ToArgb();

            using (Bitmap bitmap = new Bitmap(500, 480))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (StartMenuPainter painter = new NonVisualStyleStartMenuPainter(graphics, 50, 40, 16, true, new Rectangle(0, 0, 500, 480), null, null))
            {
                painter.DrawMenuBackground();
                painter.DrawMenuItem(null, "Notepad", new Rectangle(0, 50, 300, 22), new[] { new CharacterRange(0, 3) }, false);
                bool marked = false;
                // Row 61 crosses the item rectangle, which spans y 50 to 71. The first three
                // letters "Not" should fall within x 21 to 59 on that row. At x 250 the row is
                // past the text, so that pixel must not carry the match colour.
                for (int x = 21; x < 60; x++)
                    marked |= bitmap.GetPixel(x, 61).ToArgb() == match;
                Assert.True(marked);
                Assert.NotEqual(match, bitmap.GetPixel(250, 61).ToArgb());
            }
        }

        [Fact]
        public void HlsConvertsBackAndChangesLuminance()
        {
            foreach (Color color in new[] { Color.Red, Color.Gray, Color.FromArgb(128, 10, 200, 90), SystemColors.Highlight })
                Assert.Equal(color.ToArgb(), new HLSRGB(color).Color.ToArgb());

            HLSRGB dark = new HLSRGB(Color.White);
            dark.DarkenColor(0.3f);
            // White has luminance 1, so darkening by 0.3 leaves 0.7, compared to three decimals.
            Assert.Equal(0.7f, dark.Luminance, 3);
            HLSRGB light = new HLSRGB(Color.Navy);
            light.LightenColor(0.5f);
            // Navy (0,0,128) has luminance about 0.25. The result (64,64,255) has luminance about
            // 0.63, halfway from 0.25 to 1, with the same hue and full saturation.
            Assert.Equal(Color.FromArgb(64, 64, 255).ToArgb(), light.Color.ToArgb());
        }
    }
}
