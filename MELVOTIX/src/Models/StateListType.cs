/*
 * One state list row: title, id and image file name, plus font size, widthsize, frame edge, frame
 * and label margins, and col0 and col1.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class StateListType
    {
        public string title { get; set; }
        public int id { get; set; }
        public string imagefilename { get; set; }
        public int fontsize { get; set; }
        public int widthsize { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness labelmargin { get; set; }
        public int col0 { get; set; }
        public int col1 { get; set; }
    }
}
