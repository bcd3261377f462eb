/*
 * Lets a logged-in user write a comment and post it to the server. The constructor scales fonts,
 * margins and sizes through MyClass helpers. OnAppearing sends users who are not logged in to a
 * modal Login page. The save handler checks the network and text length, hides the form behind an
 * activity indicator while posting, then handles three kinds of server reply.
 */
using MELVOTIX.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MELVOTIX {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Comment : ContentPage 
    {
        bool isfirsttime = true;
        

        FileResult _fileResult;

        public Comment() {
            


            InitializeComponent();
            
            lblretrymsg.FontSize = MyClass.DSFont(3.13);
            btnretry.FontSize = MyClass.DSFont(2.5);
            btnretry.CornerRadius = MyClass.DSW(2);

            lblTitle.FontSize = MyClass.DSFont(2.8);
            int w = MyClass.DSW(1);
            lblTitle.Margin = new Thickness(w, 0, w, -w);
            lblTitle.WidthRequest = MyClass.DSW(100);

            slFrame.Margin = new Thickness(MyClass.DSW(1), MyClass.DSW(1), MyClass.DSW(1), MyClass.DSW(1));    
            buttonSave.CornerRadius = MyClass.DSW(2);
            buttonSave.FontSize = txtText.FontSize = MyClass.DSFont(2.5);
            txtText.WidthRequest =   MyClass.DSW(98);
            // The editor is kept short of the DSH(100) height by twice the save button's requested
            // height, leaving room for the button.
            txtText.HeightRequest = MyClass.DSH(100) - buttonSave.HeightRequest * 2;

        }
        
       
        protected async override void OnAppearing() {
            if (!App.LogedIn) {
                // Returning here skips base.OnAppearing and the first-time flag, so both run on a
                // later appearance once logged in.
                await Navigation.PushModalAsync(new Login(), App.animationTF);
                return;
            }
                
            base.OnAppearing();
            if (!isfirsttime) { return; }
            isfirsttime = false;

        }
        void btnretry_Clicked(System.Object sender, System.EventArgs e) {
            // Resetting the flag lets the first-appearance path run again.
            isfirsttime = true;
            OnAppearing();
        }

        
        private async void buttonSave_Clicked(object sender, EventArgs e) {
            if (!MyClass.INTERNET()) {
                MyClass.ShowToast(Localization.Instance["no_internet"]);
                return;
            }
            // Text shorter than 10 by vbLength is rejected before any request is sent.
            if (MyClass.vbLength(txtText.Text) < 10) {
                MyClass.ShowToast(Localization.Instance["comment_mst_10_err"]);
                return;
            }

            // Each reply branch below restores these two visibilities before showing its alert.
            ai1.IsVisible = true;
            part_view.IsVisible = false;
            string s =await MyClass.SendRequestPostAsync(new Req { req = "comment", v0 = "msg", v1 = txtText.Text });
            // A reply beginning with App.ErrorOfSendRequest means the request itself failed;
            // "true,saved" means success and closes the page; any other reply counts as a send
            // error.
            if (MyClass.vbStartsWith(s, App.ErrorOfSendRequest))
            {
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["server_con_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }else if (MyClass.vbStartsWith(s,"true,saved"))
            {
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                await DisplayAlert(Localization.Instance["send"], Localization.Instance["sent_ok"], Localization.Instance["return"]);
                await Navigation.PopModalAsync(App.animationTF);
            }
            else
            {
                ai1.IsVisible = false;
                part_view.IsVisible = true;
                await DisplayAlert(Localization.Instance["error"], Localization.Instance["send_msg_err"] + Environment.NewLine + Localization.Instance["try_again"], Localization.Instance["ok"]);
            }

        }
    }
}
