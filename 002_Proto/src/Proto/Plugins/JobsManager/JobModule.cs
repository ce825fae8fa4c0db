using System;
using Proto.Core;

namespace Proto.Plugins.JobsManager
{
    /// <summary>
    /// The running jobs: alt 5 opens them; Delete stops the selected job.
    /// </summary>
    public class JobModule : Module
    {
        public override string Name                  { get { return "JobsManager"; } }
        public override bool Disabled                { get { return false; } }
        public override string ModuleDescription     { get { return "The running jobs with their progress; type to filter."; } }
        public override bool AllowOnlyOneInstance    { get { return true; } }
        public override bool HasSettings             { get { return false; } }
        public override Type TabType                 { get { return typeof(JobView); } }
        public override string VersionNumber         { get { return "0.1"; } }

        protected override void RegisterDefaultKeysMapping()
        {
            Engine.RegisterGlobalKey("alt 5", Name, "CreateNewTab");
            KeyMappings["Delete"] = "StopJob";
        }
    }
}
