/*
 * Context-menu action that hashes the selected files with the injected Hasher, descending into
 * selected folders, inside a Job started through JobManager. A lone file's bare hash is compared
 * with the trimmed clipboard text and the result is reported; on a mismatch both values are put on
 * the clipboard. With several files, "name: hash" lines are joined and put on the clipboard. One
 * class serves each algorithm, differing only in its Hasher.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Proto.Core;
using Proto.Core.Utilities;

namespace Proto.Plugins.FileManager.ContextMenu.Actions.Hash
{
    public class GetHash : IFileAction
    {
        /// <summary>
        /// Supplies both the display name and the hash algorithm.
        /// </summary>
        Hasher hasher;

        public GetHash(Hasher hasher)
        {
            this.hasher = hasher;
        }

        public override string Name { get { return "Calculate " + hasher.HashName; } }

        /// <summary>
        /// Empty means no extension filter, so ProtoContextMenu keeps this action for any
        /// selection.
        /// </summary>
        public override string DefaultExtensionsSupported { get { return ""; } }

        public override void Action(IEnumerable<DriveElement> elements)
        {
            string name = "Calculating " + hasher.HashName;
            Job j = new Job("FileManager", name, "", job =>
            {
                List<string> hashes = new List<string>();
                // Work queue: folder contents are appended to the end, so the walk is
                // breadth-first.
                List<DriveElement> pending = new List<DriveElement>(elements);

                job.Progress = 0;

                long numFiles = 0;

                while (pending.Count > 0)
                {
                    DriveElement de = pending[0];
                    pending.RemoveAt(0);

                    if (de.Type == ElementType.File)
                    {
                        using (FileStream stream = File.OpenRead(de.Path))
                        {
                            string hash = hasher.CalculateHash(stream);
                            // True only for the first file when nothing else is pending, e.g. a
                            // single selected file. Selecting a.txt and b.txt instead gives
                            // "a.txt: hash" because b.txt is still pending.
                            if (numFiles == 0 && pending.Count == 0)
                            {
                                hashes.Add(hash);
                            }
                            else
                            {
                                hashes.Add(string.Format("{0}: {1}", de.Name, hash));
                            }
                        }
                        numFiles++;
                    }
                    else
                    {
                        IEnumerable<DriveElement> foundOnes = de.GetAll();
                        pending.AddRange(foundOnes);
                    }
                }

                // Exactly one file means hashes[0] is the bare hash; the comparison with the
                // clipboard is case-sensitive.
                if (numFiles == 1)
                {
                    string clipboard = Engine.OS.ClipboardGetText().Trim();

                    if (clipboard == hashes[0])
                    {
                        Engine.Message = string.Format("Calculated hash and the one in clipboard are the same");
                        return;
                    }
                    else
                    {
                        // On a mismatch the clipboard is replaced with both values for
                        // side-by-side checking.
                        string comparison = string.Format("clipboard: {0}{1}hash:{2}", clipboard, System.Environment.NewLine, hashes[0]);

                        Engine.OS.ClipboardSetText(comparison);

                        Engine.Message = string.Format("Calculated hash and the one in clipboard are NOT the same (check clipboard)");
                        return;
                    }
                }

                // With no files the joined string is empty, and ClipboardSetText clears the
                // clipboard.
                string allHashes = string.Join(System.Environment.NewLine, hashes.ToArray());

                Engine.OS.ClipboardSetText(allHashes);

                // Argument order is deliberate: {1} is the hash name and {0} is the file count.
                Engine.Message = string.Format("Calculated {1} for {0} files (result in clipboard)", numFiles, hasher.HashName);
            });

            JobManager.StartNewJob(j);
        }

        public override bool IsAvailableFor(IEnumerable<DriveElement> elements)
        {
            // Requires at least one file directly in the selection; folders alone do not offer
            // hashing.
            IEnumerable<DriveElement> fileDEs = elements.Where(l => l.Type == ElementType.File);

            if (!fileDEs.Any()) { return false; }

            return true;
        }
    }
}
