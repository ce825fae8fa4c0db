/*
 * A prompt that lists the file actions applicable to the selected items and runs the highlighted
 * one on Return. Built-in actions and Python scripts from Scripts/FileManager are loaded once into
 * a static list shared by all menus and sorted by name. That list is then narrowed by extension,
 * Enabled and IsAvailableFor. Typed text filters the list, and the action last run with that text
 * is remembered in shortcuts and highlighted again. F5 rebuilds the plugins.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Proto.Plugins.FileManager.ContextMenu.Actions;
using Proto.Plugins.FileManager.ContextMenu.Actions.Hash;
using Proto.Plugins.FileManager.ContextMenu.Actions.Foobar2000;

namespace ProtoCore.Plugins.FileManager
{
    internal class ProtoContextMenu : Prompt
    {
        IEnumerable<DriveElement> elements;

        ElementList list;
        CommandLine cmd;
        /// <summary>
        /// Static and built once, so every menu shares it until F5 sets it to null.
        /// </summary>
        static List<IFileAction> plugins;
        List<IFileAction> pluginsForFiles;

        /// <summary>
        /// Maps typed filter text to the name of the action last run with it; the FileManager
        /// module is flagged to save it.
        /// </summary>
        internal static Dictionary<string, string> shortcuts = new Dictionary<string, string>();

        public ProtoContextMenu(Tab t, List<ListElement> elements)
            : base(t)
        {
            // Lazy Select: each enumeration creates fresh DriveElement objects from the paths.
            this.elements = elements.Select(e => new DriveElement(e.Path));
            t.Message = "Select context menu action for selected items";
            list = new ElementList();
            cmd = new CommandLine();
            LoadPlugins();
            PopulateList();
        }

        void LoadPlugins()
        {
            if (plugins == null)
            {
                plugins = new List<IFileAction>();
                plugins.Add(new Split());
                plugins.Add(new Join());
                plugins.Add(new GetHash(new Md5Hasher()));
                plugins.Add(new GetHash(new Sha1Hasher()));
                plugins.Add(new EnqueueInFoobar2000());

                plugins.Sort((a, b) => a.Name.ToLower().CompareTo(b.Name.ToLower()));
                plugins.AddRange(LoadIronScripts());
                // Case-insensitive name sort so built-in actions and scripts interleave
                // alphabetically.
                plugins.Sort((a, b) => a.Name.ToLower().CompareTo(b.Name.ToLower()));
            }
        }

        IEnumerable<IFileAction> LoadIronScripts()
        {
            string dir = Engine.AppDir + "Scripts" + Path.DirectorySeparatorChar + "FileManager";

            List<IFileAction> plugs = new List<IFileAction>();

            if (Directory.Exists(dir))
            {
                // Each .py file, matched in any letter case, becomes a PythonScript; a failing
                // script is logged and reported, and the remaining scripts still load.
                foreach (string s in Directory.GetFiles(dir).Where(s => s.EndsWith(".py", System.StringComparison.InvariantCultureIgnoreCase)))
                {
                    try
                    {
                        plugs.Add(new PythonScript(s));
                    }
                    catch (System.Exception e)
                    {
                        Engine.Log(e, true);
                        Engine.Message = "Failed to load script: " + PathOperator.GetName(s);
                    }
                }
            }
            return plugs;
        }

        void PopulateList()
        {
            list.Clear();

            pluginsForFiles = plugins.ToList();

            // Folders and drives map to ".", so an action can list "." to accept directories;
            // files contribute their extension.
            IEnumerable<string> extensionsInSelectedStuff = elements.Select(e => (e.Type == ElementType.Directory || e.Type == ElementType.Drive) ? "." : PathOperator.GetExtension(e.Name));

            pluginsForFiles.RemoveAll(plug =>
            {
                if (!string.IsNullOrEmpty(plug.DefaultExtensionsSupported))
                {
                    // An action is dropped only when none of its extensions occurs in the
                    // selection. For "x/y" with selection extensions {"y", "."}, "y" matches and
                    // the action stays.
                    return !plug.DefaultExtensionsSupported.Split(new char[] { '/' }).Any(ex => extensionsInSelectedStuff.Contains(ex));
                }

                return false;
            });
            // Second pass: drops disabled actions and those whose own IsAvailableFor check rejects
            // the selection.
            pluginsForFiles.RemoveAll(plug => !plug.Enabled || !plug.IsAvailableFor(elements));

            // Tag carries the action so Return can run the highlighted entry.
            IEnumerable<ListElement> les = pluginsForFiles.Select(p => new ListElement(p.Name, p.Name, ListElementType.File) { Tag = p });

            list.AddRange(les);
        }

        public override bool ProcessKey(ProtoKey key)
        {
            // A key handled by the base prompt ends processing, except Return, which falls through
            // so the action can still run.
            if (base.ProcessKey(key))
            {
                if (key.ToString() != "Return")
                    return true;
            }

            if (key.ToString() == "F5")
            {
                // Clearing the static list makes LoadPlugins rebuild it, rereading the script
                // files.
                plugins = null;
                LoadPlugins();
                PopulateList();
                Engine.Message = "Reloaded all plugins";
                return true;
            }

            if (cmd.ProcessKey(key))
            {
                // After each edit the list is filtered by the typed text. If that text was stored
                // earlier, e.g. "md" used to run "Calculate MD5", that action is highlighted
                // again.
                list.ApplyFilter(cmd.Text);
                if (shortcuts.ContainsKey(cmd.Text))
                {
                    list.HighlightElement(shortcuts[cmd.Text]);
                }
                return true;
            }

            if (list.ProcessKey(key)) { return true; }

            if (key.ToString() == "Return" && list.HighlightedElement != null)
            {
                // Recorded before the action runs, so the shortcut is kept even if the action
                // throws.
                shortcuts[cmd.Text] = list.HighlightedElement.Name;
                ModuleManager.GetModule("FileManager").SettingsNeedSaving = true;
                // Tag is always an IFileAction, set in PopulateList.
                IFileAction plug = list.HighlightedElement.Tag as IFileAction;

                try
                {
                    // Exceptions from the action are logged and shown as a message; the key still
                    // counts as handled.
                    plug.Action(elements);
                }
                catch (System.Exception e)
                {
                    Engine.Log(e, true);
                    Engine.Message = "Plugin failed " + plug.Name;
                }

                return true;
            }

            return false;
        }

        public override void DrawView(Graphics g)
        {
            list.Draw(g);
            cmd.DrawCommandLine(g);
        }
    }
}
