/*
 * Declares a Mail module that reports itself disabled, has no settings, allows several instances
 * and uses MailView tabs. Its key mappings add Return and Esc to the F1 entry that the base
 * constructor sets.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Proto.Core;
using Proto.Core.Utilities;
using Proto.Properties;

namespace Proto.Plugins.AskLing {
    class MailModule:Module {
        public MailModule() {
        }
        public override string Name {
            get { return "Mail"; }
        }

        public override bool Disabled {
            get { return true; }
        }

        public override string ModuleDescription {
            get { return ""; }
        }

        public override bool AllowOnlyOneInstance {
            get { return false; }
        }

        public override bool HasSettings {
            get { return false; }
        }

        public override Type TabType {
            get { return typeof(MailView); }
        }

        protected override void RegisterDefaultKeysMapping() {
            // Runs from the base constructor after F1 is set; Add throws if a key is already
            // mapped.
            KeyMappings.Add("Return", "Evaluate");
            KeyMappings.Add("Esc", "Cancel");
        }

        public override void RegisterPluginExtensions() {
        }

        public override string VersionNumber {
            get { return "0.1"; }
        }
    }
}
