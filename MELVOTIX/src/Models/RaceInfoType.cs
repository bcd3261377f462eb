/*
 * One race's details as received: doresalane, mabda and maghsad, and start and end dates and
 * times. It also holds kilometr and metr, onvanmosabeghe and noemosabeghe, start coordinates,
 * state and club ids, and vaziat and visibale. Pigeon and user counts, club logo, name and
 * location, distance and an allgps string complete it.
 */
namespace MELVOTIX.Models
{
    public class RaceInfoType
    {
        public string doresalane { get; set; }
        public string mabda { get; set; }
        public string maghsad { get; set; }
        public string startdate { get; set; }
        public string starttime { get; set; }
        public string enddate { get; set; }
        public string endtime { get; set; }
        public string kilometr { get; set; }
        public string metr { get; set; }
        public string onvanmosabeghe { get; set; }


        
        
        public string noemosabeghe { get; set; }
        public string racingstartlat { get; set; }
        public string racingstartlng { get; set; }
        public int f_stateid { get; set; }
        public string f_majmaid { get; set; }
        public int vaziat { get; set; }
        /// <summary>
        /// clubid is a string here, as in RaceType, but an int in ClubListType and
        /// AdminClubUserType, so matching across them needs a conversion.
        /// </summary>
        public string clubid { get; set; }
        public string tell { get; set; }
        public int id { get; set; }
        public int visibale { get; set; }
        public int stateid { get; set; }
        public int pcount { get; set; }
        public int usercount { get; set; }
        public string clublogo { get; set; }
        public string clubname { get; set; }
        public string distance { get; set; }

        public string clublocation { get; set; }

        public string allgps { get; set; }
    }
}
