/*
 * One profile image tile: f_id and file name, width and height, frame edge and margin, and button
 * font and widths. isfirst and isnotfirst are stored separately and nothing keeps them opposite.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class ProfileImageType
    {
        public int f_id { get; set; }
        public string imagefilename { get; set; }
        public int widthsize { get; set; }
        public int heightsize { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public bool isfirst { get; set; }
        public bool isnotfirst { get; set; }
        public int buttonfontsize { get; set; }
        public int delbuttonwidth { get; set; }
        public int markbuttonwidth { get; set; }


    }
}
