using System;
using System.IO;
using System.Linq;
using System.Threading;
using Proto.Core;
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
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition(), "timed out");
        }

        static string[] Names(FileView tab)
        {
            return ProtoApp.Ui(() => tab.elementList.VisibleElements.Select(e => e.Name).ToArray());
        }

        static void Type(string text)
        {
            foreach (char c in text)
                ProtoApp.Ui(() => Engine.ProcessKey(new Proto.Core.Utilities.ProtoKey(c)));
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
            Type("?b\\d+");
            Assert.Equal(new[] { "b12.txt" }, Names(tab));
        }
    }
}
