/*
 * Pairs a role id and club id with username, logo image and club name strings.
 */
namespace MELVOTIX.Models
{
    public class AdminMorabiClubType
    {
        public int roleid { get; set; }
        public int clubid { get; set; }
        public string username { get; set; }
        public string logoimage { get; set; }
        public string clubname { get; set; }



    }
}
