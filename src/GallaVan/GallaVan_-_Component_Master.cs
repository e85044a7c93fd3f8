/*
 * Abstract component bases that fix a layer index and decide toolbar visibility. Layers A, B and C
 * report CLayer 0, 1 and 2, which the button attributes draw as one, two or three dots, and they
 * pass 1, 2 and 5 to the registry base. The hidden and secure bases stay out of the toolbar unless
 * authorization allows it, checked each time Exposure is read.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Geometry;
using Rhino.Geometry;
using MuQ.GraphNet;

namespace GallaVan
{
    public abstract class MuQ_Layer_A : MuQ_Registry_Component
    {
        protected MuQ_Layer_A(string name, string nickname, string des, Bitmap icon)
            : base(name, nickname, des, 1, icon)
        {
            // Among these bases, only layer A calls ExpireAuth in its constructor.
            ExpireAuth();
        }

        public override int CLayer
        {
            get { return 0; }
        }
    }

    public abstract class MuQ_Layer_B : MuQ_Registry_Component
    {
        protected MuQ_Layer_B(string name, string nickname, string des, Bitmap icon) : base(name, nickname, des, 2,
            icon)
        {
        }

        public override int CLayer
        {
            get { return 1; }
        }
    }

    public abstract class MuQ_Layer_C : MuQ_Registry_Component
    {
        protected MuQ_Layer_C(string name, string nickname, string des, Bitmap icon) : base(name, nickname, des, 5,
            icon)
        {
        }

        public override int CLayer
        {
            get { return 2; }
        }
    }

    public abstract class MuQ_Layer_Hidden : MuQ_Component
    {
        protected MuQ_Layer_Hidden(string name, string nickname, string des, Bitmap icon)
            : base(name, nickname, des, 6, icon)
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Shown in the fourth toolbar group only when both layers B and C have Full
                // access; otherwise it is hidden.
                return Auth.C.Access == AuthAccess.Full && Auth.B.Access == AuthAccess.Full
                    ? GH_Exposure.quarternary
                    : GH_Exposure.hidden;
            }
        }
    }

    public abstract class MuQ_Layer_Secure : MuQ_Component
    {
        protected MuQ_Layer_Secure(string name, string nickname, string des, Bitmap icon)
            : base(name, nickname, des, 6, icon)
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Shown only when AuthCode equals one of the three listed values; any other code
                // hides the component.
                return new[] {12, 42, 48}.Contains(AuthCode) ? GH_Exposure.quarternary : GH_Exposure.hidden;
            }
        }
    }
}
