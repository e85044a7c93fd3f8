// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Document, which holds document objects and solves them in dependency order. Not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();
        private readonly List<string> m_undo = new List<string>();
        private readonly object m_solveLock = new object();
        private bool m_solving;
        private bool m_pending;
        private readonly int m_ownerThread = System.Threading.Thread.CurrentThread.ManagedThreadId;

        public GH_Document() { }

        /// <summary>True when a solution was asked for that has not run yet.</summary>
        public bool SolutionPending => m_pending;


        public IList<IGH_DocumentObject> Objects => m_objects.AsReadOnly();


        /// <summary>How many solutions have run (each NewSolution, and each re-run it queued).</summary>
        public int SolutionCount { get; private set; }

        /// <summary>The names of the undo records, oldest first.</summary>
        public IList<string> UndoHistory => m_undo.AsReadOnly();

        internal void RecordUndoEvent(string name, IGH_DocumentObject obj) { lock (m_undo) m_undo.Add(name); }

        /// <summary>Adds an object (making its attributes if it has none); with update a new solution runs.</summary>
        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            if (obj == null || m_objects.Contains(obj)) return false;
            if (obj is GH_DocumentObject d) d.m_document = this;
            if (obj.Attributes == null) obj.CreateAttributes();
            m_objects.Add(obj);
            obj.AddedToDocument(this);
            if (obj is IGH_ActiveObject a) a.ExpireSolution(false);
            if (update) NewSolution(false);
            return true;
        }

        /// <summary>Removes an object, unwiring its parameters from the rest of the document.</summary>
        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!m_objects.Remove(obj)) return false;
            foreach (var p in ParamsOf(obj))
            {
                foreach (var s in p.Sources.ToList()) p.RemoveSource(s);
                foreach (var r in p.Recipients.ToList()) r.RemoveSource(p);
            }
            obj.RemovedFromDocument(this);
            if (obj is GH_DocumentObject d) d.m_document = null;
            if (update) NewSolution(false);
            return true;
        }


        private static IEnumerable<IGH_Param> ParamsOf(IGH_DocumentObject obj)
        {
            if (obj is IGH_Component c) return c.Params;
            if (obj is IGH_Param p) return new[] { p };
            return Enumerable.Empty<IGH_Param>();
        }

        /// <summary>
        /// Solves the document: with expireAll every object is expired first; then every expired
        /// object is solved after the objects it takes data from (CollectData, then ComputeData).
        /// A solution asked for while one runs is run right after it. One asked for from another
        /// thread than the one that made the document (as the host keeps solving on its UI thread)
        /// is kept pending and runs with the next solution asked for on the document's thread.
        /// </summary>
        public void NewSolution(bool expireAll)
        {
            if (m_solving || System.Threading.Thread.CurrentThread.ManagedThreadId != m_ownerThread)
            {
                m_pending = true;
                if (expireAll) foreach (var a in m_objects.OfType<IGH_ActiveObject>()) a.ExpireSolution(false);
                return;
            }
            lock (m_solveLock)
            {
                m_solving = true;
                try
                {
                    if (expireAll) foreach (var a in m_objects.OfType<IGH_ActiveObject>()) a.ExpireSolution(false);
                    int rounds = 0;
                    do
                    {
                        m_pending = false;
                        SolveExpired();
                        SolutionCount++;
                    } while (m_pending && ++rounds < 16);
                }
                finally
                {
                    m_solving = false;
                    m_pending = false;
                }
            }
        }

        private void SolveExpired()
        {
            var visiting = new HashSet<IGH_ActiveObject>();
            foreach (var o in m_objects.OfType<IGH_ActiveObject>().ToList()) Solve(o, visiting);
        }

        private void Solve(IGH_ActiveObject obj, HashSet<IGH_ActiveObject> visiting)
        {
            if (obj.Phase != GH_SolutionPhase.Blank || !visiting.Add(obj)) return;
            foreach (var input in InputsOf(obj))
                foreach (var src in input.Sources)
                    Solve(GH_ActiveObject.TopLevelOf(src), visiting);
            obj.CollectData();
            obj.ComputeData();
        }

        private static IEnumerable<IGH_Param> InputsOf(IGH_ActiveObject obj)
        {
            if (obj is IGH_Component c) return c.Params.Input;
            if (obj is IGH_Param p) return new[] { p };
            return Enumerable.Empty<IGH_Param>();
        }

    }
}
