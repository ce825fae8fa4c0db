namespace ProtoCore.Plugins.Ftp
{
    /// <summary>
    /// A saved connection of the FTP module: who logs in where, over which protocol.
    /// </summary>
    public class FtpSetting
    {
        public string UserName { get; set; }
        public string Host { get; set; }
        public FtpProtocol Protocol { get; set; }

        public override string ToString()
        {
            return string.Format("{0}@{1} ({2})", UserName, Host, Protocol);
        }
    }
}
