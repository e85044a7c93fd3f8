using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace MuQ.Example
{
    /// <summary>
    /// Does Grasshopper's part, and no more: loads the plug-in, places one of its components on a
    /// document, hands it input, solves the document, prints the outputs and renders the
    /// component's capsule to a PNG file.
    /// </summary>
    public static class Program
    {
        // A tetrahedral muqarnas (three nodes at level 0, one at level 2) as MuQ's JSON encodes it.
        const string Json = "{\"N\":\"MPgk+tAHJPoAANwFAAAM/g==\",\"L\":\"AADQBw==\",\"R\":\"AAABAAIAAwE=\"," +
                            "\"E\":\"AAEAAgADAQIBAwID\",\"Q\":\"AABeAQAAwAE=\",\"S\":\"AAAAAAAA8D8=\",\"D\":\"3\"}";

        public static int Main(string[] args)
        {
            var here = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var plugin = Assembly.LoadFrom(Path.Combine(here, "MuQ.dll"));

            foreach (var t in plugin.GetTypes().Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t) && !t.IsAbstract))
                Console.WriteLine($"PriorityLoad: {((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad()}");
            var icon = Instances.ComponentServer.GetCategoryIcon("MuQ");
            Console.WriteLine($"Category icon \"MuQ\": {(icon == null ? "none" : $"{icon.Width}x{icon.Height}")}");
            foreach (var t in plugin.GetTypes().Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var info = (GH_AssemblyInfo)Activator.CreateInstance(t);
                Console.WriteLine($"Plug-in: {info.Name} {info.Version} by {info.AuthorName} ({info.Id})");
                Console.WriteLine($"         {info.Description}");
            }

            var doc = new GH_Document();
            var component = (GH_Component)Activator.CreateInstance(plugin.GetTypes().Single(t => t.Name == "FromJSON"));
            component.CreateAttributes();
            component.Attributes.Pivot = new System.Drawing.PointF(0, 0);
            doc.AddObject(component, false);
            ((IGH_PersistentParam)component.Params.Input[0]).SetPersistentData(Json);
            ((IGH_PersistentParam)component.Params.Input[1]).SetPersistentData(true);
            doc.NewSolution(false);

            Console.WriteLine($"Solved {component.Name}:");
            foreach (var message in component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Concat(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning)))
                Console.WriteLine($"  message: {message}");
            foreach (var output in component.Params.Output)
                foreach (var item in output.VolatileData.AllData(true))
                    Console.WriteLine($"  {output.Name}: {item}");

            var png = Path.GetFullPath(args.Length > 0 ? args[0] : "example.png");
            using (var bitmap = new GH_Canvas(doc).RenderObject(component))
                bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            Console.WriteLine($"Capsule rendered to {png}");
            return 0;
        }
    }
}
