// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: RhinoGet.GetPolyline, which
// hands out the polyline the running example or test put in RhinoGet.NextPolyline in place of a
// pick in a viewport, and the command Result codes. Not Rhino's code.
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4, CancelModelessDialog = 5, ExitRhino = 0x0FFFFFFF }
}

namespace Rhino.Input
{
    public static class RhinoGet
    {
        /// <summary>
        /// What GetPolyline returns in place of a viewport pick. It stays set until changed;
        /// set it to null to make GetPolyline cancel.
        /// </summary>
        public static Polyline NextPolyline { get; set; }

        /// <summary>A copy of NextPolyline and Success; an empty polyline and Cancel when none was handed in.</summary>
        public static Result GetPolyline(out Polyline polyline)
        {
            if (NextPolyline == null || NextPolyline.Count == 0)
            {
                polyline = new Polyline();
                return Result.Cancel;
            }
            polyline = NextPolyline.Duplicate();
            return Result.Success;
        }
    }
}
