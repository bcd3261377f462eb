namespace MELVOTIX
{
    public interface IApkInstaller
    {
        void InstallApk(string filePath);
    }
}
