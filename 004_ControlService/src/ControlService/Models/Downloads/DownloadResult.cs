 /*
  * Pairs a Download with error text describing a download attempt.
  */
 namespace ControlService.Models.Downloads
{
    public class DownloadResult
    {
        public Download Download;
        public string Error;
    }
}
