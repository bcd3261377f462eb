using System.Collections.Generic;
using MELVOTIX.Models;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class ViewOnlineRahkesh : ContentPage
    {
        List<OnlineRacePigeonType> raceonline;

        int LocalTab = 0;
        int pigeonCounter = 0;
        int SelectedRow = -1;
        /// <summary>
        /// Cleared after the first OnAppearing so the network load and timer creation run once;
        /// btnretry_Clicked sets it back to true to run them again.
        /// </summary>
        bool isfirsttime = true;
        bool disappeared = false;
        System.Timers.Timer TimeTimer;
        System.Timers.Timer RefreshTimer;

        int fontsize = MyClass.DSFont(2.19);
        int frameedge = MyClass.DSW(7.5);
        int height1 = MyClass.DSW(18);
        int col1 = MyClass.DSW(18);
        int col2 = MyClass.DSW(44);
        int col3 = MyClass.DSW(36);
        Thickness framemargin = new Thickness { Left = MyClass.DSW(1), Right = MyClass.DSW(2), Top = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
        Thickness textmargin = new Thickness { Top = -MyClass.DSW(1.5) };
        Thickness col2padding = new Thickness { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Right = MyClass.DSW(1) };
    }
}
