namespace Proto.Core.ShowWindow
{
    /// <summary>
    /// Commands of user32's ShowWindow.
    /// </summary>
    public enum EShowWindow
    {
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_SHOWMAXIMIZED = 3,
        SW_SHOW = 5,
        SW_RESTORE = 9
    }
}
