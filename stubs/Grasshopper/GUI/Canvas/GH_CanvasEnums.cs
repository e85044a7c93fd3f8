// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: canvas enumerations (drawing channels, mouse responses, capsule palettes). Not Grasshopper's code.
namespace Grasshopper.GUI.Canvas
{
    /// <summary>The layers the canvas draws, in this order.</summary>
    public enum GH_CanvasChannel { Groups = 0, Wires = 10, Objects = 20, Overlay = 30 }

    /// <summary>What an object did with a mouse event.</summary>
    public enum GH_ObjectResponse { Ignore = 0, Capture = 1, Release = 2, Handled = 3 }

    /// <summary>Colour schemes of capsules.</summary>
    public enum GH_Palette { Normal, Hidden, Locked, Warning, Error, Black, White, Grey, Pink, Blue, Brown, Transparent }
}
