/*
 * Abstract base for views hosted in the main window: each tab binds to the module loaded for its
 * runtime type, draws its controls in list order and turns key presses into module actions.
 * ProcessKey reads the module's key map and either forwards a message to another module or calls a
 * method of the tab itself by name; the remaining virtual members are empty hooks that subclasses
 * override.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Proto.Plugins.Help;

namespace Proto.Core
{
    /// <summary>
    /// Base view that is hosted in the main window and receives keyboard and mouse input.
    /// </summary>
    public abstract class Tab
    {
        /// <summary>
        /// Module that owns this view
        /// </summary>
        public Module Module;
        /// <summary>
        /// Volatile, so a read on any thread sees the latest value written.
        /// </summary>
        private volatile string message;
        protected List<ProtoControl> tabControls;
        protected int focusedControlIndex;

        public abstract string Name { get; }
        public abstract bool SavesSession { get; }
        public abstract bool GoBackToPrevTab { get; }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public Tab()
        {
            tabControls = new List<ProtoControl>();
            // The module is looked up by the concrete view type; ProcessKey and ShowHelp both
            // dereference it.
            this.Module = ModuleManager.GetLoadedModuleByView(GetType());
        }

        /// <summary>
        /// Shows help prompt with the module key mappings
        /// </summary>
        public void ShowHelp()
        {
            // Opening help from inside a help prompt would stack a second help prompt over the
            // first.
            if (this is HelpPrompt)
                return;
            new HelpPrompt(this, this.Module.KeyMappings, this.Module.ModuleDescription);
        }

        /// <summary>
        /// Looks up the key in module key mappings and runs the mapped operation
        /// </summary>
        /// <param name="key">keyboard key modifiers and a key</param>
        /// <returns>true if the key was handled</returns>
        public virtual bool ProcessKey(ProtoKey key)
        {
            string keyName = key.ToString();
            if (!this.Module.KeyMappings.ContainsKey(keyName))
                return false;
            string action = this.Module.KeyMappings[keyName];
            // A mapping of the form "Target/Action" with exactly two parts sends that message to
            // the named module, with this tab as its argument, and returns the module's answer;
            // any other form is taken as a method name on this tab.
            string[] parts = action.Split(new char[] { '/' });
            if (parts.Length == 2)
                return Engine.SendMessageToModule(parts[0], new Proto.Core.Message(parts[1], new object[] { this }, null));
            if (this.Module.Name != "Help")
                Engine.SendMessageToModule("Help", "ShowHint", new string[] { this.Module.Name, action });
            // The action must name a method of the concrete tab type that can be called with no
            // arguments.
            GetType().InvokeMember(action, BindingFlags.InvokeMethod, null, this, null);
            return true;
        }

        public void CloseTab()
        {
            // Subclass cleanup in BeforeClose runs before the engine is asked to close the tab.
            BeforeClose();
            Engine.CloseTab(this);
        }

        public virtual void DrawView(Graphics g)
        {
            foreach (ProtoControl control in tabControls)
                control.Draw(g);
        }

        public virtual void Init() { }

        public virtual void BeforeClose() { }

        public virtual void FocusChanged(bool isFocused) { }

        public virtual void SaveSession(XmlTextWriter writer) { }

        public virtual void LoadSession(XmlNode node) { }

        public virtual object GetDataForDragAndDrop()
        {
            return null;
        }

        public virtual void CanHandleDrop(DragEventArgs e) { }

        public virtual void HandleDrop(DragEventArgs e) { }

        public virtual void MouseWheelMove(int delta) { }

        public virtual void MouseDown(MouseButtons mouseButtons, int x, int y, int clicks) { }

        public virtual void MouseDobuleClick(MouseButtons mouseButtons, int x, int y, int clicks) { }

        public virtual void Refresh()
        {
            GuiManager.RefreshMainWindow();
        }
    }
}
