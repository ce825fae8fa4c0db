using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Proto.Core;
using ProtoCore.Core;
using Xunit;

namespace Proto.Tests
{
    [Collection("Proto")]
    public class WebTests
    {
        [Fact]
        public void CheckForUpdateInTheTrayMenuOpensNewUpdateFormForANewerChangelogOnly()
        {
            string root = ProtoApp.TempDir();
            string changelog = Path.Combine(root, "updates.example", "proto", "changelog.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(changelog));
            var server = StartProxy(root);
            try
            {
                File.WriteAllText(changelog, "<changelog current=\"99.1\"><version number=\"99.1\">" +
                    "<new>Calc: graphs</new><fix>Proto: crash at exit</fix><fix>Help: typo</fix></version>" +
                    "<version number=\"1.0\"><new>Old: first</new></version></changelog>");
                CheckForUpdate();
                string[] seen = ProtoApp.Ui(() =>
                {
                    Form form = Application.OpenForms.OfType<NewUpdateForm>().Single();
                    string label = form.Controls["newVersionLabel"].Text;
                    ((Button)form.Controls["showMoreButton"]).PerformClick();
                    string news = form.Controls["textBox1"].Text;
                    ((Button)form.Controls["fixesButton"]).PerformClick();
                    string fixes = form.Controls["textBox1"].Text;
                    form.Close();
                    return new[] { label, news, fixes };
                });
                Assert.Contains("New version: 99.1", seen[0]);
                Assert.Equal("Calc: graphs", seen[1]);
                Assert.Equal("Help: typo\r\n\r\nProto: crash at exit", seen[2]);

                File.WriteAllText(changelog, "<changelog current=\"" + Engine.Version + "\"><version><new>Calc: same</new></version></changelog>");
                CheckForUpdate();
                Assert.Empty(ProtoApp.Ui(() => Application.OpenForms.OfType<NewUpdateForm>().ToList()));
            }
            finally
            {
                server.Stop();
                SetProxy("");
            }
        }

        [Fact]
        public void CrashReportIsPostedThroughTheProxyAndItsIdGivesTheBugPage()
        {
            string root = ProtoApp.TempDir();
            var server = StartProxy(root);
            try
            {
                string bugPage = ProtoApp.Ui(() =>
                {
                    var form = new ExceptionForm(new InvalidOperationException("boom"));
                    form.Controls["descriptionTextBox"].Text = "pressed ctrl W & it crashed?";
                    form.Controls["authorTextBox"].Text = "tester@example.org";
                    return form.SendReport();
                });
                Assert.Equal("http://fendenor.pl/proto/viewbug.aspx?id=1", bugPage);
                string posted = File.ReadAllText(Path.Combine(root, "fendenor.pl", "proto", "bugreport.aspx.posted", "1"));
                var fields = posted.Split('&').ToDictionary(f => f.Split('=')[0], f => Uri.UnescapeDataString(f.Substring(f.IndexOf('=') + 1)));
                Assert.StartsWith("System.InvalidOperationException: boom", fields["s"]);
                Assert.Equal("pressed ctrl W & it crashed?", fields["d"]);
                Assert.Equal(Engine.Version, fields["v"]);
                Assert.Equal("tester@example.org", fields["a"]);
                Assert.Equal(Environment.OSVersion.ToString(), fields["sys"]);
            }
            finally
            {
                server.Stop();
                SetProxy("");
            }
        }

        [Fact]
        public void GetProxyIsTheAddressSetInProtoXmlOrNone()
        {
            string url = "http://updates.example/proto/changelog.xml";
            SetProxy("127.0.0.1:8123");
            Assert.Equal(new Uri("http://127.0.0.1:8123/"), ProtoModule.GetProxy(url).GetProxy(new Uri(url)));
            SetProxy("");
            Assert.Null(ProtoModule.GetProxy(url));
        }

        /// <summary>The stand-in web server of stubs/ on a free port, set as the proxy in Proto.xml.</summary>
        internal static Stubs.WebServer StartProxy(string root)
        {
            var server = new Stubs.WebServer(root, 0);
            server.Start();
            SetProxy("127.0.0.1:" + server.Port);
            return server;
        }

        /// <summary>Sets the proxy in Proto.xml and reloads it, again while the settings watcher or another run holds the file.</summary>
        internal static void SetProxy(string address)
        {
            ProtoApp.Start();
            Module proto = ModuleManager.GetModule("Proto");
            string url = "http://updates.example/";
            for (int i = 0; i < 50 && (ProtoModule.GetProxy(url)?.GetProxy(new Uri(url)).Authority ?? "") != address || i == 0; i++)
            {
                try
                {
                    proto.SaveSettings();
                    var doc = new XmlDocument();
                    doc.Load(proto.SettingsFile);
                    ((XmlElement)doc.DocumentElement["proxy"]).SetAttribute("address", address);
                    doc.Save(proto.SettingsFile);
                    ModuleManager.ReloadSettings("Proto");
                }
                catch (Exception e) when (e is IOException || e is XmlException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Clicks "Check for update" in the tray menu and waits for the check's job to end.</summary>
        private static void CheckForUpdate()
        {
            ProtoApp.Ui(() => GuiManager.MainWindow.notifyIcon1.ContextMenuStrip.Items["checkForUpdateToolStripMenuItem"].PerformClick());
            for (int i = 0; i < 200 && JobManager.Jobs.Any(j => j.Name == "Checking for update..."); i++)
                Thread.Sleep(100);
        }
    }
}
