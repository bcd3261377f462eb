/*
 * One user row in online race standings: name, tell and temptell, speed, img, id, rotbe and
 * clubname as strings. It adds font sizes, frame and text margins, height and col values. A cup
 * image with its width and margin rounds it out, with showcup and shownumber flags deciding which
 * of the cup and number to show.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class OnlineRaceUserType
    {
        public string name { get; set; }
        public string tell { get; set; }
        public string temptell { get; set; }
        public string speed { get; set; }
        public string img { get; set; }
        public string id { get; set; }

        public string rotbe { get; set; }

        public int fontsize { get; set; }
        public int fontsize2 { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }

        public Thickness col2padding { get; set; }
        public int height1 { get; set; }
        public int col1 { get; set; }
        public int col2 { get; set; }

        public int col3 { get; set; }

        public string cupimg { get; set; }
        public int cupwidth { get; set; }
        public bool showcup { get; set; }

        public bool shownumber { get; set; }


        public Thickness medalmargin { get; set; }
        public Thickness numberpadding { get; set; }

        public string clubname { get; set; }



    }

}
