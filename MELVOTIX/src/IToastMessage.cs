namespace MELVOTIX
{
    public interface IToastMessage
    {
        void Show(string message);
    }
}
