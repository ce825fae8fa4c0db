using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Proto.Plugins.FileManager;
using Xunit;

namespace Proto.Tests
{
    [Collection("Proto")]
    public class FileManagerTests
    {
        static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        /// <summary>Opens a file tab on dir as the program does and waits until it lists the folder.</summary>
        static FileView Open(string dir)
        {
            dir = dir.EndsWith(Sep) ? dir : dir + Sep;
            var m = new Message("OpenTabGoToLocation", new object[] { dir }, null);
            ProtoApp.Ui(() => Engine.SendMessageToModule("FileManager", m));
            var tab = (FileView)m.Parameters[0];
            WaitFor(() => tab.AbsolutePath == dir && !tab.readingDir);
            return tab;
        }

        static void WaitFor(Func<bool> condition)
        {
            Assert.True(ProtoApp.WaitFor(condition), "timed out");
        }

        static string[] Names(FileView tab)
        {
            return ProtoApp.Ui(() => tab.elementList.VisibleElements.Select(e => e.Name).ToArray());
        }

        static void Type(string text)
        {
            foreach (char c in text)
                ProtoApp.Ui(() => Engine.ProcessKey(new ProtoKey(c)));
        }

        static void Select(FileView tab, params string[] names)
        {
            ProtoApp.Ui(() =>
            {
                tab.elementList.DeselectAll();
                foreach (string name in names)
                    tab.elementList.ToggleSelectElement(name);
            });
        }

        static string Clipboard
        {
            get { return ProtoApp.Ui(() => Engine.OS.ClipboardGetText()); }
            set { ProtoApp.Ui(() => Engine.OS.ClipboardSetText(value)); }
        }

        /// <summary>Answers the prompt that the key opened with the value.</summary>
        static void Answer(string key, string value)
        {
            ProtoApp.Press(key);
            ProtoApp.Ui(() => ((Prompt)Engine.FocusedTab).Value = value);
            ProtoApp.Press("Return");
        }

        /// <summary>
        /// Answers the prompt that the key opens on the named element, chosen in the same step as
        /// the key, while the folder watcher can't change the list.
        /// </summary>
        static void AnswerOn(FileView tab, string name, string key, string value)
        {
            var keyData = new ProtoKey(key).Key;
            ProtoApp.Ui(() =>
            {
                lock (tab.elementList.SyncObject)
                    Assert.True(tab.elementList.HighlightElementExactly(name, false) && Engine.ProcessKey(new ProtoKey(keyData)));
            });
            ProtoApp.Ui(() => ((Prompt)Engine.FocusedTab).Value = value);
            ProtoApp.Press("Return");
        }

        [Fact]
        public void C1_EntersAFolderGoesUpAndFilters()
        {
            string dir = ProtoApp.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "alpha"));
            File.WriteAllText(Path.Combine(dir, "alpha", "a.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "beta.txt"), "b");
            File.WriteAllText(Path.Combine(dir, "b12.txt"), "b");
            var tab = Open(dir);
            Assert.Equal(new[] { "alpha", "b12.txt", "beta.txt" }, Names(tab));

            ProtoApp.Ui(() => tab.elementList.HighlightElement("alpha"));
            ProtoApp.Press("Return");
            WaitFor(() => tab.AbsolutePath == dir + Sep + "alpha" + Sep && !tab.readingDir);
            Assert.Equal(new[] { "a.txt" }, Names(tab));

            ProtoApp.Press("ctrl Back");
            WaitFor(() => tab.AbsolutePath == dir + Sep && !tab.readingDir);
            Type("bet");
            Assert.Equal(new[] { "beta.txt" }, Names(tab));
            ProtoApp.Press("ctrl Back");
            Type("?b\\d");
            Assert.Equal(new[] { "b12.txt" }, Names(tab));
            ProtoApp.Press("Back");
            ProtoApp.Press("Back");
            Assert.Equal(new[] { "b12.txt", "beta.txt" }, Names(tab));
            ProtoApp.Press("ctrl Back");
            // the cleared "?" filter ends regex mode: Back goes up a folder, and a typed name and / enter it again
            ProtoApp.Press("Back");
            WaitFor(() => tab.AbsolutePath == Path.GetDirectoryName(dir) + Sep && !tab.readingDir);
            Type(Path.GetFileName(dir) + Sep);
            WaitFor(() => tab.AbsolutePath == dir + Sep && !tab.readingDir);

            File.WriteAllText(Path.Combine(dir, "new.txt"), "");
            WaitFor(() => Names(tab).Contains("new.txt"));

            Select(tab, "beta.txt");
            ProtoApp.Press("ctrl shift T");
            var copy = (FileView)Engine.FocusedTab;
            Assert.NotSame(tab, copy);
            WaitFor(() => ProtoApp.Ui(() => copy.elementList.GetSelectedElements().Select(e => e.Name).SequenceEqual(new[] { "beta.txt" })));
            ProtoApp.Ui(() => copy.elementList.HighlightElement("alpha"));
            ProtoApp.Press("shift Return");
            var third = (FileView)Engine.FocusedTab;
            WaitFor(() => third.AbsolutePath == dir + Sep + "alpha" + Sep && copy.AbsolutePath == dir + Sep);

            // shift Right / shift Left select the listed names while a filter hides the others between them
            string mixed = ProtoApp.TempDir();
            for (int i = 1; i <= 40; i++)
                File.WriteAllText(Path.Combine(mixed, i.ToString("00") + (i % 2 == 0 ? "q" : "p") + ".txt"), "");
            var filtered = Open(mixed);
            Type("?q");
            string[] listed = Names(filtered);
            Func<string[]> selected = () => ProtoApp.Ui(() => filtered.elementList.GetSelectedElements().Select(e => e.Name).ToArray());
            ProtoApp.Press("shift Right");
            int next = ProtoApp.Ui(() => filtered.elementList.HighlightedElmIndex);
            Assert.Equal(listed.Take(next), selected());
            ProtoApp.Press("shift Left");
            Assert.Equal(new[] { listed[0], listed[next] }, selected());
            // ctrl A selects all, again selects none, and ctrl shift A brings the whole selection back
            ProtoApp.Press("ctrl A");
            ProtoApp.Press("ctrl A");
            Assert.Empty(selected());
            ProtoApp.Press("ctrl shift A");
            Assert.Equal(listed, selected());
        }
    
        [Fact]
        public void C2_CopiesNamesAndCreatesFoldersAndFilesFromTheClipboard()
        {
            string dir = ProtoApp.TempDir();
            File.WriteAllText(Path.Combine(dir, "one.txt"), "1");
            File.WriteAllText(Path.Combine(dir, "two.txt"), "2");
            var tab = Open(dir);

            Select(tab, "one.txt", "two.txt");
            ProtoApp.Press("ctrl C");
            Assert.Equal(new[] { Path.Combine(dir, "one.txt"), Path.Combine(dir, "two.txt") }, Utils.GetFileListFromClipboard());
            Select(tab, "two.txt");
            ProtoApp.Press("ctrl shift C");
            Assert.Equal("two.txt", Clipboard);

            Clipboard = "d1\nd2";
            ProtoApp.Press("alt N");
            Clipboard = "f1.txt";
            ProtoApp.Press("ctrl alt N");
            Assert.True(Directory.Exists(Path.Combine(dir, "d1")) && Directory.Exists(Path.Combine(dir, "d2")));
            Assert.True(File.Exists(Path.Combine(dir, "f1.txt")));

            Clipboard = Path.Combine(dir, "d1") + Sep;
            ProtoApp.Press("ctrl P");
            WaitFor(() => tab.AbsolutePath == Path.Combine(dir, "d1") + Sep && !tab.readingDir);
        }

        [Fact]
        public void C3_PastesCopiesAndMovesTheClipboardsFilesHere()
        {
            string src = ProtoApp.TempDir(), dest = ProtoApp.TempDir();
            File.WriteAllText(Path.Combine(src, "a.txt"), "aaa");
            Directory.CreateDirectory(Path.Combine(src, "folder", "inner"));
            File.WriteAllText(Path.Combine(src, "folder", "inner", "b.txt"), "bbb");
            File.WriteAllText(Path.Combine(src, "m.txt"), "mmm");
            var tab = Open(dest);

            Clipboard = Path.Combine(src, "a.txt") + "\n" + Path.Combine(src, "folder") + Sep;
            ProtoApp.Press("ctrl V");
            WaitFor(() => File.Exists(Path.Combine(dest, "folder", "inner", "b.txt")));
            Assert.Equal("aaa", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.True(File.Exists(Path.Combine(src, "a.txt")));

            Clipboard = Path.Combine(src, "m.txt");
            ProtoApp.Press("ctrl X");
            WaitFor(() => File.Exists(Path.Combine(dest, "m.txt")) && !File.Exists(Path.Combine(src, "m.txt")));
        }

        [Fact]
        public void C4_CreatesAndRenamesWithConversionAndRegex()
        {
            string dir = ProtoApp.TempDir();
            using (var bmp = new Bitmap(4, 4))
                bmp.Save(Path.Combine(dir, "pic.png"), ImageFormat.Png);
            File.Copy(Path.Combine(dir, "pic.png"), Path.Combine(dir, "shot.png"));
            File.WriteAllText(Path.Combine(dir, "shot.jpg"), "kept");
            File.WriteAllText(Path.Combine(dir, "Notes.txt"), "N");
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "n");
            Directory.CreateDirectory(Path.Combine(dir, "Docs"));
            Directory.CreateDirectory(Path.Combine(dir, "docs"));
            File.WriteAllText(Path.Combine(dir, "b1.txt"), "");
            File.WriteAllText(Path.Combine(dir, "b2.txt"), "");
            var tab = Open(dir);

            Answer("ctrl N", "newdir");
            Answer("ctrl shift N", "new.txt");
            Assert.True(Directory.Exists(Path.Combine(dir, "newdir")));
            Assert.True(File.Exists(Path.Combine(dir, "new.txt")));

            WaitFor(() => Names(tab).Contains("new.txt"));
            ProtoApp.Ui(() => tab.elementList.HighlightElementExactly("new.txt", false));
            Answer("ctrl R", "renamed.txt");
            Assert.True(File.Exists(Path.Combine(dir, "renamed.txt")));
            Assert.Equal("Successfully renamed", Engine.Message);

            ProtoApp.Ui(() => tab.elementList.HighlightElementExactly("pic.png", false));
            Answer("ctrl R", "pic.jpg");
            Assert.Equal("Successfully converted (png -> jpg)", Engine.Message);
            using (var img = Image.FromFile(Path.Combine(dir, "pic.jpg")))
                Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
            Assert.False(File.Exists(Path.Combine(dir, "pic.png")));

            // converting under another name leaves a file with the old name and the new extension alone
            AnswerOn(tab, "shot.png", "ctrl R", "view.jpg");
            Assert.Equal("Successfully renamed and converted (png -> jpg)", Engine.Message);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(dir, "shot.jpg")));
            using (var img = Image.FromFile(Path.Combine(dir, "view.jpg")))
                Assert.Equal(ImageFormat.Jpeg, img.RawFormat);

            // a case-only rename onto another file or folder of that name fails and keeps both
            AnswerOn(tab, "Notes.txt", "ctrl R", "notes.txt");
            Assert.Equal("Renaming failed (check if file is in use)", Engine.Message);
            AnswerOn(tab, "Docs", "ctrl R", "docs");
            Assert.Equal("Renaming failed (check if dir is in use)", Engine.Message);
            Assert.Equal("N", File.ReadAllText(Path.Combine(dir, "Notes.txt")));
            Assert.Equal("n", File.ReadAllText(Path.Combine(dir, "notes.txt")));
            Assert.True(Directory.Exists(Path.Combine(dir, "Docs")) && Directory.Exists(Path.Combine(dir, "docs")));

            Select(tab, "b1.txt", "b2.txt");
            ProtoApp.Press("ctrl shift R");
            Type("b(\\d)");
            ProtoApp.Press("Tab");
            Type("c$1");
            Answer("ctrl S", "group");
            Assert.Contains(RegexRenamePrompt.groups, g => g.Key == "group" && g.Value.Single().Value == "c$1");
            ProtoApp.Press("Return");
            ProtoApp.Press("Escape");
            Assert.True(File.Exists(Path.Combine(dir, "c1.txt")) && File.Exists(Path.Combine(dir, "c2.txt")));

            // a pair typed after loading a group is the one applied; \D counts from 1. Each rename's job
            // lists its file anew under the list's lock, which takes it out of the selection
            WaitFor(() => ProtoApp.Ui(() => { lock (tab.elementList.SyncObject) return tab.elementList.FindByName("c1.txt") != null && tab.elementList.FindByName("c2.txt") != null; }));
            Select(tab, "c1.txt", "c2.txt");
            ProtoApp.Press("ctrl shift R");
            Answer("ctrl L", "group");
            ProtoApp.Press("ctrl Back");
            Type("c(\\d)");
            ProtoApp.Press("Tab");
            Type("n\\D");
            ProtoApp.Press("Return");
            ProtoApp.Press("Escape");
            Assert.True(File.Exists(Path.Combine(dir, "n01.txt")) && File.Exists(Path.Combine(dir, "n02.txt")));
        }

        [Fact]
        public void C5_DeletesToTheRecycleBinForGoodAndScrambled()
        {
            string dir = ProtoApp.TempDir(), data = ProtoApp.TempDir();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            foreach (string name in new[] { "bin.txt", "gone.txt", "secret.txt" })
                File.WriteAllText(Path.Combine(dir, name), name);
            var tab = Open(dir);

            Select(tab, "bin.txt");
            ProtoApp.Press("Delete");
            Select(tab, "gone.txt");
            ProtoApp.Press("shift Delete");
            Select(tab, "secret.txt");
            ProtoApp.Press("alt Delete");
            WaitFor(() => Directory.GetFileSystemEntries(dir).Length == 0);
            Assert.Equal("bin.txt", File.ReadAllText(Path.Combine(data, "Trash", "files", "bin.txt")));
            Assert.Contains("Path=" + Path.Combine(dir, "bin.txt"), File.ReadAllText(Path.Combine(data, "Trash", "info", "bin.txt.trashinfo")));

            // a file that can't be moved (its folder takes no changes: chattr as root, chmod else) is overwritten where it is
            string held = ProtoApp.TempDir(), heldFile = Path.Combine(held, "held.txt");
            File.WriteAllText(heldFile, "held");
            tab = Open(held);
            Process.Start("chattr", "+i " + held).WaitForExit();
            Process.Start("chmod", "555 " + held).WaitForExit();
            try
            {
                Select(tab, "held.txt");
                ProtoApp.Press("alt Delete");
                WaitFor(() => Engine.Message.Contains("skipped 1 element"));
                Assert.NotEqual("held", File.ReadAllText(heldFile));
                Assert.Equal(new[] { "held.txt" }, Names(tab));
            }
            finally
            {
                Process.Start("chattr", "-i " + held).WaitForExit();
                Process.Start("chmod", "755 " + held).WaitForExit();
            }
        }

        [Fact]
        public void C6_SortsByChosenTypeAndOrderAndColoursFromSettings()
        {
            string dir = ProtoApp.TempDir();
            File.WriteAllText(Path.Combine(dir, "a.md"), "12345");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "1");
            File.WriteAllText(Path.Combine(dir, "c.txt"), "123");
            var tab = Open(dir);

            ProtoApp.Press("ctrl S");
            while (ProtoApp.Ui(() => ((SelectSortingPrompt)Engine.FocusedTab).SortType) != ProtoSortType.Size)
                ProtoApp.Press("Down");
            ProtoApp.Press("Return");
            WaitFor(() => Names(tab)[0] == "b.txt");
            Assert.Equal(new[] { "b.txt", "c.txt", "a.md" }, Names(tab));
            ProtoApp.Press("ctrl shift S");
            WaitFor(() => Names(tab)[0] == "a.md");

            File.WriteAllText(ModuleManager.GetModule("FileManager").SettingsFile,
                "<settings><colors><def color=\"FF0000\" ext=\"md\" /></colors></settings>");
            ModuleManager.ReloadSettings("FileManager");
            Assert.Equal(Color.Red.ToArgb(), ((SolidBrush)FileView.ExtColors.GetBrush("md")).Color.ToArgb());
            bool before = FileView.UseColoring;
            ProtoApp.Press("ctrl I");
            Assert.Equal(!before, ProtoApp.Ui(() => tab.elementList.UseColors));
        }
    
        [Fact]
        public void FileOperationsRefuseTakenNamesAndUnsupportedConversions()
        {
            string dir = ProtoApp.TempDir();
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt");
            File.WriteAllText(a, "a");
            File.WriteAllText(b, "b");
            bool converted;
            string ext;

            Assert.Throws<Exception>(() => FileOperations.Instance.Rename(a, b, true, out converted, out ext));
            Assert.False(FileOperations.Instance.Move(a, b));
            string path = a;
            Assert.False(FileOperations.Instance.Convert(ref path, "png"));
            Assert.Equal(a, path);
            Assert.Equal("a", File.ReadAllText(a));
            Assert.Equal("b", File.ReadAllText(b));
        }

        [Fact]
        public void ProtoCopyStopsWithoutALeftoverFileAndCopiesAgainAfterwards()
        {
            string dir = ProtoApp.TempDir();
            string src = Path.Combine(dir, "src.bin"), dest = Path.Combine(dir, "dest.bin");
            File.WriteAllBytes(src, new byte[300000]);
            var copy = new ProtoCore.Core.Utilities.ProtoCopy();
            var job = new Job("FileManager", "test", "", j => { });
            long copied = 0;
            Copying.CopyProgressCallback progress = (c, t, n, count, j) => Copying.CopyProgressResult.ProgressContinue;

            copy.Cancel();
            Assert.False(copy.Copy(src, dest, ref copied, 300000, 1, 1, progress, job));
            Assert.False(File.Exists(dest));
            Assert.True(copy.Copy(src, dest, ref copied, 300000, 1, 1, progress, job));
            Assert.Equal(300000, new FileInfo(dest).Length);
            Assert.False(copy.Copy(Path.Combine(dir, "missing"), dest, ref copied, 0, 1, 1, progress, job));
        }
    }
}
