/*
 * Declares the Windows shell's COM IAsyncOperation interface under its fixed GUID, so a data
 * object can be queried for asynchronous drag-and-drop transfers.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace Proto.Plugins.FileManager
{
    [ComImport]
    [Guid("3D8B0590-F691-11d2-8EA9-006097DF5BD4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAsyncOperation
    {
        /// <summary>
        /// The method order must match the COM vtable, because an IUnknown-based interface binds by
        /// slot. The int flags are Win32 BOOLs.
        /// </summary>
        void SetAsyncMode([In] int fDoOpAsync);
        void GetAsyncMode(out int pfIsOpAsync);
        void StartOperation([In] IBindCtx pbcReserved);
        void InOperation(out int pfInAsyncOp);
        void EndOperation([In] int hResult, [In] IBindCtx pbcReserved, [In] uint dwEffects);
    }
}
