using System;
using System.Collections.Generic;
using Proto.Plugins.Help;
using Proto.Core.Controls;
using System.Windows.Forms;
using Proto.Core.Utilities;

namespace Proto.Core
{
    /// <summary>
    /// Prompt utilization. Create and attach callback to receive the user input value.
    /// Prompts can be attached onto any type of view.
    /// </summary>
    public abstract class IPrompt : Tab
    {
        /// <summary>
        /// True if this dialog has been closed.
        /// </summary>
        public bool IsClosed { get; set; }
        /// <summary>
        /// Prompt owner view
        /// </summary>
        protected Tab owner;
        protected Action<IPrompt> onOk;
        protected Action<IPrompt> onCancel;
        /// <summary>
        /// Type of button that closed this prompt
        /// </summary>
        protected DialogResult exitStatus;
        /// <summary>
        /// Type of button that closed this prompt
        /// </summary>
        public DialogResult ExitStatus
        {
            get
            {
                return exitStatus;
            }
        }
        /// <summary>
        /// Key-operations mappings (human readable strings only, used for easy table
        /// to print out in mode that displays allowed keys and operations)
        /// </summary>
        protected Dictionary<string, string> keyMappings;
        /// <summary>
        /// Message of the owner tab before the prompt was attached
        /// </summary>
        protected string originalTabMessage;

        /// <summary>
        /// Prompt doesn't offer any help, this method should be overriden
        /// to provide prompt option description.
        /// </summary>
        public virtual string Description
        {
            get
            {
                return "Provide the prompted value. Use arrows to move in the string.";
            }
        }

        /// <summary>
        /// Creates prompt and attaches it to a tab, but doesn't attach any traps to it.
        /// </summary>
        /// <param name="t">A tab to attach prompt to</param>
        protected IPrompt(Tab t)
        {
            IsClosed = false;
            owner = t;
            // the prompt stands for its tab: the tab's module and session go on through it
            Module = t.Module;

            // detach tab, attach dialog
            Engine.Tabs[Engine.Tabs.IndexOf(t)] = this;
            
            tabControls = new List<ProtoControl>();
            keyMappings = new Dictionary<string, string>();
            keyMappings["Enter"] = "Accept";
            keyMappings["Esc"] = "Cancel";
            originalTabMessage = t.Message;
        }

        /// <summary>
        /// Creates prompt and attaches it to a tab
        /// </summary>
        /// <param name="t">A tab to attach prompt to</param>
        /// <param name="onOk">Code to be run when done</param>
        public IPrompt(Tab t, Action<IPrompt> onOk)
            : this(t)
        {
            if (onOk != null) 
                this.onOk = onOk;
            exitStatus = DialogResult.OK;
        }

        /// <summary>
        /// Creates prompt and attaches it to a tab
        /// </summary>
        /// <param name="t">A tab to attach prompt to</param>
        /// <param name="onOk">Code to be run when done</param>
        /// <param name="onCancel">Code to be run when canceled</param>
        public IPrompt(Tab t, Action<IPrompt> onOk, Action<IPrompt> onCancel)
            : this(t, onOk)
        {
            this.onCancel = onCancel;
        }

        /// <summary>
        /// Focuses next control in prompt controls list
        /// </summary>
        /// <returns>new control in focus</returns>
        protected virtual ProtoControl FocusNextControl()
        {
            if (tabControls.Count == 0)
                return null;
            focusedControlIndex = (focusedControlIndex + 1) % tabControls.Count;
            return FocusControl(tabControls[focusedControlIndex]);
        }

        /// <summary>
        /// Focuses previous control in prompt controls list
        /// </summary>
        /// <returns>new control in focus</returns>
        protected virtual ProtoControl FocusPrevControl()
        {
            if (tabControls.Count == 0)
                return null;
            focusedControlIndex--;
            if (focusedControlIndex < 0)
                focusedControlIndex = tabControls.Count - 1;
            return FocusControl(tabControls[focusedControlIndex]);
        }

        /// <summary>
        /// Sets focus on particular control
        /// </summary>
        /// <param name="control">A control to focus, 
        /// assumed the control is present in the controls list</param>
        /// <returns>control that got focus</returns>
        protected virtual ProtoControl FocusControl(ProtoControl control)
        {
            foreach (ProtoControl c in tabControls)
                c.Focused = false;
            control.Focused = true;
            focusedControlIndex = tabControls.IndexOf(control);
            return control;
        }

        /// <summary>
        /// Process key by iterating through controls until someone 
        /// consumes the keyboard event
        /// </summary>
        /// <param name="key">keyboard key modifiers and a key</param>
        /// <returns>true if any of the controls consumed the event, false otherwise</returns>
        public override bool ProcessKey(ProtoKey key)
        {
            if (key.Key == Keys.F1)
            {
                if (this is HelpPrompt) 
                    return true;
                new HelpPrompt(this, keyMappings, Description);
                return true;
            }
            switch (key.Key)
            {
                case Keys.Tab:
                    if (key.Shift)
                        FocusPrevControl();
                    else
                        FocusNextControl();
                    return true;
                case Keys.Escape:
                    exitStatus = DialogResult.Cancel;
                    Close();
                    return true;
            }
            var processed = false;
            if (tabControls.Count > 0)
                processed = tabControls[focusedControlIndex].ProcessKey(key);
            GuiManager.RefreshMainWindow();
            return processed;
        }


        /// <summary>
        /// Close method to be implemented by derived classes
        /// </summary>
        protected virtual void OnClose() { }


        /// <summary>
        /// Closes a prompt by attaching the original tab back to modules
        /// </summary>
        protected void Close()
        {
            owner.Message = originalTabMessage;
            this.IsClosed = true;
            Engine.Tabs[Engine.Tabs.IndexOf(this)] = owner;
            OnClose();
        }

        public override void SaveSession(System.Xml.XmlTextWriter writer)
        {
            owner.SaveSession(writer);
        }

        #region Overriden Tab properties

        public override string Name
        {
            get { return owner.Name; }
        }

        public override bool SavesSession
        {
            get
            {
                return owner.SavesSession;
            }
        }

        public override bool GoBackToPrevTab
        {
            get
            {
                return owner.GoBackToPrevTab;
            }
        }
        #endregion
    }
}
