/*
 * Supplies Grasshopper with the plugin's fixed identity: its name, icon, description, assembly
 * Guid, author fields and version text.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using static GallaVan.MuQ_Component;

namespace GallaVan
{
    public class MuQ7Info : GH_AssemblyInfo
    {
        public override string Name => "MuQ";

        public override Bitmap Icon => Properties.Resources.muq24;

        public override string Description => "Create free style muqarnas geometries";

        /// <summary>
        /// This Id must stay constant, because Grasshopper identifies the assembly by it. Changing
        /// it makes the plugin look like a different assembly.
        /// </summary>
        public override Guid Id => new Guid("68E0E631-244D-4897-98BE-119C4F04E504");

        public override string AuthorName => "Sample Author";

        public override string AuthorContact => "https://muq-plugin.example/app/muq";

        public override string Version => "7.2.5";
      }
}
