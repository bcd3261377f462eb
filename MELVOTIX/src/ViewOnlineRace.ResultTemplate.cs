/*
 * Builds the row template for a list of race results, where every view property that varies per
 * row is bound to a named property of the row's item. Each row has three columns side by side: a
 * rank column with an optional cup image and rank label, a framed photo, and a text column with a
 * spacer, a name and a detail line. A tap anywhere on the row raises
 * itemClickMaghameMorabian_Tapped, carrying the item's id. Widths, heights, margins, paddings and
 * font sizes all come from the item, so the item data sets the whole row layout.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using Plugin.SimpleAudioPlayer;
using System.ComponentModel.Design;
using System.Security.Cryptography;
using Color = Xamarin.Forms.Color;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRace : ContentPage
    {
        /// <summary>
        /// Returns a template rather than a view; the list runs its factory for each cell it
        /// creates, and the bindings resolve against the item set as that cell's binding context.
        /// </summary>
        private DataTemplate CreateRaceResultTemplate()
        {
            // The lambda builds a new view tree on each call, so no recognizer, image or label is
            // shared between rows.
            return new DataTemplate(() =>
            {
                var itemClickMaghameMorabian = new TapGestureRecognizer();
                // Binding CommandParameter to the item's id passes that value to the Tapped
                // handler through the event args' Parameter, so the handler knows which row was
                // tapped.
                itemClickMaghameMorabian.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
                itemClickMaghameMorabian.Tapped += itemClickMaghameMorabian_Tapped;

                // Cached images are kept for seven days and decoded at the size of the view, not
                // the full source size.
                var cupImage = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CacheDuration = TimeSpan.FromDays(7),
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFit
                };
                cupImage.SetBinding(VisualElement.WidthRequestProperty, "cupwidth");
                cupImage.SetBinding(View.MarginProperty, "medalmargin");
                cupImage.SetBinding(CachedImage.SourceProperty, "cupimg");
                // The item's showcup value decides whether the cup shows; a hidden child takes no
                // space in the horizontal row, so the rank label then moves to the row's start.
                cupImage.SetBinding(VisualElement.IsVisibleProperty, "showcup");

                var rankLabel = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(0),
                    TextColor = Color.Blue,
                    BackgroundColor = Color.WhiteSmoke,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                rankLabel.SetBinding(Label.TextProperty, "rotbe");
                // col1 is also the photo column's width, so the rank label and the photo column
                // stay the same width.
                rankLabel.SetBinding(VisualElement.WidthRequestProperty, "col1");
                // height1 is bound on all three columns, which keeps them at one shared height per
                // row.
                rankLabel.SetBinding(VisualElement.HeightRequestProperty, "height1");
                rankLabel.SetBinding(VisualElement.IsVisibleProperty, "shownumber");
                rankLabel.SetBinding(Label.FontSizeProperty, "fontsize2");

                var rankRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                rankRow.SetBinding(Layout.PaddingProperty, "numberpadding");
                rankRow.Children.Add(cupImage);
                rankRow.Children.Add(rankLabel);

                var rankColumn = new StackLayout { Spacing = 0 };
                // The rank column's own width comes from col3, while its label is sized by col1.
                rankColumn.SetBinding(VisualElement.WidthRequestProperty, "col3");
                rankColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");
                rankColumn.Children.Add(rankRow);

                // xprofile.png is shown both while the photo loads and when loading fails, so an
                // empty or broken img still shows a picture.
                var photoImage = new CachedImage
                {
                    BackgroundColor = Color.White,
                    CacheDuration = TimeSpan.FromDays(7),
                    DownsampleToViewSize = true,
                    LoadingPlaceholder = ImageSource.FromFile("xprofile.png"),
                    ErrorPlaceholder = ImageSource.FromFile("xprofile.png"),
                    HeightRequest = 256,
                    Aspect = Aspect.Fill
                };
                photoImage.SetBinding(CachedImage.SourceProperty, "img");

                var photoFrame = new Frame
                {
                    Padding = new Thickness(1),
                    Content = photoImage
                };
                photoFrame.SetBinding(Frame.CornerRadiusProperty, "frameedge");
                photoFrame.SetBinding(View.MarginProperty, "framemargin");

                var photoGrid = new Grid();
                photoGrid.Children.Add(photoFrame);

                var photoColumn = new StackLayout();
                photoColumn.SetBinding(VisualElement.WidthRequestProperty, "col1");
                photoColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");
                photoColumn.Children.Add(photoGrid);

                var spacerLabel = new Label
                {
                    Text = " ",
                    MaxLines = 1,
                    Margin = new Thickness(0),
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                spacerLabel.SetBinding(Label.FontSizeProperty, "fontsize");

                var spacerRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0)
                };
                // textmargin is also bound on the name and detail rows, so all three text lines
                // are offset alike.
                spacerRow.SetBinding(View.MarginProperty, "textmargin");
                spacerRow.Children.Add(spacerLabel);

                var nameLabel = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(0),
                    TextColor = Color.Green,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                nameLabel.SetBinding(Label.TextProperty, "name");
                nameLabel.SetBinding(Label.FontSizeProperty, "fontsize2");

                var nameRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0)
                };
                nameRow.SetBinding(View.MarginProperty, "textmargin");
                nameRow.Children.Add(nameLabel);

                var detailLabel = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(0),
                    TextColor = Color.DarkBlue,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                detailLabel.SetBinding(Label.TextProperty, "temptell");
                detailLabel.SetBinding(Label.FontSizeProperty, "fontsize");

                var detailRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                detailRow.SetBinding(View.MarginProperty, "textmargin");
                detailRow.Children.Add(detailLabel);

                // With Spacing 0 the gaps between spacer, name and detail come only from their
                // font sizes and margins, in that top-to-bottom order.
                var textColumn = new StackLayout { Spacing = 0 };
                textColumn.SetBinding(Layout.PaddingProperty, "col2padding");
                textColumn.SetBinding(VisualElement.WidthRequestProperty, "col2");
                textColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");
                textColumn.Children.Add(spacerRow);
                textColumn.Children.Add(nameRow);
                textColumn.Children.Add(detailRow);

                var itemRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                // The recognizer sits on the whole row, not one child, so a tap on any of the
                // three columns raises the handler.
                itemRow.GestureRecognizers.Add(itemClickMaghameMorabian);
                // The order of these three adds sets the column order from start to end: rank,
                // photo, text.
                itemRow.Children.Add(rankColumn);
                itemRow.Children.Add(photoColumn);
                itemRow.Children.Add(textColumn);

                // With a margin of 5 above and 5 below, the 1-unit divider adds 11 units under
                // each row.
                var divider = new BoxView
                {
                    Margin = new Thickness(0, 5, 0, 5),
                    HeightRequest = 1,
                    BackgroundColor = Color.LightGray
                };

                // Spacing 0 puts the divider's margin directly under the row content.
                var root = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };
                root.Children.Add(itemRow);
                root.Children.Add(divider);
                return root;
            });
        }
    }
}
