/*
 * Android startup hook that hands the app's Context to Rg.Plugins.Popup's initializer.
 */
using Android.Content;
using Rg.Plugins.Popup;

namespace Xam.Prisalor.DatePicker.Forms.Platforms.Droid
{
    public static class Platform
    {
        public static void Init(Context context)
        {
            Popup.Init(context);
        }
    }
}
