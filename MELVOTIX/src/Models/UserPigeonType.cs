/*
 * One pigeon of a user as a list row: iindex, id, ff_index, ff_image, namekabotar and f_comment.
 * It also holds shomarpelak, salpelak, rangpelak, rangkabotar, jensiat and keshvarpelak, chipring
 * and f_chipring, and exist. Owner tell, username, statename and clubname come next, then layout
 * values (font size, frame size, edge and margins, col0 to col3, tick margin) and two pelak colour
 * strings.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class UserPigeonType
    {
        public int iindex { get; set; }
        public int id { get; set; }

        public int ff_index { get; set; }
        public string ff_image { get; set; }
        public string namekabotar { get; set; }
        public string f_comment { get; set; }
        public string shomarpelak { get; set; }
        public string salpelak { get; set; }
        public string rangpelak { get; set; }
        public string rangkabotar { get; set; }
        public string jensiat { get; set; }
        public string keshvarpelak { get; set; }
        public int fontsize { get; set; }
        public int framewidth { get; set; }
        /// <summary>
        /// The property is spelled frameheigth, so a binding must use that exact name or the value
        /// stays unbound without an error.
        /// </summary>
        public int frameheigth { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }

        public Thickness textmargin1 { get; set; }
        public string color { get; set; }
        public int col0 { get; set; }
        public int col1 { get; set; }
        public int col2 { get; set; }
        public int col3 { get; set; }

        public string chipring { get; set; }
        public string f_chipring { get; set; }
        public Thickness tickmargin { get; set; }
        public int exist { get; set; }
        public string tell { get; set; }
        public string username { get; set; }
        public string statename { get; set; }
        public string clubname { get; set; }

        public string pelakcolor { get; set; }

        public string pelakcolor2 { get; set; }



    }
}
