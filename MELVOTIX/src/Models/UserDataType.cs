/*
 * A user profile as received, with ids, role, state and enable held as strings, unlike
 * UserListType and AdminClubUserType where they are ints. Only paid, addpigeon, editprofile and
 * loginuser are ints here.
 */
namespace MELVOTIX.Models
{
    public class UserDataType
    {
        public string name { get; set; }
        public string f_usercomment { get; set; }
        public string tell { get; set; }
        public string userlat { get; set; }
        public string userlng { get; set; }
        public string stateid { get; set; }
        public string enable { get; set; }
        public string roleid { get; set; }

        public string clubid { get; set; }
        public string id { get; set; }
        public string imagefilename { get; set; }
        public string clubname { get; set; }
        public int paid { get; set; }
        public int addpigeon { get; set; }
        public int editprofile { get; set; }
        public int loginuser { get; set; }
    }
}
