/*
 * Computes an SHA1 digest of a stream from its current position to the end. The result is 40
 * lower-case hex characters, with BitConverter's dashes removed.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Proto.Plugins.FileManager.ContextMenu.Actions.Hash
{
    public class Sha1Hasher: Hasher
    {
        public override string HashName
        {
            get { return "SHA1"; }
        }

        public override string CalculateHash(Stream stream)
        {
            using (var sha1Hash = SHA1.Create())
            {
                var data = sha1Hash.ComputeHash(stream);
                return BitConverter.ToString(data).ToLower().Replace("-", "");
            }
        }
    }
}
