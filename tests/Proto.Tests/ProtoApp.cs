using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Proto.Core;
using Proto.Core.OS;
using Xunit;

namespace Proto.Tests
{
    /// <summary>
    /// Starts the program once for all tests as Program.Main does (Windows32, Engine.Initialize,
    /// Application.Run on its own STA thread) and runs test code on that UI thread.
    /// </summary>
    public static class ProtoApp
    {
        private static readonly object startLock = new object();
        private static bool started;

        public static void Start()
        {
            lock (startLock)
            {
                if (started)
                    return;
                // the session the program starts with: the log tab
                string session = Path.Combine(TempDir(), "session.xml");
                File.WriteAllText(session, "<session tabIndex=\"0\"><view module=\"ProtoLog\" /></session>");
                var ready = new ManualResetEvent(false);
                Exception failed = null;
                var ui = new Thread(() =>
                {
                  try
                  {
                    // a fresh folder stands for the one beside Proto.exe, with the settings the build puts there
                    string appDir = TempDir() + Path.DirectorySeparatorChar;
                    typeof(Engine).GetField("appDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, appDir);
                    Directory.CreateDirectory(Engine.SettingsDir);
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings", "Help.xml"), Engine.SettingsDir + "Help.xml");
                    Directory.CreateDirectory(appDir + "Themes/Zune");
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes", "Zune", "theme.xml"), appDir + "Themes/Zune/theme.xml");
                    // no update check at start: a test's web request goes to its own stand-in server
                    File.WriteAllText(Engine.SettingsDir + "Proto.xml", "<settings><update checkAtStartup=\"False\" /></settings>");
                    Engine.OS = new Windows32();
                    Engine.Initialize(new[] { "-session", session }, new MainForm());
                    Application.Idle += (s, e) => ready.Set();
                    Application.Run(GuiManager.MainWindow);
                  }
                  catch (Exception e)
                  {
                      failed = e;
                      ready.Set();
                  }
                });
                ui.SetApartmentState(ApartmentState.STA);
                ui.IsBackground = true;
                ui.Start();
                Assert.True(ready.WaitOne(TimeSpan.FromSeconds(60)), "the main window did not load");
                Assert.Null(failed);
                started = true;
            }
        }

        /// <summary>Runs the action on the UI thread and returns when it is done.</summary>
        public static void Ui(Action action)
        {
            Start();
            Exception error = null;
            GuiManager.MainWindow.Invoke(new Action(() =>
            {
                try { action(); } catch (Exception e) { error = e; }
            }));
            if (error != null)
                throw new Exception("on the UI thread: " + error.Message, error);
        }

        public static T Ui<T>(Func<T> func)
        {
            T result = default(T);
            Ui(() => { result = func(); });
            return result;
        }

        /// <summary>Presses a key as the main window receives it (ProtoKey names, e.g. "ctrl W").</summary>
        public static bool Press(string key)
        {
            var keyData = new Proto.Core.Utilities.ProtoKey(key).Key;
            return Ui(() => Engine.ProcessKey(new Proto.Core.Utilities.ProtoKey(keyData)));
        }

        /// <summary>
        /// Polls the condition for up to ten seconds; a file still being written by the program
        /// (IOException, or XML that ends early) counts as not yet.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    if (condition())
                        return true;
                }
                catch (Exception e) when (e is IOException || e is XmlException)
                {
                }
                if (i == 100)
                    return false;
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Writes a module's settings file, as one edits it beside the running program, and loads it after the
        /// settings watcher's own reload of it. The file is the settings now: what the program had still to save
        /// is not written over it, and a save under way (the timer's, beside a test's own) is waited for.
        /// </summary>
        public static void WriteSettings(Proto.Core.Module module, string xml)
        {
            module.SettingsNeedSaving = false;
            Assert.True(WaitFor(() => !module.SettingsAreBeingSaved));
            Assert.True(WaitFor(() => { File.WriteAllText(module.SettingsFile, xml); return true; }));
            Thread.Sleep(500);
            module.LoadSettings();
        }

        /// <summary>session.xml, read whole: the timer may be writing it again meanwhile.</summary>
        public static XmlDocument ReadSession()
        {
            var doc = new XmlDocument();
            Assert.True(WaitFor(() => { doc.Load(Engine.AppDir + "session.xml"); return true; }));
            return doc;
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "proto-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>Tests that share the running program run one after another.</summary>
    [CollectionDefinition("Proto", DisableParallelization = true)]
    public class ProtoCollection
    {
    }
}
