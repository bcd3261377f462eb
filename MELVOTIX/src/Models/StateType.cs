/*
 * A summary row for one state: title, id, image file name and clubcount, with int fields ejra,
 * payan and pishero. infosize, statesize, col0, col1, col2 and col22, a frame edge, and frame,
 * text and line margins set its layout.
 */
using Xamarin.Forms;


namespace MELVOTIX.Models
{
    public class StateType
    {
        public int clubcount { get; set; }
        public string title { get; set; }
        public int id { get; set; }
        public int ejra { get; set; }
        public int payan { get; set; }
        public int pishero { get; set; }
        public string imagefilename { get; set; }
        public int infosize { get; set; }
        public int statesize { get; set; }
        public int col0 { get; set; }
        public int col1 { get; set; }
        public int col2 { get; set; }
        public int col22 { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }
        public Thickness linemargin { get; set; }

    }
}
