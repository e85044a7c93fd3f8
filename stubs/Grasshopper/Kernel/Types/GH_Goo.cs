// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: IGH_Goo and GH_Goo<T>, the wrappers that carry data between parameters. Not Grasshopper's code.
using System;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        string ToString();
        bool CastFrom(object source);
        bool CastTo<Q>(ref Q target);
        object ScriptVariable();
    }

    /// <summary>Base of all goo: holds a value of T and converts from and to other types.</summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo() { }
        protected GH_Goo(T internal_data) { m_value = internal_data; }
        protected GH_Goo(GH_Goo<T> other) { if (other != null) m_value = other.m_value; }

        public virtual T Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public abstract bool IsValid { get; }
        public virtual string IsValidWhyNot => IsValid ? string.Empty : "This " + TypeName + " is not valid";
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public abstract override string ToString();

        /// <summary>Does not convert anything by default; derived goo types override.</summary>
        public virtual bool CastFrom(object source) => false;

        /// <summary>Hands out the value when the target type can hold a T.</summary>
        public virtual bool CastTo<Q>(ref Q target)
        {
            if (m_value != null && typeof(Q).IsAssignableFrom(typeof(T)))
            {
                target = (Q)(object)m_value;
                return true;
            }
            if (m_value != null && typeof(Q).IsAssignableFrom(m_value.GetType()))
            {
                target = (Q)(object)m_value;
                return true;
            }
            return false;
        }

        public virtual object ScriptVariable() => m_value;
    }
}
