// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: an in-memory document with
// layers, groups and objects (what baking writes), object attributes and a no-op view table.
// Not Rhino's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        static RhinoDoc active;

        RhinoDoc()
        {
            Layers = new LayerTable();
            Objects = new ObjectTable();
            Groups = new GroupTable(Objects);
            Views = new ViewTable();
        }

        /// <summary>The document in use; an empty one is created on first use. Settable so a test can start afresh.</summary>
        public static RhinoDoc ActiveDoc
        {
            // Unlike Rhino, where ActiveDoc can be null when no document is open, this getter
            // never returns null: a null set here is replaced by a new empty document on the next
            // read.
            get => active ?? (active = new RhinoDoc());
            set => active = value;
        }

        /// <summary>A new empty document (the template name is ignored).</summary>
        public static RhinoDoc CreateHeadless(string modelTemplateFileName) => new RhinoDoc();

        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public LayerTable Layers { get; }
        public GroupTable Groups { get; }
        public ObjectTable Objects { get; }
        public ViewTable Views { get; }
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }

    public class ObjectAttributes
    {
        readonly List<int> groups = new List<int>();

        public int LayerIndex { get; set; }
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;
        public Color ObjectColor { get; set; } = Color.Black;
        public string Name { get; set; }

        public int[] GetGroupList() => groups.ToArray();
        public void AddToGroup(int groupIndex) { if (!groups.Contains(groupIndex)) groups.Add(groupIndex); }

        public ObjectAttributes Duplicate()
        {
            var a = new ObjectAttributes { LayerIndex = LayerIndex, ColorSource = ColorSource, ObjectColor = ObjectColor, Name = Name };
            a.groups.AddRange(groups);
            return a;
        }
    }

    public class Layer
    {
        public string Name { get; set; }
        public Color Color { get; set; } = Color.Black;
        public int Index { get; internal set; } = -1;
        public override string ToString() => Name;
    }

    /// <summary>An object held by the document: its id, its geometry and its attributes.</summary>
    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Id = Guid.NewGuid();
            Geometry = geometry;
            Attributes = attributes;
        }
        public Guid Id { get; }
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class LayerTable : IEnumerable<Layer>
    {
        readonly List<Layer> layers = new List<Layer>();

        public int Count => layers.Count;
        public Layer this[int index] => layers[index];

        /// <summary>The layer with that name (case-insensitive), or null.</summary>
        public Layer FindName(string layerName) =>
            layers.FirstOrDefault(l => string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));

        /// <summary>Adds a layer and returns its index, or -1 if the name is empty or taken.</summary>
        public int Add(string layerName, Color layerColor)
        {
            if (string.IsNullOrEmpty(layerName) || FindName(layerName) != null) return -1;
            var l = new Layer { Name = layerName, Color = layerColor, Index = layers.Count };
            layers.Add(l);
            return l.Index;
        }

        public int Add(Layer layer) => layer == null ? -1 : Add(layer.Name, layer.Color);

        public IEnumerator<Layer> GetEnumerator() => layers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GroupTable
    {
        readonly ObjectTable objects;
        int count;
        internal GroupTable(ObjectTable objects) { this.objects = objects; }

        public int Count => count;

        public int Add() => count++;

        /// <summary>Makes a new group holding the objects with these ids; returns its index.</summary>
        public int Add(IEnumerable<Guid> objectIds)
        {
            int index = count++;
            foreach (var id in objectIds ?? Enumerable.Empty<Guid>())
                objects.Find(id)?.Attributes.AddToGroup(index);
            return index;
        }

        public RhinoObject[] GroupMembers(int groupIndex) =>
            objects.Where(o => o.Attributes.GetGroupList().Contains(groupIndex)).ToArray();
    }

    /// <summary>The document's objects, in the order they were added.</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly List<RhinoObject> items = new List<RhinoObject>();

        public int Count => items.Count;
        public RhinoObject Find(Guid objectId) => items.FirstOrDefault(o => o.Id == objectId);

        Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null || !geometry.IsValid) return Guid.Empty;
            var o = new RhinoObject(geometry.Duplicate(), attributes?.Duplicate() ?? new ObjectAttributes());
            items.Add(o);
            return o.Id;
        }

        public Guid AddCurve(Curve curve) => Add(curve, null);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddLine(Line line) => AddLine(line, null);
        public Guid AddLine(Line line, ObjectAttributes attributes) => Add(new LineCurve(line), attributes);
        public Guid AddLine(Point3d from, Point3d to) => AddLine(new Line(from, to), null);
        public Guid AddPolyline(IEnumerable<Point3d> points) => AddPolyline(points, null);
        public Guid AddPolyline(IEnumerable<Point3d> points, ObjectAttributes attributes) => Add(new PolylineCurve(points), attributes);
        public Guid AddPoint(Point3d point) => Add(new Geometry.Point(point), null);
        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Geometry.Point(point), attributes);
        public Guid AddTextDot(TextDot dot) => Add(dot, null);
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => Add(dot, attributes);
        public Guid AddTextDot(string text, Point3d location) => Add(new TextDot(text, location), null);
        public Guid AddTextDot(string text, Point3d location, ObjectAttributes attributes) => Add(new TextDot(text, location), attributes);
        public Guid AddBrep(Brep brep) => Add(brep, null);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
        public Guid AddSurface(Surface surface) => Add(surface, null);
        public Guid AddSurface(Surface surface, ObjectAttributes attributes) => Add(surface, attributes);

        public IEnumerator<RhinoObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>There are no views here; Redraw does nothing.</summary>
    public class ViewTable
    {
        public void Redraw() { }
    }
}
