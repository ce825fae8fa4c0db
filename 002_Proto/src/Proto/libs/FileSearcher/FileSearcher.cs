/*
 * Abstract base for listing files, folders or both under a directory by pattern. Create returns
 * GeneralFileSearcher on Unix or MacOSX and WindowsFileSearcher on any other platform.
 * GetDriveElements wraps each GetAll result in a DriveElement.
 */
using System.Collections.Generic;
using System.IO;
using Proto.Core.Utilities;
using System;

namespace Proto.libs.FileSearcher
{
    public abstract class FileSearcher
    {
        public static FileSearcher Create()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                return new GeneralFileSearcher();
            }else
            return new WindowsFileSearcher();
        }

        public abstract IEnumerable<string> GetFiles(string dir, string pattern, SearchOption searchOption);
        public abstract IEnumerable<string> GetDirectories(string dir, string pattern, SearchOption searchOption);
        public abstract IEnumerable<string> GetAll(string dir, string pattern, SearchOption searchOption);

        /// <summary>
        /// Lazy: GetAll runs only when the result is enumerated, and again on each new enumeration.
        /// </summary>
        public IEnumerable<DriveElement> GetDriveElements(string dir, string pattern, SearchOption searchOption)
        {
            foreach (var s in 
                GetAll(dir, pattern, searchOption))
            {
                yield return new DriveElement(s);
            }
        }
  
    }
}
