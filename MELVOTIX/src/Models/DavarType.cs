/*
 * Part of the record type that the list page deserializes from the server's JSON with default
 * System.Text.Json options, so each property name must match its JSON key exactly, case included.
 */
using System;
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public partial class DavarType
    {
        public int master { get; set; }
        public string davar_sec { get; set; }
        public int l1 { get; set; }
        public string start_race { get; set; }
        public string end_race { get; set; }
        public DateTime davar_date { get; set; }
        public DateTime datestart { get; set; }
        public DateTime dateend { get; set; }
        public int f_del { get; set; }
        public string user { get; set; }
        public string serialing { get; set; }
        public string davar_hamrah { get; set; }
        public string davar_nazer { get; set; }

    }
}
