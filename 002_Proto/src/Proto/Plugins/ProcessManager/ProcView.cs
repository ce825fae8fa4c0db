/*
 * Shows running processes in a filterable list that a background job refreshes about twice a
 * second until the tab closes. Because the job thread and the UI thread both use the list,
 * refreshing, drawing, key handling and filtering all take lock(list). GetProcesses rebuilds every
 * row, sorted by name, then restores the command-line filter and moves the selection back to the
 * process id that was selected before. LogItem is one row, drawing its values across column widths
 * shared by all rows.
 */
using System;
using System.Collections.Generic;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

namespace Proto.Plugins.ProcessManager
{
	public class ProcView : Tab
	{
		private CommandLine cmdLine;
		VerticalList<LogItem> list;
        Job j;
		
		public override string Name           { get { return "Process Manager"; } }
		public override bool GoBackToPrevTab  { get { return true; } }
		public override bool SavesSession     { get { return false; } }
        
		Rectangle displayRect   = new Rectangle(40, 50, 100, 125);

		public ProcView()
		{
			// The delegate returns true for printable characters and for Left, Right, Back,
			// Delete, Home and End, and false for other control keys.
			cmdLine = new CommandLine(delegate(ProtoKey  key) 
			    {
			        if (!char.IsControl(key.Character) || key.Key == Keys.Left || 
			            key.Key == Keys.Right || key.Key == Keys.Back || 
			            key.Key == Keys.Delete || key.Key == Keys.Home || key.Key == Keys.End)
			         { 
			             return true; 
			         }
			         return false;
			    });

			list = new VerticalList<LogItem>();
			// Static, so it applies to every LogItem; the eight widths line up with the eight
			// values each row gets: id, name, CPU, threads, private, virtual, working set,
			// responding.
			LogItem.ColumnWidths = new int[] {60, 220, 50, 70, 130, 130, 100, 40};
			
			// The first fill runs on the constructing thread, so the tab has rows before the job's
			// first pass.
			GetProcesses();
			
			j = new Job(Module.Name, "Get processes", "", true, delegate(Job job)
            {
                // ShouldStop is checked only between passes, so after BeforeClose asks it to stop,
                // one more refresh and a 500 ms sleep can still run.
                while (!job.ShouldStop)
                {
                    GetProcesses();
                    Thread.Sleep(500);
                }

                return;
            });
            JobManager.StartNewJob(j);
			
		}

		public override void BeforeClose()
		{
			// Only a job still running is asked to stop; its thread ends on its own after the
			// current pass.
			if (j != null && !j.Finished && !j.Aborted)
			{
				j.ShouldStop = true;
			}
		}
		
		public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key))
            {
                return true;
            }
			
			bool processed = false;
			lock (list)
			{
				processed = list.ProcessKey(key);
			}
            if (!processed)
            {
                processed = cmdLine.ProcessKey(key);
                if (processed)
                {
					lock (list)
					{
                    	list.ApplyFilter(cmdLine.Text);
					}	
                }
            }
			return processed;
        }

		public override void DrawView(Graphics g)
		{
			cmdLine.DrawCommandLine(g);
			lock (list)
			{
				list.Draw(g);
			}
		}

		public void KillProcess()
		{
			if (list.VisibleItems.Count == 0)
			{
				return;
			}
			int allCount = 1;
			int killedCount = 0;
			try
			{
				// Column 0 holds the id as text; any exception, such as no selection or a process
				// that is already gone, leaves killedCount at 0 and the message reads 0/1.
				int id = int.Parse(list.SelectedItem.Values[0]);
				System.Diagnostics.Process.GetProcessById(id).Kill();

				killedCount++;
			}
			catch { }

			Engine.Message = string.Format("{0}/{1} processes  killed", killedCount, allCount);
		}

		public void GetProcesses()
		{
			lock (list)
			{
				List<Process> processes = new List<Process>(Process.GetProcesses());
				List<LogItem> procList  = new List<LogItem>();
				
				foreach (Process p in processes)
				{
					// a process that ends while its row is read (Mono reads each value then) is left out
					try
					{
					if (p.ProcessName == "System" || p.ProcessName == "Idle")
					{
						continue;
					}
					LogItem pi = new LogItem();
					pi.Values.Add(p.Id.ToString());
					pi.Values.Add(p.ProcessName);
					// CPU is always shown as 0%; no usage is measured.
					pi.Values.Add("0%");
					pi.Values.Add(p.Threads.Count.ToString());
					pi.Values.Add(Utils.SizeToString(p.PrivateMemorySize64));
					pi.Values.Add(Utils.SizeToString(p.VirtualMemorySize64));
					pi.Values.Add(Utils.SizeToString(p.WorkingSet64));
					pi.Values.Add(p.Responding.ToString());
					procList.Add(pi);
					}
					catch (InvalidOperationException)
					{
					}
				}
							
				// Sorted by process name, ignoring case.
				procList.Sort(delegate(LogItem a, LogItem b) 	
				{
					return string.Compare(a.Values[1], b.Values[1], true);
				});

				// the refilled list keeps the filter and the selected process
				string selectedId = list.SelectedItem == null ? null : list.SelectedItem.Values[0];
				list.Clear();
				procList.ForEach(list.Add);
				list.ApplyFilter(cmdLine.Text);
				// FindIndex gives -1 when nothing was selected or the process is gone or filtered
				// out, and the loop then does nothing; otherwise each step is one simulated Down
				// key, e.g. three presses for index 3.
				int selectedIndex = list.VisibleItems.FindIndex(item => item.Values[0] == selectedId);
				for (int i = 0; i < selectedIndex; i++)
				{
					list.ProcessKey(new ProtoKey(Keys.Down));
				}
			}
		}
	}

	class LogItem : ProtoControl
	{
		/// <summary>
		/// Shared by all rows and must be set before any row is drawn, which the ProcView
		/// constructor does.
		/// </summary>
		public static int[] ColumnWidths;
		
		public List<string> Values;

		public LogItem() : base()
		{
			Values = new List<string>();
		}

		public override void Draw(Graphics g, Point p)
        {
            base.Draw(g, p);
			int x = p.X;
			// Stops at the shorter of the two, so extra values are not drawn and missing ones
			// leave blank columns.
			for (int i = 0; i < Values.Count && i < ColumnWidths.Length; i++)
			{
				GuiManager.Layout.DrawLabel(g, Values[i], FontName, Focused ? "highlighted" : ColorName, "background", x, p.Y);
				x += ColumnWidths[i];
			}
        }

		public override string ToString()
		{
			return string.Join(" ", Values.ToArray());
		}
	}
}
