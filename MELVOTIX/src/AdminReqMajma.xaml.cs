/*
 * Loads a list of ClubMajmaType records from the server and lets an admin send a request linking
 * one of them to App.selectedrace4admin. OnAppearing checks login, role and payment state, then
 * calls ShowMajmaList. ShowMajmaList switches between the loading indicator ai1, the list panel
 * part_view and the retry panel part_retry. It stores the parsed list in majmas and gives each
 * item a 1-based iid. ButtonReq_Clicked reads that iid back from the tapped button to index
 * majmas, so a request only works after a successful load.
 */
using MELVOTIX.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminReqMajma : ContentPage
    {
        /// <summary>
        /// Holds the last parsed list. ButtonReq_Clicked indexes it as iid - 1, so its order must
        /// match the items bound to clv1.
        /// </summary>
        List<ClubMajmaType> majmas;
        bool isfirsttime = true;
        /// <summary>
        /// These layout sizes are computed once per page instance and copied onto every list item
        /// in ShowMajmaList.
        /// </summary>
        readonly int fontsize0 = MyClass.DSW(4.5);
        readonly int fontsize = MyClass.DSFont(2.19);
        readonly int btnheight = MyClass.DSW(10);
        readonly int height1 = MyClass.DSW(20);
        readonly int width1 = MyClass.DSW(10);
        readonly int width2 = MyClass.DSW(88);
        readonly int btnwidth = MyClass.DSW(96);
        /// <summary>
        /// Negative top margins pull an element up toward the one above it.
        /// </summary>
        readonly Thickness margin1 = new Thickness { Top = -MyClass.DSW(1.5) };
        readonly Thickness margin2 = new Thickness { Top = -MyClass.DSW(2) };
        readonly int frameedge = MyClass.DSW(3);
        readonly Thickness framemargin = new Thickness { Left = MyClass.DSW(0.5), Right = MyClass.DSW(1), Top = MyClass.DSW(0.5), Bottom = MyClass.DSW(0.5) };
        readonly Thickness textmargin = new Thickness { Top = -MyClass.DSW(2.5) };
        public AdminReqMajma()
        {
            // App.selectedrace4admin must be set before this page is built; the title reads its
            // onvanmosabeghe, and a null value throws here.
            InitializeComponent();
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int everymargin = MyClass.DSW(1);
            lblTitle.Margin = new Thickness { Bottom = -everymargin, Left = everymargin, Right = everymargin };
            lblTitle.WidthRequest = MyClass.DSW(100);
            lblTitle.Text = Localization.Instance["snd_req_rac_2_maj"] + Environment.NewLine + App.selectedrace4admin.onvanmosabeghe;
        }
        private async void btnretry_Clicked(object sender, System.EventArgs e)
        {
            // part_view is shown first so the retry panel disappears, and ShowMajmaList then hides
            // it again while ai1 is visible.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
           await ShowMajmaList();
        }
        /// <summary>
        /// Returns 0 on every path, so callers learn the outcome only from which panel is left
        /// visible.
        /// </summary>
        async Task<int> ShowMajmaList()
        {
            // Without a connection no request is sent and only the retry panel is shown.
            if (!MyClass.INTERNET())
            {
                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["no_internet"];
                return 0;
            }
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            try
            {
                // Clearing the source first means a failed reload leaves no stale rows behind.
                clv1.ItemsSource = null;
                string st0 = await MyClass.SendRequestPostAsync(new Req()
                {
                    req = "admingetmajmalist"
                });
                // A failed send is recognised by its App.ErrorOfSendRequest prefix, not by an
                // exception.
                if (MyClass.vbStartsWith(st0, App.ErrorOfSendRequest))
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    return 0;
                }
                else if (MyClass.vbLength(st0) > 10)
                {
                    // Only replies longer than 10 characters are parsed. An empty array "[]" has
                    // length 2, so it goes to the majma_not_ext branch. Malformed JSON throws and
                    // lands in the catch.
                    majmas = JsonSerializer.Deserialize<List<ClubMajmaType>>(st0);
                    part_view.IsVisible = true;
                    for (int x = 0; x < majmas.Count; x++)
                    {
                        // The iid is 1-based, so the first item gets 1. This lets the click
                        // handler reject values below 1 and subtract 1 to get the index.
                        majmas[x].iid = x + 1;
                        majmas[x].fontsize0 = fontsize0;
                        majmas[x].fontsize = fontsize;
                        majmas[x].btnheight = btnheight;
                        majmas[x].width1 = width1;
                        majmas[x].width2 = width2;
                        majmas[x].margin1 = margin1;
                        majmas[x].margin2 = margin2;
                        majmas[x].frameedge = frameedge;
                        majmas[x].framemargin = framemargin;
                        majmas[x].textmargin = textmargin;
                        majmas[x].btnwidth = btnwidth;
                        // The length check skips null or empty info, where Replace would throw on
                        // null.
                        if (MyClass.vbLength(majmas[x].info) > 0)
                        {
                            // Only the platform's own newline sequence is replaced by "-".
                            majmas[x].info = majmas[x].info.Replace(Environment.NewLine, "-");
                        }
                        // 0 maps to Green/new_majma, 1 to Blue/running and 2 to Black/finished.
                        // Any other value, including negatives, maps to Red/deleted.
                        if (majmas[x].vaziat == 0)
                        {
                            majmas[x].color1 = "Green";
                            majmas[x].strvaziat = Localization.Instance["new_majma"];
                        }
                        else if (majmas[x].vaziat == 1)
                        {
                            majmas[x].color1 = "Blue";
                            majmas[x].strvaziat = Localization.Instance["running"];
                        }
                        else if (majmas[x].vaziat == 2)
                        {
                            majmas[x].color1 = "Black";
                            majmas[x].strvaziat = Localization.Instance["finished"];
                        }
                        else
                        {
                            majmas[x].color1 = "Red";
                            majmas[x].strvaziat = Localization.Instance["deleted"];
                        }
                    }

                    // ToList hands the view a new list holding the same item objects, so positions
                    // still line up with majmas.
                    clv1.ItemsSource = majmas.ToList();
                }
                else
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = false;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["majma_not_ext"];
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the block above, including a parse error, ends on the retry panel
                // with get_majam_err.
                Console.WriteLine(ex.Message);
                ai1.IsVisible = false;
                part_view.IsVisible = false;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_majam_err"];
                return 0;
            }
            // the end    
            ai1.IsVisible = false;
            // Only a successful parse reaches this point.
            part_view.IsVisible = true;
            return 0;
        }
        /// <summary>
        /// This runs on every appearance, so the list is refetched each time. The checks run in
        /// order: a logged-out user gets the Login page modally, and a roleid other than "2" pops
        /// this page. A Paid value of 0, or any value other than 1, shows an alert and replaces the
        /// main page.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!(App.LogedIn))
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            else if (App.UserData.roleid != "2")
            {
                await Navigation.PopModalAsync(App.animationTF);
                return;
            }
            else if (App.Paid == 0)
            {
                await DisplayAlert(Localization.Instance["rech_alert"], Localization.Instance["t_rech_alert_text"] + Environment.NewLine + "+980000000000", Localization.Instance["return"]);
                // Replacing MainPage discards the current navigation stack, including this page.
                Application.Current.MainPage = new MainPage();
                return;
            }
            else if (App.Paid != 1)
            {
                await DisplayAlert(Localization.Instance["rech_alert"], Localization.Instance["tt_rech_alert_text_2"], Localization.Instance["return"]);
                Application.Current.MainPage = new MainPage();
                return;
            }

            // The base call and the fetch happen only once every check has passed.
            base.OnAppearing();

            await ShowMajmaList();
            if (!isfirsttime)
            {
                return;
            }
            isfirsttime = false;
        }
        async void ButtonReq_Clicked(object sender, System.EventArgs e)
        {
            if (!(MyClass.INTERNET()))
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            try
            {
                // CommandParameter carries the item's iid; a button without one is silently
                // ignored.
                object param = (sender as Button)?.CommandParameter;
                if (param != null)
                {
                    // A non-numeric parameter makes int.Parse throw, and an iid above majmas.Count
                    // throws on indexing. Both are swallowed by the empty catch.
                    int iid = int.Parse(param.ToString());
                    // The empty branch lets iid of 1 or more continue; 0 or negatives return
                    // early.
                    if (iid >= 1)
                    {
                    }
                    else
                    {
                        return;
                    }
                    // For example, iid 3 becomes myid 2, which is the third item of majmas.
                    int myid = iid;
                    myid -= 1;
                    var ans = await DisplayAlert(Localization.Instance["atc_maj"], Localization.Instance["q_send_req"] + Environment.NewLine + majmas[myid].name, Localization.Instance["yes"], Localization.Instance["no"]);
                    if (ans == true)
                    {
                        ai1.IsVisible = true;
                        part_view.IsVisible = false;
                        // v0 carries the selected item's id, v1 the race's clubid and v2 the race
                        // id.
                        string st0 = await MyClass.SendRequestPostAsync(new Req()
                        {
                            req = "adminaddmajmareq",
                            v0 = majmas[myid].id.ToString(),
                            v1 = App.selectedrace4admin.clubid,
                            v2 = App.selectedrace4admin.id.ToString()
                        });
                        // The indicator is hidden as soon as a reply arrives, before the toast is
                        // chosen.
                        ai1.IsVisible = false;
                        part_view.IsVisible = true;
                        // The known reply prefixes are distinct, so at most one of these branches
                        // matches, and any other reply falls to the generic error toast.
                        if (MyClass.vbStartsWith(st0, App.ErrorOfSendRequest))
                        {
                            MyClass.ShowToast(Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                        }
                        else if (MyClass.vbStartsWith(st0, "req,admin"))
                        {
                            MyClass.ShowToast(Localization.Instance["adm_vfy_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                        }
                        else if (MyClass.vbStartsWith(st0, "req,exist"))
                        {
                            MyClass.ShowToast(Localization.Instance["reqested_bef"]);
                        }
                        else if (MyClass.vbStartsWith(st0, "req,true"))
                        {
                            MyClass.ShowToast(Localization.Instance["complete"]);
                        }
                        else if (MyClass.vbStartsWith(st0, "req,xtrue"))
                        {
                            MyClass.ShowToast(Localization.Instance["complete"] + Environment.NewLine + Localization.Instance["you_are_maj_adm"]);
                        }
                        else
                        {
                            MyClass.ShowToast(Localization.Instance["e_req_err"] + Environment.NewLine + Localization.Instance["try_again"]);
                        }
                    }
                    else
                    {
                        // Declining returns without touching the panels, which have not been
                        // changed yet.
                        return;
                    }
                }
            }
            catch { }
            // the end 
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }
    }
}
