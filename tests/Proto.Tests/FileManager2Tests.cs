using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Utilities;
using Proto.Plugins.FileManager;
using Xunit;
using Message = Proto.Core.Message;

namespace Proto.Tests
{
    [Collection("Proto")]
    public class FileManager2Tests
    {
        static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        static FileView Open(string dir)
        {
            var m = new Message("OpenTabGoToLocation", new object[] { dir + Sep }, null);
            ProtoApp.Ui(() => Engine.SendMessageToModule("FileManager", m));
            var tab = (FileView)m.Parameters[0];
            WaitFor(() => tab.AbsolutePath == dir + Sep && !tab.readingDir);
            return tab;
        }

        static void WaitFor(Func<bool> condition)
        {
            Assert.True(ProtoApp.WaitFor(condition), "timed out: " + Engine.Message);
        }

        static void Type(string text)
        {
            foreach (char c in text)
                ProtoApp.Ui(() => Engine.ProcessKey(new ProtoKey(c)));
        }

        static void Select(FileView tab, params string[] names)
        {
            WaitFor(() => ProtoApp.Ui(() => names.All(n => tab.elementList.FindByPath(Path.Combine(tab.AbsolutePath, n)) != null
                || tab.elementList.FindByPath(Path.Combine(tab.AbsolutePath, n) + Sep) != null)));
            ProtoApp.Ui(() =>
            {
                tab.elementList.DeselectAll();
                foreach (string name in names)
                    tab.elementList.ToggleSelectElement(name);
            });
        }

        static void Answer(string key, string value)
        {
            ProtoApp.Press(key);
            ProtoApp.Ui(() => ((Prompt)Engine.FocusedTab).Value = value);
            ProtoApp.Press("Return");
        }

        static string Clipboard
        {
            get { return ProtoApp.Ui(() => Engine.OS.ClipboardGetText()); }
            set { ProtoApp.Ui(() => Engine.OS.ClipboardSetText(value)); }
        }

        /// <summary>An executable script that appends its first argument (or its folder) to log.</summary>
        static string Recorder(string dir, string log, string what)
        {
            string path = Path.Combine(dir, "rec" + Guid.NewGuid().ToString("N") + ".sh");
            File.WriteAllText(path, "#!/bin/sh\necho \"" + what + "\" >> '" + log + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x '" + path + "'").WaitForExit();
            return path;
        }

        [Fact]
        public void C7_ShowsSizeAndCountsAndSetsDatesAndLooksUpTheExtension()
        {
            string dir = ProtoApp.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "folder", "sub"));
            File.WriteAllText(Path.Combine(dir, "folder", "a.txt"), "abc");
            File.WriteAllText(Path.Combine(dir, "folder", "sub", "b.txt"), "de");
            File.WriteAllText(Path.Combine(dir, "f.txt"), "f");
            var tab = Open(dir);

            Select(tab, "folder");
            ProtoApp.Press("ctrl Space");
            WaitFor(() => Engine.Message == "'folder'   2 files, 1 dir, size: 5 B");

            Select(tab, "f.txt");
            ProtoApp.Press("ctrl alt Space");
            ProtoApp.Press("Down");
            ProtoApp.Press("ctrl Back");
            Type("10:30 05/03/21 -2 days");
            ProtoApp.Press("ctrl S");
            WaitFor(() => File.GetLastWriteTime(Path.Combine(dir, "f.txt")) == new DateTime(2021, 3, 3, 10, 30, 0));

            // a save that fails (the file is gone) leaves the next one working, and it saves the attributes
            string f = Path.Combine(dir, "f.txt");
            WaitFor(() => !JobManager.Jobs.Any(j => j.Name == "Updating properties"));
            File.Delete(f);
            ProtoApp.Press("ctrl S");
            WaitFor(() => !JobManager.Jobs.Any(j => j.Name == "Updating properties"));
            File.WriteAllText(f, "f");
            for (int i = 0; i < 4; i++)
                ProtoApp.Press("Down");
            ProtoApp.Press("Space");
            ProtoApp.Press("ctrl S");
            WaitFor(() => File.GetLastWriteTime(f) == new DateTime(2021, 3, 3, 10, 30, 0) && (File.GetAttributes(f) & FileAttributes.ReadOnly) != 0);

            // the look-up goes through the proxy set in Proto.xml to the stand-in web server
            string root = ProtoApp.TempDir();
            Directory.CreateDirectory(Path.Combine(root, "filext.com", "file-extension"));
            File.WriteAllText(Path.Combine(root, "filext.com", "file-extension", "txt"),
                "<div id=\"extended-info\"><div><strong>Type</strong>Text document</div><div><strong>Company</strong>x</div></div>\n\n");
            var server = WebTests.StartProxy(root);
            try
            {
                ProtoApp.Press("ctrl I");
                WaitFor(() => ProtoApp.Press("ctrl C") && Clipboard == "Text document");
            }
            finally
            {
                server.Stop();
                WebTests.SetProxy("");
                ProtoApp.Press("Escape");
                ProtoApp.Press("Escape");
            }
        }

        [Fact]
        public void C8_ViewFileChoosesTheViewerAndImageBrowserGoesNextAndRenames()
        {
            string dir = ProtoApp.TempDir();
            File.WriteAllText(Path.Combine(dir, "note.txt"), "text");
            foreach (string name in new[] { "a1.png", "a2.png", "UP.PNG" })
                using (var bmp = new Bitmap(4, 4))
                    bmp.Save(Path.Combine(dir, name));
            File.WriteAllText(Path.Combine(dir, "b1.png"), "not an image");
            var tab = Open(dir);

            Select(tab, "note.txt");
            ProtoApp.Press("ctrl H");
            ProtoApp.Ui(() => Engine.ProtoForms.OfType<FileTextEditor>().Single().Close());

            // ctrl alt C reads an image by its extension in any case
            ProtoApp.Ui(() => tab.elementList.HighlightElementExactly("UP.PNG", false));
            ProtoApp.Press("ctrl alt C");
            WaitFor(() => Engine.Message == "Image copied successfully");

            Select(tab, "a1.png");
            ProtoApp.Press("ctrl H");
            var browser = ProtoApp.Ui(() => Engine.ProtoForms.OfType<ImageBrowser>().Single());
            var key = typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance);
            ProtoApp.Ui(() => key.Invoke(browser, new object[] { Keys.Right }));
            Assert.StartsWith("a2.png - ", ProtoApp.Ui(() => browser.Text));

            ProtoApp.Ui(() => key.Invoke(browser, new object[] { Keys.Control | Keys.R }));
            ProtoApp.Ui(() => ((Prompt)Engine.FocusedTab).Value = "b2.png");
            ProtoApp.Press("Return");
            Assert.True(File.Exists(Path.Combine(dir, "b2.png")));
            Assert.StartsWith("b2.png - ", ProtoApp.Ui(() => browser.Text));

            // a broken image shows its error; rotating and double-clicking do nothing, and browsing moves past it
            ProtoApp.Ui(() => key.Invoke(browser, new object[] { Keys.F5 }));
            ProtoApp.Ui(() => key.Invoke(browser, new object[] { Keys.Left }));
            Assert.StartsWith("b1.png - ", ProtoApp.Ui(() => browser.Text));
            ProtoApp.Ui(() => key.Invoke(browser, new object[] { Keys.R }));
            var doubleClick = typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
            ProtoApp.Ui(() => doubleClick.Invoke(browser, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) }));
            ProtoApp.Ui(() => key.Invoke(browser, new object[] { Keys.Left }));
            Assert.StartsWith("a1.png - ", ProtoApp.Ui(() => browser.Text));
            ProtoApp.Ui(() => browser.Close());
        }

        [Fact]
        public void C9_CreatesAShortcutAndASymbolicLinkHere()
        {
            string dir = ProtoApp.TempDir();
            string target = Path.Combine(dir, "target.txt");
            File.WriteAllText(target, "one");
            var tab = Open(dir);

            Select(tab, "target.txt");
            ProtoApp.Ui(() => tab.elementList.HighlightElementExactly("target.txt", false));
            Answer("ctrl shift L", "short");
            Assert.Contains("# TargetPath=" + target + "\n", File.ReadAllText(Path.Combine(dir, "short.lnk")));

            Answer("shift L", target);
            ProtoApp.Ui(() => ((Prompt)Engine.FocusedTab).Value = "sym");
            ProtoApp.Press("Return");
            File.WriteAllText(target, "two");
            Assert.Equal("two", File.ReadAllText(Path.Combine(dir, "sym")));
        }

        [Fact]
        public void C10_ContextMenuJoinsHashesSplitsRunsAScriptAndEnqueues()
        {
            ProtoApp.Start(); // the scripts go beside the running program
            string dir = ProtoApp.TempDir(), scripts = Engine.AppDir + "Scripts" + Sep + "FileManager";
            Directory.CreateDirectory(scripts);
            File.WriteAllText(Path.Combine(scripts, "count.py"), "#name: Count files\n#extensions: txt\ndef action(paths):\n    return 'counted %d' % len(paths)\n");
            File.WriteAllText(Path.Combine(scripts, "shout.py"), "#Name: Shout\n#Extensions: txt\ndef action(paths):\n    return 'shouted'\n");
            File.WriteAllText(Path.Combine(dir, "a.txt"), "abc");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "def");
            File.WriteAllText(Path.Combine(dir, "song.mp3"), "");
            var tab = Open(dir);
            Action<string> menu = action => { ProtoApp.Press("ctrl Oemcomma"); Type(action); ProtoApp.Press("Return"); };

            // an older, longer file of that name is replaced, not overwritten in part
            File.WriteAllText(Path.Combine(dir, "a_joined.txt"), "an older, longer file");
            Select(tab, "a.txt", "b.txt");
            menu("join");
            ProtoApp.Press("Return");
            WaitFor(() => File.Exists(Path.Combine(dir, "a_joined.txt")) && File.ReadAllText(Path.Combine(dir, "a_joined.txt")) == "abcdef");

            menu("count");
            WaitFor(() => Engine.Message == "counted 2");
            menu("shout");
            WaitFor(() => Engine.Message == "shouted");

            Select(tab, "a.txt");
            Clipboard = "900150983cd24fb0d6963f7d28e17f72";
            menu("md5");
            WaitFor(() => Engine.Message == "Calculated hash and the one in clipboard are the same");
            menu("sha1");
            WaitFor(() => Clipboard.EndsWith("hash:a9993e364706816aba3e25717850c26c9cd0d89d"));

            Select(tab, "a_joined.txt");
            menu("split");
            ProtoApp.Ui(() => ((Prompt)Engine.FocusedTab).Value = "0.000003");
            ProtoApp.Press("Return");
            WaitFor(() => File.Exists(Path.Combine(dir, "a_joined.txt.002")));
            Assert.Equal("abc", File.ReadAllText(Path.Combine(dir, "a_joined.txt.001")));

            Select(tab, "song.mp3");
            menu("enqueue");
            WaitFor(() => File.Exists("foobar2000/queue.m3u8") && File.ReadAllText("foobar2000/queue.m3u8").Contains(Path.Combine(dir, "song.mp3") + "\n"));
        }

        [Fact]
        public void C11_OpensWithTheDesktopsOpenerShowsInExplorerAndOpensACommandLine()
        {
            string dir = ProtoApp.TempDir(), desk = ProtoApp.TempDir(), log = Path.Combine(desk, "log");
            Directory.CreateDirectory(Path.Combine(desk, "applications"));
            File.WriteAllText(Path.Combine(desk, "mimeapps.list"), "[Default Applications]\ntext/plain=rec.desktop\ninode/directory=rec.desktop\n");
            File.WriteAllText(Path.Combine(desk, "applications", "rec.desktop"), "[Desktop Entry]\nType=Application\nName=rec\nExec=" + Recorder(desk, log, "$1") + " %f\n");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", desk);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", desk);
            Environment.SetEnvironmentVariable("TERMINAL", Recorder(desk, log, "$(pwd)"));
            File.WriteAllText(Path.Combine(dir, "note.txt"), "text");
            var tab = Open(dir);

            Select(tab, "note.txt");
            ProtoApp.Press("Return");
            WaitFor(() => File.Exists(log) && File.ReadAllText(log) == Path.Combine(dir, "note.txt") + "\n");
            ProtoApp.Ui(() => tab.elementList.HighlightElementExactly("note.txt", false));
            ProtoApp.Press("alt Return");
            WaitFor(() => File.ReadAllText(log).EndsWith("\n" + dir + "\n"));
            ProtoApp.Press("ctrl U");
            WaitFor(() => File.ReadAllText(log) == Path.Combine(dir, "note.txt") + "\n" + dir + "\n" + dir + "\n");
            ProtoApp.Ui(() => GuiManager.IsProtoVisible = true);
        }
    }
}
