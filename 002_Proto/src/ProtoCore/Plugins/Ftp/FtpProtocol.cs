/*
 * Selects the transfer protocol: FTP, SFTP, SCP, or SCP with fallback.
 */
namespace ProtoCore.Plugins.Ftp
{
    public enum FtpProtocol
    {
        FTP,
        SFTP,
        SCP,
        SCPWithFallBack
    }
}
