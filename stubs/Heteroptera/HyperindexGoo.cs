// Stand-in for the Heteroptera Grasshopper library, which no registry serves: the goo that wraps a
// node addressed by a tree path and an index within it, as src/MelriTo/GraphNet.cs uses it.
// Not Heteroptera's code. The node type is a parameter, since this assembly cannot see the
// program's own node class; GraphNet.cs names the closed type through a using alias.
using System;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Heteroptera
{
    public class HyperindexGoo<TNode> : GH_Goo<TNode> where TNode : class
    {
        public HyperindexGoo(TNode node)
        {
            Value = node;
        }

        /// <summary>
        /// The node at <paramref name="index"/> of the branch at <paramref name="path"/>, built
        /// through the node type's (GH_Path, int) constructor.
        /// </summary>
        public HyperindexGoo(GH_Path path, int index)
        {
            Value = (TNode)Activator.CreateInstance(typeof(TNode), path, index);
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "Hyperindex";

        public override string TypeDescription => "A node addressed by a path and an index";

        public override IGH_Goo Duplicate() => new HyperindexGoo<TNode>(Value);

        public override string ToString() => Value?.ToString() ?? "Null";
    }
}
