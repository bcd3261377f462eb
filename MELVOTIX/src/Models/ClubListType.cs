/*
 * One club list row: name, clubid and image file name, plus font size, col0, col1, frame edge and
 * Thickness margins used for layout.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class ClubListType
    {
        public string name { get; set; }
        public int clubid { get; set; }
        public string imagefilename { get; set; }
        public int fontsize { get; set; }
        public int col1 { get; set; }
        public int col0 { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness labelmargin { get; set; }
    }
}
