/*
 * Lets a logged-in user look up another user by an 11-digit mobile number starting with 09 and, if
 * that user has no club, add them with a second request. buttonCheck_Clicked validates the input
 * and queries the server. Only when the found user has no club does it store the number in
 * usermobile and enable buttonAdd. buttonAdd_Clicked sends that stored number and pops the modal
 * page on success. OnAppearing sends users who are not logged in to the login page.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Collections.Generic;
using Xamarin.Forms;
using MELVOTIX.Models;
namespace MELVOTIX;
public partial class NewClubUser : ContentPage
{

    /// <summary>
    /// Holds the deserialized reply from the last check; only its first element is read.
    /// </summary>
    List<AdminMorabiClubType> morabii;
    /// <summary>
    /// Cleared on the first logged-in appearance; btnretry_Clicked sets it back to true before
    /// calling OnAppearing again.
    /// </summary>
    bool isfirsttime = true;

    /// <summary>
    /// Number confirmed by the last check of a user without a club, and empty otherwise;
    /// buttonAdd_Clicked rejects the empty value through its length-11 test.
    /// </summary>
    string usermobile = "";

    public NewClubUser()
    {
        InitializeComponent();
        #region syntax
        // All sizes, margins and radii below come from MyClass.DSFont and MyClass.DSW rather than
        // fixed values.
        lblretrymsg.FontSize = MyClass.DSFont(3.13);
        btnretry.FontSize = MyClass.DSFont(2.5);
        btnretry.CornerRadius = MyClass.DSW(2);

        lblTitle.FontSize = MyClass.DSFont(2.8);
        int nm = MyClass.DSW(1.0);
        // The negative bottom margin pulls the content below the title up by the same amount used
        // for the side margins.
        lblTitle.Margin = new Thickness() { Top = 0.0, Bottom = -nm, Left = nm, Right = nm };
        lblTitle.WidthRequest = MyClass.DSW(100.0);

        slFrame.Margin = new Thickness() { Top = MyClass.DSW(1.0), Bottom = MyClass.DSW(1.0), Left = MyClass.DSW(1.0), Right = MyClass.DSW(1.0) };
        buttonCheck.CornerRadius = MyClass.DSW(2.0);
        buttonCheck.FontSize = MyClass.DSFont(2.5);
        buttonCheck.Margin = new Thickness() { Top = MyClass.DSW(2.0), Bottom = MyClass.DSW(1.0) };
        buttonAdd.CornerRadius = MyClass.DSW(2.0);
        buttonAdd.FontSize = MyClass.DSFont(2.5);
        buttonAdd.Margin = new Thickness() { Top = MyClass.DSW(2.0), Bottom = MyClass.DSW(1.0) };
        lblName.FontSize = MyClass.DSFont(2.5);
        lblName.WidthRequest = MyClass.DSW(35);
        txtMobile.FontSize = MyClass.DSFont(2.5);
        txtMobile.WidthRequest = MyClass.DSW(50);
        lblInfo0.FontSize = MyClass.DSFont(2.5);
        lblInfo0.Padding = new Thickness() { Top = MyClass.DSW(2.0), Bottom = MyClass.DSW(1.0), Left = MyClass.DSW(2.0), Right = MyClass.DSW(2.0) };
        lblInfo1.FontSize = MyClass.DSFont(2.5);
        lblInfo1.Padding = new Thickness() { Top = MyClass.DSW(1.5), Bottom = MyClass.DSW(1.0), Left = MyClass.DSW(2.0), Right = MyClass.DSW(2.0) };



        // The DSW arguments 33 + 34 + 33 sum to 100, the argument used for lblTitle's width, which
        // centres the outer image frame.
        FrameProfileImage0.Margin = new Thickness() { Left = MyClass.DSW(33), Right = MyClass.DSW(33) };
        FrameProfileImage0.CornerRadius = MyClass.DSW(5.0);
        FrameProfileImage0.WidthRequest = MyClass.DSW(34);
        nm = MyClass.DSW(0.25);
        FrameProfileImage1.Margin = new Thickness() { Top = nm, Bottom = nm, Left = nm, Right = nm };
        FrameProfileImage1.CornerRadius = FrameProfileImage0.CornerRadius;
        FrameProfileImage1.WidthRequest = MyClass.DSW(33);
        ProfileImage.WidthRequest = MyClass.DSW(33);
        ProfileImage.HeightRequest = MyClass.DSW(33);
        #endregion
    }

	protected override async void OnAppearing()
	{
		// When not logged in, the login page is pushed modally and base.OnAppearing is not called
		// on this pass.
		if (App.LogedIn == false)
		{
			await Navigation.PushModalAsync(new Login(), App.animationTF);
		}
		else
		{
			#region syntax
			base.OnAppearing();

			ai1.IsVisible = false;
			part_view.IsVisible = true;
			if (!isfirsttime)
			{
				return;
			}
			isfirsttime = false;
			#endregion
		}
	}

	private async void btnretry_Clicked(object sender, EventArgs e)
    {
	    #region syntax
	    isfirsttime = true;
        // OnAppearing is called directly, so the login check runs again as well.
        OnAppearing();
	    #endregion
    }



	private async void buttonCheck_Clicked(System.Object sender, System.EventArgs e)
	{
		#region syntax
		// Everything from a previous check is reset first, including usermobile and buttonAdd, so
		// a failed or changed lookup can't leave an earlier number ready to add.
		ProfileImage.Source = "";
		lblInfo1.Text = "";
		usermobile = "";
		lblInfo1.TextColor = Color.Red;
		buttonAdd.IsEnabled = false;
		// The checks run in order and stop at the first failure. For example, '9123456789' has
		// length 10 and fails the length test before the prefix test, while '09123456789' passes
		// both.
		if (!MyClass.INTERNET())
		{
			lblInfo1.Text = Localization.Instance["no_internet"];
			return;
		}
		if (MyClass.vbLength(txtMobile.Text) == 0)
		{
			lblInfo1.Text = Localization.Instance["input_tell"];
			return;
		}
		if (MyClass.vbLength(txtMobile.Text) != 11)
		{
			lblInfo1.Text = Localization.Instance["tel_mst_11_err"];
			return;
		}
		if (!MyClass.vbStartsWith(txtMobile.Text, "09"))
		{
			lblInfo1.Text = Localization.Instance["tell_str_09_err"];
			return;
		}

		// The activity indicator replaces the form while the request is pending.
		ai1.IsVisible = true;
		part_view.IsVisible = false;

		try
		{
			string result = await MyClass.SendRequestPostAsync(new Req() { req = "modircheckuserclub", v0 = txtMobile.Text });

			ai1.IsVisible = false;
			part_view.IsVisible = true;
			// A reply starting with App.ErrorOfSendRequest marks a failed send, and one shorter
			// than 6 characters is treated as no user for this number. Anything else is parsed as
			// a JSON list.
			if (MyClass.vbStartsWith(result, App.ErrorOfSendRequest) == true)
			{
				lblInfo1.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];
			}
			else if (MyClass.vbLength(result) < 6)
			{
				lblInfo1.Text = Localization.Instance["usr_by_tel_not_ext"] + Environment.NewLine + Localization.Instance["usr_mst_reg_by_app"];
			}
			else
			{
				morabii = JsonSerializer.Deserialize<List<AdminMorabiClubType>>(result);
				if (morabii.Count() > 0)
				{
					string name = morabii[0].username;
					if (MyClass.vbLength(name) == 0)
					{
						name = Localization.Instance["nul_nam"];
					}
					string clname = morabii[0].clubname;
					if (MyClass.vbLength(clname) == 0)
					{
						clname = Localization.Instance["nul_nam"];
					}
					lblInfo1.Text = Localization.Instance["usr_wit_tel"] + " '" + txtMobile.Text + "'" + Environment.NewLine;
					lblInfo1.Text += Localization.Instance["fst_lst_nam"] + " '" + name + "'" + Environment.NewLine;
					// A clubid of 0 is the only case that enables adding. The number is stored
					// here so the add request uses the checked number even if txtMobile is edited
					// afterwards.
					if (morabii[0].clubid == 0)
					{
						lblInfo1.Text += Localization.Instance["reg_ed_no_clb"] + Environment.NewLine;
						lblInfo1.Text += Localization.Instance["can_add_ti_clb"] + Environment.NewLine;
						lblInfo1.Text += Localization.Instance["tap_reg_in_clb"];
						lblInfo1.TextColor = Color.Green;
						buttonAdd.IsEnabled = true;
						usermobile = txtMobile.Text;
					}
					else
					{
						ProfileImage.Source = morabii[0].logoimage;
						// The numeric clubid is compared as a string with App.UserData.clubid to
						// tell the current user's own club from another one.
						if (morabii[0].clubid.ToString() == App.UserData.clubid)
						{
							lblInfo1.Text += Localization.Instance["clb_usr"] + " '" + clname + "'" + Environment.NewLine;
							lblInfo1.Text += Localization.Instance["usr_ext_in_clb"] + Environment.NewLine;
							lblInfo1.Text += Localization.Instance["usr_clb_add_not_ned"] + Environment.NewLine;
							lblInfo1.TextColor = Color.DarkBlue;
						}
						else
						{
							lblInfo1.Text += Localization.Instance["clb_usr"] + " '" + clname + "'" + Environment.NewLine;
							lblInfo1.Text += Localization.Instance["ext_clb_for_add_clb_usr"];
							lblInfo1.TextColor = Color.DarkRed;
						}
					}
				}
				else
				{
					lblInfo1.Text = Localization.Instance["get_usr_inf_err"] + Environment.NewLine + Localization.Instance["try_again"];
				}
			}
		}
		catch
		{
			// Parsing errors and exceptions from the request both end here with a generic retry
			// message.
			lblInfo1.Text = Localization.Instance["try_again_err"];
		}

		// This is repeated after the try so the form is restored when the catch path ran too.
		ai1.IsVisible = false;
		part_view.IsVisible = true;
		#endregion
	}

	private async void buttonAdd_Clicked(System.Object sender, System.EventArgs e)
	{
		#region syntax
		lblInfo1.Text = "";
		lblInfo1.TextColor = Color.Red;
		// The button stays disabled after any failure below, so another check is needed before the
		// add can be retried.
		buttonAdd.IsEnabled = false;
		if (!MyClass.INTERNET())
		{
			lblInfo1.Text = Localization.Instance["no_internet"];
			return;
		}
		// usermobile is empty unless the last check found a user without a club, so this rejects
		// an add that has no such check behind it.
		if (MyClass.vbLength(usermobile) != 11)
		{
			lblInfo1.Text = Localization.Instance["tel_num_not_val"] + Environment.NewLine + Localization.Instance["try_again"];
			buttonAdd.IsEnabled = false;
			return;
		}
		ai1.IsVisible = true;
		part_view.IsVisible = false;

		try
		{
			string result = await MyClass.SendRequestPostAsync(new Req() { req = "modiraddusertoclub", v0 = usermobile });
			ai1.IsVisible = false;
			part_view.IsVisible = true;
			if (MyClass.vbStartsWith(result, App.ErrorOfSendRequest) == true)
			{
				lblInfo1.Text = Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"];
			}
			else if (MyClass.vbLength(result) < 6)
			{
				lblInfo1.Text = Localization.Instance["get_dat_err"] + Environment.NewLine + Localization.Instance["try_again"];
			}
			else if (MyClass.vbStartsWith(result, "true,add"))
			{
				// Success requires the reply to start with 'true,add', and the alert is awaited
				// before the modal page is popped.
				lblInfo1.Text = Localization.Instance["add_usr_to_clb_ok"];
				lblInfo1.TextColor = Color.Green;
				await DisplayAlert(Localization.Instance["add_usr_to_clb"],Localization.Instance["add_usr_to_clb_ok"], Localization.Instance["return"]);
				await Navigation.PopModalAsync(App.animationTF);
			}
			else
			{
				lblInfo1.Text = Localization.Instance["add_usr_to_clb_err"] + Environment.NewLine + Localization.Instance["try_again"];
			}
		}
		catch
		{
			lblInfo1.Text = Localization.Instance["try_again_err"];
		}

		ai1.IsVisible = false;
		part_view.IsVisible = true;
		#endregion
	}
}
