using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;

namespace Proto.Plugins.DiskChart
{
  /// <summary>
  /// Sizes of a folder's items drawn as bars, the biggest first. The items are measured in a job.
  /// </summary>
  public class DiskChartView : Tab
  {
    public class ChartItem
    {
      public DriveElement Element;
      public long Size = -1;
    }

    private List<ChartItem> items = new List<ChartItem>();
    private int highlightedIndex;
    private Job measuring;
    private int startX = 20, startY = 39;

    public string Dir { get; private set; }

    public List<ChartItem> Items
    {
      get { lock (items) return new List<ChartItem>(items); }
    }

    public bool Measured { get; private set; }

    public override string Name
    {
      get { return string.Format("Chart '{0}'", PathOperator.GetName(Dir)); }
    }

    public override bool SavesSession
    {
      get { return false; }
    }

    public override bool GoBackToPrevTab
    {
      get { return true; }
    }

    public ChartItem HighlightedItem
    {
      get
      {
        lock (items)
          return highlightedIndex >= 0 && highlightedIndex < items.Count ? items[highlightedIndex] : null;
      }
    }

    public void CreateChart(string dir)
    {
      CreateChart(dir, null);
    }

    /// <summary>
    /// Lists the folder's items and measures them in a job; then the biggest goes first and the
    /// item named by highlightPath (else the biggest) is highlighted.
    /// </summary>
    private void CreateChart(string dir, string highlightPath)
    {
      if (measuring != null)
        measuring.Kill(true);
      Dir = PathOperator.ToProtoDirPath(PathOperator.NormalizePath(dir));
      Measured = false;
      var list = new List<ChartItem>();
      items = list;
      highlightedIndex = 0;
      Message = "measuring...";

      measuring = new Job(Module.Name, "Measuring " + PathOperator.GetName(Dir), Dir, job =>
      {
        var paths = Directory.GetDirectories(Dir).Concat(Directory.GetFiles(Dir)).ToArray();
        lock (list)
          list.AddRange(paths.Select(p => new ChartItem { Element = new DriveElement(p) }));
        for (int i = 0; i < paths.Length && !job.ShouldStop; i++)
        {
          long size = list[i].Element.Size;
          lock (list)
            list[i].Size = size;
          job.Progress = (uint)((i + 1) * 100 / paths.Length);
          GuiManager.RefreshMainWindow();
        }
        lock (list)
        {
          list.Sort((a, b) => b.Size.CompareTo(a.Size));
          highlightedIndex = Math.Max(0, list.FindIndex(c => c.Element.Path == highlightPath));
        }
        Measured = true;
        Message = string.Format("{0}   {1}", Dir, SizeText(list.Sum(c => c.Size)));
        GuiManager.RefreshMainWindow();
      });
      JobManager.StartNewJob(measuring);
    }

    private static string SizeText(long size)
    {
      string[] units = { "B", "KB", "MB", "GB", "TB" };
      double value = size;
      int unit = 0;
      while (value >= 1024 && unit < units.Length - 1)
      {
        value /= 1024;
        unit++;
      }
      return unit == 0 ? size + " B" : string.Format("{0:0.0} {1}", value, units[unit]);
    }

    public override void DrawView(Graphics g)
    {
      Layout layout = GuiManager.Layout;
      int rowHeight = GuiManager.Theme.Fonts["dir"].Height + 8;
      int width = GuiManager.MainWindow.Width - startX * 2;
      int rows = Math.Max(1, (GuiManager.MainWindow.Height - startY - 30) / rowHeight);
      lock (items)
      {
        long max = Math.Max(1, items.Max(c => (long?)c.Size) ?? 1);
        long total = Math.Max(1, items.Where(c => c.Size > 0).Sum(c => c.Size));
        int first = highlightedIndex / rows * rows;
        int y = startY;
        for (int i = first; i < items.Count && i < first + rows; i++)
        {
          ChartItem item = items[i];
          bool highlighted = i == highlightedIndex;
          if (item.Size > 0)
          {
            int barWidth = Math.Max(2, (int)(width * ((double)item.Size / max)));
            g.FillRectangle(GuiManager.Theme.Brushes[highlighted ? "highlighted" : "selected"], startX, y, barWidth, rowHeight - 3);
          }
          else if (highlighted)
            g.DrawRectangle(GuiManager.Theme.Pens["highlighted"], startX, y, width, rowHeight - 3);

          string font = item.Element.Type == ElementType.File ? "file" : "dir";
          layout.DrawLabel(g, item.Element.Name, font, "foreground", "background", startX + 4, y + 3);
          string size = item.Size < 0 ? "..." : string.Format("{0}  {1:0.0}%", SizeText(item.Size), 100.0 * item.Size / total);
          layout.DrawLabel(g, size, "file", "foreground", "background", startX + width - 4, y + 3, TextAlign.Right);
          y += rowHeight;
        }
      }
    }

    public override void BeforeClose()
    {
      base.BeforeClose();
      if (measuring != null)
        measuring.Kill(true);
    }

    public void MoveDown()
    {
      lock (items)
        if (highlightedIndex < items.Count - 1)
          highlightedIndex++;
    }

    public void MoveUp()
    {
      if (highlightedIndex > 0)
        highlightedIndex--;
    }

    public void GoInto()
    {
      ChartItem item = HighlightedItem;
      if (item != null && item.Element.Type != ElementType.File)
        CreateChart(item.Element.Path);
    }

    public void OpenInNewTab()
    {
      ChartItem item = HighlightedItem;
      if (item != null && item.Element.Type != ElementType.File)
        Engine.SendMessageToModule(Module.Name, "CalculateChart", item.Element.Path);
    }

    /// <summary>
    /// Goes to the parent folder with the folder left highlighted
    /// </summary>
    public void GoBack()
    {
      string parent = PathOperator.GetParentDirPath(Dir);
      if (parent != "")
        CreateChart(parent, PathOperator.ToSystemDirPath(Dir));
    }

    public void RefreshChart()
    {
      ChartItem item = HighlightedItem;
      CreateChart(Dir, item == null ? null : item.Element.Path);
    }

    public void Delete()
    {
      SendDeleteMessage("DeleteForever");
    }

    public void DeleteToRecycleBin()
    {
      SendDeleteMessage("DeleteToRecycleBin");
    }

    public void DeleteSecureley()
    {
      SendDeleteMessage("SecureDelete");
    }

    /// <summary>
    /// The file manager deletes the highlighted item and tells which paths went; they leave the chart
    /// </summary>
    private void SendDeleteMessage(string deleteType)
    {
      ChartItem item = HighlightedItem;
      if (item == null)
        return;
      var list = items;
      Engine.SendMessageToModule("FileManager", deleteType, new string[] { item.Element.Path }, msg =>
      {
        string[] deleted = msg.Parameters as string[];
        lock (list)
        {
          list.RemoveAll(c => deleted.Contains(c.Element.Path));
          highlightedIndex = Math.Min(highlightedIndex, Math.Max(0, list.Count - 1));
        }
        GuiManager.RefreshMainWindow();
      });
    }
  }
}
