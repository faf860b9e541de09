// A plain stand-in for the part of AutoCAD's .NET API that this plug-in, its example and its tests
// call: colours by index, with the RGB values of the standard indexes 1 to 9 only.
using System;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByAci
    }

    public class Color
    {
        // RGB of the indexes 1 to 9: red, yellow, green, cyan, blue, magenta, white, grey 128, grey 192.
        private static readonly int[] StandardRgb =
            { 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };

        private short index;

        public static Color FromColorIndex(ColorMethod method, short index) => new Color { index = index };

        public System.Drawing.Color ColorValue
        {
            get
            {
                if (index < 1 || index > StandardRgb.Length)
                    throw new NotSupportedException($"Color index {index} has no RGB value here.");
                int rgb = StandardRgb[index - 1];
                return System.Drawing.Color.FromArgb(rgb >> 16, (rgb >> 8) & 0xFF, rgb & 0xFF);
            }
        }
    }
}
