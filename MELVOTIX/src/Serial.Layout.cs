using System;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class Serial : ContentPage
    {
        #region --> LAYOUT
        /// <summary>
        /// Created here and shown in grid row 0; its text comes from the Loc resource key
        /// "[serialing]".
        /// </summary>
        private Label lblTitle;
        private ActivityIndicator ai1;
        /// <summary>
        /// Starts hidden. It holds the error text and the retry button under the spinner in grid
        /// row 1.
        /// </summary>
        private StackLayout part_retry;
        private Label lblretrymsg;
        private Button btnretry;
        /// <summary>
        /// Placed in grid row 2, the only star-sized row, so it takes whatever height the auto rows
        /// leave. It starts hidden.
        /// </summary>
        private ScrollView part_view;
        private StackLayout slFrame;
        private StackLayout stL2;
        private Label lblPelak;
        private Entry txtPelak;
        private Label lblPreCode;
        private Entry txtPreCode;
        private Button buttonSend;
        private Label lblCount;
        private Button buttonClear;
        private Label lblInfo;
        private CollectionView clv1;
        /// <summary>
        /// Shares one grid cell with slFrame and is added after it, so when visible it covers the
        /// form at 75% opacity. Tapping it toggles PigeonPopup.
        /// </summary>
        private BoxView boxDOD2;
        /// <summary>
        /// Sits in grid row 3, which is auto-sized, so it takes no space while hidden.
        /// </summary>
        private StackLayout PigeonPopup;
        private Frame popFrame;
        private ImageButton btnPopClose;
        private StackLayout axFrame;
        private Frame frmUserPop;
        private FFImageLoading.Forms.CachedImage imgUserPop;
        private Frame frmPigeonPop;
        private FFImageLoading.Forms.CachedImage imgPigeonPop;
        /// <summary>
        /// Labels ending in 2 hold the localized captions. The matching names without the 2 hold
        /// the values and start as "*".
        /// </summary>
        private Label lblPopRotbe2;
        private Label lblPopRotbe;
        private Label lblPopPigeonName2;
        private Label lblPopPigeonName;
        private Label lblPopPigeonPelak2;
        /// <summary>
        /// These four labels are the parts of one plate, shown in a single row in alternating blue
        /// and dark blue.
        /// </summary>
        private Label lblPopPigeonPelakA;
        private Label lblPopPigeonPelakB;
        private Label lblPopPigeonPelakC;
        private Label lblPopPigeonPelakD;
        private Label lblPopPigeonGender2;
        private Label lblPopPigeonGender;
        private Label lblPopPigeonColor2;
        private Label lblPopPigeonColor;
        private Label lblPopMorabi2;
        private Label lblPopMorabi;
        private Label lblPopMasafat2;
        private Label lblPopMasafat;
        /// <summary>
        /// Lives inside the popup, yet buttonSend hides it while a request runs and reads txtCode
        /// from it.
        /// </summary>
        private StackLayout stL1;
        private Button buttonRegister;
        private Label lblCode;
        private Entry txtCode;

        /// <summary>
        /// Build all views of the page
        /// </summary>
        private void InitializeComponent()
        {
            this.FlowDirection = FlowDirection.RightToLeft;

            /// title bar
            lblTitle = new Label
            {
                FontFamily = "yekan",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1,
                TextColor = Color.White
            };
            lblTitle.SetBinding(Label.TextProperty, LocText("[serialing]"));
            var titleBar = new StackLayout { BackgroundColor = Color.DarkBlue, Padding = 0, Children = { lblTitle } };
            Grid.SetColumn(titleBar, 0);

            /// loading and retry area
            ai1 = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 100, 0, 0),
                Color = Color.Blue,
                IsRunning = true
            };
            lblretrymsg = new Label
            {
                FontSize = 10,
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 100, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblretrymsg.SetBinding(Label.TextProperty, LocText("[error]"));
            btnretry = new Button
            {
                BackgroundColor = Color.SteelBlue,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Margin = 20
            };
            btnretry.SetBinding(Button.TextProperty, LocText("[try_again2]"));
            btnretry.Clicked += btnretry_Clicked;
            part_retry = new StackLayout { IsVisible = false, Children = { lblretrymsg, btnretry } };
            var statusArea = new StackLayout { Padding = 0, Children = { ai1, part_retry } };
            Grid.SetRow(statusArea, 1);

            /// search form
            lblPelak = FieldCaption("[x_pgn_plk]");
            txtPelak = CodeEntry();
            lblPreCode = FieldCaption("[c_rac_cod]");
            txtPreCode = CodeEntry();
            buttonSend = new Button
            {
                BackgroundColor = Color.SteelBlue,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = "yekan"
            };
            buttonSend.SetBinding(Button.TextProperty, LocText("[get_pgn_inf]"));
            buttonSend.Clicked += buttonSend_Clicked;
            stL2 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { Row(lblPelak, txtPelak), Row(lblPreCode, txtPreCode), buttonSend }
            };

            lblCount = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = "yekan",
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold
            };
            lblCount.SetBinding(Label.TextProperty, LocText("[get_info_ing]"));

            buttonClear = new Button
            {
                BackgroundColor = Color.IndianRed,
                FontFamily = "yekan",
                IsVisible = false,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };
            buttonClear.SetBinding(Button.TextProperty, LocText("[cls_cnl_reg_pgn]"));
            buttonClear.Clicked += buttonClear_Clicked;
            lblInfo = new Label
            {
                Text = "",
                IsVisible = false,
                TextColor = Color.Blue,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = "yekan",
                FontAttributes = FontAttributes.Bold
            };
            clv1 = new CollectionView { ItemTemplate = LoadDataTemplate() };
            var resultArea = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { buttonClear, lblInfo, clv1 }
            };

            slFrame = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 10,
                Children = { stL2, Row(lblCount), resultArea }
            };

            boxDOD2 = new BoxView
            {
                Color = Color.Black,
                IsVisible = false,
                Opacity = 0.75,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var boxTap = new TapGestureRecognizer();
            boxTap.Tapped += TapGestureRecognizer2_Tapped;
            boxDOD2.GestureRecognizers.Add(boxTap);

            part_view = new ScrollView
            {
                IsVisible = false,
                Padding = 0,
                Margin = 0,
                Content = new Grid { Children = { slFrame, boxDOD2 } }
            };
            Grid.SetRow(part_view, 2);

            /// pigeon info popup
            btnPopClose = new ImageButton
            {
                Source = Xamarin.Forms.ImageSource.FromFile("close.png"),
                BackgroundColor = Color.Transparent
            };
            btnPopClose.Clicked += btnPopClose_Clicked;

            imgUserPop = PopImage("xprofile.png");
            frmUserPop = PopImageFrame(imgUserPop, TapimgUserPop);
            imgPigeonPop = PopImage("xpigeon.png");
            frmPigeonPop = PopImageFrame(imgPigeonPop, TapimgPigeonPop);
            axFrame = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Children = { frmUserPop, frmPigeonPop }
            };

            lblPopRotbe2 = PopCaption("[index]");
            lblPopRotbe = PopValue(Color.DarkBlue);
            lblPopPigeonName2 = PopCaption("[pgn_nam]");
            lblPopPigeonName = PopValue(Color.DarkBlue);
            lblPopPigeonPelak2 = PopCaption("[pelak]");
            lblPopPigeonPelakA = PopValue(Color.Blue);
            lblPopPigeonPelakB = PopValue(Color.DarkBlue);
            lblPopPigeonPelakC = PopValue(Color.Blue);
            lblPopPigeonPelakD = PopValue(Color.DarkBlue);
            lblPopPigeonGender2 = PopCaption("[gender]");
            lblPopPigeonGender = PopValue(Color.DarkBlue);
            lblPopPigeonColor2 = PopCaption("[color]");
            lblPopPigeonColor = PopValue(Color.DarkBlue);
            lblPopMorabi2 = PopCaption("[user_name]");
            lblPopMorabi = PopValue(Color.DarkBlue);
            lblPopMasafat2 = PopCaption("[tell]");
            lblPopMasafat = PopValue(Color.DarkBlue);

            buttonRegister = new Button
            {
                BackgroundColor = Color.SteelBlue,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = "yekan"
            };
            buttonRegister.SetBinding(Button.TextProperty, LocText("[reg_tis_pgn_rac]"));
            buttonRegister.Clicked += buttonRegister_Clicked;
            lblCode = FieldCaption("[c_rac_cod]");
            txtCode = CodeEntry();
            stL1 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { buttonRegister, Row(lblCode, txtCode) }
            };

            var popFooter = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { BlankLabel(), BlankLabel() }
            };

            var popContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    Row(btnPopClose),
                    axFrame,
                    Row(lblPopRotbe2, lblPopRotbe),
                    Row(lblPopPigeonName2, lblPopPigeonName),
                    Row(lblPopPigeonPelak2, lblPopPigeonPelakA, lblPopPigeonPelakB, lblPopPigeonPelakC, lblPopPigeonPelakD),
                    Row(lblPopPigeonGender2, lblPopPigeonGender),
                    Row(lblPopPigeonColor2, lblPopPigeonColor),
                    Row(lblPopMorabi2, lblPopMorabi),
                    Row(lblPopMasafat2, lblPopMasafat),
                    stL1,
                    popFooter
                }
            };
            popFrame = new Frame { BackgroundColor = Color.WhiteSmoke, Padding = 0, Content = popContent };
            PigeonPopup = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromRgba(0, 0, 0, 191),
                Children = { popFrame }
            };
            Grid.SetRow(PigeonPopup, 3);

            /// footer
            var footer = new StackLayout { Children = { new FooterMenu() } };
            Grid.SetRow(footer, 4);

            Content = new Grid
            {
                BackgroundColor = Color.WhiteSmoke,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children = { titleBar, statusArea, part_view, PigeonPopup, footer }
            };
        }

        /// <summary>
        /// Binding to a localized text of the shared Loc resource
        /// </summary>
        private static Binding LocText(string key)
        {
            // The key becomes the binding path, so it must keep its brackets (for example
            // "[serialing]") to bind through the Loc resource's indexer.
            return new Binding(key, source: Application.Current.Resources["Loc"]);
        }

        /// <summary>
        /// Horizontal row of views
        /// </summary>
        private static StackLayout Row(params View[] views)
        {
            // Children keep the order of the arguments. A call with no views gives an empty row.
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var view in views)
                row.Children.Add(view);
            return row;
        }

        /// <summary>
        /// Caption of an input field
        /// </summary>
        private static Label FieldCaption(string key)
        {
            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkBlue,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan"
            };
            label.SetBinding(Label.TextProperty, LocText(key));
            return label;
        }

        /// <summary>
        /// Numeric input for codes
        /// </summary>
        private static Entry CodeEntry()
        {
            // MaxLength caps each code at 10 characters. The numeric keyboard does not block other
            // text, so codes are checked again on send.
            return new Entry
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                MaxLength = 10,
                ReturnType = ReturnType.Next,
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan"
            };
        }

        /// <summary>
        /// Caption of a popup info row
        /// </summary>
        private static Label PopCaption(string key)
        {
            var label = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                FontFamily = "yekan",
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold
            };
            label.SetBinding(Label.TextProperty, LocText(key));
            return label;
        }

        /// <summary>
        /// Value of a popup info row
        /// </summary>
        private static Label PopValue(Color color)
        {
            // "*" marks a value that has not been filled in yet.
            return new Label
            {
                Text = "*",
                TextColor = color,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = "yekan",
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold
            };
        }

        /// <summary>
        /// Empty spacer label
        /// </summary>
        private static Label BlankLabel()
        {
            return new Label
            {
                Text = " ",
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = "yekan",
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold
            };
        }

        /// <summary>
        /// Cached image of the popup
        /// </summary>
        private static FFImageLoading.Forms.CachedImage PopImage(string placeholder)
        {
            // The same file serves as both loading and error placeholder, so a failed load looks
            // like one still in progress. 500 is the starting height, which btnPopClose restores
            // for the pigeon image.
            return new FFImageLoading.Forms.CachedImage
            {
                DownsampleToViewSize = true,
                CacheDuration = TimeSpan.FromDays(7),
                LoadingPlaceholder = Xamarin.Forms.ImageSource.FromFile(placeholder),
                ErrorPlaceholder = Xamarin.Forms.ImageSource.FromFile(placeholder),
                HeightRequest = 500,
                Margin = 0,
                Aspect = Aspect.Fill
            };
        }

        /// <summary>
        /// Tappable frame around a popup image
        /// </summary>
        private static Frame PopImageFrame(View content, EventHandler tapped)
        {
            // Padding 0 lets the content fill the frame. The tap handler is attached to the frame,
            // not to the image.
            var frame = new Frame { BackgroundColor = Color.White, Padding = 0 };
            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            frame.GestureRecognizers.Add(tap);
            frame.Content = content;
            return frame;
        }
        #endregion
    }
}
