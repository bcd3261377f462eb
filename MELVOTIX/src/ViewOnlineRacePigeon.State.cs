using System.Collections.Generic;
using Xamarin.Forms;
using MELVOTIX.Models;

namespace MELVOTIX
{
    public partial class ViewOnlineRacePigeon : ContentPage
    {
        /// <summary>
        /// Holds the rows from the last parsed LoadResult reply. itemClick_Tapped and the popup
        /// image taps index it by SelectedRow, so replacing it changes what an open popup points
        /// at.
        /// </summary>
        List<OnlineRacePigeonType> raceonline = new List<OnlineRacePigeonType>();
        List<OnlineRaceUserType> raceusers = new List<OnlineRaceUserType>();
        /// <summary>
        /// Sent as v3 with each LoadResult request and then set to the number of rows received.
        /// While it is 0, "true,zero" and "true,repeat" replies show the "pig_rec_0" text.
        /// </summary>
        int pigeonCounter = 0;
        /// <summary>
        /// -1 means no row has been tapped yet. The popup image handlers check this before indexing
        /// raceonline.
        /// </summary>
        int SelectedRow = -1;
        bool isfirsttime = true;
        bool ISONTOP = false;
        bool RefreshAgain = false;
        bool RefreshTimerStatus = false;
        bool IsUserSelected = false;
        TimedTextData MyData = new TimedTextData();
        bool MyDataBOOL = false;

        /// <summary>
        /// These sizes are computed once per page from the DSFont/DSW scale helpers. They are
        /// copied onto every row so the item template can bind to them by name.
        /// </summary>
        int fontsize = MyClass.DSFont(2.19);
        int fontsize2 = MyClass.DSFont(2.5);
        int frameedge = MyClass.DSW(7.5);
        int height1 = MyClass.DSW(15);
        int col1 = MyClass.DSW(18);
        int col2 = MyClass.DSW(50);
        int col3 = MyClass.DSW(28);
        int col22 = MyClass.DSW(66);
        int col33 = MyClass.DSW(12);
        int cupwidth = MyClass.DSW(8);
        int pspacing = MyClass.DSW(1);
        Thickness framemargin = new Thickness { Left = MyClass.DSW(1), Right = MyClass.DSW(2), Top = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
        Thickness textmargin = new Thickness { Top = -MyClass.DSW(1.5) };
        Thickness textmargin2 = new Thickness { Top = -MyClass.DSW(1) };
        Thickness col2padding = new Thickness { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Right = MyClass.DSW(1) };
        Thickness numberpadding = new Thickness { Top = MyClass.DSW(3) };
        Thickness medalmargin = new Thickness { Top = MyClass.DSW(1) };
        Thickness pelakpadding = new Thickness { Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
    }
}
