/*
 * A flat model for one entry pairing owner data with pigeon data. The owner side holds city, name,
 * username, tell and user image. The pigeon side holds the pigeonimg image, code, logo and the
 * pelak, shomarpelak, salpelak, namekabotar, rangkabotar, jensiat, rangpelak and keshvarpelak
 * strings. Layout values sit alongside: heights, widths, font size, frame edge, margins, paddings
 * and two colour strings.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class MadarTagType
    {
        public string city { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public string pelak { get; set; }
        public string username { get; set; }
        public string tell { get; set; }
        public string userimg { get; set; }
        public string pigeonimg { get; set; }
        public string logo { get; set; }

        public string shomarpelak { get; set; }
        public string salpelak { get; set; }
        public string namekabotar { get; set; }
        public string rangkabotar { get; set; }

        public string jensiat { get; set; }
        public string rangpelak { get; set; }
        public string keshvarpelak { get; set; }
        public int id { get; set; }
        public int height1 { get; set; }
        public int width1 { get; set; }
        public int width2 { get; set; }
        public int width3 { get; set; }
        public int fontsize { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }
        public Thickness col2padding { get; set; }

        public string color1 { get; set; }
        public string color2 { get; set; }
        public Thickness margin1 { get; set; }
        public Thickness padding1 { get; set; }

        /// <summary>
        /// sscount and ssnewid are strings, not ints, so any count or id stored here must be parsed
        /// before arithmetic or comparison.
        /// </summary>
        public string sscount { get; set; }
        public string ssnewid { get; set; }
    }
}
