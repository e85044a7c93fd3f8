// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Component.GH_InputParamManager and GH_OutputParamManager, the helpers components register their parameters with. Not Grasshopper's code.
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public abstract partial class GH_Component
    {
        /// <summary>Common part of both managers: naming and registering a parameter.</summary>
        public abstract class GH_ParamManager
        {
            protected readonly GH_Component m_owner;
            protected GH_ParamManager(GH_Component owner) { m_owner = owner; }

            protected abstract System.Collections.Generic.List<IGH_Param> List { get; }
            protected abstract void Register(IGH_Param p);

            public IGH_Param this[int index] => List[index];

            public int AddParameter(IGH_Param parameter)
            {
                Register(parameter);
                return List.IndexOf(parameter);
            }

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                parameter.Name = name;
                parameter.NickName = nickname;
                parameter.Description = description;
                parameter.Access = access;
                return AddParameter(parameter);
            }

            /// <summary>Turns off the preview of a parameter that draws one.</summary>
            public void HideParameter(int index)
            {
                if (index >= 0 && index < List.Count && List[index] is IGH_PreviewObject p) p.Hidden = true;
            }

            protected int Add<P>(P p, string name, string nickname, string description, GH_ParamAccess access) where P : IGH_Param =>
                AddParameter(p, name, nickname, description, access);

            protected int AddWithDefault<P>(P p, string name, string nickname, string description, GH_ParamAccess access, object value)
                where P : IGH_Param
            {
                int i = AddParameter(p, name, nickname, description, access);
                (p as IGH_PersistentParam)?.SetPersistentData(value);
                return i;
            }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Number(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) =>
                AddWithDefault(new Param_Number(), name, nickname, description, access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Integer(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) =>
                AddWithDefault(new Param_Integer(), name, nickname, description, access, @default);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Boolean(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) =>
                AddWithDefault(new Param_Boolean(), name, nickname, description, access, @default);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_String(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) =>
                AddWithDefault(new Param_String(), name, nickname, description, access, @default);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Point(), name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d @default) =>
                AddWithDefault(new Param_Point(), name, nickname, description, access, @default);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Line(), name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Curve(), name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Plane(), name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default) =>
                AddWithDefault(new Param_Plane(), name, nickname, description, access, @default);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_GenericObject(), name, nickname, description, access);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            public GH_InputParamManager(GH_Component owner) : base(owner) { }
            protected override System.Collections.Generic.List<IGH_Param> List => m_owner.Params.Input;
            protected override void Register(IGH_Param p) => m_owner.Params.RegisterInputParam(p);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            public GH_OutputParamManager(GH_Component owner) : base(owner) { }
            protected override System.Collections.Generic.List<IGH_Param> List => m_owner.Params.Output;
            protected override void Register(IGH_Param p) => m_owner.Params.RegisterOutputParam(p);

            public void RegisterParam(IGH_Param param) => AddParameter(param);

            public void RegisterParam(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(param, name, nickname, description, access);

            public void Register_DoubleParam(string name, string nickname, string description) => Register_DoubleParam(name, nickname, description, GH_ParamAccess.item);
            public void Register_DoubleParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access);
            public void Register_IntegerParam(string name, string nickname, string description) => Register_IntegerParam(name, nickname, description, GH_ParamAccess.item);
            public void Register_IntegerParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access);
            public void Register_StringParam(string name, string nickname, string description) => Register_StringParam(name, nickname, description, GH_ParamAccess.item);
            public void Register_StringParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access);
            public void Register_PointParam(string name, string nickname, string description) => Register_PointParam(name, nickname, description, GH_ParamAccess.item);
            public void Register_PointParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Point(), name, nickname, description, access);
            public void Register_LineParam(string name, string nickname, string description) => Register_LineParam(name, nickname, description, GH_ParamAccess.item);
            public void Register_LineParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Line(), name, nickname, description, access);
            public void Register_CurveParam(string name, string nickname, string description) => Register_CurveParam(name, nickname, description, GH_ParamAccess.item);
            public void Register_CurveParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access);
            public void Register_SurfaceParam(string name, string nickname, string description) => Register_SurfaceParam(name, nickname, description, GH_ParamAccess.item);
            public void Register_SurfaceParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Surface(), name, nickname, description, access);
            public void Register_PlaneParam(string name, string nickname, string description) => Register_PlaneParam(name, nickname, description, GH_ParamAccess.item);
            public void Register_PlaneParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access);
            public void Register_TransformParam(string name, string nickname, string description) => Register_TransformParam(name, nickname, description, GH_ParamAccess.item);
            public void Register_TransformParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Transform(), name, nickname, description, access);
        }
    }
}
