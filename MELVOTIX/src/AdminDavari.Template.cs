using FFImageLoading.Forms;
using System;
using Xamarin.Forms;

namespace MELVOTIX
{
  public partial class AdminDavari : ContentPage
  {
    /// <summary>
    /// Builds the clv1 row template in code. Every path bound here must be a DavarType property set
    /// in ShowRaceDavarList or sent by the server. Renaming one side without the other leaves that
    /// value unbound.
    /// </summary>
    void BuildDavariTemplate()
    {
      // The "Loc" resource is looked up on the page first, then on the application. The button
      // captions bind to it.
      object loc;
      if (!Resources.TryGetValue("Loc", out loc))
        Application.Current.Resources.TryGetValue("Loc", out loc);

      // The lambda runs once for each row the view creates, so every row gets its own controls and
      // tap recognizers.
      clv1.ItemTemplate = new DataTemplate(() =>
      {
        var ui = new StackLayout { Orientation = StackOrientation.Vertical };

        var ui2 = new StackLayout { Orientation = StackOrientation.Horizontal };
        ui2.SetBinding(VisualElement.HeightRequestProperty, "height1");

        var main = new StackLayout { Orientation = StackOrientation.Vertical };
        main.SetBinding(VisualElement.WidthRequestProperty, "widthax");
        main.SetBinding(VisualElement.HeightRequestProperty, "height1");
        main.BackgroundColor = Color.Transparent;


        //***************************************** img
        Frame F_davar = new Frame
        {
          Padding = new Thickness(1),
        };
        // Corner radius and margin are per-row bindings, copied from the page's frameedge and
        // framemargin.
        F_davar.SetBinding(Frame.CornerRadiusProperty, "frameedge");
        F_davar.SetBinding(View.MarginProperty, "framemargin");
        Grid grd = new Grid();
        CachedImage cImg = new CachedImage
        {
          BackgroundColor = Color.White,
          DownsampleToViewSize = true,
          CacheDuration = TimeSpan.FromDays(7),
          HeightRequest = 500,
          Aspect = Aspect.Fill,
        };
        cImg.SetBinding(CachedImage.SourceProperty, "img");
        // The loading and error placeholders use the same xprofile.png as rows without a .jpg
        // image.
        cImg.LoadingPlaceholder = ImageSource.FromFile("xprofile.png");
        cImg.ErrorPlaceholder = ImageSource.FromFile("xprofile.png");
        F_davar.Content = cImg;
        grd.Children.Add(F_davar);
        main.Children.Add(grd);
        ui2.Children.Add(main);

        //***************************************** txt's

        StackLayout I_davar = new StackLayout
        {
          Orientation = StackOrientation.Vertical,
        };
        I_davar.SetBinding(StackLayout.WidthRequestProperty, "width2");

        StackLayout davartexts = new StackLayout
        {
          Orientation = StackOrientation.Horizontal,
        };

        Label lblDavart = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
        lblDavart.SetBinding(Label.TextProperty, "f_davarname");
        lblDavart.MaxLines = 1;
        lblDavart.FontAttributes = FontAttributes.Bold;
        lblDavart.SetBinding(Label.FontSizeProperty, "fontsize");
        lblDavart.FontFamily = "yekan";
        lblDavart.TextColor = Color.DarkBlue;

        Label lblsodur = new Label
        { VerticalOptions = LayoutOptions.Start };
        lblsodur.SetBinding(Label.TextProperty, "f_davartell");
        lblsodur.MaxLines = 1;
        lblsodur.SetBinding(Label.FontSizeProperty, "fontsize");
        lblsodur.FontAttributes = FontAttributes.Bold;
        lblsodur.FontFamily = "yekan";
        lblsodur.TextColor = Color.Black;

        davartexts.Children.Add(lblDavart);
        davartexts.Children.Add(lblsodur);

        I_davar.Children.Add(davartexts);

        StackLayout btndavar = new StackLayout
        {
          Orientation = StackOrientation.Horizontal,
          Spacing = 2,
        };


        Label lblbStart = new Label
        {
          VerticalOptions = LayoutOptions.Start,
          Padding = new Thickness(2, 0, 2, 0),
          MaxLines = 1,
          FontFamily = "yekan",
          TextColor = Color.White
        };
        // Captions come from the localization resource, not the row. Only size, margin and colour
        // are per row.
        lblbStart.SetBinding(Label.TextProperty, new Binding("[btn_start]", source: loc));
        lblbStart.SetBinding(Label.FontSizeProperty, "fontsize");
        lblbStart.SetBinding(View.MarginProperty, "margin1");
        lblbStart.SetBinding(Label.BackgroundColorProperty, "colorstart");
        var tapGestureRecognizerStart = new TapGestureRecognizer();
        // The parameter is the row id, which ShowRaceDavarList sets to position + 1. The handlers
        // subtract 1 to index davars. Each handler reads GestureRecognizers[0], so this recognizer
        // must stay the label's first one.
        tapGestureRecognizerStart.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
        tapGestureRecognizerStart.Tapped += lblbStart_Tapped;
        lblbStart.GestureRecognizers.Add(tapGestureRecognizerStart);
        // The five duty labels are, in order: start, end, serial, hamrah and nazer. Each toggles
        // the flag of the same name.
        btndavar.Children.Add(lblbStart);

        Label lblbEnd = new Label
        {
          VerticalOptions = LayoutOptions.Start,
          Padding = new Thickness(2, 0, 2, 0),
          MaxLines = 1,
          FontFamily = "yekan",
          TextColor = Color.White
        };
        lblbEnd.SetBinding(Label.TextProperty, new Binding("[btn_end]", source: loc));
        lblbEnd.SetBinding(Label.FontSizeProperty, "fontsize");
        lblbEnd.SetBinding(View.MarginProperty, "margin1");
        lblbEnd.SetBinding(Label.BackgroundColorProperty, "colorend");
        var tapGestureRecognizerEnd = new TapGestureRecognizer();
        tapGestureRecognizerEnd.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
        tapGestureRecognizerEnd.Tapped += lblbEnd_Tapped;
        lblbEnd.GestureRecognizers.Add(tapGestureRecognizerEnd);
        btndavar.Children.Add(lblbEnd);

        Label lblbSerial = new Label
        {
          VerticalOptions = LayoutOptions.Start,
          Padding = new Thickness(2, 0, 2, 0),
          MaxLines = 1,
          FontFamily = "yekan",
          TextColor = Color.White
        };
        lblbSerial.SetBinding(Label.TextProperty, new Binding("[btn_serial]", source: loc));
        lblbSerial.SetBinding(Label.FontSizeProperty, "fontsize");
        lblbSerial.SetBinding(View.MarginProperty, "margin1");
        lblbSerial.SetBinding(Label.BackgroundColorProperty, "colorserial");
        var tapGestureRecognizerSerial = new TapGestureRecognizer();
        tapGestureRecognizerSerial.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
        tapGestureRecognizerSerial.Tapped += lblbSerial_Tapped;
        lblbSerial.GestureRecognizers.Add(tapGestureRecognizerSerial);
        btndavar.Children.Add(lblbSerial);

        Label lblbHamrah = new Label
        {
          VerticalOptions = LayoutOptions.Start,
          Padding = new Thickness(2, 0, 2, 0),
          MaxLines = 1,
          FontFamily = "yekan",
          TextColor = Color.White
        };
        lblbHamrah.SetBinding(Label.TextProperty, new Binding("[btn_ham]", source: loc));
        lblbHamrah.SetBinding(Label.FontSizeProperty, "fontsize");
        lblbHamrah.SetBinding(View.MarginProperty, "margin1");
        lblbHamrah.SetBinding(Label.BackgroundColorProperty, "colorhamrah");
        var tapGestureRecognizerHamrah = new TapGestureRecognizer();
        tapGestureRecognizerHamrah.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
        tapGestureRecognizerHamrah.Tapped += lblbHamrah_Tapped;
        lblbHamrah.GestureRecognizers.Add(tapGestureRecognizerHamrah);
        btndavar.Children.Add(lblbHamrah);

        Label lblbNazer = new Label
        {
          VerticalOptions = LayoutOptions.Start,
          Padding = new Thickness(2, 0, 2, 0),
          MaxLines = 1,
          FontFamily = "yekan",
          TextColor = Color.White
        };
        lblbNazer.SetBinding(Label.TextProperty, new Binding("[btn_naz]", source: loc));
        lblbNazer.SetBinding(Label.FontSizeProperty, "fontsize");
        lblbNazer.SetBinding(View.MarginProperty, "margin1");
        lblbNazer.SetBinding(Label.BackgroundColorProperty, "colornazer");
        var tapGestureRecognizerNazer = new TapGestureRecognizer();
        tapGestureRecognizerNazer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
        tapGestureRecognizerNazer.Tapped += lblbNazer_Tapped;
        lblbNazer.GestureRecognizers.Add(tapGestureRecognizerNazer);
        btndavar.Children.Add(lblbNazer);

        // A one-space label separates the duty labels from the delete label.
        Label lblsodurinotxt = new Label
        {
          Text = " ",
        };
        lblsodurinotxt.SetBinding(Label.FontSizeProperty, "fontsize");
        btndavar.Children.Add(lblsodurinotxt);

        // The delete label's colour is fixed, not bound like the duty colours.
        Label lblbDel = new Label
        {
          VerticalOptions = LayoutOptions.Start,
          Padding = new Thickness(2, 0, 2, 0),
          MaxLines = 1,
          FontFamily = "yekan",
          TextColor = Color.White,
          BackgroundColor = Color.DarkRed
        };
        lblbDel.SetBinding(Label.TextProperty, new Binding("[btn_del_ref]", source: loc));
        lblbDel.SetBinding(Label.FontSizeProperty, "fontsize");
        lblbDel.SetBinding(View.MarginProperty, "margin1");
        var tapGestureRecognizerDel = new TapGestureRecognizer();
        tapGestureRecognizerDel.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
        tapGestureRecognizerDel.Tapped += lblbDel_Tapped;
        lblbDel.GestureRecognizers.Add(tapGestureRecognizerDel);
        btndavar.Children.Add(lblbDel);

        I_davar.Children.Add(btndavar);
        ui2.Children.Add(I_davar);
        ui.Children.Add(ui2);

        // A 1-unit grey line separates consecutive rows.
        BoxView lblline = new BoxView
        {
          Margin = new Thickness(0, 5, 0, 5),
          HeightRequest = 1,
          BackgroundColor = Color.LightGray,
        };
        ui.Children.Add(lblline);

        return ui;
      });
    }
  }
}
