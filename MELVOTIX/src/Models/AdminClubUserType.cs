/*
 * A flat property bag for one club user. It holds identity, contact, role, state, club and
 * location values as received. It also holds layout values (font size, two colour strings,
 * heights, widths, margins, frame edge) and a showdel flag. One object can therefore carry data
 * and size its own list item. The class has no behaviour.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class AdminClubUserType
        
    {
            public int iindex { get; set; }
            public int id { get; set; }
            public string tell { get; set; }
            public int roleid { get; set; }
            public int enable { get; set; }
            public string name { get; set; }
            public string f_usercomment { get; set; }
            /// <summary>
            /// userlat, userlng and the gps, gps0 and gps1 fields are strings, so any numeric use
            /// must parse them first.
            /// </summary>
            public string userlat { get; set; }
            public string userlng { get; set; }
            public string date { get; set; }
            public int ejazevorod { get; set; }
            public int stateid { get; set; }
            public int clubid { get; set; }
            public string f_tokenexp { get; set; }
            public string imagefilename { get; set; }
            public int fontsize { get; set; }
            public string color1 { get; set; }
            public string color2 { get; set; }
            public int height1 { get; set; }
            public int btnheight { get; set; }
            public int btnwidth { get; set; }

            public int width1 { get; set; }
            public int width2 { get; set; }
            /// <summary>
            /// The Thickness margins tie this model to Xamarin.Forms rather than plain data types.
            /// </summary>
            public Thickness margin1 { get; set; }

            public Thickness margin2 { get; set; }

            public int frameedge { get; set; }
            public Thickness framemargin { get; set; }
            public string gps { get; set; }
            public string gps0 { get; set; }
            public string gps1 { get; set; }

            public bool showdel { get; set; }
    }
}
