using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MELVOTIX
{
    /// <summary>
    /// Sizing, picker and validation helpers shared by the pigeon form pages.
    /// </summary>
    static class PigeonForm
    {
        public static void SizePage(Label lblretrymsg, Button btnretry, Label lblTitle, View slFrame, Button buttonSave)
        {
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int r = MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Bottom = -r, Left = r, Right = r };
            lblTitle.WidthRequest = MyClass.DSW(100);
            slFrame.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };
            buttonSave.CornerRadius = MyClass.DSW(2);
            buttonSave.FontSize = MyClass.DSFont(2.5);
        }

        public static void SizePicture(Frame framePigeon, View imgPigeon, Button buttonImages)
        {
            framePigeon.CornerRadius = MyClass.DSW(3);
            framePigeon.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1) };
            imgPigeon.WidthRequest = MyClass.DSW(40);
            imgPigeon.HeightRequest = MyClass.DSW(30);
            buttonImages.FontSize = MyClass.DSFont(2.5);
            buttonImages.CornerRadius = MyClass.DSW(2);
            buttonImages.Margin = new Thickness() { Left = MyClass.DSW(2), Right = MyClass.DSW(2) };
        }

        /// <summary>
        /// Each row gets a label 30 wide and a field 68 wide, 98 DSW units together.
        /// </summary>
        public static void Size(Label[] labels, Entry[] entries, Picker[] pickers, Editor comment)
        {
            foreach (var l in labels)
            {
                l.FontSize = MyClass.DSFont(2.5);
                l.WidthRequest = MyClass.DSW(30);
            }
            foreach (var t in entries)
            {
                t.FontSize = MyClass.DSFont(2.5);
                t.WidthRequest = MyClass.DSW(68);
            }
            foreach (var k in pickers)
            {
                k.FontSize = MyClass.DSFont(2.5);
                k.WidthRequest = MyClass.DSW(68);
            }
            comment.FontSize = MyClass.DSFont(2.5);
            comment.WidthRequest = MyClass.DSW(68);
            comment.HeightRequest = MyClass.DSW(30);
        }

        /// <summary>
        /// Items are appended without clearing, so call this once per picker. Each language's lists
        /// must follow the Persian lists' order, because SelectedFA maps the picked index back to
        /// them.
        /// </summary>
        public static void FillPickers(Picker pikRangPelak, Picker pikRang, Picker pikGender)
        {
            string lang = Preferences.Get("language", "fa");
            List<string> rangpelak = App.ListRangePelakFA, rang = App.ListRangFA, gender = App.ListGenderFA;
            if (lang == "ar")
            {
                rangpelak = App.ListRangePelakAR;
                rang = App.ListRangAR;
                gender = App.ListGenderAR;
            }
            else if (lang == "en")
            {
                rangpelak = App.ListRangePelakEN;
                rang = App.ListRangEN;
                gender = App.ListGenderEN;
            }
            foreach (var s in rangpelak) pikRangPelak.Items.Add(s);
            foreach (var s in rang) pikRang.Items.Add(s);
            foreach (var s in gender) pikGender.Items.Add(s);
        }

        /// <summary>
        /// The picker shows a translated list, but the value stored is the Persian entry at the
        /// same index. No selection (-1) or an index past listFA keeps old, and a null old becomes
        /// "".
        /// </summary>
        public static string SelectedFA(Picker picker, List<string> listFA, string old)
        {
            int i = picker.SelectedIndex;
            if (i >= 0 && i < listFA.Count)
                return listFA[i];
            return old ?? "";
        }

        /// <summary>
        /// The ring number needs at least 3 digits and the year exactly 2 or 4, so "12" and "1234"
        /// pass but "123" fails. Only the first failing check shows a toast.
        /// </summary>
        public static bool RingIsValid(string pelak, string sal)
        {
            if (MyClass.vbLength(pelak) < 3 || !pelak.All(char.IsDigit)) { MyClass.ShowToast(Localization.Instance["inp_plk_err"]); return false; }
            if ((sal.Length != 2 && sal.Length != 4) || !sal.All(char.IsDigit)) { MyClass.ShowToast(Localization.Instance["plk_sal_err"]); return false; }
            return true;
        }

        /// <summary>
        /// Server replies start with kind followed by a status. With kind "k", "k,true" succeeds,
        /// and "k,false,text" shows "text", the part after the 8-character prefix. Every other
        /// reply shows an alert and returns false.
        /// </summary>
        public static async Task<bool> Saved(Page page, string res, string kind)
        {
            if (MyClass.vbStartsWith(res, kind + ",true"))
            {
                return true;
            }
            else if (MyClass.vbStartsWith(res, kind + ",exist"))
            {
                await page.DisplayAlert(Localization.Instance["error"], Localization.Instance["pgn_plk_exist"], Localization.Instance["ok"]);
            }
            else if (MyClass.vbStartsWith(res, kind + ",false,"))
            {
                await page.DisplayAlert(Localization.Instance["error"], res.Substring((kind + ",false,").Length), Localization.Instance["ok"]);
            }
            else if (MyClass.vbStartsWith(res, App.ErrorOfSendRequest))
            {
                await page.DisplayAlert(Localization.Instance["error"], Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            else
            {
                await page.DisplayAlert(Localization.Instance["error"], Localization.Instance["sav_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }
            return false;
        }
    }
}
