using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Proto.Core;
using Proto.Core.Utilities;
using Proto.Plugins.Launcher;
using Xunit;

namespace Proto.Tests
{
    [Collection("Proto")]
    public class LauncherTests
    {
        private static LauncherModule Launcher { get { return (LauncherModule)ModuleManager.GetModule("AppLauncher"); } }

        private string links;

        // a links folder with shortcuts Editor and Viewer to scripts that write their arguments to
        // Editor.out / Viewer.out, set in AppLauncher.xml; alt Space opens the launcher, F5 indexes it
        private LauncherView OpenIndexed()
        {
            ProtoApp.Start();
            links = ProtoApp.TempDir() + Path.DirectorySeparatorChar;
            foreach (string name in new[] { "Editor", "Viewer" })
            {
                string script = links + name + ".sh";
                File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > '" + links + name + ".out'\n");
                Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
                Utils.CreateLink(script, links + name + ".lnk");
            }
            Directory.CreateDirectory(Engine.SettingsDir);
            ProtoApp.WriteSettings(Launcher, "<settings><links machineName=\"" + Environment.MachineName + "\" myLinks=\"" + links +
                          "\" indexMenuStart=\"False\" indexDesktop=\"False\" /></settings>");
            ProtoApp.Ui(() => Engine.Tabs.OfType<LauncherView>().ToList().ForEach(Engine.CloseTab));
            ProtoApp.Press("alt Space");
            var view = ProtoApp.Ui(() => (LauncherView)Engine.FocusedTab);
            ProtoApp.Press("F5");
            // an aborted earlier rebuild also ends with "Index rebuild ": this one lists this folder
            WaitFor(() => Engine.Message.StartsWith("Index rebuild ") && view.elementList.FindByPath(links + "Editor.lnk") != null);
            return view;
        }

        private static void WaitFor(Func<bool> condition)
        {
            Assert.True(ProtoApp.WaitFor(condition));
        }

        private string Output(string name)
        {
            WaitFor(() => File.Exists(links + name + ".out") && new FileInfo(links + name + ".out").Length > 0);
            return File.ReadAllText(links + name + ".out").Trim();
        }

        private static void Type(string text)
        {
            foreach (char c in text)
                ProtoApp.Press(c.ToString());
        }

        [Fact]
        public void AltSpaceListsTheIndexedLinksAndTypingFiltersThem()
        {
            var view = OpenIndexed();
            Assert.Equal(new[] { "Editor", "Viewer" }, view.elementList.VisibleElements.Select(e => e.Name));
            Type("vi");
            Assert.Equal(new[] { "Viewer" }, view.elementList.VisibleElements.Select(e => e.Name));
            ProtoApp.Press("Tab");
            Assert.Equal(2, view.elementList.VisibleElementCount);
        }

        [Fact]
        public void ReturnRunsTheLinkWithTheFilesAndTheTypedTextFindsItAgain()
        {
            OpenIndexed();
            string file = links + "a file.txt";
            ProtoApp.Ui(() => Engine.SendMessageToModule("AppLauncher", "OpenFilesWith", new[] { file }));
            Type("r");
            ProtoApp.Press("Down");
            ProtoApp.Press("Return");
            Assert.Equal(file, Output("Viewer"));
            Assert.Equal(links + "Viewer.lnk", Launcher.MostlyUsed["r"]);

            ProtoApp.Press("alt Space");
            Type("r");
            Assert.Equal("Viewer", ProtoApp.Ui(() => ((LauncherView)Engine.FocusedTab).elementList.HighlightedElement.Name));
        }

        [Fact]
        public void AnExtensionLinkedToAProgramOpensWithIt()
        {
            var view = OpenIndexed();
            ProtoApp.Ui(() => Engine.SendMessageToModule("AppLauncher", "OpenFilesWith", new[] { links + "a.txt" }));
            ProtoApp.Press("Down");
            ProtoApp.Press("ctrl L");
            Assert.Equal(new[] { "txt" }, Launcher.Viewers["Viewer"]);

            ProtoApp.Press("Up");
            ProtoApp.Ui(() => Engine.SendMessageToModule("AppLauncher", "OpenFilesWith", new[] { links + "b.txt" }));
            Assert.Equal("Viewer", view.elementList.HighlightedElement.Name);
            Engine.SendMessageToModule("AppLauncher", "OpenFileWithEditor", links + "c.txt");
            Assert.Equal(links + "c.txt", Output("Viewer"));
        }

        [Fact]
        public void RenameMovesTheShortcut()
        {
            var view = OpenIndexed();
            ProtoApp.Press("ctrl R");
            ProtoApp.Ui(() => ((Prompt)Engine.FocusedTab).Value = "Notes");
            ProtoApp.Press("Return");
            Assert.True(File.Exists(links + "Notes.lnk"));
            Assert.False(File.Exists(links + "Editor.lnk"));
            Assert.Equal(links + "Notes.lnk", view.elementList.FindByName("Notes").Path);
        }

        [Fact]
        public void DeleteLeavesTheLinkOutOfTheIndexAlsoAfterARebuild()
        {
            var view = OpenIndexed();
            ProtoApp.Press("Delete");
            Assert.Null(view.elementList.FindByName("Editor"));
            Assert.Contains(links + "Editor.lnk", Launcher.ExcludedLinks);
            ProtoApp.Press("F5");
            WaitFor(() => Engine.Message.StartsWith("Index rebuild "));
            Assert.Equal(new[] { "Viewer" }, view.elementList.Elements.Select(e => e.Name));
        }

        [Fact]
        public void RebuildLeavesOutASecondLinkToAProgramAndALinkToNowhere()
        {
            var view = OpenIndexed();
            Utils.CreateLink(links + "Editor.sh", links + "Editor again.lnk");
            Utils.CreateLink(links + "gone.sh", links + "Abandoned.lnk");
            // the folder's watcher lists them first; the broken link sorts before all others
            WaitFor(() => view.elementList.FindByPath(links + "Editor again.lnk") != null && view.elementList.FindByPath(links + "Abandoned.lnk") != null);
            ProtoApp.Ui(() => Engine.Message = "");
            ProtoApp.Press("F5");
            WaitFor(() => Engine.Message.StartsWith("Index rebuild "));
            Assert.Equal(new[] { "Editor", "Viewer" }, view.elementList.Elements.Select(e => e.Name));
        }

        [Fact]
        public void ReloadsAtOnceLogNoErrorFromTheFolderWatchers()
        {
            OpenIndexed();
            // Mono has no start menus: those watchers are never made
            ProtoApp.WriteSettings(Launcher, "<settings><links machineName=\"" + Environment.MachineName + "\" myLinks=\"" + links +
                          "\" indexMenuStart=\"True\" indexDesktop=\"False\" /></settings>");
            string log = Engine.AppDir + "proto.log";
            int before = File.Exists(log) ? File.ReadAllText(log).Length : 0;
            // as the settings watcher's reload meets another
            System.Threading.Tasks.Parallel.For(0, 200, i => Launcher.LoadSettings());
            string logged = File.Exists(log) ? File.ReadAllText(log).Substring(before) : "";
            Assert.DoesNotContain("Watcher", logged);
        }

        [Fact]
        public void AddLinkFromTheFileManagerAddsARunnableShortcut()
        {
            OpenIndexed();
            string link = LauncherModule.NewLinksLocation + "Editor2.lnk";
            Utils.CreateLink(links + "Editor.sh", link);
            ProtoApp.Ui(() => Engine.SendMessageToModule("AppLauncher", "AddLink", link));
            Assert.Single(Launcher.Elements, e => e.Path == link);

            var view = ProtoApp.Ui(() => (LauncherView)Engine.FocusedTab);
            Assert.Single(view.elementList.Elements, e => e.Path == link);
            Type("editor2");
            ProtoApp.Press("Return");
            Assert.Equal("", Output("Editor"));
        }

        [Fact]
        public void SettingsRoundTripAndAFileWithoutMagicOrApps()
        {
            OpenIndexed();
            Launcher.MostlyUsed["ed"] = links + "Editor.lnk";
            Launcher.Viewers["Viewer"] = new[] { "txt", "md" };
            Launcher.ExcludedLinks.Add(links + "Old.lnk");
            Launcher.SaveSettings();
            Thread.Sleep(500);
            Launcher.MostlyUsed.Clear();
            Launcher.LoadSettings();
            Assert.Equal(links + "Editor.lnk", Launcher.MostlyUsed["ed"]);
            Assert.Equal(new[] { "txt", "md" }, Launcher.Viewers["Viewer"]);
            Assert.Equal(new[] { links + "Old.lnk" }, Launcher.ExcludedLinks);
            Assert.Equal(new[] { "Editor", "Viewer" }, Launcher.Elements.Select(e => e.Name));
            Assert.Equal(links, LauncherModule.MyLinksLocation);

            ProtoApp.WriteSettings(Launcher, "<settings><excluded><path>/x.lnk</path></excluded></settings>");
            Assert.Empty(Launcher.MostlyUsed);
            Assert.Equal(new[] { "/x.lnk" }, Launcher.ExcludedLinks);
        }
    }
}
