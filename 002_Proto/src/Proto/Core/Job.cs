/*
 * Runs one piece of work on its own background thread and tracks it for the main window. The
 * constructor creates the thread and attaches the work delegate; Start runs it once. DoWork sets
 * Progress to 0 before the delegate and 100 after it, and the delegate can update Progress and
 * poll ShouldStop in between. Kill aborts an unfinished job and raises JobFinished itself. Draw
 * and Clicked switch the job's slot between an icon and its controls.
 */
using System;
using System.Drawing;
using System.Media;
using System.Threading;
using Proto.Properties;
namespace Proto.Core {
    public class Job {
        /// <summary>
        /// Milliseconds after a click during which Draw shows the controls and a further click
        /// kills the job.
        /// </summary>
        private const int howLongToShowControls = 2500; // 2.5s

        public event JobDelegate JobDoWork, JobFinished;
        public long ETA = long.MaxValue;
        public DateTime StartedDate { get; private set; }
        public object Tag = null;
        private bool aborted = false;
        /// <summary>
        /// Shared by all jobs; setting FileToPlay replaces it.
        /// </summary>
        private static SoundPlayer finishedSound = new SoundPlayer(Resources.JobDone);
        private static bool playSoundOnFinish = true;

        private string ownerModule;
        public string OwnerModule { get { return ownerModule; } }

        public string Name {
            get { return name; }
            set {
                name = value;
                // Repaints so a renamed job shows at once; the constructor also goes through this
                // setter.
                GuiManager.RefreshMainWindow();
            }
        }
        public string Description { get; private set; }
        public uint Progress {
            get { return progress; }
            set { progress = value; }
        }
        public bool ShouldStop {
            get { return shouldStop; }
            set { shouldStop = value; }
        }
        public bool ErrorOccured { get; set; }

        /// <summary>
        /// Derived only from Progress, so a delegate that sets 100 itself also counts as finished.
        /// </summary>
        public bool Finished { get { return Progress == 100; } }
        public bool Visible { get; private set; }
        public bool Aborted { get { return aborted; } }

        public static bool PlaySoundOnFinish {
            get { return playSoundOnFinish; }
            set { playSoundOnFinish = value; }
        }

        private static string fileToPlay;
        public static string FileToPlay {
            get { return fileToPlay; }
            set {
                // Null keeps the current sound; if the player cannot be created, finishedSound
                // becomes null and no finish sound plays.
                if (value == null) return;
                try {
                    fileToPlay = value;
                    finishedSound = new SoundPlayer(fileToPlay);
                } catch {
                    finishedSound = null;
                }
            }
        }

        /// <summary>
        /// Volatile because the worker thread writes these while the GUI thread reads them.
        /// </summary>
        private volatile uint progress;
        private volatile bool shouldStop;
        private volatile string name;
        private Thread thread;
        /// <summary>
        /// MinValue keeps ShowControls false until the first click.
        /// </summary>
        private DateTime showed = DateTime.MinValue;

        public Job(string moduleName, string name, string description, JobDelegate job) {
            this.ownerModule = moduleName;
            this.Name = name;
            this.Description = description;
            this.ShouldStop = false;
            this.Visible = true;
            this.aborted = false;
            // Created but not started; a Thread can be started only once, so each Job runs once.
            thread = new Thread(DoWork);
            JobDoWork += job;
        }

        public Job(string moduleName, string name, string description, bool visible, JobDelegate job)
            : this(moduleName, name, description, job) {
            Visible = visible;
        }

        private void DoWork() {
            try {
                Progress = 0;
                if (JobDoWork != null) JobDoWork(this);
                Progress = 100;
                if (ErrorOccured) Engine.PlayErrorSound();
                if (playSoundOnFinish && finishedSound != null && 
                    !GuiManager.IsProtoVisible && Visible) finishedSound.PlaySync();
                Thread.Sleep(500);
            } catch {
            }
            // Any exception from the delegate or the sound is swallowed above, so finished
            // handlers still run; ErrorOccured is how a job reports failure.
            if (JobFinished != null) JobFinished(this);
            CleanFinishHandle();
        }

        public void CleanFinishHandle() {
            JobFinished = null;
        }
        
        internal void Start() {
            StartedDate = DateTime.Now;
            thread.Start();
        }

        internal void Stop() {
            // Cooperative only: nothing stops unless the delegate checks ShouldStop.
            ShouldStop = true;
        }

        internal void Kill(bool silent) {
            if (!Finished) {
                try {
                    aborted = true;
                    ShouldStop = true;
                    // Gives the job 150 ms to react to ShouldStop before aborting; exceptions
                    // here, such as joining a thread never started, are ignored.
                    thread.Join(150);
                    thread.Abort();
                } catch { }
                try {
                    if (JobFinished != null) JobFinished(this);
                } catch (Exception e) {
                    Engine.Log(e, true);
                }
                CleanFinishHandle();
            }
            if (!silent && Visible) Engine.Message = string.Format("Job killed: {0} @ {1}% finished", Name, progress);
        }

        /// <summary>
        /// [GUI] Whether controls are still in special mode (must be visible)
        /// </summary>
        private bool ShowControls { get { return (DateTime.Now - showed).TotalMilliseconds <= howLongToShowControls; } }

        /// <summary>
        /// [GUI] Draws this job thread status (there can be multiple jobs)
        /// </summary>
        public void Draw(Graphics g, int threadNum) {
            if (ShowControls) GuiManager.Layout.DrawThreadControls(g, threadNum, this);
            else GuiManager.Layout.DrawThreadIcon(g, threadNum, this);
        }

        /// <summary>
        /// [GUI] Triggers job status (such as delete)
        /// </summary>
        public void Clicked(int x, int y) {
            // First click opens the controls for 2.5 s; a second click at 1.2 s kills the job,
            // while one at 3 s only reopens them.
            if (ShowControls) Kill(false);
            else showed = DateTime.Now;
        }
    }
}
