namespace MELVOTIX
{
    public interface ISmsReader
    {
        string ReadLatestSms();
    }
}
