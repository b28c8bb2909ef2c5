using System.Globalization;
using UnityEngine;

namespace DB.XML
{
    public static class XmlTools
    {
        // "#RRGGBBAA"
        public static string ColorToString(Color32 color)
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.r, color.g, color.b, color.a);
        }

        // Reads "#RRGGBB" or "#RRGGBBAA" (the '#' is optional) or "r,g,b[,a]" bytes; null when it is neither.
        public static Color32? ParseColor(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim();
            if (text.Contains(","))
            {
                string[] parts = text.Split(',');
                if (parts.Length < 3 || parts.Length > 4)
                {
                    return null;
                }
                var bytes = new byte[] { 0, 0, 0, 255 };
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!byte.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out bytes[i]))
                    {
                        return null;
                    }
                }
                return new Color32(bytes[0], bytes[1], bytes[2], bytes[3]);
            }
            if (text.StartsWith("#"))
            {
                text = text.Substring(1);
            }
            if ((text.Length != 6 && text.Length != 8)
                || !uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                return null;
            }
            if (text.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }
            return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }
    }
}
