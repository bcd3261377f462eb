using FFImageLoading.Forms;
using Plugin.SimpleAudioPlayer;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class Serial : ContentPage
    {
        /// <summary>
        /// Row template built in code. Sizes, margins, colours, corner radii and texts are all
        /// bound from the item, so items need id, userimg, pigeonimg, frameedge, framemargin,
        /// width1-3, height1, fontsize, margin1, color1, color2 and the text fields. A missing
        /// property only leaves its binding without effect.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The whole row carries the item id as CommandParameter for slTag_Tapped.
                var slTag = new TapGestureRecognizer();
                slTag.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("id"));
                slTag.Tapped += slTag_Tapped;

                // HeightRequest 500 is only a request, and the box bound to height1 limits it.
                // Fill stretches the image to the frame. Downsampling decodes at view size, and
                // the placeholder covers both loading and failure.
                var userImage = new CachedImage
                {
                    DownsampleToViewSize = true,
                    CacheDuration = TimeSpan.FromDays(7),
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("xprofile.png"),
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("xprofile.png"),
                    BackgroundColor = Color.White,
                    HeightRequest = 500,
                    Aspect = Aspect.Fill
                };
                userImage.SetBinding(CachedImage.SourceProperty, new Binding("userimg"));

                // Padding 1 leaves a one-unit frame edge around the image.
                var userFrame = new Frame { Padding = new Thickness(1), Content = userImage };
                userFrame.SetBinding(Frame.CornerRadiusProperty, new Binding("frameedge"));
                userFrame.SetBinding(View.MarginProperty, new Binding("framemargin"));

                var userBox = new StackLayout
                {
                    Children =
                    {
                        new Grid { Children = { userFrame } }
                    }
                };
                // The user, pigeon and info columns take width1, width2 and width3, and all three
                // share height1 with the row.
                userBox.SetBinding(VisualElement.WidthRequestProperty, new Binding("width1"));
                userBox.SetBinding(VisualElement.HeightRequestProperty, new Binding("height1"));

                var pigeonImage = new CachedImage
                {
                    DownsampleToViewSize = true,
                    CacheDuration = TimeSpan.FromDays(7),
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("xpigeon.png"),
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("xpigeon.png"),
                    BackgroundColor = Color.White,
                    HeightRequest = 500,
                    Aspect = Aspect.Fill
                };
                pigeonImage.SetBinding(CachedImage.SourceProperty, new Binding("pigeonimg"));

                var pigeonFrame = new Frame { Padding = new Thickness(1), Content = pigeonImage };
                pigeonFrame.SetBinding(Frame.CornerRadiusProperty, new Binding("frameedge"));
                pigeonFrame.SetBinding(View.MarginProperty, new Binding("framemargin"));

                var pigeonBox = new StackLayout
                {
                    Children =
                    {
                        new Grid { Children = { pigeonFrame } }
                    }
                };
                pigeonBox.SetBinding(VisualElement.WidthRequestProperty, new Binding("width2"));
                pigeonBox.SetBinding(VisualElement.HeightRequestProperty, new Binding("height1"));

                var lblUsername = new Label
                {
                    MaxLines = 1,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                };
                lblUsername.SetBinding(Label.TextProperty, new Binding("username"));
                lblUsername.SetBinding(Label.FontSizeProperty, new Binding("fontsize"));
                // color1 is used for the bold main texts, color2 for tell and country.
                lblUsername.SetBinding(Label.TextColorProperty, new Binding("color1"));

                var lblTell = new Label
                {
                    MaxLines = 1,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    VerticalOptions = LayoutOptions.Start
                };
                lblTell.SetBinding(Label.TextProperty, new Binding("tell"));
                lblTell.SetBinding(Label.FontSizeProperty, new Binding("fontsize"));
                lblTell.SetBinding(View.MarginProperty, new Binding("margin1"));
                lblTell.SetBinding(Label.TextColorProperty, new Binding("color2"));

                var lblPelak = new Label
                {
                    MaxLines = 1,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    VerticalOptions = LayoutOptions.Start
                };
                lblPelak.SetBinding(Label.TextProperty, new Binding("pelak"));
                lblPelak.SetBinding(Label.FontSizeProperty, new Binding("fontsize"));
                lblPelak.SetBinding(View.MarginProperty, new Binding("margin1"));
                lblPelak.SetBinding(Label.TextColorProperty, new Binding("color1"));

                var lblKeshvarPelak = new Label
                {
                    MaxLines = 1,
                    FontFamily = "yekan",
                    VerticalOptions = LayoutOptions.Start
                };
                lblKeshvarPelak.SetBinding(Label.TextProperty, new Binding("keshvarpelak"));
                lblKeshvarPelak.SetBinding(Label.FontSizeProperty, new Binding("fontsize"));
                lblKeshvarPelak.SetBinding(View.MarginProperty, new Binding("margin1"));
                lblKeshvarPelak.SetBinding(Label.TextColorProperty, new Binding("color2"));

                var lblSalPelak = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1,
                    FontFamily = "yekan",
                    VerticalOptions = LayoutOptions.Start
                };
                lblSalPelak.SetBinding(Label.TextProperty, new Binding("salpelak"));
                lblSalPelak.SetBinding(Label.FontSizeProperty, new Binding("fontsize"));
                lblSalPelak.SetBinding(View.MarginProperty, new Binding("margin1"));
                lblSalPelak.SetBinding(Label.TextColorProperty, new Binding("color1"));

                // Spacing 0 keeps the three lines tight, and each line's offset comes from
                // margin1. The last line holds the pelak, its country and its year side by side.
                var infoBox = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { lblUsername }
                        },

                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { lblTell }
                        },

                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { lblPelak, lblKeshvarPelak, lblSalPelak }
                        }
                    }
                };
                infoBox.SetBinding(VisualElement.WidthRequestProperty, new Binding("width3"));

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { userBox, pigeonBox, infoBox },
                    GestureRecognizers = { slTag }
                };
                // The row height matches the image boxes, so taller text is clipped to height1
                // rather than growing the row.
                row.SetBinding(VisualElement.HeightRequestProperty, new Binding("height1"));

                // The separator adds 11 units under every row: 5 above, 1 line and 5 below.
                var temp = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        row,

                        new BoxView
                        {
                            Margin = new Thickness(0, 5, 0, 5),
                            HeightRequest = 1,
                            BackgroundColor = Color.LightGray,
                        }
                    }
                };

                return temp;
            });
        }
    }
}
