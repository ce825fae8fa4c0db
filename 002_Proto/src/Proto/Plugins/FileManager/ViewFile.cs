using System.Windows.Forms;
using Proto.Core.Utilities;

namespace Proto.Plugins.FileManager
{
    /// <summary>
    /// A window that shows files: Create opens ImageBrowser for images and FileTextEditor for the rest.
    /// </summary>
    public class ViewFile : Form
    {
        public ViewFile()
        {
        }

        public ViewFile(string[] paths)
            : this()
        {
        }

        public static ViewFile Create(string[] paths)
        {
            if (ProtoImage.CanHandleImageFormat(paths[0]))
                return new ImageBrowser(paths);
            return new FileTextEditor(paths);
        }
    }
}
