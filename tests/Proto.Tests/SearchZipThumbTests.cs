using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using PhotoshopFile;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Proto.Plugins.FileManager;
using Proto.Plugins.FileSearch;
using Xunit;
using Proto.Plugins.Thumbnails;

namespace Proto.Tests
{
    [Collection("Proto")]
    public class SearchZipThumbTests
    {
        private static bool WaitFor(Func<bool> condition)
        {
            return ProtoApp.WaitFor(condition);
        }

        /// <summary>Opens a file tab on dir as the program does, waits for the listing and highlights name.</summary>
        private static FileView Open(string dir, string name)
        {
            dir = dir + Path.DirectorySeparatorChar;
            var m = new Message("OpenTabGoToLocation", new object[] { dir }, null);
            ProtoApp.Ui(() => Engine.SendMessageToModule("FileManager", m));
            var tab = (FileView)m.Parameters[0];
            Assert.True(WaitFor(() => tab.AbsolutePath == dir && !tab.readingDir && ProtoApp.Ui(() => tab.elementList.FindByPath(dir + name) != null)));
            ProtoApp.Ui(() => tab.elementList.HighlightElement(name));
            return tab;
        }

        private static void Focus(Tab tab)
        {
            ProtoApp.Ui(() => Engine.GoToTab(Engine.Tabs.IndexOf(tab)));
        }

        private static Prompt FocusedPrompt()
        {
            Assert.True(WaitFor(() => Engine.FocusedTab is Prompt));
            return (Prompt)Engine.FocusedTab;
        }

        /// <summary>Answers the search prompt the key opened and returns the names found.</summary>
        private static string[] Search(string key, string pattern, string engineKey = null)
        {
            ProtoApp.Press(key);
            var prompt = (SearchPrompt)FocusedPrompt();
            if (engineKey != null)
                ProtoApp.Press(engineKey);
            ProtoApp.Ui(() => prompt.Value = pattern);
            ProtoApp.Press("Return");
            var view = (SearchView)Engine.FocusedTab;
            Assert.True(WaitFor(() => view.Message != null && view.Message.EndsWith("dirs found")));
            return ProtoApp.Ui(() => view.elementList.Elements.Select(e => e.Name).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void SearchByNameRegexContentAndTagsFromAFileTabAndWithinTheResults()
        {
            string dir = ProtoApp.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "alpha.txt"), "a needle here");
            File.WriteAllText(Path.Combine(dir, "beta.log"), "nothing");
            File.WriteAllText(Path.Combine(dir, "sub", "alpha2.md"), "no");
            // a few silent MPEG frames, then tagged with TagLib#
            string song = Path.Combine(dir, "song.mp3");
            var frame = new byte[417];
            frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x64;
            File.WriteAllBytes(song, Enumerable.Repeat(frame, 4).SelectMany(f => f).ToArray());
            using (var file = TagLib.File.Create(song))
            {
                file.Tag.Title = "Bohemian Rhapsody";
                file.Tag.AlbumArtists = new[] { "Queen" };
                file.Save();
            }
            var tab = Open(dir, "alpha.txt");

            Assert.Equal(new[] { "alpha.txt", "alpha2.md" }, Search("ctrl F", "alpha*"));
            var byName = Engine.FocusedTab;
            Focus(tab);
            Assert.Equal(new[] { "beta.log" }, Search("ctrl shift F", @"^b\w+\.log$"));
            Focus(tab);
            Assert.Equal(new[] { "beta.log" }, Search("ctrl shift F", @"^B\w+\.LOG$"));
            Focus(tab);
            // Down from the regex by name goes to the regex in the files' text
            Assert.Equal(new[] { "alpha.txt" }, Search("ctrl shift F", "nee+dle", "Down"));
            Focus(tab);
            Assert.Equal(new[] { "alpha.txt" }, Search("alt F", "NEEDLE"));
            Focus(tab);
            // Up from the name search goes round to the music tags
            Assert.Equal(new[] { "song.mp3" }, Search("ctrl F", "QUEEN", "Up"));

            Focus(byName);
            Assert.Equal(new[] { "alpha2.md" }, Search("ctrl F", "*.md"));
        }

        [Fact]
        public void SearchResultsAreKeptInTheSessionAndHitsOpenAndDelete()
        {
            string dir = ProtoApp.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "keep.d"));
            File.WriteAllText(Path.Combine(dir, "keep.txt"), "");
            Open(dir, "keep.txt");
            Assert.Equal(new[] { "keep.d", "keep.txt" }, Search("ctrl F", "keep*"));
            var view = (SearchView)Engine.FocusedTab;

            ProtoApp.Ui(() => Engine.SaveSession());
            var doc = ProtoApp.ReadSession();
            var node = doc.SelectNodes("/session/view[@module='FileSearch']").Cast<XmlNode>().Last();
            var restored = ProtoApp.Ui(() =>
            {
                var t = ModuleManager.GetModule("FileSearch").CreateNewTab(null);
                t.LoadSession(node);
                return (SearchView)t;
            });
            Assert.Equal("Search results 'keep*'", restored.Name);
            Assert.Equal(new[] { "keep.d", "keep.txt" }, ProtoApp.Ui(() => restored.elementList.Elements.Select(e => e.Name).OrderBy(n => n).ToArray()));

            ProtoApp.Ui(() => restored.elementList.HighlightElement("keep.txt"));
            ProtoApp.Press("shift Delete");
            Assert.True(WaitFor(() => !File.Exists(Path.Combine(dir, "keep.txt")) && ProtoApp.Ui(() => restored.elementList.Count) == 1));
            ProtoApp.Ui(() => restored.elementList.HighlightElement("keep.d"));
            ProtoApp.Press("Return");
            var opened = Engine.FocusedTab as FileView;
            Assert.True(WaitFor(() => opened.AbsolutePath == Path.Combine(dir, "keep.d") + Path.DirectorySeparatorChar));
        }

        [Fact]
        public void AltECompressesAndCtrlEExtractsBesideTheFilesWithAndWithoutAPassword()
        {
            // Debian's 7z beside the program, as the build places it beside Proto.exe
            ProtoApp.Start();
            Directory.CreateDirectory(Engine.AppDir + "7z");
            if (!File.Exists(Engine.AppDir + "7z/7z.exe"))
            {
                File.Copy("/usr/lib/p7zip/7z", Engine.AppDir + "7z/7z.exe");
                File.Copy("/usr/lib/p7zip/7z.so", Engine.AppDir + "7z/7z.so");
            }
            string dir = ProtoApp.TempDir();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "plain");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "secret text");

            var tab = Open(dir, "a.txt");
            ProtoApp.Press("alt E");
            Assert.Equal("a.zip", FocusedPrompt().Value);
            ProtoApp.Press("Return");
            Assert.True(WaitFor(() => Engine.Message != null && Engine.Message.StartsWith("Done compressing 'a.zip'")));

            ProtoApp.Ui(() => tab.elementList.HighlightElement("b.txt"));
            ProtoApp.Press("alt E");
            var compress = FocusedPrompt();
            ProtoApp.Press("ctrl P");
            ProtoApp.Ui(() => compress.Value = "pw1");
            // the arrows change the format of the name only, not the password
            ProtoApp.Press("Up");
            Assert.Equal("pw1", compress.Value);
            ProtoApp.Press("ctrl P");
            ProtoApp.Press("Down");
            Assert.Equal("b.7z", compress.Value);
            ProtoApp.Press("Return");
            Assert.True(WaitFor(() => File.Exists(Path.Combine(dir, "b.7z")) && Engine.Message.Contains("b.7z")));

            Assert.True(WaitFor(() => ProtoApp.Ui(() => tab.elementList.FindByPath(Path.Combine(dir, "a.zip")) != null)));
            ProtoApp.Ui(() => tab.elementList.HighlightElement("a.zip"));
            ProtoApp.Press("ctrl E");
            Assert.Equal("a", FocusedPrompt().Value);
            ProtoApp.Press("Return");
            Assert.True(WaitFor(() => File.Exists(Path.Combine(dir, "a", "a.txt"))));
            Assert.Equal("plain", File.ReadAllText(Path.Combine(dir, "a", "a.txt")));

            ProtoApp.Ui(() => tab.elementList.HighlightElement("b.7z"));
            ProtoApp.Press("ctrl E");
            ProtoApp.Press("Return");
            var password = FocusedPrompt();
            Assert.Equal("Password needed:", password.PromptMessage);
            ProtoApp.Ui(() => password.Value = "pw1");
            ProtoApp.Press("Return");
            Assert.True(WaitFor(() => File.Exists(Path.Combine(dir, "b", "b.txt"))));
            Assert.Equal("secret text", File.ReadAllText(Path.Combine(dir, "b", "b.txt")));
        }

        /// <summary>A minimal Photoshop file: header, no colour data, one thumbnail resource (JFIF).</summary>
        private static void WritePsd(string path, int width, int height)
        {
            var jpeg = new MemoryStream();
            using (var bmp = new Bitmap(width, height))
                bmp.Save(jpeg, ImageFormat.Jpeg);
            using (var w = new BinaryReverseWriter(File.Create(path)))
            {
                w.Write("8BPS".ToCharArray());
                w.Write((short)1);
                w.Write(new byte[6]);
                w.Write((short)3);
                w.Write(height);
                w.Write(width);
                w.Write((short)8);
                w.Write((short)3);
                w.Write(0);
                w.Write(4 + 2 + 2 + 4 + 28 + (int)jpeg.Length + (int)(jpeg.Length % 2));
                w.Write("8BIM".ToCharArray());
                w.Write((short)1036);
                w.WritePascalString("");
                w.Write(28 + (int)jpeg.Length);
                foreach (int v in new[] { 1, width, height, width * 3, width * height * 3, (int)jpeg.Length })
                    w.Write(v);
                w.Write((short)24);
                w.Write((short)1);
                w.Write(jpeg.ToArray());
                if (jpeg.Length % 2 == 1)
                    w.Write((byte)0);
            }
        }

        [Fact]
        public void ThumbnailsOfAFolderLoadPngAndPsdAndArrowsAndSpaceActOnThem()
        {
            string dir = ProtoApp.TempDir();
            using (var png = new Bitmap(30, 20))
                png.Save(Path.Combine(dir, "a.png"), ImageFormat.Png);
            WritePsd(Path.Combine(dir, "b.psd"), 16, 12);
            File.WriteAllText(Path.Combine(dir, "c.txt"), "not an image");

            Open(dir, "c.txt");
            ProtoApp.Press("ctrl J");
            var view = ProtoApp.Ui(() => Engine.FocusedTab) as ThumbnailsView;
            Assert.NotNull(view);
            Assert.Equal("a.png", view.Message);
            var images = ((IEnumerable)typeof(ThumbnailsView).GetField("images", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view)).Cast<object>().ToList();
            Assert.Equal(2, images.Count);
            var error = typeof(ThumbnailsView).GetField("errorImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
            var loading = typeof(ThumbnailsView).GetField("loadingImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
            Func<object, object> image = t => t.GetType().GetProperty("ThumbnailImage").GetValue(t);
            Assert.True(WaitFor(() => images.All(t => image(t) != loading)));
            Assert.DoesNotContain(images, t => image(t) == error);

            ProtoApp.Press("Right");
            Assert.Equal("b.psd", view.Message);
            ProtoApp.Press("Space");
            ProtoApp.Press("Left");
            ProtoApp.Press("ctrl C");
            Assert.Equal(Path.Combine(dir, "b.psd"), ProtoApp.Ui(() => Engine.OS.ClipboardGetText()));
            ProtoApp.Ui(() => view.CloseTab());

            // Down past a page of thumbnails: the next page starts with the highlighted one, at the top left
            Func<string, int> field = f => (int)typeof(ThumbnailsView).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
            string many = ProtoApp.TempDir();
            for (int i = 0; i <= field("columns") * field("rows"); i++)
                File.Copy(Path.Combine(dir, "a.png"), Path.Combine(many, i + ".png"));
            ProtoApp.Ui(() => Engine.SendMessageToModule("Thumbnails", "OpenHere", many));
            var pages = ProtoApp.Ui(() => Engine.FocusedTab) as ThumbnailsView;
            for (int i = 0; i < field("rows"); i++)
                ProtoApp.Press("Down");
            Assert.Equal(((SolidBrush)GuiManager.Theme.Brushes["foreground"]).Color.ToArgb(), ProtoApp.Ui(() =>
            {
                using (var bmp = new Bitmap(GuiManager.MainWindow.Width, GuiManager.MainWindow.Height))
                {
                    using (var g = Graphics.FromImage(bmp))
                        pages.DrawView(g);
                    // the highlight's margin round the first thumbnail (drawn at 20, 40)
                    return bmp.GetPixel(18, 38).ToArgb();
                }
            }));
            ProtoApp.Ui(() => pages.CloseTab());
        }

        [Fact]
        public void PsdLoadsThroughItsThumbnailAndAFolderWithoutImagesHasNoSelection()
        {
            string dir = ProtoApp.TempDir();
            WritePsd(Path.Combine(dir, "x.psd"), 16, 12);
            using (var img = ProtoImage.LoadFromFile(Path.Combine(dir, "x.psd")))
                Assert.Equal(new Size(16, 12), img.Size);
            File.WriteAllText(Path.Combine(dir, "y.psd"), "8BPS but nothing more");
            Assert.ThrowsAny<Exception>(() => ProtoImage.LoadFromFile(Path.Combine(dir, "y.psd")));

            string empty = ProtoApp.TempDir();
            ProtoApp.Ui(() => Engine.SendMessageToModule("Thumbnails", "OpenHere", empty));
            var view = ProtoApp.Ui(() => Engine.FocusedTab) as ThumbnailsView;
            // the keys that act on the chosen images do nothing here
            Assert.True(ProtoApp.Press("ctrl C"));
            ProtoApp.Ui(() => view.CloseTab());
        }
    }
}
