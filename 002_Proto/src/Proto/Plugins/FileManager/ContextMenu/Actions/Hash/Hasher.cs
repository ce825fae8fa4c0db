using System.IO;

namespace Proto.Plugins.FileManager.ContextMenu.Actions.Hash
{
    /// <summary>
    /// A digest of a stream, shown in the context menu under its name.
    /// </summary>
    public abstract class Hasher
    {
        public abstract string HashName { get; }

        public abstract string CalculateHash(Stream stream);
    }
}
