/*
 * A summary row for one race: id, noemosabeghe, onvanmosabeghe, and start and end dates and times.
 * kilometr and meter are strings. It also has vaziat, pigeon and user counts, namebashga, an image
 * file name and visibale.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class RaceType
    {
        public int id { get; set; }
        public string noemosabeghe { get; set; }
        public string clubid { get; set; }
        public string onvanmosabeghe { get; set; }
        public string startdate { get; set; }
        public string starttime { get; set; }
        public string enddate { get; set; }
        public string endtime { get; set; }
        public string kilometr { get; set; }
        public string meter { get; set; }
        public int vaziat { get; set; }
        public int pigeoncount { get; set; }
        public string namebashga { get; set; }
        public int usercount { get; set; }
        public string imagefilename { get; set; }
        public int visibale { get; set; }

    }
}
