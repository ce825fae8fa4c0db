/*
 * Exception raised when an archive needs a password, carrying the archive path, destination and
 * password of that attempt. All three are set only in the constructor and are read-only outside
 * it.
 */
using System;

namespace SevenZipWrapper
{
    public class PasswordNeededException: Exception
    {
        public string PathToArchive
        {
            get;
            private set;
        }

        public string Destination
        {
            get;
            private set;
        }

        public string Password
        {
            get;
            private set;
        }

        public PasswordNeededException(string pathToArchive, string destination, string password):
            base ("Archive needs password to extract")
        {
            this.PathToArchive = pathToArchive;
            this.Destination = destination;
            this.Password = password;
        }
    }
}
