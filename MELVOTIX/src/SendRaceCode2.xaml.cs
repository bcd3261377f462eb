/*
 * Lets a logged-in user send a race code and a plate for the race held in App.selecteddavari. The
 * constructor sizes the labels, entries and buttons from MyClass.DSW and MyClass.DSFont values and
 * fills the race details from App.selecteddavari. OnAppearing either opens the Login modal, closes
 * this page when App.davarmapresult is set, or switches from the loading and retry panels to the
 * form the first time. The retry button sets isfirsttime back to true and calls OnAppearing again.
 * The send handler checks its inputs, posts the request and chooses a message from the prefix of
 * the response.
 */
using System;
using System.Collections.Generic;
using MELVOTIX.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SendRaceCode2 : ContentPage
	{
		List<DavarType> davars = new List<DavarType>();
		/// <summary>
		/// Lets OnAppearing switch from the loading and retry panels to the form only once;
		/// btnretry_Clicked sets it back to true so the switch runs again.
		/// </summary>
		bool isfirsttime = true;

		int fontsize = MyClass.DSFont(2.19);
		int height1 = MyClass.DSW(10);
		int width1 = MyClass.DSW(10);
		int width2 = MyClass.DSW(89);

		Thickness margin1 = new Thickness() { Top = -MyClass.DSW(2) };
		Thickness padding1 = new Thickness() { Top = MyClass.DSW(0.5), Left = MyClass.DSW(1), Bottom = MyClass.DSW(0.5), Right = MyClass.DSW(1) };

		public SendRaceCode2()
		{
			InitializeComponent();

			lblretrymsg.FontSize = MyClass.DSFont(3.13);

			btnretry.FontSize = MyClass.DSFont(2.5);
			btnretry.CornerRadius = MyClass.DSW(2);

			lblTitle.FontSize = MyClass.DSFont(2.8);
			int zh = MyClass.DSW(1);
			// The negative bottom margin draws the element below the title up by zh, the same
			// amount used for the left and right insets.
			lblTitle.Margin = new Thickness() { Bottom = -zh, Left = zh, Right = zh };
			lblTitle.WidthRequest = MyClass.DSW(100);

			lblClub.FontSize = MyClass.DSFont(2.5); lblClub2.FontSize = lblClub.FontSize; lblClub2.WidthRequest = MyClass.DSW(25);
			lblVaziat.FontSize = MyClass.DSFont(2.5);
			// This negative top margin is shared by the other value labels below, which draws each
			// row up toward the one above it.
			lblVaziat.Margin = new Thickness() { Top = -MyClass.DSW(2) };
			lblVaziat2.FontSize = lblClub.FontSize; lblVaziat2.Margin = lblVaziat.Margin; lblVaziat2.WidthRequest = MyClass.DSW(25);
			lblMosabeghe.FontSize = MyClass.DSFont(2.5); lblMosabeghe.Margin = lblVaziat.Margin;
			lblMosabeghe2.FontSize = lblMosabeghe.FontSize; lblMosabeghe2.Margin = lblVaziat.Margin; lblMosabeghe2.WidthRequest = MyClass.DSW(25);
			lblMabda.FontSize = lblMosabeghe.FontSize; lblMabda.Margin = lblVaziat.Margin;
			lblMabda2.Margin = lblVaziat.Margin; lblMabda2.FontSize = lblMosabeghe.FontSize; lblMabda2.WidthRequest = lblMosabeghe2.WidthRequest;
			lblMaghsad.FontSize = lblMosabeghe.FontSize; lblMaghsad.Margin = lblVaziat.Margin;
			lblMaghsad2.Margin = lblVaziat.Margin; lblMaghsad2.FontSize = lblMosabeghe.FontSize; lblMaghsad2.WidthRequest = lblMosabeghe2.WidthRequest;
			lblMasafat.FontSize = lblMosabeghe.FontSize; lblMasafat.Margin = lblVaziat.Margin;
			lblMasafat2.Margin = lblVaziat.Margin; lblMasafat2.FontSize = lblMosabeghe.FontSize; lblMasafat2.WidthRequest = lblMosabeghe2.WidthRequest;
			lblClub.Text = App.selecteddavari.clubname;
			lblMosabeghe.Text = App.selecteddavari.onvanmosabeghe;
			lblMabda.Text = App.selecteddavari.mabda;
			lblMaghsad.Text = App.selecteddavari.maghsad;
			// The distance is kilometr as text, a space, then the localized unit; a kilometr of 12
			// gives "12 " followed by that unit.
			lblMasafat.Text = App.selecteddavari.kilometr.ToString() + " " + Localization.Instance["km"];
			lblVaziat.Text = Localization.Instance["running"];

			buttonSend.CornerRadius = MyClass.DSW(2);
			buttonSend.FontSize = MyClass.DSFont(2.5);

			lblPelak.FontSize = MyClass.DSFont(2.5); lblPelak.WidthRequest = MyClass.DSW(30);
			txtPelak.FontSize = MyClass.DSFont(2.5); txtPelak.WidthRequest = MyClass.DSW(55);
			lblCode.FontSize = MyClass.DSFont(2.5); lblCode.WidthRequest = MyClass.DSW(30);
			txtCode.FontSize = MyClass.DSFont(2.5); txtCode.WidthRequest = MyClass.DSW(55);
			stL1.Margin = new Thickness() { Top = MyClass.DSW(7) };
			stL2.Margin = new Thickness() { Top = MyClass.DSW(7), Left = MyClass.DSW(7), Right = MyClass.DSW(7) };
		}

		private async void btnretry_Clicked(object sender, EventArgs e)
		{
			// With the flag reset, OnAppearing runs its first-time branch again, which hides ai1
			// and part_retry and shows part_view.
			isfirsttime = true;
			OnAppearing();
		}

		protected async override void OnAppearing()
		{
			// The login check comes first and davarmapresult second. Both branches return before
			// base.OnAppearing and the first-time setup, so isfirsttime stays true for the next
			// appearance.
			if (!App.LogedIn)
			{
				await Navigation.PushModalAsync(new Login(), App.animationTF);
				return;
			}
			else if (App.davarmapresult)
			{
				// The flag is cleared before the pop so a later OnAppearing does not close the
				// page again.
				App.davarmapresult = false;
				await Navigation.PopModalAsync(App.animationTF);
				return;
			}
			else
				base.OnAppearing();

			if (!isfirsttime)
				return;
			else
			{
				isfirsttime = false;
				ai1.IsVisible = false;
				part_retry.IsVisible = false;
				part_view.IsVisible = true;
			}
		}

		async void buttonSend_Clicked(System.Object sender, System.EventArgs e)
		{
			// Checks run in this order: connectivity, plate, code. The first failure shows a toast
			// and returns before any panel changes.
			if (!MyClass.INTERNET()) { MyClass.ShowToast(Localization.Instance["no_internet"]); return; }

			// Input whose vbLength is under 3 is rejected; "12" fails and "123" passes.
			if (MyClass.vbLength(txtPelak.Text) < 3)
			{
				MyClass.ShowToast(Localization.Instance["error"] + Environment.NewLine + Localization.Instance["inp_plk_err"]);
				return;
			}

			if (MyClass.vbLength(txtCode.Text) < 3)
			{
				MyClass.ShowToast(Localization.Instance["error"] + Environment.NewLine + Localization.Instance["inp_rc_cod_err"]);
				return;
			}

			// The form is hidden and ai1 is shown while the request runs. Every response branch
			// falls through to the lines at the end that restore them.
			ai1.IsVisible = true;
			part_view.IsVisible = false;

			// v0 carries the code, v1 the plate and v2 the race's f_id as a string.
			string response = await MyClass.SendRequestPostAsync(new Req { req = "sendracecode", v0 = txtCode.Text, v1 = txtPelak.Text, v2 = App.selecteddavari.f_id.ToString() });
			if (MyClass.vbStartsWith(response, "true,send,"))
			{
				await DisplayAlert(Localization.Instance["snd_rac_cod"], Localization.Instance["complete"], Localization.Instance["ok"]);
				// The fields are cleared only on success, so after an error the user can correct
				// the entries and send again.
				txtCode.Text = ""; txtPelak.Text = "";
			}
			else if (MyClass.vbStartsWith(response, "false,send,"))
			{
				// Replace swaps the prefix, and any later copy of it, for one space;
				// "false,send,Bad code" is shown as " Bad code".
				string er = response.Replace("false,send,", " ");
				await DisplayAlert(Localization.Instance["error"], er, Localization.Instance["ok"]);
			}
			else
			{
				// Any response that starts with neither prefix gets the generic send error
				// followed by the try-again text.
				await DisplayAlert(Localization.Instance["error"], Localization.Instance["snd_rac_cod_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
			}
			ai1.IsVisible = false;
			part_view.IsVisible = true;

		}
	}
}
