using System;
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class DavarType
    {
        public int id { get; set; }
        public int master { get; set; }
        public string davar_sec { get; set; }
        public string onvanmosabeghe { get; set; }
        public int l1 { get; set; }
        public int vaziat { get; set; }
        public string start_race { get; set; }
        public string end_race { get; set; }
        public DateTime davar_date { get; set; }
        public DateTime datestart { get; set; }
        public DateTime dateend { get; set; }
        public int f_startrace { get; set; }
        public int f_endrace { get; set; }
        public int f_davarserial { get; set; }
        public int f_davarhamrah { get; set; }
        public int f_davarnazer { get; set; }
        public int f_del { get; set; }
        public string user { get; set; }
        public string serialing { get; set; }
        public string davar_hamrah { get; set; }
        public string davar_nazer { get; set; }
        public string strvaziat { get; set; }

        public int fontsize { get; set; }
        public int height1 { get; set; }       
        public int width1 { get; set; }
        public int width2 { get; set; }
        public string color1 { get; set; }
        public string color2 { get; set; }
        public Thickness margin1 { get; set; }
        public Thickness padding1 { get; set; }
        public bool visible_startrace { get; set; }
        public bool visible_endrace { get; set; }
        public bool visible_davarserial { get; set; }
        public bool visible_davarhamrah { get; set; }
        public bool visible_davarnazer { get; set; }
    }
}
