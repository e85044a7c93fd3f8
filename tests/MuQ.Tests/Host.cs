using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

// The tests share the program's static state (Settings.Default and its user.config file, the
// preview colours, the active canvas): they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MuQ.Tests
{
    /// <summary>
    /// Does the host's part for the tests, through the Grasshopper stand-in: places a component on
    /// a document, hands its inputs their data, wires it, and solves it.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// A new component on a new document. Input i gets inputs[i]: null leaves it as it is, an
        /// IGH_Param is wired in as its source, a list (not a string) gives several values, a
        /// GH_Structure gives a tree, anything else one value.
        /// </summary>
        public static T Place<T>(params object[] inputs) where T : GH_Component, new()
        {
            var component = new T();
            component.CreateAttributes();
            new GH_Document().AddObject(component, false);
            for (var i = 0; i < inputs.Length; i++)
            {
                var input = component.Params.Input[i];
                switch (inputs[i])
                {
                    case null: break;
                    case IGH_Param source: input.AddSource(source); break;
                    case string text: ((IGH_PersistentParam)input).SetPersistentData(text); break;
                    case IGH_Structure tree:
                        input.GetType().GetMethod("SetPersistentData", new[] { tree.GetType() }).Invoke(input, new object[] { tree });
                        break;
                    case IEnumerable many: ((IGH_PersistentParam)input).SetPersistentData(many.Cast<object>().ToArray()); break;
                    default: ((IGH_PersistentParam)input).SetPersistentData(inputs[i]); break;
                }
            }
            return component;
        }

        /// <summary>Solves the component alone, as the document does once its sources are solved.</summary>
        public static T Solve<T>(T component) where T : IGH_ActiveObject
        {
            component.CollectData();
            component.ComputeData();
            return component;
        }

        /// <summary>
        /// Solves a registry component behind the licence gate: what Pass does once access is
        /// granted (MuQSolveInstance, then the relays' Match and ExportData), each iteration, between
        /// the component's own Before- and AfterSolveInstance. Returns the last muqarnas solved.
        /// </summary>
        public static MuQ SolveBehindGate(MuQ_Registry_Component component)
        {
            component.CollectData();
            component.ClearData();
            Call(component, "BeforeSolveInstance");
            MuQ muq = null;
            var plan = new GH_IterationPlan(component);
            for (var i = 0; i < plan.Count; i++)
            {
                var access = new GH_DataAccess(component, plan, i);
                muq = (MuQ)Call(component, "MuQSolveInstance", access);
                component.Relays.Match();
                component.Relays.ExportData(access);
            }
            Call(component, "AfterSolveInstance");
            return muq;
        }

        public static object Call(object target, string method, params object[] args)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, args.Select(a => a.GetType()).ToArray(), null);
                if (m != null)
                    try { return m.Invoke(target, args); }
                    catch (TargetInvocationException e) { throw e.InnerException; }
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }

        /// <summary>Everything output i holds, in path order.</summary>
        public static List<IGH_Goo> Out(IGH_Component component, int index) =>
            component.Params.Output[index].VolatileData.AllData(false).ToList();

        public static List<TValue> Values<TValue>(IGH_Component component, int index) =>
            Out(component, index).Select(g => g == null ? default : (TValue)g.ScriptVariable()).ToList();
    }
}
