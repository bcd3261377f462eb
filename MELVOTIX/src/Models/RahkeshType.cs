/*
 * One rahkesh entry: tell, mabda and maghsad, start and end dates and times, kilometr, startlat
 * and startlng, and f_endlat and f_endlng. It holds an int vaziat beside a strvaziat string,
 * onvanrahkesh and id. Font size, two colour strings, height, widths, a margin and a padding give
 * its row layout.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class RahkeshType
    {
        public string tell { get; set; }
        public string mabda { get; set; }
        public string maghsad { get; set; }
        public string startdate { get; set; }
        public string starttime { get; set; }
        public string enddate { get; set; }
        public string endtime { get; set; }
        public string kilometr { get; set; }
        public string startlat { get; set; }
        public string startlng { get; set; }
        public string f_endlat { get; set; }
        public string f_endlng { get; set; }
        public int vaziat { get; set; }
        public string onvanrahkesh { get; set; }
        public int id { get; set; }
        public int fontsize { get; set; }
        public string strvaziat { get; set; }
        public string color1 { get; set; }
        public string color2 { get; set; }
        public int height1 { get; set; }
        public int width1 { get; set; }
        public int width2 { get; set; }
        public Thickness margin1 { get; set; }
        public Thickness padding1 { get; set; }

    }
}
