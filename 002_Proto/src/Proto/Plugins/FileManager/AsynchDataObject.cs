/*
 * A Windows Forms DataObject for drag and drop that also carries the IAsyncOperation members. It
 * always reports asynchronous mode as off and no operation in progress. SetAsyncMode,
 * StartOperation and EndOperation ignore their arguments and keep no state. So a drop target that
 * asks about asynchronous mode always gets false, whatever it requested before.
 */
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace Proto.Plugins.FileManager
{
    /// <summary>
    /// Data object implementing the COM interface IAsyncOperation.
    /// </summary>
    class AsynchDataObject : DataObject, IAsyncOperation
    {
        #region IAsyncOperation Members

        /// <summary>
        /// Enables or disables asynchronous mode for the data object.
        /// </summary>
        /// <param name="fDoOpAsync">Flag indicating if the operation is asynchronous (true) or not (false).</param>
        public void SetAsyncMode(int fDoOpAsync)
        {
        }

        /// <summary>
        /// Returns the asynchronous mode for the data object.
        /// </summary>
        /// <param name="pfIsOpAsync">Flag indicating if the operation is asynchronous (true) or not (false).</param>
        public void GetAsyncMode(out int pfIsOpAsync)
        {
            // Zero is the COM false value, and it stays zero even after SetAsyncMode is called,
            // because that method stores nothing.
            pfIsOpAsync = 0;	// 0 = Disabled
        }

        /// <summary>
        /// Initiates an asynchronous operation.
        /// </summary>
        /// <param name="pbcReserved">A bind context (use not specified).</param>
        public void StartOperation(IBindCtx pbcReserved)
        {
        }

        /// <summary>
        /// Tests if an asynchrouns operation is currently in progress.
        /// </summary>
        /// <param name="pfInAsyncOp">Flag indicating if the operation is asynchrouns (true) or not (false).</param>
        public void InOperation(out int pfInAsyncOp)
        {
            // Always reports no operation in progress.
            pfInAsyncOp = 0;
        }

        /// <summary>
        /// Ends an asynchronous (thread safe) operation.
        /// </summary>
        /// <param name="hResult">Result of the operation.</param>
        /// <param name="pbcReserved">A bind context (use not specified).</param>
        /// <param name="dwEffects">The drop effect returned by the drop target receiver (Move or copy normally).</param>
        public void EndOperation(int hResult, IBindCtx pbcReserved, uint dwEffects)
        {
        }

        #endregion
    }
}
