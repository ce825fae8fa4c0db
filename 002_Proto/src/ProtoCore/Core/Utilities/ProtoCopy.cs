using System.IO;
using Proto.Core;

namespace ProtoCore.Core.Utilities
{
    class ProtoCopy : Copying.ICopy
    {
        /// <summary>
        /// Indicator to stop the copying process.
        /// </summary>
        volatile bool cancel;

        /// <summary>
        /// Constructs a fresh copying operation.
        /// </summary>
        public ProtoCopy()
        {
            cancel = false;
        }

        /// <summary>
        /// Copies a single file from one place to another.
        /// </summary>
        /// <param name="sourcePath">Source path.</param>
        /// <param name="destinationPath">Where?</param>
        /// <param name="copiedSize">How many bytes have we copied so far in the operation?</param>
        /// <param name="totalSize">How many bytes do we have to copy in total in the operation?</param>
        /// <param name="progressCallback">The callback to invoke when we copy part of the file</param>
        /// <returns></returns>
        public bool Copy(string sourcePath, string destinationPath, ref long copiedSize, long totalSize,
            long fileNum, long fileCount, Copying.CopyProgressCallback progressCallback, Job j)
        {
            FileStream source = null, destination = null;
            try
            {
                // streams
                source = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                destination = File.Open(destinationPath, FileMode.Create);
                destination.SetLength(source.Length);

                // misc and data variables
                const int bufferLength = 1024 * 256; // copy buffor length; hardware performance can suffer when we copy single bytes
                int size = 0;
                byte[] buffer = new byte[bufferLength];

                // copy
                while (!j.ShouldStop && !cancel && ((size = source.Read(buffer, 0, bufferLength)) != 0))
                {
                    destination.Write(buffer, 0, size);
                    copiedSize += size;
                    progressCallback(copiedSize, totalSize, fileNum, fileCount, j);
                }

                if (j.ShouldStop || cancel)
                {
                    // stopped: no half-copied file is left, and the next copy runs again
                    cancel = false;
                    destination.Close();
                    File.Delete(destinationPath);
                    return false;
                }

                // success!
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (source != null)
                    source.Close();
                if (destination != null)
                    destination.Close();
            }
        }

        /// <summary>
        /// Request stopping the currently running copying operations.
        /// </summary>
        public void Cancel()
        {
            cancel = true;
        }
    }
}
