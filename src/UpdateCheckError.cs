namespace DownloadManager
{
    public delegate void UpdateCheckError(string errorString, PatchCheckType checkType);
}
