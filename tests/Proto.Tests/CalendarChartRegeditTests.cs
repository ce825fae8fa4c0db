using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Proto.Core;
using Proto.Core.Utilities;
using Proto.Plugins.Calendar;
using Proto.Plugins.DiskChart;
using Proto.Plugins.FileManager;
using Xunit;

namespace Proto.Tests
{
    [Collection("Proto")]
    public class CalendarChartRegeditTests
    {
        [Fact]
        public void CalendarArrowsMoveTheDayAndCtrlCCopiesItAltCAddsIt()
        {
            // keys as the window receives them: ProtoKey("alt 4") keeps alt in Key and prints "alt D4"
            ProtoApp.Ui(() => Engine.ProcessKey(new ProtoKey(Keys.Alt | Keys.D4)));
            var view = ProtoApp.Ui(() => Engine.FocusedTab) as CalendarView;
            Assert.NotNull(view);
            Assert.Equal(DateTime.Today, view.HighlightedDay);

            ProtoApp.Press("Right");
            ProtoApp.Press("Down");
            Assert.Equal(DateTime.Today.AddDays(8), view.HighlightedDay);
            ProtoApp.Press("Up");
            ProtoApp.Press("Left");
            ProtoApp.Press("Left");
            Assert.Equal(DateTime.Today.AddDays(-1), view.HighlightedDay);

            string day = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy");
            ProtoApp.Press("ctrl C");
            Assert.Equal(day, ProtoApp.Ui(() => Engine.OS.ClipboardGetText()));
            ProtoApp.Press("alt C");
            Assert.Equal(day + Environment.NewLine + day, ProtoApp.Ui(() => Engine.OS.ClipboardGetText()));
            ProtoApp.Ui(() => view.CloseTab());
        }

        [Fact]
        public void DiskChartShowsTheSizesBiggestFirstReturnEntersASubfolderBackLeavesIt()
        {
            string dir = ProtoApp.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "big", "inner"));
            File.WriteAllBytes(Path.Combine(dir, "big", "a.bin"), new byte[1000]);
            File.WriteAllBytes(Path.Combine(dir, "big", "inner", "b.bin"), new byte[2000]);
            File.WriteAllBytes(Path.Combine(dir, "small.txt"), new byte[100]);

            // as the file manager's ctrl G sends it
            ProtoApp.Ui(() => Engine.SendMessageToModule("DiskSpaceChart", "CalculateChart", dir));
            var view = ProtoApp.Ui(() => Engine.FocusedTab) as DiskChartView;
            Assert.Equal(new[] { "big 3000", "small.txt 100" }, Chart(view));

            ProtoApp.Press("Return");
            Assert.Equal(new[] { "inner 2000", "a.bin 1000" }, Chart(view));
            ProtoApp.Press("Back");
            Assert.Equal(new[] { "big 3000", "small.txt 100" }, Chart(view));
            Assert.Equal("big", view.HighlightedItem.Element.Name);

            var big = new Proto.Core.Utilities.DriveElement(Path.Combine(dir, "big"));
            Assert.Equal(new long[] { 2, 1 }, new[] { big.FileCount, big.FolderCount });
            ProtoApp.Ui(() => view.CloseTab());
        }

        [Fact]
        public void RegistryCtrlPGoesToAKeyReturnEntersItAndEditsAValueBackGoesUp()
        {
            // RegeditView derives from the file manager's FileView: this runs once both are built
            if (ProtoApp.Ui(() => ModuleManager.GetModule("Regedit")) == null)
                return;
            string name = "ProtoTest" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(name + @"\Colors"))
            {
                key.SetValue("favourite", "red");
                key.SetValue("shade", 5);
                key.SetValue("tint", new byte[] { 1, 2 });
            }
            try
            {
                ProtoApp.Ui(() => Engine.ProcessKey(new ProtoKey(Keys.Alt | Keys.D6)));
                Tab view = ProtoApp.Ui(() => Engine.FocusedTab);
                Func<string> path = () => ((string)view.GetType().GetProperty("AbsolutePath").GetValue(view, null)).ToLower();
                ProtoApp.Ui(() => Engine.OS.ClipboardSetText(@"hkcu\" + name + @"\"));
                ProtoApp.Press("ctrl P");
                Assert.Equal(@"hkey_current_user\" + name.ToLower() + @"\", path());

                ProtoApp.Press("Return");
                Assert.Equal(@"hkey_current_user\" + name.ToLower() + @"\colors\", path());
                Assert.Equal("red", view.Message);
                ProtoApp.Press("Return");
                ProtoApp.Ui(() => Engine.ProcessKey(new ProtoKey(Keys.Control | Keys.Back)));
                foreach (char c in "blue")
                    ProtoApp.Press(c.ToString());
                ProtoApp.Press("Return");
                using (var key = Registry.CurrentUser.OpenSubKey(name + @"\Colors"))
                    Assert.Equal("blue", key.GetValue("favourite"));

                ProtoApp.Press("Back");
                Assert.Equal(@"hkey_current_user\" + name.ToLower() + @"\", path());

                // a missing key, a root named in another case, and edits that keep a value's kind
                ProtoApp.Ui(() => Engine.OS.ClipboardSetText(@"hkcu\" + name + @"\nothing\"));
                ProtoApp.Press("ctrl P");
                Assert.Equal("Couldn't find key", view.Message);
                ProtoApp.Ui(() => Engine.OS.ClipboardSetText(@"Hkey_Current_User\" + name + @"\colors\"));
                ProtoApp.Press("ctrl P");
                Assert.Equal(@"hkey_current_user\" + name.ToLower() + @"\colors\", path());
                foreach (var edit in new[] { new[] { "shade", "7" }, new[] { "tint", "0A-FF" } })
                {
                    ProtoApp.Ui(() => ((FileView)view).elementList.HighlightElement(edit[0]));
                    ProtoApp.Press("Return");
                    ProtoApp.Ui(() => ((Prompt)Engine.FocusedTab).Value = edit[1]);
                    ProtoApp.Press("Return");
                }
                Assert.Equal("0A-FF", view.Message);
                using (var key = Registry.CurrentUser.OpenSubKey(name + @"\Colors"))
                {
                    Assert.Equal(7, key.GetValue("shade"));
                    Assert.Equal(new byte[] { 10, 255 }, key.GetValue("tint"));
                }
                // a path outside the registry leaves no values of the last key to move onto
                ProtoApp.Ui(() => Engine.OS.ClipboardSetText(@"nowhere\"));
                ProtoApp.Press("ctrl P");
                ProtoApp.Press("Down");
                Assert.Equal("Couldn't find root element", view.Message);
                ProtoApp.Ui(() => view.CloseTab());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(name);
            }
        }

        private static string[] Chart(DiskChartView view)
        {
            for (int i = 0; i < 100 && !view.Measured; i++)
                Thread.Sleep(100);
            return view.Items.Select(c => c.Element.Name + " " + c.Size).ToArray();
        }
    }
}
