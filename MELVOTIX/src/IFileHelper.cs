namespace MELVOTIX
{
    public interface IFileHelper
    {
        string GetDownloadFolderPath();
    }
}
