/*
 * Supplies Grasshopper with the plugin's assembly metadata: display name, icon resource,
 * description, fixed identifier, author fields and version string.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace MuQ
{
    public class MuQ7Info : GH_AssemblyInfo
    {
        public override string Name => "MuQ";

        public override Bitmap Icon => GallaVan.Properties.Resources.muq24;

        public override string Description => "Create free style muqarnas geometries";

        /// <summary>
        /// A new Guid parsed from a constant string, so every read returns the same identifier.
        /// </summary>
        public override Guid Id => new Guid("68E0E631-244D-4897-98BE-119C4F04E504");

        public override string AuthorName => "Jordan Vale";

        public override string AuthorContact => "https://plugin-vendor.example/app/muq";

        public override string Version => "7.1.0";


    }
}
