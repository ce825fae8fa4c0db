/*
 * Registers a Testing module whose tabs are TestingView instances, opened with the global key ctrl
 * F7, with several allowed at once. Inside its tab, keys 1 and 2 map to the CreateFakeJob and
 * CreateFakeJob2 commands. It has no settings and registers no plugin extensions.
 */
using System;
using Proto.Core;
using System.Windows.Forms;
using Proto.Core.Controls;
//runtime assemblies
using Microsoft.Scripting.Hosting;
using IronPython.Runtime;
using Microsoft.CSharp.RuntimeBinder;
using IronPython.Runtime.Types;
//taglib
using TagLib;
using TagLib.Aac;

namespace Proto.Plugins.Testing
{
    class TestingModule : Module
    {
        public override string Name                  { get { return "Testing"; } }
        public override bool Disabled                { get { return false; } }
        public override string ModuleDescription     { get { return ""; } }
        public override bool AllowOnlyOneInstance    { get { return false; } }
        public override bool HasSettings             { get { return false; } }
        public override Type TabType                 { get { return typeof(TestingView); } }

        protected override void RegisterDefaultKeysMapping()
        {
            // Name is passed so this global key is bound to this module's CreateNewTab.
            Engine.RegisterGlobalKey("ctrl F7", Name, "CreateNewTab");
            KeyMappings["1"] = "CreateFakeJob";
            KeyMappings["2"] = "CreateFakeJob2";
        }

        //component registration 
        public override void RegisterPluginExtensions()
        {
            //nothing here
        }
        
        public override string VersionNumber
        {
            get
            {
                return "0.6";
            }
        }
    }
}
