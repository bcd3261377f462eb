/*
 * Builds a page whose list control clv2 shows each bound item as a row with a rank column, a photo
 * column and a name/phone column, followed by a thin separator line. The constructor loads the
 * XAML, calls UpdateScreen and then gives clv2 an item template built in code. That template reads
 * nearly every width, height, padding, margin, font size and visibility from the bound item
 * itself, so each item carries its layout values as well as its data. Tapping a row raises
 * itemClickMaghameMorabian_Tapped with the item's id as the parameter.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOnlineRacePigeon : ContentPage
    {
        public ViewOnlineRacePigeon()
        {
            // InitializeComponent must run first because it assigns the XAML-named fields such as
            // clv2; setting ItemTemplate before it would dereference a null field.
            InitializeComponent();
            UpdateScreen();
            clv2.ItemTemplate = CreateMorabianItemTemplate();
        }

        /// <summary>
        /// The factory lambda runs once per view the list creates, so each row gets its own
        /// controls and its own tap recognizer. Bindings resolve against that row's BindingContext,
        /// and any path the item does not expose leaves the property at its default value.
        /// </summary>
        private DataTemplate CreateMorabianItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var root = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };

                // The recognizer sits on the row only, so taps on the separator below it raise
                // nothing. The Tapped handler receives the bound id through the event arguments'
                // Parameter, which carries CommandParameter.
                var itemClickMaghameMorabian = new TapGestureRecognizer();
                itemClickMaghameMorabian.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
                itemClickMaghameMorabian.Tapped += itemClickMaghameMorabian_Tapped;
                row.GestureRecognizers.Add(itemClickMaghameMorabian);

                // Rank column: medal image or rank number
                var rankColumn = new StackLayout { Spacing = 0 };
                // The whole rank column is sized by col3, while the rank label inside it is sized
                // by col1, the same width the photo column uses.
                rankColumn.SetBinding(VisualElement.WidthRequestProperty, "col3");
                rankColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");

                var rankLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // numberpadding offsets the cup image and the rank number together, since both
                // share this horizontal layout.
                rankLayout.SetBinding(Layout.PaddingProperty, "numberpadding");

                // The cup image and the rank label occupy the same slot, and which one shows
                // depends only on the item's showcup and shownumber flags. Nothing here makes the
                // two flags exclusive.
                var cupImage = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CacheDuration = TimeSpan.FromDays(7),
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFit
                };
                // With DownsampleToViewSize set, the decoded image size follows this bound
                // cupwidth rather than the source image's full size.
                cupImage.SetBinding(VisualElement.WidthRequestProperty, "cupwidth");
                cupImage.SetBinding(View.MarginProperty, "medalmargin");
                cupImage.SetBinding(CachedImage.SourceProperty, "cupimg");
                cupImage.SetBinding(VisualElement.IsVisibleProperty, "showcup");
                rankLayout.Children.Add(cupImage);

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
                rankLabel.SetBinding(VisualElement.WidthRequestProperty, "col1");
                rankLabel.SetBinding(VisualElement.HeightRequestProperty, "height1");
                rankLabel.SetBinding(VisualElement.IsVisibleProperty, "shownumber");
                // fontsize2 is shared with the name label, so changing it resizes both texts.
                rankLabel.SetBinding(Label.FontSizeProperty, "fontsize2");
                rankLayout.Children.Add(rankLabel);

                rankColumn.Children.Add(rankLayout);
                row.Children.Add(rankColumn);

                // Photo column
                var photoColumn = new StackLayout();
                photoColumn.SetBinding(VisualElement.WidthRequestProperty, "col1");
                photoColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");

                var photoGrid = new Grid();

                // A padding of 1 leaves a one-unit band of the frame around the photo, giving it a
                // thin border with corners rounded by frameedge.
                var photoFrame = new Frame { Padding = new Thickness(1) };
                photoFrame.SetBinding(Frame.CornerRadiusProperty, "frameedge");
                photoFrame.SetBinding(View.MarginProperty, "framemargin");

                // The same xprofile.png file is shown while the photo loads and again if loading
                // fails. Aspect.Fill stretches the picture to the view without keeping its ratio.
                // The fixed HeightRequest of 256 sits inside a column whose height is bound to
                // height1.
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

                photoFrame.Content = photoImage;
                photoGrid.Children.Add(photoFrame);
                photoColumn.Children.Add(photoGrid);
                row.Children.Add(photoColumn);

                // Text column: name and phone
                var textColumn = new StackLayout { Spacing = 0 };
                textColumn.SetBinding(Layout.PaddingProperty, "col2padding");
                textColumn.SetBinding(VisualElement.WidthRequestProperty, "col2");
                textColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");

                // The single-space label reserves one empty line, sized by fontsize, above the
                // name, which pushes the name and phone down inside the column.
                var spacerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0)
                };
                spacerLayout.SetBinding(View.MarginProperty, "textmargin");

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
                spacerLayout.Children.Add(spacerLabel);
                textColumn.Children.Add(spacerLayout);

                var nameLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0)
                };
                // The spacer, name and phone layouts all take textmargin, which keeps the three
                // lines aligned on the same inset.
                nameLayout.SetBinding(View.MarginProperty, "textmargin");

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
                nameLayout.Children.Add(nameLabel);
                textColumn.Children.Add(nameLayout);

                var tellLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                tellLayout.SetBinding(View.MarginProperty, "textmargin");

                var tellLabel = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(0),
                    TextColor = Color.DarkBlue,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The phone line uses fontsize, the same size as the spacer, while the name uses
                // the larger-named fontsize2.
                tellLabel.SetBinding(Label.TextProperty, "tell");
                tellLabel.SetBinding(Label.FontSizeProperty, "fontsize");
                tellLayout.Children.Add(tellLabel);
                textColumn.Children.Add(tellLayout);

                row.Children.Add(textColumn);
                root.Children.Add(row);

                // A height of 1 plus 5 above and 5 below adds 11 units of vertical space under
                // every row.
                var separator = new BoxView
                {
                    Margin = new Thickness(0, 5, 0, 5),
                    HeightRequest = 1,
                    BackgroundColor = Color.LightGray
                };
                root.Children.Add(separator);

                // The templated control sets this root's BindingContext to the row's item, and
                // every binding above resolves through it.
                return root;
            });
        }
    }
}
