using System.Collections.Generic;

using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public partial class DavarType
    {
        /// <summary>
        /// This is the second half of the partial DavarType. None of these models raise change
        /// notifications, so changing a property after a view has bound to it does not update the
        /// view.
        /// </summary>
        public int f_racingid { get; set; }
        public int f_davarid { get; set; }
        public string f_davarname { get; set; }
        public string f_davartell { get; set; }
        
        /// <summary>
        /// f_clubid is a string while the other f_ ids are ints; ClubRacesType.clubid is also a
        /// string, but ClubSettingsType and ClubMajmaType hold clubid as an int.
        /// </summary>
        public string f_clubid { get; set; }

        public int f_startrace { get; set; }
        public int f_endrace { get; set; }
        public int f_davarserial { get; set; }
        public int f_davarhamrah { get; set; }
        public int f_davarnazer { get; set; }
        public int f_id { get; set; }
        /// <summary>
        /// vaziat and strvaziat are separate values; nothing here keeps them in step, so whoever
        /// fills the item sets both.
        /// </summary>
        public int vaziat { get; set; }
        public string mabda { get; set; }
        public string maghsad { get; set; }
        public string kilometr { get; set; }

        public string clubname { get; set; }
        public string onvanmosabeghe { get; set; }
        public int id { get; set; }
        public int fontsize { get; set; }
        public string strvaziat { get; set; }
        /// <summary>
        /// Colors in these models are strings, except SearchedPigeonType.color1, which is a
        /// Xamarin.Forms Color; code filling them needs the matching type.
        /// </summary>
        public string color1 { get; set; }
        public string color2 { get; set; }
        public int height1 { get; set; }
        public int width1 { get; set; }
        public int width2 { get; set; }
        /// <summary>
        /// Thickness is a struct, so margins and paddings are zero on all sides until assigned,
        /// never null.
        /// </summary>
        public Thickness margin1 { get; set; }
        public Thickness padding1 { get; set; }
        public string icon { get; set; }

        /// <summary>
        /// The visible_ flags start as false and the color strings start as null until the item is
        /// filled.
        /// </summary>
        public bool visible_startrace { get; set; }
        public bool visible_endrace { get; set; }
        public bool visible_davarserial { get; set; }
        public bool visible_davarhamrah { get; set; }
        public bool visible_davarnazer { get; set; }
        public string colorstart { get; set; }
        public string colorend { get; set; }
        public string colorserial { get; set; }
        public string colorhamrah { get; set; }
        public string colornazer { get; set; }
        public string name_tell { get; set; }

        public string img { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public int widthax { get; set; }
        public string rowcolor { get; set; }
    }
    /// <summary>
    /// RowNum is carried with the data, not computed here; pigeoncode and pigeoncodeyear are
    /// independent strings.
    /// </summary>
    public class DavariRacePigeonsType
    {
        public int RowNum { get; set; }
        public string pigeoncode { get; set; }
        public string pigeoncodeyear { get; set; }
        public string keshvarpelak { get; set; }
        public string usertell { get; set; }
        public int fontsize { get; set; }
        public int height1 { get; set; }
        public int width1 { get; set; }
    }
    /// <summary>
    /// Dates, times, distances and coordinates arrive as strings; nothing in this class parses or
    /// checks them.
    /// </summary>
    public class ClubRacesType
    {
        public string doresalane { get; set; }
        public string codemosabeghe { get; set; }
        public string mabda { get; set; }
        public string maghsad { get; set; }
        /// <summary>
        /// startdate and startdate_en are independent; neither is derived from the other here.
        /// </summary>
        public string startdate { get; set; }
        public string startdate_en { get; set; }
        public string starttime { get; set; }
        public string enddate { get; set; }
        public string endtime { get; set; }
        public string kilometr { get; set; }
        public string metr { get; set; }
        public string onvanmosabeghe { get; set; }
        public string noemosabeghe { get; set; }
        public string racingstartlat { get; set; }
        public string racingstartlng { get; set; }
        public int vaziat { get; set; }
        public string clubid { get; set; }
        public string tell { get; set; }
        public int id { get; set; }
        /// <summary>
        /// visibale is an int, not a bool like the show flags below, and is used under that
        /// spelling.
        /// </summary>
        public int visibale { get; set; }
        public int davarid { get; set; }
        public int asli_test { get; set; }
        public int tsp { get; set; }
        public int f_stateid { get; set; }

        public int fontsize0 { get; set; }
        public int fontsize { get; set; }
        public string color1 { get; set; }
        public string color2 { get; set; }
        public int height1 { get; set; }
        public int btnheight { get; set; }
        public int width1 { get; set; }
        public int width2 { get; set; }
        public Thickness margin1 { get; set; }
        public Thickness margin2 { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }
        /// <summary>
        /// gps, gps0 and gps1 are not linked to racingstartlat or racingstartlng; each is set
        /// separately.
        /// </summary>
        public string gps { get; set; }
        public string gps0 { get; set; }
        public string gps1 { get; set; }
        public bool showdel { get; set; }
        public bool showedit { get; set; }
        public bool showdavari { get; set; }
        public bool showkabotaran { get; set; }
        public bool showmajma { get; set; }
        public string img { get; set; }
        public int iid { get; set; }
        public string strvaziat { get; set; }
        public int btnwidth { get; set; }
    }
    /// <summary>
    /// The permission-like fields are ints, and nothing limits them to 0 and 1.
    /// </summary>
    public class ClubSettingsType
    {
        public string clubname { get; set; }
        public string clublogo { get; set; }
        public string name { get; set; }
        public int id { get; set; }
        public int editprofile { get; set; }
        public int loginuser { get; set; }
        public int addpigeon { get; set; }
        public int searchpigeon { get; set; }
        public int clubid { get; set; }
    }
    /// <summary>
    /// exist is a bool here but an int in DavariDeviceType, so code shared between the two must
    /// convert it. frameheigth keeps this spelling for any name-based binding.
    /// </summary>
    public class RaceUserPigeonType
    {
        public int id { get; set; }
        public int row { get; set; }
        public string name { get; set; }
        public string tell { get; set; }
        public string userimg { get; set; }
        public int pcount { get; set; }
        public int fontsize { get; set; }
        public int framewidth { get; set; }
        public int frameheigth { get; set; }
        public int frameedge { get; set; }
        public Thickness margin1 { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }
        public Thickness textmargin1 { get; set; }
        public string color { get; set; }        
        public int col0 { get; set; }
        public int col1 { get; set; }
        public int col2 { get; set; }
        /// <summary>
        /// chipring and f_chipring are independent strings; neither is derived from the other.
        /// </summary>
        public string chipring { get; set; }
        public string f_chipring { get; set; }
        public Thickness tickmargin { get; set; }
        public bool exist { get; set; }
    }

    /// <summary>
    /// This class and DavariDeviceType both hold piviceid and tell but share no base type, so
    /// values are copied field by field.
    /// </summary>
    public class DviceType
    {
        public string piviceid { get; set; }
        public string tell { get; set; }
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
    /// <summary>
    /// counttext is not derived from allpigeon and okpigeon and must be set alongside them. userid
    /// is a string while id and iid are ints.
    /// </summary>
    public class RaceUserPigeonStatusType
    {
        public int iid { get; set; }
        public string userid { get; set; }
        public string username { get; set; }
        public int id { get; set; }
        public int allpigeon { get; set; }
        public int okpigeon { get; set; }
        public string img { get; set; }
        public int fontsize { get; set; }
        public string counttext { get; set; }
        public int height1 { get; set; }
        public int width1 { get; set; }
        public int width2 { get; set; }
        public Thickness margin1 { get; set; }
        public Thickness padding1 { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public int widthax { get; set; }
        public string clubname { get; set; }
        public string usertell { get; set; }
    }
    public class DavariDeviceType
    {
        public int iid { get; set; }
        public int id { get; set; }
        public string piviceid { get; set; }
        public string tell { get; set; }
        public string name { get; set; }
        public int fontsize { get; set; }
        public int framewidth { get; set; }
        public int frameheigth { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }
        public Thickness textmargin1 { get; set; }
        public string color { get; set; }
        public int col0 { get; set; }
        public int col1 { get; set; }
        public int col2 { get; set; }
        public int exist { get; set; }
    }

    /// <summary>
    /// This class and MajmaReqType share their layout fields but no base class, so a layout field
    /// added to one is not present in the other.
    /// </summary>
    public class ClubMajmaType
    {
        public int id { get; set; }
        public string name { get; set; }
        public string info { get; set; }
        public int vaziat { get; set; }
        public int clubid { get; set; }
        public int racingid { get; set; }
        public int fontsize0 { get; set; }
        public int fontsize { get; set; }
        public string color1 { get; set; }
        public int btnheight { get; set; }
        public int width1 { get; set; }
        public int width2 { get; set; }
        public Thickness margin1 { get; set; }
        public Thickness margin2 { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }
        public string img { get; set; }
        public int iid { get; set; }
        public string strvaziat { get; set; }
        public int btnwidth { get; set; }
        public int btnwidth2 { get; set; }

    }
    public class MajmaReqType
    {
        public int id { get; set; }
        public int mid { get; set; }
        public string clubname { get; set; }
        public string racename { get; set; }
        public string info { get; set; }
        public int accept { get; set; }
        public int clubid { get; set; }
        public int racingid { get; set; }
        public int colorid { get; set; }
        public int fontsize0 { get; set; }
        public int fontsize { get; set; }
        public string color1 { get; set; }
        public int btnheight { get; set; }
        public int width1 { get; set; }
        public int width2 { get; set; }
        public Thickness margin1 { get; set; }
        public Thickness margin2 { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }
        public string img { get; set; }
        public int iid { get; set; }
        public string strvaziat { get; set; }
        public int btnwidth { get; set; }
        public int btnwidth2 { get; set; }
    }
    /// <summary>
    /// imagess starts as null; code that enumerates it has to create the list or check for null
    /// first.
    /// </summary>
    public class MajmaType
    {
        public string name { get; set; }
        public string info { get; set; }
        public int id { get; set; }
        public int vaziat { get; set; }
        public int clubid { get; set; }
        public int racingid { get; set; }
        public string clubimgs { get; set; }
        public Thickness pdg1 { get; set; }
        public int infosize { get; set; }
        public int statesize { get; set; }
        public List<ImageModel> imagess { get; set; }
        public int axsize { get; set; }
        public int frameedge { get; set; }
        public Thickness framemargin { get; set; }
        public Thickness textmargin { get; set; }
        public Thickness linemargin { get; set; }
        public int flagsize { get; set; }
        public string flagimg { get; set; }
        public string startdate { get; set; }
        public string starttime { get; set; }
    }
    /// <summary>
    /// ImageHeight and ImageWidth are zero until set.
    /// </summary>
    public class ImageModel
    {
        public string ImageUrl { get; set; }
        public int ImageHeight { get; set; }
        public int ImageWidth { get; set; }
        public int ID { get; set; }
    }
    /// <summary>
    /// speed and strspeed are not kept equal, and neither are enddate or endtime and enddatetime;
    /// each must be filled on its own.
    /// </summary>
    public class PigeonRaces
    {
        public double speed { get; set; }
        public string strspeed { get; set; }
        public string  enddate { get; set; }
        public string  endtime { get; set; }
        public string distance { get; set; }
        public string kilometr { get; set; }
        public string second { get; set; }
        public string racename { get; set; }
        public int allracecount { get; set; }
        public int okracecount { get; set; }
        public int fontsize { get; set; }
        public Thickness textmargin { get; set; }
        public string enddatetime { get; set; }
    }

    /// <summary>
    /// f_status holds the stored value, while status, fontatr and icon are display values that
    /// nothing here derives from it.
    /// </summary>
    public class InboxMessageType
    {
        public int f_id { get; set; }
        public string f_from { get; set; }
        public string f_to { get; set; }
        public string f_subject { get; set; }
        public string f_body { get; set; }
        public int f_status { get; set; }
        public string f_datetime { get; set; }

        public int fontsize { get; set; }
        public string status { get; set; }
        public FontAttributes fontatr { get; set; }
        public string icon { get; set; }
        public int width1 { get; set; }
    }
    /// <summary>
    /// color1 is a Xamarin.Forms Color rather than a string, unlike the color fields of the other
    /// models.
    /// </summary>
    public class SearchedPigeonType
    {
        public int f_id { get; set; }
        public string f_tell { get; set; }
        public string f_pelak { get; set; }
        public string f_sal { get; set; }
        public string f_searchtell { get; set; }
        public string f_datetime { get; set; }
        public string username { get; set; }

        public int fontsize { get; set; }
        public string status { get; set; }
        public FontAttributes fontatr { get; set; }
        public string icon { get; set; }
        public int width1 { get; set; }
        public Color color1 { get; set; }
    }

    /// <summary>
    /// code is a string, so any leading zeros are kept; fontsize and fontsize2 are independent.
    /// </summary>
    public class SmsType
    {
        public int f_id { get; set; }
        public string tell { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public int fontsize { get; set; }
        public int fontsize2 { get; set; }
        public string color { get; set; }
    }
}
