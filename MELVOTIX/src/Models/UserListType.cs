/*
 * One user row for a list: index, name, id, image file name, tell, RoleID, enable and a colour
 * string. Font size, frame height, width and edge, frame padding and margin, star and label
 * margins, and col0 and col1 set its layout.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class UserListType
    {
        public int index {get; set; }
        public string name { get; set; }
        public int id { get; set; }
        public string imagefilename { get; set; }
        public int fontsize { get; set; }
        public int frameheight { get; set; }
        public int framewidth { get; set; }
        public int col0 { get; set; }
        public int col1 { get; set; }
        public int frameedge { get; set; }
        public Thickness framepadding { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness starmargin { get; set; }
        public Thickness labelmargin { get; set; }
        public string tell { get; set; }
        /// <summary>
        /// RoleID is capitalised, unlike roleid in the other models, so case-sensitive binding or
        /// JSON must use this spelling.
        /// </summary>
        public int RoleID { get; set; }
        public int enable { get; set; }

        public string color { get; set; }

    }


}
