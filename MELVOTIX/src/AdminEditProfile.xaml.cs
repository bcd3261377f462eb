/*
 * Lets a signed-in user whose roleid is "2" view and edit one user chosen elsewhere and held in
 * App.selecteduser4admingps. The constructor sizes controls with MyClass.DSFont and MyClass.DSW.
 * OnAppearing checks login and role, then fills the fields once. Save posts the edited name and
 * comment and closes the page on success. The other buttons open modal pages for the chosen user's
 * images, pigeons and map location, and these pages share data through static App fields.
 */
using MELVOTIX.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AdminEditProfile : ContentPage
  {
    /// <summary>
    /// Stays true until the fields are filled, so the admin's edits are not overwritten when this
    /// page appears again after a modal page pushed over it is closed.
    /// </summary>
    private bool isfirsttime = true;
    FileResult _fileResult = null;

    public AdminEditProfile()
    {
      InitializeComponent();

      lblretrymsg.FontSize = MyClass.DSFont(3.13);
      btnretry.FontSize = MyClass.DSFont(2.5);
      btnretry.CornerRadius = MyClass.DSW(2);

      lblTitle.FontSize = MyClass.DSFont(2.8);
      int mrgn = MyClass.DSW(1);
      // The negative bottom margin pulls the element below the title up by mrgn.
      lblTitle.Margin = new Thickness() { Left = mrgn, Right = mrgn, Bottom = -mrgn };
      lblTitle.WidthRequest = MyClass.DSW(100);

      slFrame.Margin = new Thickness() { Top = MyClass.DSW(1), Bottom = MyClass.DSW(1), Left = MyClass.DSW(1), Right = MyClass.DSW(1) };

      buttonSave.CornerRadius = MyClass.DSW(2);
      buttonSave.FontSize = MyClass.DSFont(2.5);

      buttonUserImages.CornerRadius = MyClass.DSW(2);
      buttonUserImages.FontSize = MyClass.DSFont(2.5);
      buttonUserImages.WidthRequest = MyClass.DSW(48.5);

      buttonUserPigeons.CornerRadius = MyClass.DSW(2);
      buttonUserPigeons.FontSize = MyClass.DSFont(2.5);
      buttonUserPigeons.WidthRequest = MyClass.DSW(48.5);

      lblMobile.FontSize = MyClass.DSFont(2.5);
      lblMobile.WidthRequest = MyClass.DSW(30);

      txtMobile.FontSize = MyClass.DSFont(2.5);
      txtMobile.WidthRequest = MyClass.DSW(70);

      lblClub.FontSize = MyClass.DSFont(2.5);
      lblClub.WidthRequest = MyClass.DSW(30);

      txtClub.FontSize = MyClass.DSFont(2.5);
      txtClub.WidthRequest = MyClass.DSW(70);

      lblName.FontSize = MyClass.DSFont(2.5);
      lblName.WidthRequest = MyClass.DSW(30);

      txtName.FontSize = MyClass.DSFont(2.5);
      txtName.WidthRequest = MyClass.DSW(70);

      lblText.FontSize = MyClass.DSFont(2.5);
      lblText.WidthRequest = MyClass.DSW(30);

      txtText.FontSize = MyClass.DSFont(2.5);
      txtText.WidthRequest = MyClass.DSW(70);
      txtText.HeightRequest = MyClass.DSW(50);

      lblGPS.FontSize = MyClass.DSFont(2.5);
      lblGPS.WidthRequest = MyClass.DSW(30);

      txtGPS.FontSize = MyClass.DSFont(2.5);
      txtGPS.WidthRequest = MyClass.DSW(70);

      lblViewMap.FontSize = MyClass.DSFont(3.13);

    }

    protected override async void OnAppearing()
    {
      // Returns before the fields are filled and before isfirsttime is cleared, so the fields are
      // filled on a later appearance after login.
      if(!App.LogedIn)
      {
        await Navigation.PushModalAsync(new Login(), App.animationTF);
        return;
      }

      // Any roleid other than "2" closes this page.
      if(App.UserData.roleid != "2")
      {
        await Navigation.PopModalAsync(App.animationTF);
        return;
      }

      base.OnAppearing();

      if(!isfirsttime)
      {
        return;
      }
      isfirsttime = false;
      lblTitle.Text = Localization.Instance["manage_user"] + " " + App.selecteduser4admingps.tell;
      txtMobile.Text = App.selecteduser4admingps.tell;
      // The club comes from the signed-in user's own data, not from the selected user.
      txtClub.Text = App.UserData.clubname;
      // Shown as "lat,lng", for example "35.1,51.4".
      txtGPS.Text = App.selecteduser4admingps.userlat + "," + App.selecteduser4admingps.userlng;
      txtText.Text = App.selecteduser4admingps.f_usercomment;
      txtName.Text = App.selecteduser4admingps.name;
    }

    private void btnretry_Clicked(object sender, EventArgs e)
    {
      // Resetting the flag makes OnAppearing repeat the checks and refill every field, which
      // discards unsaved edits.
      isfirsttime = true;
      OnAppearing();
    }

    private async void buttonSave_Clicked(object sender, EventArgs e)
    {
      if(!MyClass.INTERNET())
      {
        MyClass.ShowToast(Localization.Instance["no_internet"]);
        return;
      }

      if(MyClass.vbLength(txtName.Text) < 3)
      {
        MyClass.ShowToast(Localization.Instance["nam_3_err"]);
        return;
      }
      ai1.IsVisible = true;
      part_view.IsVisible = false;
      // Only the name and comment are sent. The user is identified by the selected user's tell, so
      // text typed into txtMobile is never sent.
      var result1 = await MyClass.SendRequestPostAsync(new Models.Req()
      {
        req = "adminuserupdate",
        v0 = txtName.Text,
        v1 = txtText.Text,
        v2 = App.selecteduser4admingps.tell,
      });
      // Success means only a reply starting with "true,update". Any other reply restores the form
      // and shows an alert, so the admin can try again.
      if(MyClass.vbStartsWith(result1,"true,update"))
      {
        ai1.IsVisible = false;
        part_view.IsVisible = true;
        MyClass.ShowToast(Localization.Instance["complete"]);
        await Navigation.PopModalAsync(App.animationTF);
      }
      else
      {
        ai1.IsVisible = false;
        part_view.IsVisible = true;
        await DisplayAlert(Localization.Instance["error"], Localization.Instance["update_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
      }
    }

    private async void buttonUserImages_Clicked(object sender, EventArgs e)
    {
      await Navigation.PushModalAsync(new AdminImageUser(), App.animationTF);
    }

    private async void buttonUserPigeons_Clicked(object sender, EventArgs e)
    {
      await Navigation.PushModalAsync(new AdminPigeonUser(), App.animationTF);
    }

    private async void ViewMapTap_Tapped(object sender, EventArgs e)
    {
      // Each coordinate string must be longer than 3 characters. The values are copied into the
      // App.ViewMap fields, which pass them to ViewMap.
      if(App.selecteduser4admingps.userlat.Length > 3 && App.selecteduser4admingps.userlng.Length >3)
      {
        App.ViewMapLat = App.selecteduser4admingps.userlat;
        App.ViewMapLng = App.selecteduser4admingps.userlng;
        App.ViewMapTell = App.selecteduser4admingps.tell;
        App.ViewMapName = App.selecteduser4admingps.name;
        await Navigation.PushModalAsync(new ViewMap(), App.animationTF);
      }
      else
      {
        await DisplayAlert(Localization.Instance["no_gps"], Localization.Instance["bad_usr_gps"], Localization.Instance["ok"]);
      } 
    }
  }
}
