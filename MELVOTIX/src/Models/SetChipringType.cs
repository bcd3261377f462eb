/*
 * Layout for one code label and its image: the code string, two font sizes, label width, height
 * and margin, a colour string, axwidth2, axheight2 and axmargin2, and col2 and col3.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class SetChipringType
    {
        public string code { get; set; }
        public int fontsize { get; set; }
        public int labelwidth { get; set; }
        public int labelheight { get; set; }
        public Thickness labelmargin { get; set; }
        public string color { get; set; }

        public int axwidth2 { get; set; }
        public int axheight2 { get; set; }
        public Thickness axmargin2 { get; set; }

        public int col2 { get; set; }
        public int col3 { get; set; }
        public int fontsize2 { get; set; }
    }
}
