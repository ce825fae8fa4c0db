/*
 * Extracts and compresses archives by driving 7z.exe from the application's 7z folder through the
 * SevenZip wrapper. Each operation runs inside a Job started by JobManager. ExtractPrompt and
 * CompressPrompt ask the user for a name, then rebuild m.Parameters as a four-element array and
 * call Extract or Compress. If an archive needs a password, Extract prompts for one and calls
 * itself again with the entered value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Proto.Core;
using System.IO;
using SevenZipWrapper;
using Proto.Core.Prompts;

namespace Proto.Plugins.Sevenzip
{
	internal class SevenZipModule : Module
	{
		public override string Name
		{
			get { return "7zip"; }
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

		public override bool HasSettings
		{
			get { return false; }
		}

		public override Type TabType
		{
			get { return null; }
		}

		public override string VersionNumber
		{
			get { return "1.0"; }
		}

		private SevenZip Create()
		{
			return new SevenZip(Engine.AppDir + "7z" + Path.DirectorySeparatorChar + "7z.exe");
		}

		public void Extract(Message m)
		{
			var sevenzip = Create();
			// Layout: archive path, destination, password (may be null), and a JobDelegate called
			// only after a successful extraction.
			object[] parameters = m.Parameters;
			string pathToArchive = (string)parameters[0];
			string destination = (string)parameters[1];
			string password = (string)parameters[2];
			JobDelegate finished = (JobDelegate)parameters[3];

			var extract = new Job(Name, "Preparing...", "desc", (Job job) =>
			{
				try
				{
					sevenzip.Extract(pathToArchive, destination, password, (progress) =>
					{
						job.Name = "Extracting " + progress.ItemCount;
						// Only the item count reaches the job name; Progress stays 0 throughout.
						job.Progress = 0;
					});

					if (finished != null)
						finished(job);
				}
				catch (PasswordNeededException)
				{
					// p is declared first so the callback can read p.Value. The callback rewrites
					// m.Parameters with the entered password and the same finished delegate, then
					// starts a fresh Extract job.
					Prompt p = null;
					p = new Prompt(Engine.FocusedTab, "Password needed:",
						"", (IPrompt prompt) =>
						{
							m.Parameters = new object[] { pathToArchive, destination, p.Value, finished };
							Extract(m);
						});
					Engine.FocusedTab.Message = pathToArchive;
					p.TextInBackground = "password";
				}
				catch (OperationCanceledException)
				{ 
				}
				catch (ExtractFailedException)
				{
					// A failed extraction only sets a message naming the archive; the job is not
					// marked as errored.
					Engine.Message = string.Format("Failed to extract '{0}'", Core.Utilities.PathOperator.GetName(pathToArchive));
				}
				catch (Exception e)
				{
					Engine.Log(e, true);
					job.ErrorOccured = true;
				}
			});

			JobManager.StartNewJob(extract);

		}

		public  void ExtractPrompt(Message m)
		{
			object[] parameters = m.Parameters;
			var destinationDir = (string)parameters[0];
			var baseName = (string)parameters[1];
			var filePaths = (string[])parameters[2];
			JobDelegate finished = (JobDelegate)parameters[3];
			Proto.Core.Prompts.ProvideFileNamePrompt p = null;
			p = new Proto.Core.Prompts.ProvideFileNamePrompt(Engine.FocusedTab,
				"Extracting - please provide directory name:", baseName, (IPrompt prompt) =>
				{
					// Only filePaths[0] is extracted, with no password. The typed name is appended
					// directly to destinationDir, so destinationDir must end with a separator for
					// the result to be a subdirectory.
					m.Parameters = new object[] { filePaths[0], destinationDir + p.Value, null, finished };
					Extract(m);
				}, destinationDir + baseName);


			p.TextInBackground = "extract";
		}

		public void Compress(Message m)
		{
			var sevenzip = Create();
			object[] parameters = m.Parameters;
			IEnumerable<string> files = (IEnumerable<string>)parameters[0];
			string outputFile = (string)parameters[1];
			string password = (string)parameters[2];
			JobDelegate finished = (JobDelegate)parameters[3];

			var compress = new Job(Name, "Preparing...", "desc", (Job job) =>
				{
					try
					{
						sevenzip.Archive(files, outputFile, password, (progress) =>
						{
							job.Name = "Compressing";
							// Percentage from the item position: ItemNumber 4 of ItemCount 10
							// gives (4+1)*100/10 = 50, and ItemNumber 9 gives 100.
							job.Progress = (uint)((progress.ItemNumber + 1) * 100 / progress.ItemCount);
						});

						// After success, m carries the output file, the file list and the password
						// back to whoever sent it.
						m.Parameters = new object[] { outputFile, files.ToArray(), password };

						if (finished != null)
							finished(job);
					}
					catch (OperationCanceledException)
					{
					}
					catch (Exception e)
					{
						Engine.Log(e, true);
						job.ErrorOccured = true;
					}
				});

			JobManager.StartNewJob(compress);
		}

		public void CompressPrompt(Message m)
		{
			object[] parameters = m.Parameters;
			var baseDir = (string)parameters[0];
			var baseName = (string)parameters[1];
			var filePaths = (string[])parameters[2];
			JobDelegate finished = (JobDelegate)parameters[3];
			CompressPrompt p = null;
			p = new CompressPrompt(Engine.FocusedTab, "Compressing - enter file name (press up/down to change format): ", baseName, (IPrompt prompt) =>
			{
				// Passes the paths chosen in the prompt, the destination directory joined with the
				// file name, and the entered password.
				m.Parameters = new object[] { p.Paths, p.DestinationDir + p.FileName, p.Password, finished };
				Compress(m);
			}, filePaths, baseDir);

			p.TextInBackground = "compress";
		}
	}
}
