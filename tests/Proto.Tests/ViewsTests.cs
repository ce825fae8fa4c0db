using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Proto.Plugins.Calculator;
using Proto.Plugins.FileManager;
using Proto.Plugins.Ftp;
using Proto.Plugins.JobsManager;
using Proto.Plugins.Links;
using Proto.Plugins.NetworkMastah;
using Proto.Plugins.ProcessManager;
using Xunit;

namespace Proto.Tests
{
    /// <summary>Calculator, network, processes and jobs views, each opened by its global key.</summary>
    [Collection("Proto")]
    public class ViewsTests
    {
        private static void Type(string text)
        {
            foreach (char c in text)
                ProtoApp.Ui(() => Engine.ProcessKey(new ProtoKey(c)));
        }

        /// <summary>alt and a digit, as the window receives it (ProtoKey("alt 1") prints "alt D1").</summary>
        private static void PressAlt(Keys digit)
        {
            ProtoApp.Ui(() => Engine.ProcessKey(new ProtoKey(Keys.Alt | digit)));
        }

        private static T Field<T>(object view, string name)
        {
            return (T)view.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            return ProtoApp.WaitFor(() => ProtoApp.Ui(condition));
        }

        [Fact]
        public void CalculatorEvaluatesExpressionsAndConvertsUnits()
        {
            PressAlt(Keys.D1);
            Assert.IsType<CalcView>(Engine.FocusedTab);

            Type("sqrt(16)+2*3^2");
            ProtoApp.Press("Return");
            Type("10 km in m");
            ProtoApp.Press("Return");
            Type("1+");
            ProtoApp.Press("Return");

            Assert.Equal("10 km in m = 10000 m", CalcView.History[0]);
            Assert.Equal("sqrt(16)+2*3^2 = 22", CalcView.History[1]);
            ProtoApp.Press("ctrl Back");
        }

        [Fact]
        public void CalculatorComputesACurrencyFromTheRateTheWebAnswers()
        {
            string root = ProtoApp.TempDir();
            string quote = Path.Combine(root, "download.finance.yahoo.com", "d", "quotes.csv?s=EURUSD=X&f=l1&e=.cs");
            Directory.CreateDirectory(Path.GetDirectoryName(quote));
            File.WriteAllText(quote, "1.25\r\n");
            var server = WebTests.StartProxy(root);
            try
            {
                PressAlt(Keys.D1);
                Type("m 10 EUR in USD");
                ProtoApp.Press("Return");
                Assert.True(WaitFor(() => CalcView.History.FirstOrDefault() == "10 EUR = 12.5 USD"), Field<string>(Engine.FocusedTab, "result"));
            }
            finally
            {
                server.Stop();
                WebTests.SetProxy("");
            }
        }

        [Fact]
        public void CalculatorHistoryIsKeptInItsSettings()
        {
            PressAlt(Keys.D1);
            Type("md5 abc");
            ProtoApp.Press("Return");
            Proto.Core.Module calculator = Engine.FocusedTab.Module;
            Assert.True(calculator.SettingsNeedSaving);

            calculator.SaveSettings();
            Thread.Sleep(500); // the settings watcher's own reload of the saved file, which would replace the list below
            CalcView.History = new List<string>();
            calculator.LoadSettings();

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CalcView.History[0]);
            int count = CalcView.History.Count;
            ProtoApp.Press("Up");
            ProtoApp.Press("shift Delete");
            Assert.True(calculator.SettingsNeedSaving);
            Assert.Equal(count - 1, CalcView.History.Count);
            Assert.NotEqual("900150983cd24fb0d6963f7d28e17f72", CalcView.History[0]);
        }

        [Fact]
        public void NetworkViewCopiesThisHostsName()
        {
            PressAlt(Keys.D2);
            Assert.IsType<NetworkMastahView>(Engine.FocusedTab);

            Assert.True(WaitFor(() =>
            {
                Engine.ProcessKey(new ProtoKey("ctrl C"));
                return Engine.OS.ClipboardGetText() == Dns.GetHostName();
            }));
            ProtoApp.Press("ctrl W");
        }

        [Fact]
        public void ProcessListHoldsThisProcessAndKillsTheSelectedOne()
        {
            Process child = Process.Start(new ProcessStartInfo("sleep", "61") { UseShellExecute = false });
            try
            {
                PressAlt(Keys.D3);
                var view = Assert.IsType<ProcView>(Engine.FocusedTab);
                var list = Field<VerticalList<LogItem>>(view, "list");
                string ownId = Process.GetCurrentProcess().Id.ToString();
                Assert.True(WaitFor(() => list.Items.Any(item => item.Values[0] == ownId)));

                Type("sleep");
                Assert.True(WaitFor(() => list.VisibleItems.Any(item => item.Values[0] == child.Id.ToString())));
                ProtoApp.Ui(() =>
                {
                    int index = list.VisibleItems.FindIndex(item => item.Values[0] == child.Id.ToString());
                    for (int i = 0; i < index; i++)
                        Engine.ProcessKey(new ProtoKey("Down"));
                    Engine.ProcessKey(new ProtoKey("Delete"));
                });

                Assert.True(child.WaitForExit(5000));
                ProtoApp.Press("ctrl W");
            }
            finally
            {
                if (!child.HasExited)
                    child.Kill();
            }
        }

        [Fact]
        public void JobsListShowsAndStopsAJob()
        {
            Job job = JobManager.StartNewJob(new Job("Testing", "ViewsTestJob", "", j =>
            {
                while (!j.ShouldStop)
                    Thread.Sleep(50);
            }));

            PressAlt(Keys.D5);
            var view = Assert.IsType<JobView>(Engine.FocusedTab);
            Type("viewstestjob");
            var list = Field<ElementList>(view, "elmList");
            Assert.Equal("ViewsTestJob (0%) [Testing]", ProtoApp.Ui(() => list.HighlightedElement.Name));

            ProtoApp.Press("Delete");

            Assert.True(job.Aborted);
            Assert.True(WaitFor(() => !JobManager.Jobs.Contains(job)));

            // a job waiting in the file manager's queue stops alone: the running one is not started again
            int queue = ModuleManager.GetModule("FileManager").QueueID;
            Job running = JobManager.StartNewJob(new Job("FileManager", "ViewsTestJobRunning", "", j =>
            {
                while (!j.ShouldStop)
                    Thread.Sleep(50);
            }), queue);
            DateTime started = running.StartedDate;
            Job waiting = JobManager.StartNewJob(new Job("FileManager", "ViewsTestJobWaiting", "", j => { }), queue);
            Type("w");
            Assert.Equal("ViewsTestJobWaiting (0%) [FileManager]", ProtoApp.Ui(() => list.HighlightedElement.Name));
            ProtoApp.Press("Delete");
            Assert.True(waiting.Aborted);
            Assert.Equal(started, running.StartedDate);
            JobManager.StopJob(running, true);
            Assert.True(WaitFor(() => !JobManager.Jobs.Contains(running)));
            ProtoApp.Press("ctrl W");
        }

        [Fact]
        public void BookmarksAreReadFromAndKeptInTheirSettings()
        {
            ProtoApp.Start();
            Proto.Core.Module bookmarks = ModuleManager.GetModule("Bookmarks");
            string dir = ProtoApp.TempDir();
            ProtoApp.WriteSettings(bookmarks, "<settings><link name=\"zqxbookmark\" path=\"" + dir + "\" /></settings>");

            PressAlt(Keys.D7);
            var view = Assert.IsType<BookmarksView>(Engine.FocusedTab);
            Type("zqx");
            Assert.Equal(dir, ProtoApp.Ui(() => view.elementList.HighlightedElement.Path));
            ProtoApp.Press("Delete");
            bookmarks.SaveSettings();

            Assert.DoesNotContain("zqxbookmark", File.ReadAllText(bookmarks.SettingsFile));
            ProtoApp.Press("ctrl W");
        }

        /// <summary>A folder with notes.txt and the desktop's opener, xdg-open, which writes down what it opens in "opened" (put first in PATH).</summary>
        private static string FolderWithNotesAndAnOpener()
        {
            string dir = ProtoApp.TempDir() + Path.DirectorySeparatorChar;
            File.WriteAllText(dir + "notes.txt", "");
            File.WriteAllText(dir + "xdg-open", "#!/bin/sh\necho \"$@\" > '" + dir + "opened'\n");
            Process.Start("chmod", "+x " + dir + "xdg-open").WaitForExit();
            return dir;
        }

        [Fact]
        public void BookmarkOfAFolderOpensAFileTabThereAndOfAFileOpensItWithTheOpener()
        {
            ProtoApp.Start();
            string dir = FolderWithNotesAndAnOpener();
            ProtoApp.WriteSettings(ModuleManager.GetModule("Bookmarks"), "<settings><link name=\"zqyfolder\" path=\"" + dir + "\" />" +
                "<link name=\"zqyfile\" path=\"" + dir + "notes.txt\" /></settings>");

            PressAlt(Keys.D7);
            Type("zqyfo");
            ProtoApp.Press("Return");
            var tab = Assert.IsType<FileView>(Engine.FocusedTab);
            Assert.True(WaitFor(() => tab.AbsolutePath == dir && !tab.readingDir), tab.AbsolutePath);
            Assert.DoesNotContain(Engine.Tabs, t => t is BookmarksView);
            ProtoApp.Press("ctrl W");

            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                PressAlt(Keys.D7);
                Type("zqyfi");
                ProtoApp.Press("Return");
                Assert.True(WaitFor(() => File.Exists(dir + "opened") && File.ReadAllText(dir + "opened").Trim() == dir + "notes.txt"), Engine.Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                ProtoApp.Ui(() => GuiManager.IsProtoVisible = true);
            }
        }

        /// <summary>ctrl OemPeriod, whose menu holds the UI thread until it closes; the open menu and the pressed key's end.</summary>
        private static ContextMenuStrip OpenContextMenu(out IAsyncResult done)
        {
            var key = new ProtoKey(new ProtoKey("ctrl OemPeriod").Key);
            done = GuiManager.MainWindow.BeginInvoke(new Action(() => Engine.ProcessKey(key)));
            var toolStrips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ContextMenuStrip menu = null;
            Assert.True(WaitFor(() => (menu = toolStrips.Select(w => w.Target).OfType<ContextMenuStrip>().FirstOrDefault(m => m.Visible)) != null));
            return menu;
        }

        [Fact]
        public void ContextMenuOfABookmarkHidesTheWindowOnlyWhenOpenRan()
        {
            ProtoApp.Start();
            string dir = FolderWithNotesAndAnOpener();
            ProtoApp.WriteSettings(ModuleManager.GetModule("Bookmarks"), "<settings><link name=\"zqzfile\" path=\"" + dir + "notes.txt\" /></settings>");
            PressAlt(Keys.D7);
            Type("zqz");

            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                IAsyncResult done;
                var menu = OpenContextMenu(out done);
                Assert.True(GuiManager.IsProtoVisible);
                ProtoApp.Ui(() => menu.Close());
                Assert.True(done.AsyncWaitHandle.WaitOne(10000));
                Assert.True(GuiManager.IsProtoVisible);

                menu = OpenContextMenu(out done);
                Assert.False(done.IsCompleted);
                ProtoApp.Ui(() => menu.Items[0].PerformClick());
                Assert.True(done.AsyncWaitHandle.WaitOne(10000));
                Assert.False(GuiManager.IsProtoVisible);
                Assert.True(ProtoApp.WaitFor(() => File.Exists(dir + "opened") && File.ReadAllText(dir + "opened").Trim() == dir + "notes.txt"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                ProtoApp.Ui(() => GuiManager.IsProtoVisible = true);
                ProtoApp.Press("ctrl W");
            }
        }

        [Fact]
        public void FtpPromptListsTheSavedConnectionsAndTheChosenOneTitlesTheTab()
        {
            ProtoApp.Start();
            ProtoApp.WriteSettings(ModuleManager.GetModule("Ftp"), "<settings><connection user=\"anna\" host=\"ftp.one\" protocol=\"SFTP\" />" +
                "<connection user=\"bob\" host=\"ftp.two\" /></settings>");

            PressAlt(Keys.D8);
            var prompt = Assert.IsType<FtpPrompt>(Engine.FocusedTab);
            var list = Field<VerticalList<ProtoControl>>(prompt, "list");
            Assert.Equal(new[] { "anna@ftp.one (SFTP)", "bob@ftp.two (FTP)" }, list.Items.Select(i => i.Text));
            ProtoApp.Press("Down");
            ProtoApp.Press("Return");

            Assert.IsType<FtpView>(Engine.FocusedTab);
            Assert.Equal("bob@ftp.two", Engine.FocusedTab.Name);
            ProtoApp.Press("ctrl W");
        }
    }
}
