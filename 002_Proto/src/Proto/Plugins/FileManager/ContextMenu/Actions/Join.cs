/*
 * Concatenates the selected files, in selection order, into one new file in the first file's
 * directory. The user confirms the name in a prompt pre-filled from the first file's name with
 * "_joined" added. The copy then runs as a background job, and directories in the selection are
 * ignored.
 */
using Proto.Core;
using Proto.Core.Prompts;
using Proto.Core.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Proto.Plugins.FileManager.ContextMenu.Actions
{
    class Join : IFileAction
    {
        public override string Name
        {
            get { return "Join files"; }
        }

        public override string DefaultExtensionsSupported
        {
            get { return ""; }
        }

        public override void Action(IEnumerable<DriveElement> elements)
        {
            // files is a deferred query, so Any, First, the copy loop and the final Count each
            // enumerate elements again.
            var files = elements.Where(l => l.Type == ElementType.File);

            if (!files.Any())
            {
                Engine.Message = "No files to join";
                return;
            }

            var first = files.First();

            var src = first.Path;
            var name = PathOperator.GetNameWithoutExtension(src) + "_joined" + Path.GetExtension(src);
            var destDir = PathOperator.GetParentDirPath(src);

            var p = new ProvideFileNamePrompt(Engine.FocusedTab, "Please provide new file name", name, (prompt) =>
            {
                // The prompt callback only schedules the job; the name is read from the prompt
                // when the job body runs.
                var job = new Job("FileManager", "Joining files", "", (jb) =>
                {
                    var prompted = prompt as ProvideFileNamePrompt;
                    var destPath = Path.Combine(destDir, prompted.Value);

                    using (var dstStream = File.Create(destPath))
                    {
                        // One 32 MB buffer is reused for every source file, and each chunk is
                        // written before the next read, so the bytes keep their order.
                        int BUFFER_SIZE = 32*1024*1024;

                        var buffer = new byte[BUFFER_SIZE];
                        int bytesRead;

                        foreach (var file in files)
                        {
                            using (var srcStream = File.OpenRead(file.Path))
                            {
                                while ((bytesRead = srcStream.Read(buffer, 0, BUFFER_SIZE)) != 0)
                                {
                                    dstStream.Write(buffer, 0, bytesRead);
                                }

                            }
                        }
                    }
                    Engine.Message = string.Format("Joined {0} files into {1}", files.Count(), prompted.Value);
                });

                JobManager.StartNewJob(job);
            }, destDir);
            p.TextInBackground = "join";

        }

        /// <summary>
        /// Offered whenever the selection holds at least one file.
        /// </summary>
        public override bool IsAvailableFor(IEnumerable<DriveElement> elements)
        {
            var files = elements.Where(l => l.Type == ElementType.File);

            if (!files.Any())
            {
                return false;
            }

            return true;
        }
    }
}
