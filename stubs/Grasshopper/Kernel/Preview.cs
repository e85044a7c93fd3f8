// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: viewport preview arguments and interfaces (IGH_PreviewArgs, GH_PreviewArgs, GH_PreviewWireArgs, GH_PreviewMeshArgs, IGH_PreviewData, IGH_PreviewObject). Not Grasshopper's code.
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>What a document object gets when the viewport asks it to draw its preview.</summary>
    public interface IGH_PreviewArgs
    {
        GH_Document Document { get; }
        DisplayPipeline Display { get; }
        RhinoViewport Viewport { get; }
        Color WireColour { get; }
        Color WireColour_Selected { get; }
        DisplayMaterial ShadeMaterial { get; }
        DisplayMaterial ShadeMaterial_Selected { get; }
        int DefaultCurveThickness { get; }
        MeshingParameters MeshingParameters { get; }
    }

    /// <summary>
    /// Concrete preview arguments around a display pipeline (for instance one that draws to a
    /// bitmap), with the host's default preview colours; every value can be changed.
    /// </summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display) : this(display, new RhinoViewport(), null) { }

        public GH_PreviewArgs(DisplayPipeline display, RhinoViewport viewport, GH_Document document)
        {
            Display = display;
            Viewport = viewport ?? new RhinoViewport();
            Document = document;
            WireColour = Color.FromArgb(150, 0, 0);
            WireColour_Selected = Color.FromArgb(0, 150, 0);
            ShadeMaterial = new DisplayMaterial(Color.FromArgb(150, 0, 0), 0.5);
            ShadeMaterial_Selected = new DisplayMaterial(Color.FromArgb(0, 150, 0), 0.5);
            DefaultCurveThickness = 2;
            MeshingParameters = new MeshingParameters();
        }

        public GH_Document Document { get; set; }
        public DisplayPipeline Display { get; set; }
        public RhinoViewport Viewport { get; set; }
        public Color WireColour { get; set; }
        public Color WireColour_Selected { get; set; }
        public DisplayMaterial ShadeMaterial { get; set; }
        public DisplayMaterial ShadeMaterial_Selected { get; set; }
        public int DefaultCurveThickness { get; set; }
        public MeshingParameters MeshingParameters { get; set; }
    }

    /// <summary>Arguments for drawing wires of one data item.</summary>
    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(RhinoViewport viewport, DisplayPipeline pipeline, Color colour, int thickness)
        {
            Viewport = viewport;
            Pipeline = pipeline;
            Color = colour;
            Thickness = thickness;
        }

        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    /// <summary>Arguments for drawing shaded meshes of one data item.</summary>
    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(RhinoViewport viewport, DisplayPipeline pipeline, DisplayMaterial material, MeshingParameters meshingParameters)
        {
            Viewport = viewport;
            Pipeline = pipeline;
            Material = material;
            MeshingParameters = meshingParameters;
        }

        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public DisplayMaterial Material { get; }
        public MeshingParameters MeshingParameters { get; }
    }

    /// <summary>A data item that can draw itself.</summary>
    public interface IGH_PreviewData
    {
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
        BoundingBox ClippingBox { get; }
    }

    /// <summary>A document object that draws a preview.</summary>
    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(IGH_PreviewArgs args);
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }
}
