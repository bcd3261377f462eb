/*
 * Shows the entries for the race held in App.selectedrace4admin and lets the admin add one by
 * phone number, and the constructor reads that race, so it must be set before the page is built.
 * The retry and add handlers hide both panels, show ai1 while a request runs, then restore them.
 * Adding sends the typed number plus five flags, each taken from its toggle button's color, and
 * reloads the list when the server accepts. Tapping a list item stores it in
 * App.selecteddavar4admin and opens the details page, while the back button pops the page and
 * clears the selected race.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;
using System.Text.Json;

namespace MELVOTIX
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdminDavari : ContentPage
	{
		public AdminDavari ()
		{
			InitializeComponent ();

			lblTitle.Text = App.selectedrace4admin.race_name;
        }

        /// <summary>
        /// The list loader's result is ignored here, so the panels come back even when the load
        /// fails or returns nothing.
        /// </summary>
        private async void btnretry_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            else
            {
                ai1.IsVisible = true;
                part_view.IsVisible = false;
                // part_add always copies part_view's visibility, so the two panels show and hide
                // together.
                part_add.IsVisible = part_view.IsVisible;
                await ShowRaceDavarList();
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                part_add.IsVisible = part_view.IsVisible;
            }
        }

        DavarClass davar = new DavarClass();

        /// <summary>
        /// Leaves the page through BackProcessRevice only when the list loaded, that is when the
        /// loader returned 1. Any exception is swallowed.
        /// </summary>
        async void PartRefreshData()
        {
            try
            {
                if ((await ShowRaceDavarList()) == 1) { BackProcessRevice(); }
            }
            catch { }
        }
        
        /// <summary>
        /// If f_id is null, .Value throws and the catch skips navigation.
        /// </summary>
        private async void clv1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (clv1.SelectedItem == null) { return; }
                
                DavarClassGrp davargrupitem = (DavarClassGrp)(clv1.SelectedItem);
                App.selecteddavar4admin = new DavarClass { id = davargrupitem.f_id.Value, f_davartell = davargrupitem.f_davartell };
                ((CollectionView)sender).SelectedItem = null;
                await Navigation.PushAsync(new DavarDetails());
            }
            catch { }
        }

        /// <summary>
        /// Returns 1 after binding a new list to clv1 and 0 on any empty, error or exception
        /// result. The picker is disabled only when the race name equals the literal below and
        /// yaab_k is false.
        /// </summary>
        private async System.Threading.Tasks.Task<int> ShowRaceDavarList(string davartell=null)
        {
            try
            {
                if (App.selectedrace4admin.race_name == "نذر" && (!App.adminview_object.yaab_k))
                {
                    pikDavar.IsEnabled = false;
                }
                else
                {
                    pikDavar.IsEnabled = true;
                }
                Req req = new Req();
                // The request name depends on the admin view kind. For example, "cardsale" sends
                // "davarlist6", and any unlisted kind falls back to "davarlist".
                switch (App.adminview_object.kind)
                {
                    case "stock_ticket_shop":
                        req.req = "davarlist0c";
                        break;
                    case "stck_ticket_sh_pack":
                        req.req = "davarlist0";
                        break;
                    case "cardsale":
                        req.req = "davarlist6";
                        break;
                    default:
                        req.req = "davarlist";
                        break;
                }
                req.v2 = App.selectedrace4admin.id.ToString();
                req.v3 = "";
                req.v4 = "";
                req.v5 = "0";
                string result_str = await MyClass.SendRequestPostAsync(req);
                // On these replies ItemsSource is not touched, so whatever list was shown before
                // stays visible.
                if (result_str == "0" || 
                    result_str == "[]" || 
                    result_str.StartsWith("ERROR:") )
                {
                    return 0;
                }
                // A reply that is not a JSON array of DavarClassGrp throws here and the catch
                // returns 0.
                List<DavarClassGrp> davargrps = JsonSerializer.Deserialize<List<DavarClassGrp>>(result_str);
                clv1.ItemsSource = davargrps;
                return 1;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Returning true stops the platform's default back handling, because BackProcessRevice
        /// performs the pop itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackProcessRevice();
            return true;
        }

        /// <summary>
        /// The selected race is cleared only after the pop has been awaited.
        /// </summary>
        async void BackProcessRevice()
        {
            await Navigation.PopAsync();
            App.selectedrace4admin = null;
        }

        private async void btnAdd_Clicked(object sender, EventArgs e)
        {
            if (!MyClass.INTERNET())
            {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }

            // The checks run in order: connection, non-empty, length 10 or 11, then a "09" prefix.
            // For example, "0912345678" has 10 characters and passes, while "9123456789" fails the
            // prefix check.
            if (MyClass.vbLength(txtMobile.Text) == 0)
            {
                MyClass.ShowToast(Localization.Instance["input_tell"]);
                return;
            }
            if (MyClass.vbLength(txtMobile.Text) != 11 && MyClass.vbLength(txtMobile.Text) != 10)
            {
                MyClass.ShowToast(Localization.Instance["tell_11_dig"]);
                return;
            }
            if (!MyClass.vbStartsWith(txtMobile.Text, "09"))
            {
                MyClass.ShowToast(Localization.Instance["bad_tell"]);
                return;
            }

            ai1.IsVisible = true;
            part_view.IsVisible = false;
            part_add.IsVisible = part_view.IsVisible;

            try
            {
                Req req = new Req();
                req.req = "admindavaradd";
                req.v0 = App.selectedrace4admin.id.ToString();
                req.v1 = txtMobile.Text;
                req.v2 = "0";
                req.v3 = "0";
                req.v4 = "0";
                req.v5 = "0";
                req.v6 = "0";
                // Button color is the only place the toggle state is kept. Each flag is "1" only
                // when its button is exactly Blue and otherwise stays "0".
                if (buttonStart.BackgroundColor == Color.Blue) { req.v2 = "1"; }
                if (buttonEnd.BackgroundColor == Color.Blue) { req.v3 = "1"; }
                if (buttonSerial.BackgroundColor == Color.Blue) { req.v4 = "1"; }
                if (buttonHamrah.BackgroundColor == Color.Blue) { req.v5 = "1"; }
                if (buttonNazer.BackgroundColor == Color.Blue) { req.v6 = "1"; }
                string str = await MyClass.SendRequestPostAsync(req);
                // The reply prefixes are tested in this order, and any reply matching none of them
                // shows the generic add error.
                if (MyClass.vbStartsWith(str, App.ErrorOfSendRequest))
                {
                    MyClass.ShowToast(Localization.Instance["server_con_err"]);
                }
                else if (MyClass.vbStartsWith(str, "add,true"))
                {
                    // A successful add clears the input and reloads the list so the new entry
                    // appears.
                    txtMobile.Text = "";
                    MyClass.ShowToast(Localization.Instance["add_ref_ok"]);
                    await ShowRaceDavarList();
                }
                else if (MyClass.vbStartsWith(str, "add,exist"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["exist_ref_tel"], Localization.Instance["ok"]);
                }
                else if (MyClass.vbStartsWith(str, "add,notfound"))
                {
                    await DisplayAlert(Localization.Instance["error"], Localization.Instance["not_ext_ref_by_tel"], Localization.Instance["ok"]);
                }
                else
                {
                    MyClass.ShowToast(Localization.Instance["add_ref_err"]);
                }
            }
            catch { MyClass.ShowToast(Localization.Instance["add_ref_err"]); }

            // This runs after both the try and the catch, so the panels return whatever the
            // outcome.
            ai1.IsVisible = false;
            part_view.IsVisible = true;
            part_add.IsVisible = part_view.IsVisible;
        }

        async void buttonStart_Tap(object sender, EventArgs e)
        {
            // Gray becomes Blue and any other color becomes Gray, so a button that starts in
            // neither color turns Gray on its first tap and its flag stays "0".
            if (buttonStart.BackgroundColor == Color.Gray)
            {
                buttonStart.BackgroundColor = Color.Blue;
            }
            else
            {
                buttonStart.BackgroundColor = Color.Gray;
            }
        }
        async void buttonEnd_Tap(object sender, EventArgs e)
        {
            if (buttonEnd.BackgroundColor == Color.Gray)
            {
                buttonEnd.BackgroundColor = Color.Blue;
            }
            else
            {
                buttonEnd.BackgroundColor = Color.Gray;
            }
        }
        async void buttonSerial_Tap(object sender, EventArgs e)
        {
            if (buttonSerial.BackgroundColor == Color.Gray)
            {
                buttonSerial.BackgroundColor = Color.Blue;
            }
            else
            {
                buttonSerial.BackgroundColor = Color.Gray;
            }
        }
        async void buttonHamrah_Tap(object sender, EventArgs e)
        {
            if (buttonHamrah.BackgroundColor == Color.Gray)
            {
                buttonHamrah.BackgroundColor = Color.Blue;
            }
            else
            {
                buttonHamrah.BackgroundColor = Color.Gray;
            }
        }
        async void buttonNazer_Tap(object sender, EventArgs e)
        {
            if (buttonNazer.BackgroundColor == Color.Gray)
            {
                buttonNazer.BackgroundColor = Color.Blue;
            }
            else
            {
                buttonNazer.BackgroundColor = Color.Gray;
            }
        }

        /// <summary>
        /// Filled by util.loadContacts. A picker index is used directly as an index into this list,
        /// so the two must hold items in the same order.
        /// </summary>
        List<davars>davars2;
        private async void pikDavar_SelectedIndexChanged(object sender, EventArgs e)
        {
            try {
                // An index of -1, meaning nothing is picked, clears the number. An index out of
                // range or a null list throws and is caught, which also clears the number.
                if (pikDavar.SelectedIndex >= 0)
                {
                    txtMobile.Text = (davars2[pikDavar.SelectedIndex].f_davartell);
                }
                else
                {
                    txtMobile.Text = "";
                }
            }
            catch {
                txtMobile.Text = "";
            }
        }
        async void lblLoadDavarTap_Tapped(object sender, EventArgs e)
        {
            // The field is passed by ref so the call can assign a new list to davars2 while it
            // fills the picker.
            util.loadContacts(pikDavar,ref davars2);
        }
    }
}
