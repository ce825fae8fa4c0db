/*
 * Sends the selected files and directories to an external audio player under Program Files. Each
 * element gets its own process launch, with switches that add the path to the player's queue. The
 * action is offered only when that executable exists, and the launches run on a separate thread so
 * the caller returns at once.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Proto.Core.Utilities;

namespace Proto.Plugins.FileManager.ContextMenu.Actions.Foobar2000
{
    internal class EnqueueInFoobar2000 : IFileAction
    {
        public override string Name
        {
            get { return "Enqueue in Foobar 2000"; }
        }

        public override string DefaultExtensionsSupported
        {
            get { return "./mp3/ogg/wma/wav/m4a/aac/flac"; }
        }

        public override void Action(IEnumerable<DriveElement> elements)
        {
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "foobar2000", "foobar2000.exe");

            EnqueueInAudioPlayer(path, "/ADD /immediate \"{0}\"", elements);

        }

        public override bool IsAvailableFor(IEnumerable<DriveElement> elements)
        {
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "foobar2000", "foobar2000.exe");

            return File.Exists(path);
        }


        /// <summary>
        /// In cmd, {0} receives the element path; the caller wraps it in quotes so a path with
        /// spaces stays one argument.
        /// </summary>
        private static void EnqueueInAudioPlayer(string path, string cmd, IEnumerable<DriveElement> elements)
        {

            // The thread enumerates elements itself, so the sequence may be read after Action has
            // returned. Elements that are neither files nor directories are skipped.
            var t = new Thread(() =>
            {
                foreach (var elm in elements)
                {
                    if (elm.Type == ElementType.File)
                    {
                        Process.Start(path, string.Format(cmd, elm.Path));
                        continue;
                    }

                    if (elm.Type == ElementType.Directory)
                    {
                        Process.Start(path, string.Format(cmd, elm.Path));
                        continue;
                    }
                }
            });

            t.Start();
        }
    
    }
}
