/*
 * A flat model for one pigeon's row in online race results. It has five groups. The data group
 * holds strings as received: ring colour and country, sumrate, pelak, owner and pigeon fields,
 * speeds, distance, dates, coordinates, id, club, images and rotbe. A display group holds font
 * size, margins, padding, height and col values plus srotbe. A ring group holds height, padding,
 * colour and spacing, a control group holds device, counter, index and okcounter, and an e_ group
 * follows. A second ring colour string and a Color rowcolor come last.
 */
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class OnlineRacePigeonType
    {
        // پارامترهای داده‌ای
        public string ringcolor { get; set; }
        public string ringcountry { get; set; }
        /// <summary>
        /// sumrate, speed and distance are strings, so sorting them as text puts "10" before "9";
        /// parse before ordering.
        /// </summary>
        public string sumrate { get; set; }
        public string pelak { get; set; }
        public string username { get; set; }
        public string usertell { get; set; }
        public string pigeoncode { get; set; }
        public string pigeonname { get; set; }
        public string gender { get; set; }
        public string pigeoncolor { get; set; }
        public string pigeoncodecolor { get; set; }
        public string speed { get; set; }
        public string speed2 { get; set; }
        public string sall { get; set; }
        public string kilometr { get; set; }
        public string enddate { get; set; }
        public string endtime { get; set; }
        public string distance { get; set; }
        public string timerace { get; set; }
        public string startlat { get; set; }
        public string startlng { get; set; }
        public string endlat { get; set; }
        public string endlng { get; set; }
        public string id { get; set; }
        public string usermobileid { get; set; }
        public string clubname { get; set; }
        public string pigeonimg { get; set; }
        public string userimg { get; set; }
        public string rotbe { get; set; }

        // پارامترهای نمایشی
        public int fontsize { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }
        public Thickness textmargin2 { get; set; }
        public Thickness col2padding { get; set; }
        public int height1 { get; set; }
        public int col1 { get; set; }
        public int col2 { get; set; }
        public int col3 { get; set; }
        public string srotbe { get; set; }

        // پارامترهای حلقه
        public int pelakheight { get; set; }
        public Thickness pelakpadding { get; set; }
        public string pelakcolor { get; set; }
        public int pspacing { get; set; }

        // پارامترهای کنترلی
        public string device { get; set; }
        public string counter { get; set; }
        /// <summary>
        /// index is an int while counter and okcounter differ in type too (string and int), so
        /// check each before comparing.
        /// </summary>
        public int index { get; set; }
        public int okcounter { get; set; }

        // پارامترهای تکمیلی
        public string e_username { get; set; }
        public string e_timerace { get; set; }
        public string e_speed { get; set; }
        public string e_pigeon { get; set; }
        public string e_pigeonname { get; set; }
        public string e_pelak { get; set; }

        public string pelakcolor2 { get; set; }
        /// <summary>
        /// rowcolor is a Xamarin.Forms Color, while pelakcolor and pelakcolor2 are colour strings.
        /// </summary>
        public Color rowcolor { get; set; }

    }
}
