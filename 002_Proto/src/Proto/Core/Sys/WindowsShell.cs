namespace Proto.Core.Sys
{
    /// <summary>
    /// Windows message and hotkey modifier values used with user32's RegisterHotKey.
    /// </summary>
    public static class WindowsShell
    {
        public const int WM_HOTKEY = 0x0312;
        public const uint MOD_ALT = 0x0001;
        public const uint MOD_CONTROL = 0x0002;
        public const uint MOD_SHIFT = 0x0004;
        public const uint MOD_WIN = 0x0008;
    }
}
