/*
 * Runs the 7-Zip command-line program to extract or create archives and reports progress from its
 * standard output. Extract and Archive each build an argument string, start the process hidden
 * with output redirected, and read that output line by line to raise Progress callbacks. They then
 * wait for exit and throw a specific exception on a nonzero exit code. On operation cancellation
 * or thread abort, CleanProc kills the child process before the exception is rethrown; it also
 * kills it when a password prompt ends extraction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace SevenZipWrapper
{
	public class SevenZip
    {
        private string pathTo7z;

		public SevenZip(string pathTo7z)
        {
            this.pathTo7z = pathTo7z;
        }

		private readonly string[] supportedFormats = {"7z", "zip", "gzip", "bzip2", "tar"};

		#region extract
		/// <summary>
		/// Extract archive.
		/// </summary>
		/// <param name="pathToArchive">Path to archive</param>
		/// <param name="dest">Destination. If * is specified in file name</param>
		/// <param name="pass">Password</param>
		/// <param name="progressFeedback">Action called when progress is reported [optional]</param>
		public void Extract(string pathToArchive, string dest, string pass = null, Action<Progress> progressFeedback = null)
        {
			Process proc = null;

			try
			{
				// When dest is exactly "*", the archive's name without extension is appended after
				// it in the -o switch; otherwise dest is used alone.
				var path = dest == "*" ? Path.GetFileNameWithoutExtension(pathToArchive) : "";

				var parameters = string.IsNullOrWhiteSpace(pass)
					? String.Format(@"x ""{0}"" ""-o{1}{2}""", pathToArchive, dest, path)
					: String.Format(@"x ""{0}"" ""-o{1}{2}"" ""-p{3}""", pathToArchive, dest, path, pass.Replace("\"", "\\\""));

				ProcessStartInfo info = new ProcessStartInfo(pathTo7z, parameters)
				{
					CreateNoWindow = true,
					RedirectStandardOutput = true,
					RedirectStandardInput = true,
					UseShellExecute = false,
					LoadUserProfile = true,
				};
				proc = new Process();
				proc.StartInfo = info;
				proc.Start();
				// 7z's questions (a password, overwriting a file) get end of input, not Proto's terminal
				proc.StandardInput.Close();

				string line;
				int skippedLines = 0, i = 0;
				while ((line = proc.StandardOutput.ReadLine()) != null)
				{
					// A password prompt in the output ends extraction with
					// PasswordNeededException.
					if (line.ToLower().Contains("enter pass"))
					{
						CleanProc(proc);
						throw new PasswordNeededException(pathToArchive, dest, pass);
					}
					// The first five output lines are skipped, and so are blank lines: Debian's 7z
					// (p7zip 16.02) has blank lines before the password prompt.
					if (skippedLines < 5)
					{
						skippedLines++;
						continue;
					}
					if (line == "")
						continue;

					// progress
					if (progressFeedback != null)
						progressFeedback(new Progress()
						{
							Destination = dest,
							ItemCount = 1,
							ItemNumber = i,
							ItemProcessed = line.Trim(),
						});
					i++;
				}

				proc.WaitForExit();
				int exitCode = proc.ExitCode;
				if (exitCode != 0)
					throw new ExtractFailedException();
			}
				// if operation is cancelled, kills process in try/catch and re-throws cancel exception
			catch (OperationCanceledException)
			{
				CleanProc(proc);
				throw;
			}
				// if task is cancelled, kills process in try/catch and re-throws cancel exception
			catch (ThreadAbortException)
			{
				CleanProc(proc);
				throw;
			}

		}
		#endregion

		#region Safe kill
		/// <summary>
		/// Kill can throw if the process has already exited; any such error is swallowed so the
		/// caller's exception is the one rethrown.
		/// </summary>
		private void CleanProc(Process proc)
		{
			try
			{
				if (proc != null)
					proc.Kill();
			}
			catch { }
		}
		#endregion

		#region Archive

		public void Archive(IEnumerable<string> files, string outputFile, string pass = null, Action<Progress> progressFeedback = null)
        {
			Process proc = null;

			try
			{
				var type = Path.GetExtension(outputFile);

				// Example: "out.7z" gives ".7z" and then "7z". A one-letter extension such as ".z"
				// stays ".z", and it is rejected below, as is a missing extension.
				if (type.Length > 2)
				{
					type = type.Substring(1).ToLower();
				}

				// check archive type
				if (!supportedFormats.Contains(type))
				{
					throw new NotSupportedFormatException();
				}

				var builder = new StringBuilder();
				int count = 0;
				var itemz = new List<string>();

				// Each file is quoted into the argument list, counted and kept in itemz.
				foreach (var file in files)
				{
					builder.Append("\"");
					builder.Append(file);
					builder.Append("\" ");
					count++;
					itemz.Add(file);
				}

				string parameters;
				if (string.IsNullOrWhiteSpace(pass))
				{
					parameters = String.Format(@"a ""{0}"" ""-t{1}"" {2}", outputFile, type, builder.ToString());
				}
				else
				{
					parameters = String.Format(@"a ""-p{3}"" ""{0}"" ""-t{1}"" {2}", outputFile, type, builder.ToString(),pass.Replace("\"", "\\\""));
				}

				ProcessStartInfo info = new ProcessStartInfo(pathTo7z, parameters)
				{
					CreateNoWindow = true,
					RedirectStandardOutput = true,
					UseShellExecute = false,
					LoadUserProfile = true,
				};
				proc = new Process();
				proc.StartInfo = info;
				proc.Start();

				string line;
				int lineCount = 0, i = 0;
				while ((line = proc.StandardOutput.ReadLine()) != null)
				{
					// Each "Compressing" line names the file it compresses (a folder given as input
					// gives a line for each file in it).
					if (line.StartsWith("Compressing"))
					{
						// progress
						if (progressFeedback != null)
							progressFeedback(new Progress()
								{
									Destination = outputFile,
									ItemCount = count,
									ItemNumber = i,
									ItemProcessed = line.Substring("Compressing".Length).Trim(),
								});
						i++;
					}
					lineCount++;
				}
				proc.WaitForExit();
				int exitCode = proc.ExitCode;

				if (exitCode != 0)
					throw new CompressionFailedException();
			}
			// if operation is cancelled, kills process in try/catch and re-throws cancel exception
			catch (OperationCanceledException)
			{
				CleanProc(proc);
				throw;
			}
			// if task is cancelled, kills process in try/catch and re-throws cancel exception
			catch (ThreadAbortException)
			{
				CleanProc(proc);
				throw;
			}
		}
		#endregion
    }
}
