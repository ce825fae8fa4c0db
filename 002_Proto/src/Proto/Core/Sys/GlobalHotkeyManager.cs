/*
 * Registers system-wide hotkeys through the user32 API against a form's window handle, and keeps
 * the callback and owning form under an increasing integer id. All state is static, so ids are
 * unique across the process. Callbacks are only stored in Actions here and never invoked by this
 * class.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;

namespace Proto.Core.Sys
{
    public class GlobalHotkeyManager
    {
        public static Dictionary<int, Action> Actions;
        static Dictionary<int, Form> forms;
        protected static int maxID = 0;

        static GlobalHotkeyManager()
        {
            maxID = 0;
            Actions = new Dictionary<int, Action>();
            forms = new Dictionary<int, Form>();
        }

        ~GlobalHotkeyManager()
        {
            foreach (var key in new List<int>(Actions.Keys))
            {
                UnregisterHotKey(key);

                Actions.Remove(key);
            }
        }
        
        /// <summary>
        /// Returns the id used for registration; the next call gets that id plus one.
        /// </summary>
        public static int AddHotkey(Form f, Keys key, Action onKeyPressed)
        {
            RegisterHotKey(f, key, maxID);

            Actions[maxID] = onKeyPressed;
            forms[maxID] = f;

            return maxID++;
        }

        private static void RegisterHotKey(Form f, Keys key, int id)
        {
            uint modifiers = 0;

            // Modifier bits in the Keys value become MOD_* flags, so Ctrl+Alt+F5 yields
            // MOD_CONTROL | MOD_ALT with key code F5.
            if((key & Keys.Alt) == Keys.Alt)
                modifiers |= WindowsShell.MOD_ALT;
           
            if((key & Keys.Control) == Keys.Control) 
                modifiers |= WindowsShell.MOD_CONTROL;

            if((key & Keys.Shift) == Keys.Shift) 
                modifiers |= WindowsShell.MOD_SHIFT;

            if ((key & Keys.KeyCode) == Keys.LWin)
                modifiers |= WindowsShell.MOD_WIN;
           
            // remove modifiers 
            var k = key & ~Keys.Control & ~Keys.Shift & ~Keys.Alt;

            // Reading the handle and registering must happen on the thread that owns the window,
            // so a call from another thread goes through Invoke.
            Action a = () => RegisterHotKey(f.Handle, id, (int)modifiers, (int)k);

            if (f.InvokeRequired)
            {
                f.Invoke(a);
                return;
            }
            a();
        }

        /// <summary>
        /// Unknown ids return quietly. Any exception, for example from Invoke on a closed form, is
        /// swallowed before the entries are removed, so they stay in place.
        /// </summary>
        public static  void UnregisterHotKey(int id)
        {
            try
            {
                if (!Actions.ContainsKey(id))
                {
                    return;
                }
                Action ac = () => UnregisterHotKey(forms[id].Handle, id);
                forms[id].Invoke(ac);
                

                Actions.Remove(id);
                forms.Remove(id);
            }
            catch (Exception)
            {
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vlc);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
