/*
 * Abstract bases that fix, for each family of MuQ components, the subcategory number passed to
 * MuQ_Component and how the component is gated. Layers A, B and C derive from
 * MuQ_Registry_Component and return CLayer 0, 1 and 2, which the registry uses to index Auth.
 * Hidden and Secure derive directly from MuQ_Component and compute their toolbar Exposure from
 * Auth state instead.
 */
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;


namespace MuQ
{
    /// <summary>
    ///     项目最底层说明
    /// </summary>
    public abstract class MuQ_Layer_A : MuQ_Registry_Component
    {
        protected MuQ_Layer_A(string name, string nickname, string des, Bitmap icon) : base(
            name, nickname, des, 1, icon)
        {
            // Layer A is the only base here that calls ExpireAuth when it is constructed.
            ExpireAuth();

        }

        public override int CLayer => 0;
    }

    public abstract class MuQ_Layer_B : MuQ_Registry_Component
    {
        protected MuQ_Layer_B(string name, string nickname, string des, Bitmap icon) : base(
            name, nickname, des, 2, icon)
        {
        }

        public override int CLayer => 1;
    }

    public abstract class MuQ_Layer_C : MuQ_Registry_Component
    {
        protected MuQ_Layer_C(string name, string nickname, string des, Bitmap icon) : base(
            name, nickname, des, Glob.MuQSubD.Modeler, icon)
        {
        }

        public override int CLayer => 2;
    }

    public abstract class MuQ_Layer_Hidden : MuQ_Component
    {
        protected MuQ_Layer_Hidden(string name, string nickname, string des, Bitmap icon) : base(
            name, nickname, des, 6, icon)
        {
        }

        /// <summary>
        /// Shown in the quarternary section only when both Auth.C and Auth.B grant full access;
        /// otherwise hidden from the toolbar.
        /// </summary>
        public override GH_Exposure Exposure => 
            Auth.C.Access == AuthAccess.Full && Auth.B.Access == AuthAccess.Full
                ? GH_Exposure.quarternary
                : GH_Exposure.hidden;

    }

    public abstract class MuQ_Layer_Secure : MuQ_Component
    {
        protected MuQ_Layer_Secure(string name, string nickname, string des, Bitmap icon) : base(
            name, nickname, des, 6, icon)
        {
        }

        /// <summary>
        /// Shown only when AuthCode, cast to int, is one of the three listed values; any other code
        /// hides the component.
        /// </summary>
        public override GH_Exposure Exposure =>
            (new []{12,42,48}).Contains((int)AuthCode) 
                ? GH_Exposure.quarternary
                : GH_Exposure.hidden;

    }
}
