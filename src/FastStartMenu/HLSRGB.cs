using System;
using System.Drawing;

namespace FastStartMenu
{
    /// <summary>
    /// Colour held as hue, luminance and saturation
    /// </summary>
    class HLSRGB
    {
        private float _hue;
        private float _luminance;
        private float _saturation;
        private int _alpha;

        /// <summary>
        /// Convert from an RGB colour
        /// </summary>
        /// <param name="color">Colour to convert</param>
        public HLSRGB(Color color)
        {
            _alpha = color.A;
            // GetHue returns degrees, 0..360. Dividing by 360 brings hue into the 0..1 range that
            // ToRgb and the ±1/3 offsets assume.
            _hue = color.GetHue() / 360;
            _luminance = color.GetBrightness();
            _saturation = color.GetSaturation();
        }

        /// <summary>
        /// Luminance, from 0 (black) to 1 (white)
        /// </summary>
        public float Luminance
        {
            get { return _luminance; }
        }

        /// <summary>
        /// The colour in RGB
        /// </summary>
        public Color Color
        {
            get
            {
                // q is the top of the channel range and p = 2L - q the bottom. For L = 0.25 and S
                // = 1, q = 0.5 and p = 0.
                float q = _luminance < 0.5f ? _luminance * (1 + _saturation) : _luminance + _saturation - _luminance * _saturation;
                float p = 2 * _luminance - q;
                // Red, green and blue sample the hue a third of the circle apart.
                return Color.FromArgb(_alpha, ToRgb(p, q, _hue + 1f / 3), ToRgb(p, q, _hue), ToRgb(p, q, _hue - 1f / 3));
            }
        }

        /// <summary>
        /// Lower the luminance by a fraction of itself
        /// </summary>
        /// <param name="amount">Fraction, from 0 to 1</param>
        public void DarkenColor(float amount)
        {
            // An amount of 0.5 takes a luminance of 0.6 to 0.3.
            _luminance *= 1 - amount;
        }

        /// <summary>
        /// Raise the luminance by a fraction of the way to white
        /// </summary>
        /// <param name="amount">Fraction, from 0 to 1</param>
        public void LightenColor(float amount)
        {
            // An amount of 0.5 takes a luminance of 0.6 to 0.8.
            _luminance += (1 - _luminance) * amount;
        }

        private static int ToRgb(float p, float q, float hue)
        {
            // Wrap hue shifted by ±1/3 back into 0..1.
            if (hue < 0)
                hue += 1;
            if (hue > 1)
                hue -= 1;
            float value = p;
            // Rising ramp, plateau at q, falling ramp, then floor at p. With p = 0, q = 0.5 and
            // hue = 1/12 the value is 0.25, giving 64.
            if (hue < 1f / 6)
                value = p + (q - p) * 6 * hue;
            else if (hue < 0.5f)
                value = q;
            else if (hue < 2f / 3)
                value = p + (q - p) * (2f / 3 - hue) * 6;
            return (int)Math.Round(value * 255);
        }
    }
}
