/*
 * Builds, in code rather than XAML, the row template for a list on the Madar page. Each row shows
 * two cached images in frames beside three lines of bold text, with sizes, colors, margins and
 * corner radii all taken from properties of the bound item rather than fixed here.
 * CreateItemTemplate hands LoadDataTemplate to a DataTemplate, which calls it whenever it needs a
 * new row view, and CreateFrame and CreateImage add the bindings both images share. Tapping a row
 * raises slTag_Tapped with the item's id as parameter. Binding paths are plain strings, so a
 * misspelled item property shows nothing rather than failing to compile.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class Madar : ContentPage
    {
        private DataTemplate CreateItemTemplate()
        {
            // Passing the method as a factory gives each row its own tree of controls, since one
            // view can't sit under more than one parent.
            return new DataTemplate(LoadDataTemplate);
        }

        private View LoadDataTemplate()
        {
            // The recognizer carries the item's id as its CommandParameter, so slTag_Tapped can
            // read which row was tapped from the event's Parameter.
            var slTag = new TapGestureRecognizer();
            slTag.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("id"));
            slTag.Tapped += slTag_Tapped;

            // Both image boxes bind their height to height1, the same value as the row height,
            // while their widths come from width1 and width2 separately.
            var userImage = CreateImage("userimg", "xprofile.png");
            var userImageLayout = new StackLayout();
            userImageLayout.SetBinding(VisualElement.WidthRequestProperty, new Binding("width1"));
            userImageLayout.SetBinding(VisualElement.HeightRequestProperty, new Binding("height1"));
            var userImageGrid = new Grid();
            userImageGrid.Children.Add(CreateFrame(userImage));
            userImageLayout.Children.Add(userImageGrid);

            var pigeonImage = CreateImage("pigeonimg", "xpigeon.png");
            var pigeonImageLayout = new StackLayout();
            pigeonImageLayout.SetBinding(VisualElement.WidthRequestProperty, new Binding("width2"));
            pigeonImageLayout.SetBinding(VisualElement.HeightRequestProperty, new Binding("height1"));
            var pigeonImageGrid = new Grid();
            pigeonImageGrid.Children.Add(CreateFrame(pigeonImage));
            pigeonImageLayout.Children.Add(pigeonImageGrid);

            var lblUserName = new Label
            {
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            // All the text labels share fontsize; color1 marks the main text and color2 the
            // secondary lines.
            lblUserName.SetBinding(Label.TextProperty, new Binding("username"));
            lblUserName.SetBinding(Label.FontSizeProperty, new Binding("fontsize"));
            lblUserName.SetBinding(Label.TextColorProperty, new Binding("color1"));
            var userNameLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            userNameLayout.Children.Add(lblUserName);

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
            var tellLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            tellLayout.Children.Add(lblTell);

            // The third text line is built from three labels, bound to pelak, keshvarpelak and
            // salpelak, sitting side by side; only the keshvarpelak label is not bold.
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

            var pelakLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            pelakLayout.Children.Add(lblPelak);
            pelakLayout.Children.Add(lblKeshvarPelak);
            pelakLayout.Children.Add(lblSalPelak);

            // Spacing 0 keeps the three text lines close together, and MaxLines 1 holds each label
            // to a single line inside the width3 column.
            var infoLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            infoLayout.SetBinding(VisualElement.WidthRequestProperty, new Binding("width3"));
            infoLayout.Children.Add(userNameLayout);
            infoLayout.Children.Add(tellLayout);
            infoLayout.Children.Add(pelakLayout);

            var rowLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            rowLayout.SetBinding(VisualElement.HeightRequestProperty, new Binding("height1"));
            // The recognizer sits on the row layout, so taps on either image or on the text all
            // reach the same handler; the separator is outside it and doesn't respond.
            rowLayout.GestureRecognizers.Add(slTag);
            rowLayout.Children.Add(userImageLayout);
            rowLayout.Children.Add(pigeonImageLayout);
            rowLayout.Children.Add(infoLayout);

            // The separator is 1 unit tall with 5 above and 5 below, so each row takes height1
            // plus 11 plus the root layout's spacing.
            var separator = new BoxView
            {
                Margin = new Thickness(0, 5, 0, 5),
                HeightRequest = 1,
                BackgroundColor = Color.LightGray
            };

            var root = new StackLayout { Orientation = StackOrientation.Vertical };
            root.Children.Add(rowLayout);
            root.Children.Add(separator);
            return root;
        }

        /// <summary>
        /// Padding of 1 leaves a thin edge of the frame around the image; corner radius and margin
        /// come from frameedge and framemargin, so both images share them.
        /// </summary>
        private static Frame CreateFrame(View content)
        {
            var frame = new Frame
            {
                Padding = new Thickness(1),
                Content = content
            };
            frame.SetBinding(Frame.CornerRadiusProperty, new Binding("frameedge"));
            frame.SetBinding(View.MarginProperty, new Binding("framemargin"));
            return frame;
        }

        private static CachedImage CreateImage(string sourcePath, string placeholder)
        {
            // The same placeholder serves while loading and on error, so a missing or failing
            // image shows the local default; DownsampleToViewSize decodes at the view's size, and
            // Aspect.Fill stretches the picture to the box.
            var image = new CachedImage
            {
                DownsampleToViewSize = true,
                CacheDuration = TimeSpan.FromDays(7),
                LoadingPlaceholder = placeholder,
                ErrorPlaceholder = placeholder,
                BackgroundColor = Color.White,
                HeightRequest = 500,
                Aspect = Aspect.Fill
            };
            // sourcePath is a binding path on the item, not a file path: for example "userimg"
            // binds Source to the item's userimg property.
            image.SetBinding(CachedImage.SourceProperty, new Binding(sourcePath));
            return image;
        }
    }
}
