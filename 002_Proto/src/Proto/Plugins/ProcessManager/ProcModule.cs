using System;
using Proto.Core;

namespace Proto.Plugins.ProcessManager
{
    /// <summary>
    /// The process list: alt 3 opens it; Delete kills the selected process.
    /// </summary>
    public class ProcModule : Module
    {
        public override string Name                  { get { return "ProcessManager"; } }
        public override bool Disabled                { get { return false; } }
        public override string ModuleDescription     { get { return "The running processes (id, name, cpu, threads, private, virtual and working memory, responding), refreshed twice a second; type to filter."; } }
        public override bool AllowOnlyOneInstance    { get { return true; } }
        public override bool HasSettings             { get { return false; } }
        public override Type TabType                 { get { return typeof(ProcView); } }
        public override string VersionNumber         { get { return "0.1"; } }

        protected override void RegisterDefaultKeysMapping()
        {
            Engine.RegisterGlobalKey("alt 3", Name, "CreateNewTab");
            KeyMappings["Delete"] = "KillProcess";
        }
    }
}
