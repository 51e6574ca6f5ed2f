/*
 * Plain data holder for a download's file name, optional progress percentage and status text.
 */
namespace HTTPProtocol.Models
{
    public class DownloadInfo
    {
        public string FileName;
        public double? ProgressPercentage;
        public string Status;

        public DownloadInfo() { }
    }
}
