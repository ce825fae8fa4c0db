/*
 * Module that opens disk chart tabs: it declares DiskChartView as its tab type, binds default keys
 * to action names, and builds a chart for a directory passed in a message.
 */
using System;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Utilities;
using Proto.libs;

namespace Proto.Plugins.DiskChart
{
  class DiskChartModule : Module
  {
    public override string Name
    {
      get { return "DiskSpaceChart"; }
    }

    public override string ModuleDescription
    {
      get { return ""; }
    }

    public override bool Disabled
    {
      get { return false; }
    }

    public override bool AllowOnlyOneInstance
    {
      get { return false; }
    }

    public override bool HasSettings
    {
      get { return false; }
    }

    public override Type TabType
    {
      get { return typeof(DiskChartView); }
    }

    protected override void RegisterDefaultKeysMapping()
    {
      // Plain and ctrl Back both map to GoBack. Plain Delete goes to the recycle-bin action, while
      // shift Delete maps to Delete.
      this.KeyMappings.Add("Return", "GoInto");
      this.KeyMappings.Add("shift Return", "OpenInNewTab");
      this.KeyMappings.Add("Back", "GoBack");
      this.KeyMappings.Add("ctrl Back", "GoBack");

      this.KeyMappings.Add("Down", "MoveDown");
      this.KeyMappings.Add("Up", "MoveUp");

      this.KeyMappings.Add("F5", "RefreshChart");

      this.KeyMappings.Add("shift Delete", "Delete");
      this.KeyMappings.Add("Delete", "DeleteToRecycleBin");
      this.KeyMappings.Add("alt Delete", "DeleteSecureley");
    }

    public void CalculateChart(Proto.Core.Message m)
    {
      // The first message parameter must be a string path, and the new tab must be a
      // DiskChartView, or the cast or the call throws.
      string dir = (string)m.Parameters[0];
      (CreateNewTab(m) as DiskChartView).CreateChart(dir);
    }

    public override void RegisterPluginExtensions()
    {
    }

    public override string VersionNumber
    {
      get { return "0.7"; }
    }
  }
}
