/*
 * Defines a Jobs tab that paints a command line and an element list, both created empty in the
 * constructor. The tab is left out of saved sessions and does not send the user back to the
 * previous tab.
 */
using System.Drawing;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;

namespace Proto.Plugins.JobsManager
{
    internal class JobView : Proto.Core.Tab
    {
        private CommandLine cmdLine;
        private ElementList elmList;

        public override string Name
        {
            get
            {
                return "Jobs";
            }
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
                return false;
            }
        }

        public JobView()
        {
            cmdLine = new CommandLine();
            elmList = new ElementList();
        }


        public override void DrawView(Graphics g)
        {
            // The command line is drawn first, so the list is painted last.
            cmdLine.DrawCommandLine(g);
            elmList.Draw(g);
        }

        public void StartJob()
        {
            
        }

        public void StopJob()
        {
            
        }

    }
}
