using Proto.Core;
using Proto.Core.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Proto.Plugins.FileManager.ContextMenu.Actions
{
    /// <summary>
    /// Cuts the first selected file into parts of the size the user gives (in MB), written beside
    /// it as name.001, name.002... (Join puts them together again).
    /// </summary>
    class Split : IFileAction
    {
        public override string Name
        {
            get { return "Split file"; }
        }

        public override string DefaultExtensionsSupported
        {
            get { return ""; }
        }

        public override void Action(IEnumerable<DriveElement> elements)
        {
            var file = elements.FirstOrDefault(l => l.Type == ElementType.File);
            if (file == null)
            {
                Engine.Message = "No file to split";
                return;
            }

            var p = new Prompt(Engine.FocusedTab, "Please provide part size in MB", "100", (prompt) =>
            {
                double mb;
                if (!double.TryParse((prompt as Prompt).Value, out mb) || mb <= 0)
                {
                    Engine.Message = "Invalid part size";
                    return;
                }
                long partSize = (long)(mb * 1024 * 1024);
                var job = new Job("FileManager", "Splitting file", "", (jb) =>
                {
                    int part = 0;
                    var buffer = new byte[64 * 1024];
                    using (var src = File.OpenRead(file.Path))
                    {
                        while (src.Position < src.Length)
                        {
                            part++;
                            using (var dst = File.Create(file.Path + "." + part.ToString("000")))
                            {
                                long left = partSize;
                                int read;
                                while (left > 0 && (read = src.Read(buffer, 0, (int)System.Math.Min(buffer.Length, left))) > 0)
                                {
                                    dst.Write(buffer, 0, read);
                                    left -= read;
                                }
                            }
                        }
                    }
                    Engine.Message = string.Format("Split {0} into {1} parts", file.Name, part);
                });
                JobManager.StartNewJob(job);
            });
            p.TextInBackground = "split";
        }

        public override bool IsAvailableFor(IEnumerable<DriveElement> elements)
        {
            return elements.Any(l => l.Type == ElementType.File);
        }
    }
}
