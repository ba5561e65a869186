/*
 * Converts between System.Drawing.Color and hex strings both ways, writing alpha only when it is
 * not 255.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace ModeloDatos.Util
{
    public static class ColorConverter
    {
        // "#RRGGBB" for opaque colors, "#AARRGGBB" otherwise.
        public static string ColorToHexString(Color color)
        {
            // X2 pads each byte to two uppercase digits: R=5, G=160, B=255 gives "#05A0FF".
            if (color.A == 255)
                return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        // Reads "#RRGGBB" or "#AARRGGBB" (the '#' is optional); an empty value gives Color.Empty.
        public static Color HexStringToColor(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return Color.Empty;
            var valor = hex.Trim().TrimStart('#');
            // A non-hex value makes int.Parse throw FormatException.
            var argb = int.Parse(valor, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // Six digits carry no alpha, so FF is ORed in: "#336699" becomes 0xFF336699, opaque.
            if (valor.Length == 6)
                argb = unchecked((int)0xFF000000) | argb;
            return Color.FromArgb(argb);
        }
    }
}
