/*
 * Gathers the operating-system services the program calls behind one interface: single-instance
 * checks, computer name, clipboard text and images, taskbar progress and an Aero check.
 */
using System.Diagnostics.CodeAnalysis;
using Proto.Core.Utilities;

namespace Proto.Core.OS
{
    public interface IOsWrapper
    {
        bool IsActiveInstanceRunning();
        string GetComputerName();
        void ShowActiveInstance();
        void ClipboardSetText(string text);
        void ClipboardClear();
        string ClipboardGetText();
        bool ClipboardContainsText();
        void ClipboardSetImage(System.Drawing.Image i);
        void InitializeStuffForProto();
        /// <summary>
        /// The percentage is a uint, so negative values cannot be passed.
        /// </summary>
        void ShowProgressInTaskbar(uint percentage);
        void StopProgressInTaskbar();
        bool IsAeroEnabled();
    }
}
