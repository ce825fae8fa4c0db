/*
 * Registers the calendar with the engine. It opens CalendarView tabs, allows several of them, has
 * no settings, and maps a global Alt+4 key that opens a new calendar tab. Inside a tab, the arrow
 * keys move around and Ctrl+C or Alt+C copy or add a date.
 */
using System;
using Proto.Core;

namespace Proto.Plugins.Calendar
{
    public class CalendarModule : Module
    {
        public override string Name
        {
            get { return "Calendar"; }
        }
        public override bool Disabled
        {
            get { return false; }
        }

        public override string ModuleDescription
        {
            get { return ""; }
        }
        public override bool AllowOnlyOneInstance
        {
            get { return false; }
        }
        public override Type TabType
        {
            get { return typeof(CalendarView); }
        }

        public override bool HasSettings
        {
            get { return false; }
        }

        /// <summary>
        /// Only Alt+4 goes through the engine, under this module's name and the CreateNewTab
        /// command. The other entries map key strings to commands that the tab handles.
        /// </summary>
        protected override void RegisterDefaultKeysMapping()
        {
            Engine.RegisterGlobalKey("alt 4", "Calendar", "CreateNewTab");
            KeyMappings["Down"] = "GoDown";
            KeyMappings["Up"] = "GoUp";
            KeyMappings["Left"] = "GoLeft";
            KeyMappings["Right"] = "GoRight";
            KeyMappings["ctrl C"] = "CopyDate";
            KeyMappings["alt C"] = "AddDate";
        }

        public override void RegisterPluginExtensions()
        {
        }

        public override string VersionNumber
        {
            get
            {
                return "0.5";
            }
        }
    }
}
