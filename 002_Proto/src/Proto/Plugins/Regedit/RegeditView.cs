/*
 * Lets the user browse and edit the Windows registry in the file-manager view by treating keys as
 * directories and values as files. GoToDir turns a typed path into an open key: FixPath expands
 * aliases such as hklm, GetRootElement picks the hive, and AddElements lists subkeys and values.
 * The open key is kept in activeKey, and ShowInfoAboutHighlightedElement and ExecuteElm read from
 * it. ProcessKey handles typing to filter and Backspace to go up, and ExecuteElm edits a value or
 * opens a subkey. Most file operations are left empty or refuse drops.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Proto.Plugins.FileManager;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Microsoft.Win32;
using Proto.Core;
using System.Xml;

namespace Proto.Plugins.Regedit
{
    public class RegeditView : FileView
    {
        /// <summary>
        /// The key whose contents are listed. It is null at the hive list or after a failed lookup,
        /// and GoToDir closes it before opening the next one.
        /// </summary>
        private RegistryKey activeKey;
        /// <summary>
        /// Maps each hive's full name to the matching static Registry root. Matching in
        /// GetRootElement ignores case.
        /// </summary>
        private Dictionary<string, RegistryKey> rootElements;
        /// <summary>
        /// Lowercase aliases mapped to full hive names. FixPath uses them only when the alias
        /// starts the path and is followed by a backslash.
        /// </summary>
        private Dictionary<string, string> shortcuts;

        public override string Name { get { return "Regedit"; } }
        public override bool GoBackToPrevTab { get { return false; } }
        /// <summary>
        /// Session saving is off, so SaveSession and LoadSession below do nothing.
        /// </summary>
        public override bool SavesSession { get { return false; } }

        public RegeditView()
        {
            rootElements = new Dictionary<string, RegistryKey>();
            rootElements["HKEY_CLASSES_ROOT"] = Registry.ClassesRoot;
            rootElements["HKEY_CURRENT_USER"] = Registry.CurrentUser;
            rootElements["HKEY_LOCAL_MACHINE"] = Registry.LocalMachine;
            rootElements["HKEY_USERS"] = Registry.Users;
            rootElements["HKEY_CURRENT_CONFIG"] = Registry.CurrentConfig;

            // Each hive has three alias spellings, such as hkey_lm, hk_lm and hklm for
            // HKEY_LOCAL_MACHINE.
            shortcuts = new Dictionary<string, string>();
            shortcuts["hkey_cr"] = "HKEY_CLASSES_ROOT";
            shortcuts["hkey_cu"] = "HKEY_CURRENT_USER";
            shortcuts["hkey_lm"] = "HKEY_LOCAL_MACHINE";
            shortcuts["hkey_u"] = "HKEY_USERS";
            shortcuts["hkey_cc"] = "HKEY_CURRENT_CONFIG";
            shortcuts["hk_cr"] = "HKEY_CLASSES_ROOT";
            shortcuts["hk_cu"] = "HKEY_CURRENT_USER";
            shortcuts["hk_lm"] = "HKEY_LOCAL_MACHINE";
            shortcuts["hk_u"] = "HKEY_USERS";
            shortcuts["hk_cc"] = "HKEY_CURRENT_CONFIG";
            shortcuts["hkcr"] = "HKEY_CLASSES_ROOT";
            shortcuts["hkcu"] = "HKEY_CURRENT_USER";
            shortcuts["hklm"] = "HKEY_LOCAL_MACHINE";
            shortcuts["hku"] = "HKEY_USERS";
            shortcuts["hkcc"] = "HKEY_CURRENT_CONFIG";
            // Starts at the list of five hives.
            GoToDir("");
        }

        public override void GoToDir(string path)
        {
            Message = "";
            // Turns the platform separator into a backslash before aliases are expanded, so that
            // FixPath and GetRootElement only deal with backslashes.
            path = FixPath(path.Replace(System.IO.Path.DirectorySeparatorChar, '\\'));

            if (activeKey != null)
            {
                activeKey.Close();
                activeKey = null;
            }

            // An empty path or a lone backslash lists the five hives as directories, with no key
            // opened.
            if (string.IsNullOrEmpty(path) || (path == "\\"))
            {
                elementList.Clear();
                elementList.AddElement(new ListElement("HKEY_CLASSES_ROOT", "HKEY_CLASSES_ROOT", ListElementType.Directory));
                elementList.AddElement(new ListElement("HKEY_CURRENT_USER", "HKEY_CURRENT_USER", ListElementType.Directory));
                elementList.AddElement(new ListElement("HKEY_LOCAL_MACHINE", "HKEY_LOCAL_MACHINE", ListElementType.Directory));
                elementList.AddElement(new ListElement("HKEY_USERS", "HKEY_USERS", ListElementType.Directory));
                elementList.AddElement(new ListElement("HKEY_CURRENT_CONFIG", "HKEY_CURRENT_CONFIG", ListElementType.Directory));
                cmdLine.Text = path;
                ApplyFilter();
                return;
            }

            string last = null;
            // When the target is contained in the current path, as when going up a level, the
            // current key's name is kept so it can be highlighted after the reload.
            if (AbsolutePath.Contains(path))
            {
                last = PathOperator.GetName(AbsolutePath);
            }

            var root = GetRootElement(path);
            activeKey = root;
            if (root == null)
            {
                elementList.Clear();
                Message = "Couldn't find root element";
                return;
            }
            // Strips the hive name to get the relative subkey. For example,
            // "\HKEY_CURRENT_USER\Software\" becomes "Software" after the leading backslash is
            // trimmed, the 17-character hive name is cut and the edge backslashes are trimmed. An
            // empty result opens the hive itself.
            var subKey = path.TrimStart('\\').Substring(root.Name.Length).Trim(new char[] { '\\' });
            // OpenSubKey with only a name opens the key read-only and returns null when the key
            // does not exist.
            activeKey = root.OpenSubKey(subKey);
            if (activeKey == null)
            {
                elementList.Clear();
                Message = "Couldn't find key";
                return;
            }

            // Ensures exactly one trailing backslash, since AddElements builds each child path by
            // appending a name directly.
            AbsolutePath = path.TrimEnd('\\') + "\\";
            Filter = "";

            elementList.Clear();
            AddElements(activeKey);
            elementList.Sort();

            ShowInfoAboutHighlightedElement();

            if (last != null)
            {
                elementList.HighlightElement(last);
            }
        }

        private string FixPath(string path)
        {
            foreach (var shortcut in shortcuts)
            {
                // Lowercasing the path makes the match case-insensitive. Requiring index 0 and a
                // trailing backslash means "hklm\Software" becomes "HKEY_LOCAL_MACHINE\Software",
                // while a bare "hklm" is left as it is. Only the first matching alias is applied.
                int index = path.ToLower().IndexOf(shortcut.Key + "\\");
                if (index == 0)
                {
                    path = path.Remove(0, shortcut.Key.Length);
                    path = shortcut.Value + path;
                    break;
                }
            }
            return path;
        }

        private void AddElements(RegistryKey k)
        {
            var names = k.GetSubKeyNames();
            Array.Sort(names);
            foreach (var name in names)
            {
                elementList.AddElement(new ListElement(name, AbsolutePath + name, ListElementType.Directory));
            }
            names = k.GetValueNames();
            Array.Sort(names);
            foreach (var name in names)
            {
                if (string.IsNullOrEmpty(name))
                {
                    elementList.AddElement(new ListElement("(default)", AbsolutePath + name, ListElementType.File));
                }
                else
                {
                    elementList.AddElement(new ListElement(name, AbsolutePath + name, ListElementType.File));
                }
            }
        }

        private RegistryKey GetRootElement(string path)
        {
            if (path.StartsWith("\\"))
            {
                path = path.Substring(1);
            }

            foreach (var key in rootElements.Keys)
            {
                // This is a plain prefix test on the path with any leading backslash removed, and
                // the first hive in dictionary order that matches wins.
                if (path.ToLower().StartsWith(key.ToLower()))
                {
                    return rootElements[key];
                }
            }
            return null;
        }

        public override void SaveSession(System.Xml.XmlTextWriter writer)
        {
        }

        public override void LoadSession(System.Xml.XmlNode node)
        {
        }

        public override bool ProcessKey(ProtoKey key)
        {
            // The base view gets the key first. If it consumes it, only the value display is
            // refreshed.
            if (base.ProcessKey(key))
            {
                ShowInfoAboutHighlightedElement();
                return true;
            }

            if (key.Key == Keys.Back)
            {
                // With no filter typed, Backspace moves to the parent key. The key just left is
                // then used as the filter and highlighted.
                if (Filter == "")
                {
                    var lastDirName = PathOperator.GetName(AbsolutePath);
                    GoToDir(PathOperator.GetParentDirPath(AbsolutePath));
                    Filter = lastDirName;
                    elementList.HighlightElement(lastDirName);
                    return true;
                }
                Filter = Filter.Remove(Filter.Length - 1);
                return ApplyFilter();
            }

            var handled = elementList.ProcessKey(key);
            // Printable characters the list does not use are added to the filter, while control
            // characters are ignored. The method reports the key as handled either way.
            if (!handled && !char.IsControl(key.Character))
            {
                Filter += key.Character;
                ApplyFilter();
            }

            ShowInfoAboutHighlightedElement();
            return true;
        }

        private void ShowInfoAboutHighlightedElement()
        {
            var highlighted = elementList.HighlightedElement;

            if (highlighted != null)
            {
                // Only values are shown in the message line; subkeys show nothing. Binary data is
                // shown as dash-separated hex, so bytes 0x01 and 0xAB appear as "01-AB".
                if (highlighted.Type == ListElementType.File)
                {
                    var name = highlighted.Name == "(default)" ? "" : highlighted.Name;
                    var value = activeKey.GetValue(name);
                    if (value is byte[])
                    {
                        Message = BitConverter.ToString(value as byte[]);
                    }
                    else
                    {
                        Message = value.ToString();
                    }
                }
            }
        }

        #region Unsupported

        public override void DeleteForever()
        {
            absolutePath = "a";
            absolutePath = "";
        }

        public override void DeleteToRecycleBin()
        {
            absolutePath = "a";
            absolutePath = "";
        }

        public override void SecureDelete()
        {
            absolutePath = "a";
            absolutePath = "";
        }

        /// <summary>
        /// The base drag data is fetched while absolutePath is set to "a", and absolutePath is
        /// cleared again afterwards.
        /// </summary>
        public override object GetDataForDragAndDrop()
        {
            absolutePath = "a";
            object o = base.GetDataForDragAndDrop();
            absolutePath = "";
            return o;
        }

        public override void CanHandleDrop(DragEventArgs e)
        {
            // Drops are refused here and in HandleDrop.
            e.Effect = DragDropEffects.None;
        }

        public override void HandleDrop(DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        public override void Copy()
        {
        }

        public override void Move()
        {
        }

        public override void CreateDir()
        {
        }

        public override void CreateEmptyFile()
        {
        }

        public override void CreateLinkHere()
        {
        }

        public override void GoToDirFromClipboard()
        {
            // Only the first clipboard entry is used. An entry ending in a separator is opened as
            // a key; otherwise its parent is opened and the last name is filtered and highlighted.
            var paths = Utils.GetFileListFromClipboard();
            if (paths.Length == 0)
            {
                return;
            }
            var absPath = paths[0];
            if (absPath.EndsWith("\\") || absPath.EndsWith("//"))
            {
                GoToDir(absPath);
            }
            else
            {
                var dirPath = PathOperator.GetParentDirPath(absPath);
                var name = PathOperator.GetName(absPath);
                GoToDir(dirPath);
                Filter = name;
                elementList.ApplyFilter(Filter);
                elementList.HighlightElement(name);
            }
        }

        public override void OpenCommandLineHere()
        {
            
        }

        internal override void RefreshDirContent()
        {
          
        }

        public override void RegexRename()
        {
        }

        public override void DuplicateTab()
        {
        }

        #endregion

        public override void ExecuteElm()
        {
            if (!elementList.HasSelectedElements)
            {
                return;
            }

            var highlighted = elementList.HighlightedElement;

            if (highlighted.Type == ListElementType.File)
            {
                var valueName = highlighted.Name == "(default)" ? "" : highlighted.Name;
                // The prompt starts with the value's current text from Message. When the prompt
                // completes, the value's existing kind is read, and a Binary entry such as "01-AB"
                // is parsed back into bytes 1 and 171.
                var prompt = new Prompt(this, "Provide new value", Message, (p =>
                {
                    var val = ((p as Prompt).Value);
                    var kind = activeKey.GetValueKind(valueName);
                    // the value keeps its kind; bytes are typed as they are shown, in hex between dashes
                    var data = kind == RegistryValueKind.Binary ? (object)Array.ConvertAll(val.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries), b => Convert.ToByte(b, 16)) : val;
                    // The write goes through Registry.SetValue with the key's full name rather
                    // than through activeKey, which was opened read-only. The message is then
                    // refreshed to show the stored value.
                    Registry.SetValue(activeKey.Name, valueName, data, kind);
                    ShowInfoAboutHighlightedElement();
                }));
                prompt.TextInBackground = "new value";
            }
            else
            {
                // A highlighted subkey is opened by navigating to its stored path.
                GoToDir(highlighted.Path);
            }
        }

        public override void Extract()
        {
        }
    }
}
