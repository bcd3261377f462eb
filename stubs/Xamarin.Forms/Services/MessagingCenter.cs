// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): MessagingCenter.
namespace Xamarin.Forms
{
	public static class MessagingCenter
	{
		public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
		{
		}

		public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
		{
		}
	}
}
