/*
 * Shows a tab that lists the module's key mappings, except F1, above a plain command line. Keys go
 * to the base tab first and to the command line only when the base does not take them. Two methods
 * start dummy jobs so that progress reporting can be watched.
 */
using System.Drawing;
using System.Threading;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using System;

namespace Proto.Plugins.Testing
{
    class TestingView : Tab
    {
        ElementList list;
        private CommandLine cmdLine;

        public override string Name
        {
            get { return "Testing module"; }
        }

        public override bool SavesSession
        {
            get
            {
                return false;
            }
        }

        public override bool GoBackToPrevTab
        {
            get
            {
                return true;
            }
        }

        public TestingView()
        {
            list = new ElementList();
            foreach (var kvp in Module.KeyMappings)
            {
                if (kvp.Key != "F1")
                {
                    // Each entry reads "key - action", for example "F5 - Copy".
                    list.AddElement(new ListElement(String.Format("{0} - {1}", kvp.Key, kvp.Value), "", ListElementType.File));
                }
            }
            cmdLine = new CommandLine();
        }

        /// <summary>
        /// The base handler gets the first chance, so tab-level keys never reach the command line.
        /// </summary>
        public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key))
            {
                return true;
            }
            
            return cmdLine.ProcessKey(key);
        }
        

        public override void DrawView(Graphics g)
        {
            list.Draw(g);
            cmdLine.DrawCommandLine(g);
        }

        /// <summary>
        /// Progress steps through 10, 50 and 100 with a one-second pause after each, so the job
        /// takes about three seconds.
        /// </summary>
        public void CreateFakeJob()
        {
            Job j = new Job(Module.Name, "test module", "", (job) =>
            {
                job.Progress = 10;
                Thread.Sleep(1000);
                job.Progress = 50;
                Thread.Sleep(1000);
                job.Progress = 100;
                Thread.Sleep(1000);
            });

            JobManager.StartNewJob(j);
        }

        /// <summary>
        /// Progress stays at 0 for five seconds, which shows a job that is not advancing.
        /// </summary>
        public void CreateFakeJob2()
        {
            Job j = new Job(Module.Name, "test module2", "", (job) =>
            {
                job.Progress = 0;
                Thread.Sleep(5000);
            });

            JobManager.StartNewJob(j);
        }
    }
}
