using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace MuQ
{
}
