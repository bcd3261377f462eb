using FFImageLoading.Forms;
using Plugin.SimpleAudioPlayer;
using System;
using System.Text.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerialByDevice : ContentPage
    {
        private Label lblTitle;
        private ActivityIndicator ai1;
        private StackLayout part_retry;
        private Label lblretrymsg;
        private Button btnretry;
        private StackLayout part_madar;
        private Button buttonSelectDevice;
        private Image imgDevice;
        private ScrollView part_view;
        private StackLayout slFrame;
        private Label lblCount;
        private Button buttonClear;
        private Label lblInfo;
        private CollectionView clv1;
        private BoxView boxDOD2;
        private StackLayout PigeonPopup;
        private Frame popFrame;
        private ImageButton btnPopClose;
        private StackLayout axFrame;
        private Frame frmUserPop;
        private CachedImage imgUserPop;
        private Frame frmPigeonPop;
        private CachedImage imgPigeonPop;
        private Label lblPopRotbe2;
        private Label lblPopRotbe;
        private Label lblPopPigeonName2;
        private Label lblPopPigeonName;
        private Label lblPopPigeonPelak2;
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
        private Label lblPopInfo;

        private void InitializeComponent()
        {
            FlowDirection = FlowDirection.RightToLeft;

            var mainGrid = new Grid
            {
                BackgroundColor = Color.WhiteSmoke,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Title bar
            lblTitle = new Label
            {
                FontFamily = "yekan",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1,
                TextColor = Color.White
            };
            lblTitle.SetBinding(Label.TextProperty, LocBinding("[ser_by_piv_dev]"));
            var titleBar = new StackLayout
            {
                BackgroundColor = Color.DarkBlue,
                Padding = new Thickness(0),
                Children = { lblTitle }
            };
            Grid.SetColumn(titleBar, 0);
            mainGrid.Children.Add(titleBar);

            // Loading and retry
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
            lblretrymsg.SetBinding(Label.TextProperty, LocBinding("[error]"));
            btnretry = new Button
            {
                BackgroundColor = Color.SteelBlue,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20)
            };
            btnretry.SetBinding(Button.TextProperty, LocBinding("[try_again2]"));
            btnretry.Clicked += btnretry_Clicked;
            part_retry = new StackLayout
            {
                IsVisible = false,
                Children = { lblretrymsg, btnretry }
            };
            var statusPanel = new StackLayout
            {
                Padding = new Thickness(0),
                Children = { ai1, part_retry }
            };
            Grid.SetRow(statusPanel, 1);
            mainGrid.Children.Add(statusPanel);

            // Device selection
            buttonSelectDevice = new Button
            {
                BackgroundColor = Color.SteelBlue,
                FontFamily = "yekan",
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White
            };
            buttonSelectDevice.SetBinding(Button.TextProperty, LocBinding("[sel_piv_dev_4_ser]"));
            buttonSelectDevice.Clicked += buttonSelectDevice_Clicked;
            imgDevice = new Image { Source = "madar.png" };
            part_madar = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { buttonSelectDevice, imgDevice }
            };
            Grid.SetRow(part_madar, 2);
            mainGrid.Children.Add(part_madar);

            // Result list
            lblCount = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = "yekan",
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold
            };
            lblCount.SetBinding(Label.TextProperty, LocBinding("[get_info_ing]"));
            var countRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { lblCount }
            };

            buttonClear = new Button
            {
                BackgroundColor = Color.IndianRed,
                FontFamily = "yekan",
                IsVisible = false,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };
            buttonClear.SetBinding(Button.TextProperty, LocBinding("[cls_cnl_reg_pgn]"));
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
            clv1 = new CollectionView
            {
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            var listPanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { buttonClear, lblInfo, clv1 }
            };

            slFrame = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10),
                Children = { countRow, listPanel }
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

            var viewGrid = new Grid();
            viewGrid.Children.Add(slFrame);
            viewGrid.Children.Add(boxDOD2);

            part_view = new ScrollView
            {
                IsVisible = false,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Content = viewGrid
            };
            Grid.SetRow(part_view, 3);
            mainGrid.Children.Add(part_view);

            // Pigeon popup
            btnPopClose = new ImageButton
            {
                Source = "close.png",
                BackgroundColor = Color.Transparent
            };
            btnPopClose.Clicked += btnPopClose_Clicked;
            var closeRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { btnPopClose }
            };

            imgUserPop = CreatePopImage();
            frmUserPop = new Frame
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                Content = imgUserPop
            };
            var userTap = new TapGestureRecognizer();
            userTap.Tapped += TapimgUserPop;
            frmUserPop.GestureRecognizers.Add(userTap);

            imgPigeonPop = CreatePopImage();
            frmPigeonPop = new Frame
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                Content = imgPigeonPop
            };
            var pigeonTap = new TapGestureRecognizer();
            pigeonTap.Tapped += TapimgPigeonPop;
            frmPigeonPop.GestureRecognizers.Add(pigeonTap);

            axFrame = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Children = { frmUserPop, frmPigeonPop }
            };

            lblPopRotbe2 = CreatePopCaptionLabel("[index]");
            lblPopRotbe = CreatePopValueLabel(Color.DarkBlue);
            lblPopPigeonName2 = CreatePopCaptionLabel("[pgn_nam]");
            lblPopPigeonName = CreatePopValueLabel(Color.DarkBlue);
            lblPopPigeonPelak2 = CreatePopCaptionLabel("[pelak]");
            lblPopPigeonPelakA = CreatePopValueLabel(Color.Blue);
            lblPopPigeonPelakB = CreatePopValueLabel(Color.DarkBlue);
            lblPopPigeonPelakC = CreatePopValueLabel(Color.Blue);
            lblPopPigeonPelakD = CreatePopValueLabel(Color.DarkBlue);
            lblPopPigeonGender2 = CreatePopCaptionLabel("[gender]");
            lblPopPigeonGender = CreatePopValueLabel(Color.DarkBlue);
            lblPopPigeonColor2 = CreatePopCaptionLabel("[color]");
            lblPopPigeonColor = CreatePopValueLabel(Color.DarkBlue);
            lblPopMorabi2 = CreatePopCaptionLabel("[user_name]");
            lblPopMorabi = CreatePopValueLabel(Color.DarkBlue);
            lblPopMasafat2 = CreatePopCaptionLabel("[tell]");
            lblPopMasafat = CreatePopValueLabel(Color.DarkBlue);

            lblPopInfo = new Label
            {
                TextColor = Color.Blue,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = "yekan",
                FontAttributes = FontAttributes.Bold
            };
            lblPopInfo.SetBinding(Label.TextProperty, LocBinding("[for_reg_put_pgn_dev_mst]"));

            var popContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    closeRow,
                    axFrame,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblPopRotbe2, lblPopRotbe } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblPopPigeonName2, lblPopPigeonName } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblPopPigeonPelak2, lblPopPigeonPelakA, lblPopPigeonPelakB, lblPopPigeonPelakC, lblPopPigeonPelakD } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblPopPigeonGender2, lblPopPigeonGender } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblPopPigeonColor2, lblPopPigeonColor } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblPopMorabi2, lblPopMorabi } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblPopMasafat2, lblPopMasafat } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblPopInfo } },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Spacing = 0,
                        Children = { CreateSpacerLabel(), CreateSpacerLabel() }
                    }
                }
            };

            popFrame = new Frame
            {
                BackgroundColor = Color.WhiteSmoke,
                Padding = new Thickness(0),
                Content = popContent
            };

            PigeonPopup = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromRgba(0, 0, 0, 191),
                Children = { popFrame }
            };
            Grid.SetRow(PigeonPopup, 4);
            mainGrid.Children.Add(PigeonPopup);

            // Footer
            var footer = new StackLayout
            {
                Children = { new FooterMenu() }
            };
            Grid.SetRow(footer, 5);
            mainGrid.Children.Add(footer);

            Content = mainGrid;
        }

        /// <summary>
        /// Binds an indexer path such as "[error]" on the "Loc" resource. A missing "Loc" entry
        /// throws while the page is being built.
        /// </summary>
        private static Binding LocBinding(string path)
        {
            return new Binding(path, source: Application.Current.Resources["Loc"]);
        }

        private static CachedImage CreatePopImage()
        {
            // Stretches to fill the frame, ignoring the image's aspect ratio. Downloads stay
            // cached for seven days.
            return new CachedImage
            {
                DownsampleToViewSize = true,
                CacheDuration = TimeSpan.FromDays(7),
                HeightRequest = 500,
                Margin = new Thickness(0),
                Aspect = Aspect.Fill
            };
        }

        private static Label CreatePopCaptionLabel(string path)
        {
            var label = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                FontFamily = "yekan",
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold
            };
            label.SetBinding(Label.TextProperty, LocBinding(path));
            return label;
        }

        private static Label CreatePopValueLabel(Color textColor)
        {
            return new Label
            {
                Text = "*",
                TextColor = textColor,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = "yekan",
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold
            };
        }

        private static Label CreateSpacerLabel()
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


    }


}
