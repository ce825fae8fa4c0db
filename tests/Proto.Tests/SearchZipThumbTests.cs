using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PhotoshopFile;
using Proto.Core;
using Proto.Core.Utilities;
using Xunit;
using ThumbnailsView = Proto.Plugins.Thumbnails.TestingView;

namespace Proto.Tests
{
    [Collection("Proto")]
    public class SearchZipThumbTests
    {
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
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

            // as the file manager's ctrl J sends it
            ProtoApp.Ui(() => Engine.SendMessageToModule("Thumbnails", "OpenHere", dir));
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
            Assert.True((bool)images[1].GetType().GetProperty("Selected").GetValue(images[1]));
            ProtoApp.Ui(() => view.CloseTab());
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
