/*
 * Builds, in code, the view tree for one row of a result list: a horizontal row holding a vertical
 * item block and a thin gray separator. Nearly every size, margin, padding, font size, visibility
 * flag, image source and text is bound by property name to the row's binding context, so one
 * template adapts to whatever data object each row receives. A tap on the item block sends the
 * bound "id" as the tap parameter to itemClickMaghameMorabian_Tapped on root. Inside the item
 * block, a number-and-cup area, a framed profile image and a stack of text lines are stacked
 * vertically.
 */
namespace MELVOTIX
{
    using System;
    using FFImageLoading.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class ViewOnlineMajma : ContentPage
    {
        private sealed partial class uw
        {
            /// <summary>
            /// Each call creates a completely new set of views, so no two rows share a view
            /// instance. The return type is object, and the caller receives the outer row layout.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var rowLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d
                };

                var itemClickMaghameMorabian = new TapGestureRecognizer();
                // The name scope is attached to the outer row, so the tap recognizer can be looked
                // up by the name "itemClickMaghameMorabian" within this row only.
                var namescope = new NameScope();
                NameScope.SetNameScope(rowLayout, namescope);
                ((INameScope)namescope).RegisterName("itemClickMaghameMorabian", itemClickMaghameMorabian);
                // StyleId is assigned only when nothing has set it yet, so an existing id is kept.
                if (itemClickMaghameMorabian.StyleId == null)
                    itemClickMaghameMorabian.StyleId = "itemClickMaghameMorabian";

                var itemLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0d
                };
                // Binding CommandParameter to "id" means the TappedEventArgs.Parameter that Tapped
                // receives carries the current row's id.
                itemClickMaghameMorabian.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
                // The handler is taken from root, so root must reference its owner before this
                // template is built.
                itemClickMaghameMorabian.Tapped += new EventHandler(root.itemClickMaghameMorabian_Tapped);
                // The recognizer sits on the item block rather than the outer row. Taps anywhere
                // on the number, image or text fire it, but taps on the separator do not.
                itemLayout.GestureRecognizers.Add(itemClickMaghameMorabian);

                var numberColumn = new StackLayout
                {
                    Spacing = 0d
                };
                // Width comes from "col3", while height uses "height1", the same height bound on
                // the image and text areas.
                numberColumn.SetBinding(VisualElement.WidthRequestProperty, "col3");
                numberColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");

                var sl3 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                // Padding from "numberpadding" positions both the cup and the number inside this
                // area.
                sl3.SetBinding(Layout.PaddingProperty, "numberpadding");

                // The cup image is cached for seven days and downsampled to its view size, so
                // repeated rows reuse the stored image.
                var cup = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CacheDuration = TimeSpan.FromDays(7),
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFill
                };
                cup.SetBinding(VisualElement.WidthRequestProperty, "cupwidth");
                cup.SetBinding(View.MarginProperty, "medalmargin");
                cup.SetBinding(CachedImage.SourceProperty, "cupimg");
                // Visibility of the cup and of the number (see "shownumber" below) is bound
                // separately, so the data decides whether to show the cup, the number, both or
                // neither.
                cup.SetBinding(VisualElement.IsVisibleProperty, "showcup");
                sl3.Children.Add(cup);

                var rotBe = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(0d),
                    TextColor = Color.Blue,
                    BackgroundColor = Color.LightYellow,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                rotBe.SetBinding(Label.TextProperty, "rotbe");
                // The number label takes its width from "col1", the same key as the image area,
                // not from "col3" like its container.
                rotBe.SetBinding(VisualElement.WidthRequestProperty, "col1");
                rotBe.SetBinding(VisualElement.HeightRequestProperty, "height1");
                rotBe.SetBinding(VisualElement.IsVisibleProperty, "shownumber");
                rotBe.SetBinding(Label.FontSizeProperty, "fontsize2");
                sl3.Children.Add(rotBe);
                numberColumn.Children.Add(sl3);
                itemLayout.Children.Add(numberColumn);

                var imageColumn = new StackLayout();
                imageColumn.SetBinding(VisualElement.WidthRequestProperty, "col1");
                imageColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");

                var imageGrid = new Grid();

                var imageFrame = new Frame
                {
                    Padding = new Thickness(1d)
                };
                // The corner radius and the margin of the frame both come from the data, so the
                // image's border shape can vary per row.
                imageFrame.SetBinding(Frame.CornerRadiusProperty, "frameedge");
                imageFrame.SetBinding(View.MarginProperty, "framemargin");

                // The loading placeholder and the error placeholder are the same local picture. A
                // slow, missing or failing "img" source therefore still shows the default profile
                // image.
                var profileImage = new CachedImage
                {
                    BackgroundColor = Color.White,
                    CacheDuration = TimeSpan.FromDays(7),
                    DownsampleToViewSize = true,
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("xprofile.png"),
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("xprofile.png"),
                    HeightRequest = 256d,
                    Aspect = Aspect.AspectFit
                };
                profileImage.SetBinding(CachedImage.SourceProperty, "img");
                imageFrame.Content = profileImage;
                imageGrid.Children.Add(imageFrame);
                imageColumn.Children.Add(imageGrid);
                itemLayout.Children.Add(imageColumn);

                var textColumn = new StackLayout
                {
                    Spacing = 0d
                };
                // Padding, width ("col2") and height ("height1") of the text area are all bound,
                // so it lines up with the image area above it.
                textColumn.SetBinding(Layout.PaddingProperty, "col2padding");
                textColumn.SetBinding(VisualElement.WidthRequestProperty, "col2");
                textColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");

                var blankLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0d)
                };
                blankLayout.SetBinding(View.MarginProperty, "textmargin");

                // A single space with a bound font size takes up exactly one text line. It acts as
                // a spacer above the club name that grows or shrinks with "fontsize".
                var blankLabel = new Label
                {
                    Text = " ",
                    MaxLines = 1,
                    Margin = new Thickness(0d),
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                blankLabel.SetBinding(Label.FontSizeProperty, "fontsize");
                blankLayout.Children.Add(blankLabel);
                textColumn.Children.Add(blankLayout);

                var clubLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                // Each text line sits in its own layout with the shared "textmargin", so one data
                // value spaces all four lines evenly.
                clubLayout.SetBinding(View.MarginProperty, "textmargin");

                var clubLabel = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(0d),
                    TextColor = Color.DarkBlue,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                clubLabel.SetBinding(Label.TextProperty, "clubname");
                clubLabel.SetBinding(Label.FontSizeProperty, "fontsize");
                clubLayout.Children.Add(clubLabel);
                textColumn.Children.Add(clubLayout);

                var nameLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0d)
                };
                nameLayout.SetBinding(View.MarginProperty, "textmargin");

                var nameLabel = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(0d),
                    TextColor = Color.Green,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                nameLabel.SetBinding(Label.TextProperty, "name");
                // The name uses "fontsize2", like the number label, while the club and phone lines
                // use "fontsize". This lets the name stand out from the lines around it.
                nameLabel.SetBinding(Label.FontSizeProperty, "fontsize2");
                nameLayout.Children.Add(nameLabel);
                textColumn.Children.Add(nameLayout);

                var tellLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                tellLayout.SetBinding(View.MarginProperty, "textmargin");

                var tellLabel = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(0d),
                    TextColor = Color.DarkBlue,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "yekan",
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Text is bound to "temptell" and is capped at one line like the other labels, so
                // long values are cut off rather than wrapped.
                tellLabel.SetBinding(Label.TextProperty, "temptell");
                tellLabel.SetBinding(Label.FontSizeProperty, "fontsize");
                tellLayout.Children.Add(tellLabel);
                textColumn.Children.Add(tellLayout);

                itemLayout.Children.Add(textColumn);
                rowLayout.Children.Add(itemLayout);

                // The separator is a child of the outer row rather than the item block, so it lies
                // outside the tap area. Its 5-unit top and bottom margins give it space from the
                // item block.
                var separator = new BoxView
                {
                    Margin = new Thickness(0d, 5d, 0d, 5d),
                    HeightRequest = 1d,
                    BackgroundColor = Color.LightGray
                };
                rowLayout.Children.Add(separator);
                // The returned root carries the name scope set above.
                return rowLayout;
            }
        }
    }
}
