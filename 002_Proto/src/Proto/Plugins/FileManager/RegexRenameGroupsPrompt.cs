using System;
using System.Collections.Generic;
using System.Linq;
using Proto.Core;

namespace Proto.Plugins.FileManager
{
    /// <summary>
    /// Asks for the name of a group of regex renames: to save the given regex and replacement in
    /// it (the group is made when new), or to load it. The FileManager settings keep the groups.
    /// </summary>
    public class RegexRenameGroupsPrompt : Prompt
    {
        public RegexRenameGroupsPrompt(Tab t, string message, string defaultValue, Action<IPrompt> onOk, bool load, string regex, string replace)
            : base(t, message, defaultValue, onOk)
        {
            string names = String.Join(", ", RegexRenamePrompt.groups.Select(g => g.Key).ToArray());
            PromptMessage = (load ? "Load regex group: " : String.Format("Save '{0}' -> '{1}' in group: ", regex, replace))
                + (names == "" ? "(no groups yet)" : "(" + names + ")");
            TextInBackground = load ? "load group" : "save group";
            if (!load)
                this.onOk = p =>
                {
                    Save(Value, regex, replace);
                    onOk(p);
                };
        }

        private static void Save(string name, string regex, string replace)
        {
            var group = RegexRenamePrompt.groups.FirstOrDefault(g => g.Key == name);
            if (group.Key == null)
            {
                group = new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, new List<KeyValuePair<string, string>>());
                RegexRenamePrompt.groups.Add(group);
            }
            group.Value.Add(new KeyValuePair<string, string>(regex, replace));
            ModuleManager.GetModule("FileManager").SettingsNeedSaving = true;
            Engine.Message = String.Format("Regex saved in group '{0}'", name);
        }
    }
}
