using System.Linq;
using Proto.Core;
using Xunit;

namespace Proto.Tests
{
    [Collection("Proto")]
    public class StartTests
    {
        [Fact]
        public void StartShowsThemedWindowWithATabAndTheProtoModuleLoaded()
        {
            ProtoApp.Start();
            Assert.NotNull(GuiManager.Theme);
            Assert.NotNull(GuiManager.Layout);
            Assert.NotEmpty(Engine.Tabs);
            Assert.NotNull(Engine.FocusedTab);
            Assert.Contains(ModuleManager.GetLoadedModules(), m => m.Name == "Proto");
        }
    }
}
