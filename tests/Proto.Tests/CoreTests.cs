using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Proto.Core;
using Proto.Core.Utilities;
using Proto.Plugins.Help;
using Proto.Plugins.ProtoLog;
using Proto.Plugins.Testing;
using Proto.Themes;
using Xunit;

namespace Proto.Tests
{
    [Collection("Proto")]
    public class CoreTests
    {
        private static bool WaitFor(Func<bool> condition)
        {
            return ProtoApp.WaitFor(condition);
        }

        [Fact]
        public void TabKeysSwitchMoveAndCloseTabsAndTheLastTabStays()
        {
            ProtoApp.Press("alt 0");
            ProtoApp.Press("ctrl F7");
            Tab testing = Engine.FocusedTab;
            Assert.IsType<TestingView>(testing);
            int at = Engine.Tabs.IndexOf(testing);

            ProtoApp.Press("ctrl Tab");
            Assert.NotSame(testing, Engine.FocusedTab);
            ProtoApp.Press("ctrl shift Tab");
            Assert.Same(testing, Engine.FocusedTab);
            ProtoApp.Press("ctrl shift Left");
            Assert.Equal(at - 1, Engine.Tabs.IndexOf(testing));

            while (Engine.Tabs.Count > 1)
                ProtoApp.Press("ctrl W");
            ProtoApp.Press("ctrl W");
            Assert.Single(Engine.Tabs);
        }

        [Fact]
        public void UnhandledEscapeHidesTheWindow()
        {
            ProtoApp.Press("alt 0");
            ProtoApp.Press("Escape");
            Assert.False(GuiManager.IsProtoVisible);
            ProtoApp.Ui(() => GuiManager.IsProtoVisible = true);
        }

        [Fact]
        public void LogListsMessagesAndItsKeysRemoveCopyAndClear()
        {
            ProtoApp.Press("alt 0");
            var log = Assert.IsType<LogView>(Engine.FocusedTab);
            var module = (LogModule)log.Module;
            ProtoApp.Ui(() => Engine.Message = "first line of the test");
            Assert.Contains(module.Messages.Items, m => m.Column2.Text == "first line of the test");

            ProtoApp.Press("ctrl C");
            Assert.Contains("first line of the test", ProtoApp.Ui(() => Clipboard.GetText()));
            int count = module.Messages.Items.Count;
            ProtoApp.Press("Delete");
            Assert.Equal(count - 1, module.Messages.Items.Count);
            ProtoApp.Press("ctrl E");
            Assert.Empty(module.Messages.Items);

            ProtoApp.Ui(() => Engine.Log(new InvalidOperationException("logged for the test"), true));
            Assert.Contains("logged for the test", File.ReadAllText(Engine.AppDir + "proto.log"));
            Assert.Contains(module.Messages.Items, m => m.Column2.Text.Contains("logged for the test"));
        }

        [Fact]
        public void F1OpensHelpWithTheModulesKeysAndDescriptionsAndEscapeClosesIt()
        {
            ProtoApp.Press("ctrl F7");
            Tab testing = Engine.FocusedTab;
            ProtoApp.Press("F1");
            Assert.IsType<HelpPrompt>(Engine.FocusedTab);
            var help = (HelpModule)ModuleManager.GetModule("Help");
            Assert.Equal("Starts a fake job that reports progress.", help.messages["Testing/CreateFakeJob"]);
            Assert.True(help.helpTexts.ContainsKey("TestingCreateNewTab"));
            // the build time is the link time in Proto.exe's header, that of this build
            var built = DateTime.ParseExact(Regex.Match(Engine.Message, @"build: (.*)\)").Groups[1].Value, "HH:mm dd/MM/yyyy", CultureInfo.InvariantCulture);
            Assert.True(Math.Abs((DateTime.Now - built).TotalDays) < 2, Engine.Message);

            // ctrl C on a row copies its shortcut and description
            ProtoApp.Press("Down");
            ProtoApp.Press("ctrl C");
            Assert.StartsWith(string.Format("Shortcut: F1{0}Short name: {0}Description: Sh", Environment.NewLine),
                ProtoApp.Ui(() => Engine.OS.ClipboardGetText()));
            ProtoApp.Press("Escape");
            Assert.Same(testing, Engine.FocusedTab);
        }

        [Fact]
        public void WhatShortCutListsTheFunctionsWithTheTypedTextAndReturnReplaysTheChosenOne()
        {
            ProtoApp.Press("alt 0");
            var log = (LogModule)Engine.FocusedTab.Module;
            ProtoApp.Ui(() => Engine.Message = "a line for the log");
            ProtoApp.Press("ctrl F1");
            var form = ProtoApp.Ui(() => Application.OpenForms.OfType<WhatShortCut>().Single());
            var box = (TextBox)typeof(WhatShortCut).GetField("textBox1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
            // a key as the text box gets it from the window system
            Action<int, Keys> send = (msg, key) => ProtoApp.Ui(() => typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(box, new object[] { System.Windows.Forms.Message.Create(box.Handle, msg, (IntPtr)key, IntPtr.Zero) }));
            Func<string> listed = () => ProtoApp.Ui(() => string.Join(" ", ((ListBox)form.OwnedForms.OfType<DropDownForm>().Single().Controls[0]).Items.Cast<string>()));

            // the log's functions RemoveEntry, CopyEntry and Clear: the list follows each character typed
            send(0x102, (Keys)'c');
            Assert.True(WaitFor(() => form.OwnedForms.Length == 1 && listed() == "CopyEntry Clear"));
            send(0x102, (Keys)'l');
            Assert.True(WaitFor(() => listed() == "Clear"));
            send(0x100, Keys.Down);
            Assert.Equal("Clear", ProtoApp.Ui(() => box.Text));
            send(0x100, Keys.Return);
            Assert.Empty(log.Messages.Items);
            Assert.True(ProtoApp.Ui(() => form.IsDisposed));
        }

        [Fact]
        public void TestingKeysStartTheFakeJobsAndASecondClickStopsOne()
        {
            ProtoApp.Press("ctrl F7");
            ProtoApp.Press("2");
            Job job = JobManager.Jobs.Last(j => j.Name == "test module2");
            job.Clicked(0, 0);
            job.Clicked(0, 0);
            Assert.True(job.Aborted);

            // the remaining time, kept in milliseconds, is drawn at the bar's right end: 65000 as "1 min 5 s"
            Job timed = ProtoApp.Ui(() => new Job("Testing", "timed", "", j => { }));
            Rectangle window = GuiManager.GetMainWindowRect();
            Func<Action<Graphics>, byte[]> draw = paint => ProtoApp.Ui(() =>
            {
                using (var bmp = new Bitmap(window.Width, window.Height))
                using (var png = new MemoryStream())
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                        paint(g);
                    bmp.Save(png, ImageFormat.Png);
                    return png.ToArray();
                }
            });
            Assert.IsType<StandardLayout>(GuiManager.Layout);
            timed.ETA = 65000;
            byte[] drawn = draw(g => timed.Draw(g, 0));
            timed.ETA = 0;
            Assert.Equal(draw(g =>
            {
                timed.Draw(g, 0);
                GuiManager.Layout.DrawLabel(g, "1 min 5 s", GuiManager.Theme.Fonts["thread"], GuiManager.Theme.Brushes["jobStoppedFg"], 100, window.Height - 17, TextAlign.Right);
            }), drawn);
        }

        [Fact]
        public void TrayMenuTogglesVisibilityAndHideOnFocusLostWhichIsSaved()
        {
            ProtoApp.Start();
            Func<string, ToolStripMenuItem> item = name => (ToolStripMenuItem)typeof(MainForm)
                .GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GuiManager.MainWindow);
            bool before = ProtoModule.HideOnLostFocus;
            ProtoApp.Ui(() => item("hideOnFocusLostToolStripMenuItem").PerformClick());
            Assert.Equal(!before, ProtoModule.HideOnLostFocus);
            Assert.Equal(!before, item("hideOnFocusLostToolStripMenuItem").Checked);
            Assert.True(ModuleManager.GetModule("Proto").SettingsNeedSaving);
            ProtoApp.Ui(() => item("hideOnFocusLostToolStripMenuItem").PerformClick());

            ProtoApp.Ui(() => item("toggleVisibilityToolStripMenuItem").PerformClick());
            Assert.False(GuiManager.IsProtoVisible);
            ProtoApp.Ui(() => item("toggleVisibilityToolStripMenuItem").PerformClick());
            Assert.True(GuiManager.IsProtoVisible);
        }

        [Fact]
        public void SettingsAreWrittenAndAnEditedFileIsReloaded()
        {
            ProtoApp.Start();
            Module proto = ModuleManager.GetModule("Proto");
            proto.SaveSettings();
            string file = Engine.SettingsDir + "Proto.xml";
            for (int i = 0; ; i++)
            {
                try
                {
                    // the watcher may still be reading the file just saved, or the saver writing it again
                    var doc = new XmlDocument();
                    doc.Load(file);
                    doc.DocumentElement["window"].SetAttribute("opacity", "77");
                    doc.Save(file);
                    break;
                }
                catch (Exception e) when ((e is IOException || e is XmlException) && i < 30)
                {
                    Thread.Sleep(100);
                }
            }
            Assert.True(WaitFor(() => ProtoModule.WindowOpacity == 77), "the settings watcher did not reload Proto.xml");

            ModuleManager.GetModule("Help").SaveSettings();
            Assert.Contains("keyShortcuts", File.ReadAllText(Engine.SettingsDir + "Help.xml"));
        }

        [Fact]
        public void SessionKeepsEveryTabAndTheFocusedOne()
        {
            // a file tab focused after a Testing tab, which the session leaves out
            ProtoApp.Press("ctrl F7");
            string dir = ProtoApp.TempDir() + Path.DirectorySeparatorChar;
            var m = new Proto.Core.Message("OpenTabGoToLocation", new object[] { dir }, null);
            ProtoApp.Ui(() => Engine.SendMessageToModule("FileManager", m));
            var tab = (Tab)m.Parameters[0];
            Assert.True(WaitFor(() => ProtoApp.Ui(() => Engine.FocusedTab == tab && ((Proto.Plugins.FileManager.FileView)tab).AbsolutePath == dir)));
            ProtoApp.Ui(() => Engine.SaveSession());
            var doc = ProtoApp.ReadSession();
            Assert.Equal(Engine.Tabs.Count(t => t.SavesSession), doc.DocumentElement.ChildNodes.Count);
            int index = int.Parse(doc.DocumentElement.GetAttribute("tabIndex"));
            Assert.Equal(dir, ((XmlElement)doc.DocumentElement.ChildNodes[index]).GetAttribute("dir"));
            ProtoApp.Press("ctrl W");
        }

        [Fact]
        public void SessionSavedUnderAPromptKeepsTheTabBelowIt()
        {
            ProtoApp.Press("ctrl T");
            ProtoApp.Press("F1");
            Assert.True(Engine.FocusedTab.SavesSession);
            ProtoApp.Ui(() => Engine.SaveSession());
            ProtoApp.Press("Escape");
            var doc = ProtoApp.ReadSession();
            Assert.Equal(Engine.Tabs.Count(t => t.SavesSession), doc.DocumentElement.ChildNodes.Count);
            Assert.All(doc.DocumentElement.ChildNodes.Cast<XmlElement>(), v => Assert.NotEmpty(v.GetAttribute("module")));
        }

        [Fact]
        public void LayoutIsChosenByNameAndTheDefaultThemeIsComplete()
        {
            ProtoApp.Start();
            Assert.Equal("MudLayout", Layout.LoadLayout("MudLayout").GetType().Name);
            Assert.Equal("StandardLayoutv3", Layout.LoadLayout("StandardLayoutv3").GetType().Name);
            Assert.Equal("StandardLayout", Layout.LoadLayout("unknown").GetType().Name);

            var doc = new XmlDocument();
            doc.LoadXml(Proto.Properties.Resources.DefaultZuneTheme);
            var theme = new Theme(doc);
            Assert.Equal(11, theme.Fonts.Count);
            doc.DocumentElement["colors"].RemoveChild(doc.DocumentElement["colors"]["tabBorder"]);
            Assert.Throws<Exception>(() => new Theme(doc));
        }

        [Fact]
        public void TheThemeNamedInTheSettingsLoadsAtStartAndOnlyAMissingOneIsReported()
        {
            ProtoApp.Start();
            Directory.CreateDirectory(Engine.AppDir + "Themes/Plain");
            // a font and a colour of it name ones further down the file
            File.WriteAllText(Engine.AppDir + "Themes/Plain/theme.xml", Proto.Properties.Resources.DefaultZuneTheme
                .Replace("<hint fontName=\"Tahoma\" size=\"9\" />", "<hint ref=\"info\" />")
                .Replace("<selectedTabBg color=\"#000000\" />", "<selectedTabBg ref=\"tabBorder\" />"));
            // the default theme Zune is shipped with the build
            Assert.Equal("|Zune|StandardLayout", StartProtoModuleWith("<settings><update checkAtStartup=\"False\" /></settings>"));
            Assert.Equal("|Plain|StandardLayout", StartProtoModuleWith("<settings><update checkAtStartup=\"False\" /><theme name=\"Plain\" layout=\"StandardLayout\" /></settings>"));
            Theme plain = ProtoApp.Ui(() => new Theme(Engine.AppDir + "Themes/Plain/theme.xml"));
            Assert.Same(plain.Brushes["tabBorder"], plain.Brushes["selectedTabBg"]);
            Assert.Same(plain.Pens["tabBorder"], plain.Pens["selectedTabBg"]);
            Assert.StartsWith("Error loading theme 'Gone'", StartProtoModuleWith("<settings><update checkAtStartup=\"False\" /><theme name=\"Gone\" layout=\"StandardLayout\" /></settings>"));
        }

        [Fact]
        public void AProtoXmlThatCannotBeReadStartsWithTheDefaultThemeAndLayout()
        {
            ProtoApp.Start();
            Assert.Equal("|Zune|StandardLayout", StartProtoModuleWith("<settings><update checkAtStartup=\"False\" /><!-- cut short"));
        }

        // the Proto module's start with the given Proto.xml, as a fresh start has it: the default theme name, no theme or layout yet;
        // gives the message it left, the theme and the layout, then puts the settings back. As while the program saves them,
        // the settings watcher leaves the file alone meanwhile
        private static string StartProtoModuleWith(string settings)
        {
            string file = Engine.SettingsDir + "Proto.xml";
            string before = File.ReadAllText(file);
            Module proto = ModuleManager.GetModule("Proto");
            proto.SettingsAreBeingSaved = true;
            string started = ProtoApp.Ui(() =>
            {
                File.WriteAllText(file, settings);
                typeof(ProtoModule).GetField("themeName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, "Zune");
                Engine.Message = "";
                GuiManager.Theme = null;
                GuiManager.Layout = null;
                proto.Init();
                string result = Engine.Message + "|" + GuiManager.Theme?.Name + "|" + GuiManager.Layout?.GetType().Name;
                File.WriteAllText(file, before);
                proto.LoadSettings();
                // the file is back as it was: nothing for the saver to write
                proto.SettingsNeedSaving = false;
                return result;
            });
            Thread.Sleep(500);
            proto.SettingsAreBeingSaved = false;
            return started;
        }

        [Fact]
        public void ModulesAreFoundOnceAndUnknownNamesAndPromptsHaveNone()
        {
            ProtoApp.Start();
            Assert.Same(ModuleManager.GetModule("protolog"), ModuleManager.GetModule("ProtoLog"));
            Assert.Null(ModuleManager.GetModule("NoSuchModule"));
            Assert.Null(ModuleManager.GetLoadedModuleByView(typeof(HelpPrompt)));
            Assert.DoesNotContain(ModuleManager.GetAvailableModules(), m => m.Disabled);
        }

        [Fact]
        public void KeyNamesReadAndWriteBothWays()
        {
            foreach (string name in new[] { "ctrl shift R", "Return", "OemPeriod", "alt 0", "F1", "ctrl alt Space" })
                Assert.Equal(name, new ProtoKey(name).ToString().Trim());
            Assert.Equal(Keys.Return, new ProtoKey("Return").Key);
            // the key as the character itself, here the space; modifiers alone
            Assert.Equal(Keys.Space, new ProtoKey(" ").Key);
            Assert.True(new ProtoKey("ctrl").Ctrl);
            var typed = new ProtoKey(Keys.Control | Keys.C);
            Assert.True(typed.Ctrl);
            Assert.Equal('c', typed.Character);
        }

        [Fact]
        public void FixThemesKeepsABackupAndRenamesTheOldKeys()
        {
            string dir = ProtoApp.TempDir();
            File.WriteAllText(Path.Combine(dir, "theme.xml"), "<fonts><tabFont/><bgBrush/></fonts>");
            string exe = typeof(FixThemes.Program).Assembly.Location;
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true });
            p.StandardInput.Close();
            Assert.True(p.WaitForExit(30000));
            Assert.Equal("<fonts><tabFont/><bgBrush/></fonts>", File.ReadAllText(Path.Combine(dir, "theme.xml_bak")));
            Assert.Equal("<fonts><tab/><windowBackground/></fonts>", File.ReadAllText(Path.Combine(dir, "theme.xml")));
        }
    }
}
