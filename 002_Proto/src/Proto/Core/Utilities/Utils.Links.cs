namespace Proto.Core.Utilities
{
    public static partial class Utils
    {
        /// <summary>
        /// Writes a shortcut (.lnk) at linkPath that opens target, through the Windows Script Host.
        /// </summary>
        public static void CreateLink(string target, string linkPath)
        {
            var shell = new IWshRuntimeLibrary.WshShell();
            var link = shell.CreateShortcut(linkPath) as IWshRuntimeLibrary.IWshShortcut;
            link.TargetPath = target;
            link.WorkingDirectory = PathOperator.GetParentDirPath(target);
            link.Save();
        }
    }
}
