/*
 * Holds the shared GUI state in static members: the main form, the current layout and theme, and a
 * blinking prompt tick. A timer flips the tick about every 300 ms and asks for a repaint on each
 * 100 ms tick. RefreshMainWindow moves that request onto the form's thread and invalidates the
 * form. DrawProtoMainWnd paints a frame from the layout and engine state, from back to front.
 */
using System.Drawing;
using Proto.Themes;
using System;
using System.Security.Permissions;
using System.Windows.Forms;
using Proto.Core.Utilities;
using System.Timers;
using System.Linq;
using System.Diagnostics;
using System.Threading;

namespace Proto.Core
{
  public static class GuiManager
  {
    /// <summary>
    /// Runs once, on first use of the class. The timer raises Elapsed on a thread-pool thread,
    /// which is why the tick flag is volatile and why repaints are marshalled to the form's thread.
    /// </summary>
    static GuiManager()
    {
      tickUpdated = System.DateTime.Now;
      count = 0;
      elapsed = 0;
      isPromptTickVisible = false;
      promptTickTimer = new System.Timers.Timer();
      promptTickTimer.Interval = 100;
      promptTickTimer.Elapsed += new ElapsedEventHandler((sender, e) =>
      {
        // Example: with ticks at 100, 200 and 300 ms after the last flip, only the third passes
        // this check, so the tick stays in each state for about three timer intervals.
        if ((System.DateTime.Now - tickUpdated).TotalMilliseconds >= 300)
        {
          isPromptTickVisible = !isPromptTickVisible;
          tickUpdated = System.DateTime.Now;
        }
        RefreshMainWindow();
      });
      promptTickTimer.Start();
    }

    #region Internal fields

    internal static bool _isProtoVisible = false;
    private static Layout _layout;
    private static MainForm mainWindow;
    private static Theme theme;
    private static volatile bool isPromptTickVisible;
    private static System.Timers.Timer promptTickTimer;
    private static System.DateTime tickUpdated;

    #endregion Internal fields

    #region Public properties

    public static bool IsProtoVisible
    {
      get
      {
        return _isProtoVisible;
      }
      set
      {
        _isProtoVisible = value;
        // hiding keeps the window hidden through Application.Run's show (-hidden); showing allows it
        if (value && !MainForm.canChangeVisibility)
          MainForm.canChangeVisibility = true;

        // The lambda captures value. When called from another thread it runs synchronously on the
        // form's thread. It is skipped when there is no live form, though the flag above is still
        // stored.
        Action a = new Action(() => { MainWindow.Visible = value; });
        if (MainWindow != null && !MainWindow.IsDisposed)
        {
          if (MainWindow.InvokeRequired)
            MainWindow.Invoke(a);
          else
            a();
        }

        if (value)
          RefreshMainWindow();
      }
    }

    public static MainForm MainWindow
    {
      get
      {
        return GuiManager.mainWindow;
      }
      set
      {
        GuiManager.mainWindow = value;
      }
    }

    public static Layout Layout
    {
      get
      {
        return _layout;
      }
      set
      {
        // The old layout is unloaded before the new one is stored; null is allowed and makes
        // DrawProtoMainWnd draw nothing.
        if (_layout != null)
          _layout.Unload();

        _layout = value;
      }
    }

    public static Theme Theme
    {
      get
      {
        return theme;
      }
      set
      {
        // The setter owns the theme, so the previous one is disposed when it is replaced.
        if (theme != null)
        {
          theme.Dispose();
          theme = null;
        }

        theme = value;
      }
    }

    public static bool PromptTickVisible
    {
      get { return GuiManager.isPromptTickVisible; }
    }

    #endregion Public properties

    #region Public methodes

    public static void ToggleProtoVisibility()
    {
      GuiManager.IsProtoVisible = !GuiManager.IsProtoVisible;
    }

    private static System.Drawing.Rectangle? mainWindowRect = null;

    public static System.Drawing.Rectangle GetMainWindowRect()
    {
      // Computed from ClientRectangle on the first call only and returned unchanged afterwards, so
      // MainWindow must be set before that first call.
      if (!mainWindowRect.HasValue)
        mainWindowRect = MainWindow.ClientRectangle;

      return mainWindowRect.Value;
    }

    public static void RefreshMainWindow()
    {
      // Does nothing when there is no form, while hidden, or after close. From another thread it
      // queues itself on the form's thread, where InvokeRequired is false and Invalidate schedules
      // a paint.
      if (MainWindow != null && GuiManager.IsProtoVisible && !MainWindow.IsClosed)
      {
        if (MainWindow.InvokeRequired)
        {
          MainWindow.BeginInvoke(new Action(GuiManager.RefreshMainWindow));
          return;
        }
        MainWindow.Invalidate();
      }
    }

    public static bool MainWindowHasFocus()
    {
      return GuiManager.MainWindow.Focused;
    }

    #endregion Public methodes

    #region private
    /// <summary>
    /// Stopping and nulling the timer ends the tick and the periodic repaints; a second call finds
    /// null and does nothing.
    /// </summary>
    internal static void Dispose()
    {
      if (promptTickTimer != null)
      {
        promptTickTimer.Enabled = false;
        promptTickTimer.Dispose();
        promptTickTimer = null;
      }
    }

    static private long count;
    static private long elapsed;

    public static void DrawProtoMainWnd(Graphics gr, bool focused)
    {
      try
      {
        Stopwatch sw = new Stopwatch();

        sw.Start();
        // Returning here skips the stopwatch totals, so count and elapsed cover only frames that
        // had a layout.
        if (Layout == null)
          return;

        // Each step paints over the previous one: background, focused tab view, messages, jobs,
        // tab strip, then post-processing.
        Layout.DrawBackground(gr);
        Engine.FocusedTab.DrawView(gr);
        Layout.DrawInfoMessages(gr, Engine.Message, Engine.TabMessage);
        JobManager.DrawJobs(gr);
        Layout.DrawTabs(gr, Engine.Tabs.Select(tab => tab.Name).ToArray(), Engine.SelectedTabIndex);
        Layout.PostProcessing(gr);
        sw.Stop();
        elapsed += sw.ElapsedMilliseconds;
        count++;
      }
      catch (Exception x)
      {
        // Any exception while drawing is logged and swallowed, so a failed frame stays partly
        // drawn but the error does not leave this method.
        Engine.Log(x);
      }
    }

    #endregion
  }
}
