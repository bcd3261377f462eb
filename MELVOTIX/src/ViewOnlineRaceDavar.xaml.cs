/*
 * Lists the people assigned to the race held in App.selectedrace4online and their flags, showing a
 * cached copy first and then a fresh copy from the server. On first appearance the page binds the
 * list saved in App.Database under a key built from the request name, race id and
 * App.SelectedYear, then asks the server for the same key. Both load paths fill each DavarType
 * with sizes, colours and an image before binding it to clv1. A fresh response is saved back under
 * that key, and the retry button and pull-to-refresh rerun the server load.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using MELVOTIX.Models;

using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRaceDavar : ContentPage
    {
        /// <summary>
        /// Cached database row loaded by ShowCachedRaceDavarList; it stays null when nothing is
        /// stored under the key, so every use checks for null first.
        /// </summary>
        TimedTextData MyData = new TimedTextData();
        /// <summary>
        /// Set once a server load has bound and saved a non-empty list, after which later reloads
        /// run without the activity indicator.
        /// </summary>
        bool MyDataBOOL = false;
        /// <summary>
        /// Keeps OnAppearing's load sequence to the first appearance, so coming back to this page
        /// does not reload it.
        /// </summary>
        Boolean isfirsttime = true;
        /// <summary>
        /// Row layout values are computed once here through MyClass helpers and copied onto every
        /// list item, so items from either load path look the same.
        /// </summary>
        int fontsize = MELVOTIX.Models.MyClass.DSFont(2.19);
        int height1 = MELVOTIX.Models.MyClass.DSW(12);
        int widthax = MELVOTIX.Models.MyClass.DSW(13);
        int width1 = MELVOTIX.Models.MyClass.DSW(12);
        int width2 = MELVOTIX.Models.MyClass.DSW(87);
        /// <summary>
        /// Negative top margin, so a row element is pulled upward by the same DSW-scaled amount.
        /// </summary>
        Thickness margin1 = new Thickness { Top = (-MELVOTIX.Models.MyClass.DSW(2)) };
        Thickness padding1 = new Thickness { Top = MELVOTIX.Models.MyClass.DSW(0.5), Left = MELVOTIX.Models.MyClass.DSW(1), Bottom = MELVOTIX.Models.MyClass.DSW(0.5), Right = MELVOTIX.Models.MyClass.DSW(1) };
        int frameedge = MELVOTIX.Models.MyClass.DSW(6);
        /// <summary>
        /// Fixed one-unit margin on every side of each item frame, not scaled like the other sizes.
        /// </summary>
        Thickness framemargin = new Thickness { Left = 1, Right = 1, Top = 1, Bottom = 1 };
        List<DavarType> davars;
        List<DavarType> davars2;
        public ViewOnlineRaceDavar()
        {
            InitializeComponent();


            // Sizes the retry label and button and the title through MyClass.DSFont and DSW rather
            // than fixed values.
            lblretrymsg.FontSize = MELVOTIX.Models.MyClass.DSFont(3.13);
            btnretry.FontSize = MELVOTIX.Models.MyClass.DSFont(2.5);
            btnretry.CornerRadius = MELVOTIX.Models.MyClass.DSW(2);
            lblTitle.FontSize = MELVOTIX.Models.MyClass.DSFont(2.8);
            int sh = MELVOTIX.Models.MyClass.DSW(1);
            lblTitle.Margin = new Thickness() { Left = sh, Right = sh, Bottom = -sh };
            lblTitle.WidthRequest = MELVOTIX.Models.MyClass.DSW(100);
            
            // Title is the localized "race_davars" text, a space, then the selected race's
            // onvanmosabeghe, so App.selectedrace4online must be set before this page is built.
            lblTitle.Text = Localization.Instance["race_davars"] + " " + App.selectedrace4online.onvanmosabeghe;
            
            
            slSpace.HeightRequest=MELVOTIX.Models.MyClass.DSW(10);
        }
        async void btnretry_Clicked(System.Object sender, System.EventArgs e)
        {
            // Brings the list view back and hides the retry panel before loading, so the result of
            // the new attempt is what shows.
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            await ShowRaceDavarList();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!isfirsttime)
            {
                return;
            }
            isfirsttime = false;
            
                
            part_view.IsVisible = true;
            part_retry.IsVisible = false;
            ai1.IsVisible = false;

            // A return of 1 means a non-empty cached list is already on screen; the two-second
            // pause keeps it visible before the server load runs. With no cache the server is
            // asked straight away.
            if (await ShowCachedRaceDavarList() == 1)
            {
                await Task.Delay(2000);
            }

            await ShowRaceDavarList();
        }
        /// <summary>
        /// Loads the list from the server. When the reply matches the cached text, the list bound
        /// from the cache is kept; otherwise the reply is decorated, bound and cached. Always
        /// returns 0, and any exception skips the remaining steps.
        /// </summary>
        async Task<int> ShowRaceDavarList()
        {
            // The indicator shows only on a cold load; cached content or an earlier server load
            // hides it again in the checks below.
            ai1.IsVisible = true;
            if ( MyData != null && MyClass.vbLength(MyData.Content) > 0)
            {
                ai1.IsVisible = false;
            }
            if (MyDataBOOL)
            {
                ai1.IsVisible = false;
            }
            try
            {
                Req req = new Req();
                req.req = "adminracedavars";
                req.v0 = App.selectedrace4online.id.ToString();
                // Same key as ShowCachedRaceDavarList builds, for example "adminracedavars" plus
                // id "42" plus the selected year's text, so the save below replaces what the cache
                // path reads.
                string ssReqKey = req.req + req.v0 + App.SelectedYear;

                string rett = await MyClass.SendRequestPostAsync(req);
                // Replies starting with App.ErrorOfSendRequest, or of ten characters or fewer,
                // leave the list as it is; an empty "[]" reply (two characters) therefore does not
                // clear the shown items.
                if (!MyClass.vbStartsWith(rett, App.ErrorOfSendRequest))
                {
                    if (MyClass.vbLength(rett) > 10)
                    {
                        davars = JsonSerializer.Deserialize<List<DavarType>>(rett);
                        Boolean isfinish = false;
                        // Text identical to the cached row means the cache path has already bound
                        // this exact list, so the decoration and rebinding are skipped.
                        if (MyData != null && MyData.Content == rett)
                        {
                            isfinish = true;
                        }
                        if (isfinish == false)
                        {
                            for (int i=0; i < davars.Count; i++)
                            {
                                // One-based position in the reply, so the third item gets id 3.
                                davars[i].id = i + 1;




                                davars[i].fontsize = fontsize;
                                davars[i].height1 = height1;
                                davars[i].width1 = width1;
                                davars[i].width2 = width2;
                                davars[i].margin1 = margin1;
                                davars[i].padding1 = padding1;
                                // Only a flag equal to 1 gives "Blue"; 0, 2 or any other value
                                // gives "LightGray". The same rule applies to the four flags after
                                // it.
                                if (davars[i].f_startrace == 1)
                                {
                                    davars[i].colorstart = "Blue";
                                }
                                else
                                {
                                    davars[i].colorstart = "LightGray";
                                }
                                if (davars[i].f_endrace == 1)
                                {
                                    davars[i].colorend = "Blue";
                                }
                                else
                                {
                                    davars[i].colorend = "LightGray";
                                }
                                if (davars[i].f_davarserial == 1)
                                {
                                    davars[i].colorserial = "Blue";
                                }
                                else
                                {
                                    davars[i].colorserial = "LightGray";
                                }
                                if (davars[i].f_davarhamrah == 1)
                                {
                                    davars[i].colorhamrah = "Blue";
                                }
                                else
                                {
                                    davars[i].colorhamrah = "LightGray";
                                }
                                if (davars[i].f_davarnazer == 1)
                                {
                                    davars[i].colornazer = "Blue";
                                }
                                else
                                {
                                    davars[i].colornazer = "LightGray";
                                }
                                davars[i].frameedge = frameedge;
                                davars[i].framemargin = framemargin;
                                
                                davars[i].widthax = widthax;
                                
                                // The stored phone value is replaced by MyClass.MaskLast5's result
                                // before binding, so the raw value is not kept on the item.
                                davars[i].f_davartell = MyClass.MaskLast5(davars[i].f_davartell);

                                // Only image names containing ".jpg" in any letter case are kept;
                                // "a.JPG" stays, while "a.png" or an empty name becomes
                                // "xprofile.png".
                                if (String.IsNullOrEmpty(davars[i].img))
                                {
                                    davars[i].img="xprofile.png";
                                }
                                else if (davars[i].img.ToLower().Contains(".jpg")==false)
                                {
                                    davars[i].img="xprofile.png";
                                }
                            }
                            // ToList gives the view its own list instance, so later reassignments
                            // of davars do not change what is bound.
                            clv1.ItemsSource = davars.ToList();
                            if (davars.Count > 0)
                            {
                                // Only a non-empty list is written to the cache, so an empty reply
                                // never replaces a stored list.
                                await App.Database.SaveOrUpdateTextAsync (ssReqKey, rett);
                                MyDataBOOL = true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // Runs after success, rejection or a caught exception, so the indicator never stays
            // on.
            ai1.IsVisible = false;
            return 0;
        }
        /// <summary>
        /// Binds the list stored in App.Database for this race and year without calling the server.
        /// Returns 1 only when it bound at least one item, and 0 when nothing is stored, the text
        /// is empty, an error or too short, the list is empty, or an exception occurs.
        /// </summary>
        async Task<int> ShowCachedRaceDavarList()
        {
            try
            {
                Req req = new Req();
                req.req = "adminracedavars";
                req.v0 = App.selectedrace4online.id.ToString();
                string ssReqKey = req.req + req.v0 + App.SelectedYear;
                string ret = "";
                // Assigned even when null, and ShowRaceDavarList later compares the server reply
                // against this row's Content.
                MyData = await App.Database.GetTextByIdAsync(ssReqKey);
                if (MyData == null)
                {
                    return 0;
                }
                ret = MyData.Content;
                if (MyClass.vbLength(ret) == 0)
                {
                    return 0;
                }
                // The same error-prefix and length rules as the server path, followed by the same
                // per-item decoration.
                if (!MyClass.vbStartsWith(ret, App.ErrorOfSendRequest))
                {
                    if (MyClass.vbLength(ret) > 10)
                    {
                        davars = JsonSerializer.Deserialize<List<DavarType>>(ret);
                        for (int i=0; i < davars.Count; i++)
                        {
                            davars[i].id = i + 1;

                            davars[i].fontsize = fontsize;
                            davars[i].height1 = height1;
                            davars[i].width1 = width1;
                            davars[i].width2 = width2;
                            davars[i].margin1 = margin1;
                            davars[i].padding1 = padding1;
                            if (davars[i].f_startrace == 1)
                            {
                                davars[i].colorstart = "Blue";
                            }
                            else
                            {
                                davars[i].colorstart = "LightGray";
                            }
                            if (davars[i].f_endrace == 1)
                            {
                                davars[i].colorend = "Blue";
                            }
                            else
                            {
                                davars[i].colorend = "LightGray";
                            }
                            if (davars[i].f_davarserial == 1)
                            {
                                davars[i].colorserial = "Blue";
                            }
                            else
                            {
                                davars[i].colorserial = "LightGray";
                            }
                            if (davars[i].f_davarhamrah == 1)
                            {
                                davars[i].colorhamrah = "Blue";
                            }
                            else
                            {
                                davars[i].colorhamrah = "LightGray";
                            }
                            if (davars[i].f_davarnazer == 1)
                            {
                                davars[i].colornazer = "Blue";
                            }
                            else
                            {
                                davars[i].colornazer = "LightGray";
                            }
                            davars[i].frameedge = frameedge;
                            davars[i].framemargin = framemargin;

                            davars[i].widthax = widthax;

                            davars[i].f_davartell = MyClass.MaskLast5(davars[i].f_davartell);

                            if (String.IsNullOrEmpty(davars[i].img))
                            {
                                davars[i].img = "xprofile.png";
                            }
                            else if (davars[i].img.ToLower().Contains(".jpg") == false)
                            {
                                davars[i].img = "xprofile.png";
                            }
                        }
                        // An empty cached list is still bound, clearing the view, but returns 0,
                        // so OnAppearing does not wait before the server load.
                        clv1.ItemsSource = davars.ToList();
                        if (davars.Count > 0)
                        {
                            return 1;
                        }
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        async void part_view_Refreshing(System.Object sender, System.EventArgs e)
        {
            await ShowRaceDavarList();
            // Set only after the awaited load finishes, so the pull-to-refresh indicator stays up
            // for the whole request.
            part_view.IsRefreshing = false;
        }
    }
}
