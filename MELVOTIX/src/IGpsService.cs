namespace MELVOTIX
{
    public interface IGpsService
    {
        bool IsGpsEnabled();
        void OpenSettings();
    }
}
