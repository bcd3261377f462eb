/*
 * An admin page that loads a server list of club records, decorates each record for display and
 * binds it to the list view clv1, with per-row buttons to delete, edit or view requests.
 * OnAppearing checks login, then role "2", then App.Paid, and loads the list only when all of them
 * pass. ShowMajmaList fills the shared majmas field; the row handlers treat a button's
 * CommandParameter as a 1-based position into that list, matching iid = i + 1. Create and delete
 * post a request and reload the list when the reply starts with the expected success prefix; edit
 * and request-list store the chosen record in App.selectedmajma4admin before pushing the next
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MELVOTIX.Models;


namespace MELVOTIX
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminMajma : ContentPage
    {

        /// <summary>
        /// Holds the last deserialized list. Row handlers index into it, so it must match what clv1
        /// shows; before the first successful load it is null, and a row click then throws into the
        /// handler's empty catch.
        /// </summary>
        List<ClubMajmaType> majmas;
        /// <summary>
        /// Cleared after the first successful pass through OnAppearing; later appearances return
        /// right after the reload.
        /// </summary>
        bool isfirsttime = true;

        /// <summary>
        /// Sizes are computed once per page from the MyClass scaling helpers and copied onto every
        /// record, so the item template can bind layout values per row.
        /// </summary>
        int fontsize0 = MyClass.DSW(4.5);
        int fontsize = MyClass.DSFont(2.19);
        int btnheight = MyClass.DSW(10);
        int width1 = MyClass.DSW(10);
        int width2 = MyClass.DSW(88);
        int btnwidth = MyClass.DSW(17);
        int btnwidth2 = MyClass.DSW(40);
        /// <summary>
        /// Negative top margins pull the element up into the space of the one above it.
        /// </summary>
        Thickness margin1 = new Thickness { Top = -MyClass.DSW(1.5) };
        Thickness margin2 = new Thickness { Top = -MyClass.DSW(2) };

        int frameedge = MyClass.DSW(3);
        Thickness framemargin = new Thickness { Left = MyClass.DSW(0.5), Right = MyClass.DSW(1), Top = MyClass.DSW(0.5), Bottom = MyClass.DSW(0.5) };

        Thickness textmargin = new Thickness { Top = -MyClass.DSW(2.5) };


        public AdminMajma()
        {
            InitializeComponent();

            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);
            lblTitle.FontSize = MyClass.DSFont(2.8);
            int space = MyClass.DSW(1);
            lblTitle.Margin = new Thickness { Bottom = -space, Left = space, Right = space };
            lblTitle.WidthRequest = MyClass.DSW(100);
            
            buttonNew.FontSize = MyClass.DSFont(2.5);
            buttonNew.CornerRadius = MyClass.DSW(2);
            
        }

        /// <summary>
        /// Hides the retry panel before reloading; ShowMajmaList shows it again if this attempt
        /// also fails.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowMajmaList();
        }

        /// <summary>
        /// Returns 0 on every path, so callers only await it. The outcomes are: no connection, a
        /// reply with the error prefix, a reply whose vbLength is 10 or less, or any exception.
        /// Each of them shows the retry panel with its own message. Any other reply is parsed as a
        /// JSON list.
        /// </summary>
        async Task<int> ShowMajmaList()
        {
            if (!MyClass.INTERNET())
            {
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["no_internet"];
                return 0;
            }

            ai1.IsVisible = true;
            part_view.IsVisible = false;

            try
            {
                // The list is cleared before the request, so a failed load shows an empty list
                // rather than the previous rows.
                clv1.ItemsSource = null;
                string s = await MyClass.SendRequestPostAsync(new Models.Req
                {
                    req = "clubmajmalist",
                });
                if (MyClass.vbStartsWith(s, App.ErrorOfSendRequest))
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];
                    return 0;
                }
                if (MyClass.vbLength(s) > 10)
                {
                   
                    // A malformed reply throws here and ends in the catch below with the
                    // get_majam_err message.
                    majmas = JsonSerializer.Deserialize<List<ClubMajmaType>>(s);
                    part_view.IsVisible = true;
                    // The retry panel is hidden only when at least one record arrived; an empty
                    // list leaves it as it was.
                    if (majmas.Count > 0)
                    {
                        part_retry.IsVisible = false;
                    }
                    for (int i = 0; i < majmas.Count; i++)
                    {
                        // The first record gets iid 1. A row whose CommandParameter is 3 resolves
                        // to majmas[2] in the handlers below, which reject values below 1.
                        majmas[i].iid = i + 1;
                        majmas[i].fontsize0 = fontsize0;
                        majmas[i].fontsize = fontsize;
                        majmas[i].btnheight = btnheight;
                        majmas[i].width1 = width1;
                        majmas[i].width2 = width2;
                        majmas[i].margin1 = margin1;
                        majmas[i].margin2 = margin2;
                        majmas[i].frameedge = frameedge;
                        majmas[i].framemargin = framemargin;
                        majmas[i].textmargin = textmargin;

                        majmas[i].btnwidth = btnwidth;
                        majmas[i].btnwidth2 = btnwidth2;

                        // Line breaks in info become "-" so the text stays on one line; only the
                        // Environment.NewLine sequence is replaced.
                        if (MyClass.vbLength(majmas[i].info) > 0)
                        {
                            majmas[i].info = majmas[i].info.Replace(
                                Environment.NewLine,
                                "-"
                                );
                        }

                        // vaziat picks the image, colour and label: 0 new, 1 running, 2 finished,
                        // and any other value is shown as deleted. ButtonDEL_Clicked treats 3 as
                        // already deleted.
                        if (majmas[i].vaziat == 0)
                        {
                            majmas[i].img = "majma00.png";
                            majmas[i].color1 = "DarkGreen";
                            majmas[i].strvaziat = Localization.Instance["new_majma"];
                        }
                        else if (majmas[i].vaziat == 1)
                        {
                            majmas[i].img = "majma.png";
                            majmas[i].color1 = "DarkBlue";
                            majmas[i].strvaziat = Localization.Instance["running"];
                        }
                        else if (majmas[i].vaziat == 2)
                        {
                            majmas[i].img = "majma0.png";
                            majmas[i].color1 = "Black";
                            majmas[i].strvaziat = Localization.Instance["finished"];
                        }
                        else
                        {
                            majmas[i].img = "majma000.png";
                            majmas[i].color1 = "DarkRed";
                            majmas[i].strvaziat = Localization.Instance["deleted"];
                        }


                    }
                    // The view is bound to a new list instance holding the same record objects
                    // that majmas holds.
                    clv1.ItemsSource = majmas.ToList();
                }
                else
                {
                    ai1.IsVisible = false;
                    part_view.IsVisible = true;
                    part_retry.IsVisible = true;
                    lblretrymsg.Text = Localization.Instance["majma_not_ext"];
                    return 0;
                }
            }
            catch (Exception er)
            {
                Console.WriteLine(er.Message);
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                part_retry.IsVisible = true;
                lblretrymsg.Text = Localization.Instance["get_majam_err"];
                return 0;
            }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            return 0;
        }



        /// <summary>
        /// The checks run in order, and each failure leaves before base.OnAppearing and the load.
        /// Not logged in pushes Login; a role other than "2" pops this modal page. Paid 0 shows a
        /// recharge alert with a contact number, and any other value except 1 shows a different
        /// alert; both then replace the application's main page.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!App.LogedIn)
            {
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
            else
            {
                if (App.UserData.roleid != "2")
                {
                    await Navigation.PopModalAsync(App.animationTF);
                    return;
                }
                if (App.Paid == 0)
                {
                    await DisplayAlert(Localization.Instance["rech_alert"],
                    Localization.Instance["t_rech_alert_text"]
                    + Environment.NewLine + "+980000000000",
                    Localization.Instance["return"]);
                    Xamarin.Forms.Application.Current.MainPage = new MainPage();
                    return;

                }
                else if (App.Paid != 1)
                {
                    await DisplayAlert(Localization.Instance["rech_alert"],
                   Localization.Instance["tt_rech_alert_text_2"],
                   Localization.Instance["return"]);
                    Xamarin.Forms.Application.Current.MainPage = new MainPage();
                    return;
                }
                base.OnAppearing();
                // Reloads on every appearance that passes the checks, including a return from the
                // modal pages pushed by the row handlers, so the list is fetched again each time.
                var k = await ShowMajmaList();
                if (!isfirsttime)
                {
                    return;
                }
                isfirsttime = false;
                part_view.IsVisible = true;
            }
        }

        /// <summary>
        /// Posts addnewmajma with no parameters. Only a reply starting with "new,true" counts as
        /// success and triggers a reload; any other reply gives an error toast.
        /// </summary>
        private async void buttonNew_Clicked(object sender, EventArgs e)
        {

            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            try
            {

                ai1.IsVisible = true;
                part_view.IsVisible = false;
                string s = await MyClass.SendRequestPostAsync(new Models.Req
                {
                    req = "addnewmajma",
                });
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                if (MyClass.vbStartsWith(s, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["server_con_err"]
                        + Environment.NewLine + Localization.Instance["try_again"]);
                    return;
                }
                if (MyClass.vbStartsWith(s, "new,true"))
                {
                    MyClass.ShowToast(Localization.Instance["new_majma"]
                        + Environment.NewLine + Localization.Instance["created_ok"]);
                    // ShowMajmaList clears the list itself and manages the spinner and view
                    // visibility from here on.
                    clv1.ItemsSource = null;
                    await ShowMajmaList();
                    return;
                }
                    MyClass.ShowToast(Localization.Instance["add_new_mjm_err"]
                    +Environment.NewLine + Localization.Instance["try_again"]);
 
            }
            catch { }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }




        /// <summary>
        /// Deletes the record on the pressed row. Records with vaziat 1 (running) or 3 (deleted)
        /// are refused with an alert, and the rest need two confirmations before delarchmajma is
        /// posted with the record id.
        /// </summary>
        async void ButtonDEL_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            try
            {
                // A missing or non-numeric CommandParameter throws here and is ignored by the
                // empty catch, so the click does nothing.
                int ir = int.Parse((sender as Button).CommandParameter.ToString());
                if (ir < 1)
                {
                    return;
                }
                ir = ir - 1;
                if (majmas[ir].vaziat == 1)
                {
                    await DisplayAlert(Localization.Instance["del_majma"],
                        Localization.Instance["cant_runing_majma"],
                        Localization.Instance["ok"]
                        );
                    return;
                }
                if (majmas[ir].vaziat == 3)
                {
                    await DisplayAlert(Localization.Instance["del_majma"],
                        Localization.Instance["deleted_mjm_bef"],
                        Localization.Instance["ok"]
                        );
                    return;
                }

                // The first prompt is a general warning and the second names the record; answering
                // no to either stops before any request is sent.
                if (!await DisplayAlert(Localization.Instance["attention"],
                    Localization.Instance["q_deleting_majma"],
                    Localization.Instance["yes"],
                    Localization.Instance["no"]
                    ))
                {
                    return;
                }
                if (!await DisplayAlert(Localization.Instance["del_majma"],
                    Localization.Instance["q_delete_mjm"]
                    +Environment.NewLine + majmas[ir].name,
                    Localization.Instance["yes"],
                    Localization.Instance["no"]
                    ))
                {
                    return;
                }

                ai1.IsVisible = true;
                part_view.IsVisible = false;
                string s = await MyClass.SendRequestPostAsync(new Models.Req
                {
                    req = "delarchmajma",
                    v0 = majmas[ir].id.ToString(),
                });
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                if (MyClass.vbStartsWith(s, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["server_con_err"]
                        + Environment.NewLine + Localization.Instance["try_again"]);
                    return;
                }
                else if (MyClass.vbStartsWith(s, "true,del"))
                {
                    MyClass.ShowToast(Localization.Instance["del_majma"]
                        + Environment.NewLine + Localization.Instance["complete"]);
                    clv1.ItemsSource = null;
                    await ShowMajmaList();
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["del_mjm_err"]
                        + Environment.NewLine + Localization.Instance["try_again"]);
                    return;
                }
            }
            catch { }
            ai1.IsVisible = false;
            part_view.IsVisible = true;
        }


        /// <summary>
        /// Passes the chosen record to AdminEditMajma through App.selectedmajma4admin, which must
        /// be set before the page is pushed. Any failure, including an index past the end of
        /// majmas, is ignored.
        /// </summary>
        async void ButtonEdit_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            try
            {
                int ir = int.Parse((sender as Button).CommandParameter.ToString());
                if (ir < 1)
                {
                    return;
                }
                ir = ir - 1;
                App.selectedmajma4admin = majmas[ir];
                await Navigation.PushModalAsync(new AdminEditMajma(), App.animationTF);

            }
            catch { }

        }

        /// <summary>
        /// Same handoff as the edit button, but the record is passed to AdminReqListMajma.
        /// </summary>
        async void ButtonReqList_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            try
            {
                int ir = int.Parse((sender as Button).CommandParameter.ToString());
                if (ir < 1)
                {
                    return;
                }
                ir = ir - 1;
                App.selectedmajma4admin = majmas[ir];
                await Navigation.PushModalAsync(new AdminReqListMajma(), App.animationTF);

            }
            catch { }

        }



    }//cls
}
