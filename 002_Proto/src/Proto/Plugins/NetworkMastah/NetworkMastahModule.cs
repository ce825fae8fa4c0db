using System;
using Proto.Core;

namespace Proto.Plugins.NetworkMastah
{
    /// <summary>
    /// The network details of this machine: alt 2 opens them; ctrl C copies the selected values.
    /// </summary>
    public class NetworkMastahModule : Module
    {
        public override string Name                  { get { return "NetworkMastah"; } }
        public override bool Disabled                { get { return false; } }
        public override string ModuleDescription     { get { return "Host name, addresses and the adapters' DNS, DHCP and MAC addresses; type to filter."; } }
        public override bool AllowOnlyOneInstance    { get { return true; } }
        public override bool HasSettings             { get { return false; } }
        public override Type TabType                 { get { return typeof(NetworkMastahView); } }
        public override string VersionNumber         { get { return "0.1"; } }

        protected override void RegisterDefaultKeysMapping()
        {
            Engine.RegisterGlobalKey("alt 2", Name, "CreateNewTab");
            KeyMappings["ctrl C"] = "CopyValue";
        }
    }
}
