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
            RefreshJobs();
            // The command line is drawn first, so the list is painted last.
            cmdLine.DrawCommandLine(g);
            elmList.Draw(g);
        }

        /// <summary>
        /// Brings the list in line with JobManager's jobs: ended jobs leave, new ones join, and each
        /// row shows its job's progress.
        /// </summary>
        private void RefreshJobs()
        {
            Job[] jobs = JobManager.Jobs;
            foreach (ListElement ended in elmList.Elements.FindAll(e => System.Array.IndexOf(jobs, e.Tag) == -1))
                elmList.Remove(ended);
            bool added = false;
            foreach (Job job in jobs)
            {
                ListElement element = elmList.Elements.Find(e => e.Tag == job);
                if (element == null)
                {
                    element = new ListElement("", job.OwnerModule, ListElementType.File) { Tag = job };
                    elmList.AddElement(element);
                    added = true;
                }
                element.Name = string.Format("{0} ({1}%) [{2}]", job.Name, job.Progress, job.OwnerModule);
            }
            if (added)
                elmList.ApplyFilter(cmdLine.Text);
        }

        public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key))
                return true;

            RefreshJobs();
            if (elmList.ProcessKey(key))
                return true;
            if (!cmdLine.ProcessKey(key))
                return false;
            elmList.ApplyFilter(cmdLine.Text);
            return true;
        }

        public void StartJob()
        {
            
        }

        public void StopJob()
        {
            RefreshJobs();
            foreach (ListElement element in elmList.SelectedElements)
                JobManager.StopJob((Job)element.Tag, false);
            elmList.DeselectAll();
        }

    }
}
