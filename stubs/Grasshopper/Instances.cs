// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: the static Grasshopper.Instances (active canvas, component server) and GH_ComponentServer. Not Grasshopper's code.
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        private static GH_Canvas s_canvas;
        private static readonly object s_lock = new object();

        /// <summary>The canvas in use: made on first use (with a new, empty document); can be replaced.</summary>
        public static GH_Canvas ActiveCanvas
        {
            get
            {
                lock (s_lock) return s_canvas ?? (s_canvas = new GH_Canvas(new GH_Document()));
            }
            set
            {
                lock (s_lock) s_canvas = value;
            }
        }

        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>Keeps what plug-ins register when they load, such as the icons of their toolbar categories.</summary>
    public class GH_ComponentServer
    {
        private readonly Dictionary<string, Bitmap> m_categoryIcons = new Dictionary<string, Bitmap>();

        /// <summary>Registers the icon of a toolbar category (a later icon for the same name replaces it).</summary>
        public void AddCategoryIcon(string category, Bitmap icon)
        {
            lock (m_categoryIcons) m_categoryIcons[category] = icon;
        }

        /// <summary>The icon registered for the category, or null.</summary>
        public Bitmap GetCategoryIcon(string category)
        {
            lock (m_categoryIcons) return m_categoryIcons.TryGetValue(category, out var b) ? b : null;
        }

        public IList<string> CategoryNames
        {
            get { lock (m_categoryIcons) return new List<string>(m_categoryIcons.Keys); }
        }
    }
}
