/*
 * Checks that the plug-in assembly loads in Grasshopper. It finds the single priority-loader type
 * and the single assembly-info type by reflection. Running the loader must let loading proceed and
 * register a "MuQ" category icon. The info must report the name "MuQ", version "7.1.0" and a
 * 24-pixel-wide icon.
 */
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Xunit;

namespace MuQ.Tests
{
    public class PluginLoadTests
    {
        [Fact]
        public void PriorityLoadRegistersTheCategoryIconAndTheInfoNamesThePlugin()
        {
            var assembly = typeof(MuQ).Assembly;
            var priority = (GH_AssemblyPriority)System.Activator.CreateInstance(
                assembly.GetTypes().Single(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)));
            Assert.Equal(GH_LoadingInstruction.Proceed, priority.PriorityLoad());
            Assert.NotNull(Instances.ComponentServer.GetCategoryIcon("MuQ"));

            var info = (GH_AssemblyInfo)System.Activator.CreateInstance(
                assembly.GetTypes().Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Assert.Equal("MuQ", info.Name);
            Assert.Equal("7.1.0", info.Version);
            Assert.Equal(24, info.Icon.Width);
        }
    }
}
