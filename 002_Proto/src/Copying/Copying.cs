using System;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing;
using System.Windows.Forms;

using Proto.Plugins.FileManager;
using Proto.Core;

namespace Copying
{
    public interface ICopy
    {
        /// <param name="sourcePath">Source file or dir path</param>
        /// <param name="destinationPath">Destination dir</param>
        /// <param name="copiedSize">Size of copied</param>
        /// <param name="totalSize">Total size</param>
        /// <param name="fileNum">Index of file being copied</param>
        /// <param name="fileCount">Total file count</param>
        /// <returns>Returns true if we finished with no cancellations</returns>
        bool Copy(string sourcePath, string destinationPath, ref long copiedSize, long totalSize,
            long fileNum, long fileCount, CopyProgressCallback progressCallback, Job j);
        void Cancel();
    }

    public enum CopyProgressResult : uint {
        /// <summary>
        /// Continue the operation.
        /// </summary>
        ProgressContinue = 0,

        /// <summary>
        /// Cancel the entire operation.
        /// </summary>
        ProgressCancel = 1,

        /// <summary>
        /// Stop the operation.
        /// </summary>
        ProgressStop = 2,

        /// <summary>
        /// Quiet the operation.
        /// </summary>
        ProgressQuiet = 3
    }
    public delegate CopyProgressResult CopyProgressCallback(long copiedSize, long totalSize, long fileNum, long fileCount, Job j);
}
