// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_FontServer, the fonts the canvas draws with. Not Grasshopper's code.
using System.Drawing;

namespace Grasshopper.Kernel
{
    public static class GH_FontServer
    {
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular);
        public static Font Small { get; } = new Font(FontFamily.GenericSansSerif, 6f, FontStyle.Regular);

        private static readonly Graphics s_measure = Graphics.FromImage(new Bitmap(1, 1));

        public static float StringWidth(string text, Font font)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            lock (s_measure) return s_measure.MeasureString(text, font).Width;
        }
    }
}
