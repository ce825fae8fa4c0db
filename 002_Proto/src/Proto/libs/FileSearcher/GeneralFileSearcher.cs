/*
 * Answers file, directory and combined listings straight from System.IO.Directory, so each call
 * walks the disk at once and returns a fully built array rather than a lazy sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Proto.libs.FileSearcher
{
    public class GeneralFileSearcher :FileSearcher
    {
        public override IEnumerable<String> GetFiles(String dir, String pattern, SearchOption searchOption)
        {
            
            return Directory.GetFiles(dir, pattern, searchOption);
        }

        public override IEnumerable<String> GetDirectories(String dir, String pattern, SearchOption searchOption)
        {
                        
            return Directory.GetDirectories(dir, pattern, searchOption);

        }

        /// <summary>
        /// Directories come first, then files, and Union drops any path that appears in both lists.
        /// </summary>
        public override IEnumerable<String> GetAll(String dir, String pattern, SearchOption searchOption)
        {

            return GetDirectories(dir, pattern, searchOption).Union(GetFiles(dir, pattern, searchOption));
        }
    }
}
