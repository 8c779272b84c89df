namespace GarvaBex
{
    public delegate void DownloadCompleteEventHandler();
}
