/*
 * Computes an MD5 digest of a stream from its current position to the end. The result is 32
 * lower-case hex characters, with BitConverter's dashes removed.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Proto.Plugins.FileManager.ContextMenu.Actions.Hash
{
    public class Md5Hasher: Hasher
    {
        public override string HashName
        {
            get { return "MD5"; }
        }

        public override string CalculateHash(Stream stream)
        {
            using (var md5Hash = MD5.Create())
            {
                var data = md5Hash.ComputeHash(stream);
                return BitConverter.ToString(data).ToLower().Replace("-", "");
            }
        }
    }
}
