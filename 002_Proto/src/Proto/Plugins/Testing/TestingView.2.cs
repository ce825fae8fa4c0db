using System;
using Proto.Core;
using Proto.Core.Controls;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Proto.Plugins.FileManager;
using Proto.Core.Utilities;
using Proto.Utilities.FileConverters;

namespace Proto.Plugins.Testing
{
    class TestingView : Tab
    {
        private string jobInput;
        private string jobOutput;
        private Job job;
        private JobDelegate fakeJob;
		private JobDelegate fakeJob2;
        private CommandLine cmdLine;
        private CommandTextArea displayArea;
        
        public override string Name             { get { return "Testing"; } }
        public override bool GoBackToPrevTab    { get { return false; } }
        public override bool SavesSession       { get { return false; } }

        public TestingView()
        {
            jobInput  = "Input";
            jobOutput = "Output";
            
            fakeJob = new JobDelegate(delegate(Job j)
            {
                int i = 0;
                while (i < 1000000 * 5 && !j.ShouldStop)
                {
                    Thread.Sleep(10);
                    i++;
                    j.SessionLog.AddItem(new LogItem(j.ID.ToString(), "Fake Log agree"));
                    j.SessionLog.AddItem(new LogItem(j.ID.ToString(), "AggregateExceptionneo"));
                    j.SessionLog.AddItem(new LogItem(j.ID.ToString(), "InvalidOperationHere (O_o) is an exception"));
                    j.SessionLog.AddItem(new LogItem(j.ID.ToString(), "wut wut btw"));
                }
            });

			fakeJob2 = new JobDelegate(delegate(Job j)
            {
                int i = 0;
                while (i < 4 && !j.ShouldStop)
                {
                    Thread.Sleep(1000);
                    foreach (LogItem l in j.SessionLog.VisibleItems)
                    {
                        if (l.MessageDetails == null) continue;
                        Console.WriteLine(l.MessageDetails);
                    }
                    i += 1;
                }
            });

            cmdLine = new CommandLine();
        }


        //Keyword: CreateFakeJob
        public void CreateFakeJob()
        {
            Engine.Message = "Sending Lomp!...!...";
		    Engine.RunJob("Testing", "Wut?", "1 queen", fakeJob, false);
        }

        
		//Keyword: CreateFakeJob2
		public void CreateFakeJob2()
        {
		    Engine.RunJob("Testing", "Simple Job", "2 queen", fakeJob2, false);
        }
        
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
            Rectangle r = new Rectangle(40, 40, 300, 100);
            cmdLine.DrawCommandLine(g);
        }
    }
}
