/*
 * Builds, in code rather than XAML, the view tree for one list row: a vertical stack holding a
 * horizontal three-column row and a thin separator line beneath it. Every varying value (text,
 * images, sizes, margins, font sizes, visibility) comes from a binding path, so the layout only
 * takes shape once the row's BindingContext is set to an item that exposes those property names.
 * Tapping the row forwards that item's "id" to itemClickMaghameMorabian_Tapped on root. Each call
 * to LoadDataTemplate returns a new, unshared tree.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace MELVOTIX {
    public partial class ViewOnlineRace3 : ContentPage {
        private sealed partial class MaghamMorabianTemplate {
            internal object LoadDataTemplate() {
                // Outer container with zero spacing, so the row and the separator touch, and only
                // the separator's own margin puts space between rows.
                var stackMain = new StackLayout();
                stackMain.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                stackMain.SetValue(StackLayout.SpacingProperty, 0d);

                var stackInternetPic = new StackLayout();
                stackInternetPic.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                stackInternetPic.SetValue(StackLayout.SpacingProperty, 0d);

                // The gesture sits on the horizontal row, not on stackMain, so taps on the
                // separator area do not fire it.
                var tapGestureRecognizer = new TapGestureRecognizer();
                // Binding paths are matched by name against the item, and a path that does not
                // resolve leaves the property at its default without throwing. That applies to
                // every binding below, so renaming an item property silently blanks its view. Here
                // the bound "id" reaches the Tapped handler through TappedEventArgs.Parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("id"));
                tapGestureRecognizer.Tapped += root.itemClickMaghameMorabian_Tapped;
                stackInternetPic.GestureRecognizers.Add(tapGestureRecognizer);

                // First column, with its width from "col3" and its height from "height1". The
                // picture and text columns share that height, so the three columns line up
                // vertically.
                var stackThQ = new StackLayout();
                stackThQ.SetBinding(VisualElement.WidthRequestProperty, new Binding("col3"));
                stackThQ.SetBinding(VisualElement.HeightRequestProperty, new Binding("height1"));
                stackThQ.SetValue(StackLayout.SpacingProperty, 0d);

                // Cup image and rank label sit side by side with "numberpadding" around them.
                // Their visibility comes from two separate flags, "showcup" and "shownumber", so a
                // row can show the cup, the number, both, or neither.
                var stackThQ1 = new StackLayout();
                stackThQ1.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                stackThQ1.SetBinding(Layout.PaddingProperty, new Binding("numberpadding"));

                var cupImage = new CachedImage();
                cupImage.SetBinding(VisualElement.WidthRequestProperty, new Binding("cupwidth"));
                cupImage.SetBinding(View.MarginProperty, new Binding("medalmargin"));
                cupImage.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                cupImage.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                cupImage.SetBinding(CachedImage.SourceProperty, new Binding("cupimg"));
                // FFImageLoading keeps the downloaded image for seven days, and downsampling
                // decodes it at the view's size instead of its full resolution, which keeps memory
                // low in long lists.
                cupImage.SetValue(CachedImage.CacheDurationProperty, TimeSpan.FromDays(7));
                cupImage.SetValue(CachedImage.DownsampleToViewSizeProperty, true);
                cupImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("showcup"));
                cupImage.SetValue(CachedImage.AspectProperty, Aspect.AspectFit);
                stackThQ1.Children.Add(cupImage);

                var label13 = new Label();
                label13.SetBinding(Label.TextProperty, new Binding("rotbe"));
                // The label's width is bound to "col1", the same value that sizes the picture
                // column, and not to this column's "col3".
                label13.SetBinding(VisualElement.WidthRequestProperty, new Binding("col1"));
                label13.SetBinding(VisualElement.HeightRequestProperty, new Binding("height1"));
                label13.SetBinding(VisualElement.IsVisibleProperty, new Binding("shownumber"));
                label13.SetValue(Label.MaxLinesProperty, 1);
                label13.SetBinding(Label.FontSizeProperty, new Binding("fontsize2"));
                label13.SetValue(View.MarginProperty, new Thickness(0));
                label13.SetValue(Label.TextColorProperty, Color.Blue);
                label13.SetValue(VisualElement.BackgroundColorProperty, Color.WhiteSmoke);
                label13.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
                label13.SetValue(Label.FontFamilyProperty, "yekan");
                label13.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
                label13.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                stackThQ1.Children.Add(label13);
                stackThQ.Children.Add(stackThQ1);
                stackInternetPic.Children.Add(stackThQ);

                // Second column, holding the rounded picture. Its width and height come from
                // "col1" and "height1".
                var stackPic = new StackLayout();
                stackPic.SetBinding(VisualElement.WidthRequestProperty, new Binding("col1"));
                stackPic.SetBinding(VisualElement.HeightRequestProperty, new Binding("height1"));

                // Despite its name this is a Grid, and it holds only the frame.
                var image = new Grid();

                var frame = new Frame();
                // The corner radius comes from "frameedge". A padding of 1 leaves a one-unit
                // border of the frame visible around the picture.
                frame.SetBinding(Frame.CornerRadiusProperty, new Binding("frameedge"));
                frame.SetValue(Layout.PaddingProperty, new Thickness(1));
                frame.SetBinding(View.MarginProperty, new Binding("framemargin"));

                var cachedImage27 = new CachedImage();
                cachedImage27.SetBinding(CachedImage.SourceProperty, new Binding("img"));
                cachedImage27.SetValue(VisualElement.BackgroundColorProperty, Color.White);
                cachedImage27.SetValue(CachedImage.CacheDurationProperty, TimeSpan.FromDays(7));
                cachedImage27.SetValue(CachedImage.DownsampleToViewSizeProperty, true);
                // The same placeholder is used while loading and on error, so an empty,
                // unreachable or broken "img" source shows xprofile.png instead of an empty box.
                cachedImage27.SetValue(CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("xprofile.png"));
                cachedImage27.SetValue(CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("xprofile.png"));
                // A fixed height request of 256 applies while the column's height comes from
                // "height1". With Aspect.Fill the picture is stretched to fill whatever area
                // layout gives it, so its proportions may change.
                cachedImage27.SetValue(VisualElement.HeightRequestProperty, 256d);
                cachedImage27.SetValue(CachedImage.AspectProperty, Aspect.Fill);
                frame.SetValue(ContentView.ContentProperty, cachedImage27);

                image.Children.Add(frame);
                stackPic.Children.Add(image);
                stackInternetPic.Children.Add(stackPic);

                // Third column for the text lines, sized by "col2", "col2padding" and "height1".
                // The three line stacks below all take the same "textmargin", so they share one
                // indent.
                var stackDesc1 = new StackLayout();
                stackDesc1.SetBinding(Layout.PaddingProperty, new Binding("col2padding"));
                stackDesc1.SetBinding(VisualElement.WidthRequestProperty, new Binding("col2"));
                stackDesc1.SetBinding(VisualElement.HeightRequestProperty, new Binding("height1"));
                stackDesc1.SetValue(StackLayout.SpacingProperty, 0d);

                var stackDesc3 = new StackLayout();
                stackDesc3.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                stackDesc3.SetValue(Layout.PaddingProperty, new Thickness(0));
                stackDesc3.SetBinding(View.MarginProperty, new Binding("textmargin"));

                var label36 = new Label();
                // This line shows a single space and no binding, so it works as a blank first line
                // whose height follows "fontsize". It pushes the name and the "temptell" line down
                // by one line height.
                label36.SetValue(Label.TextProperty, " ");
                label36.SetValue(Label.MaxLinesProperty, 1);
                label36.SetBinding(Label.FontSizeProperty, new Binding("fontsize"));
                label36.SetValue(View.MarginProperty, new Thickness(0));
                label36.SetValue(Label.TextColorProperty, Color.Black);
                label36.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
                label36.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                stackDesc3.Children.Add(label36);
                stackDesc1.Children.Add(stackDesc3);

                var stackDesc4 = new StackLayout();
                stackDesc4.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                stackDesc4.SetValue(Layout.PaddingProperty, new Thickness(0));
                stackDesc4.SetBinding(View.MarginProperty, new Binding("textmargin"));

                var label39 = new Label();
                // The name uses "fontsize2", the same size key as the rank label. The blank line
                // and the "temptell" line use "fontsize", so the item can size the name and rank
                // apart from the other lines.
                label39.SetBinding(Label.TextProperty, new Binding("name"));
                label39.SetValue(Label.MaxLinesProperty, 1);
                label39.SetBinding(Label.FontSizeProperty, new Binding("fontsize2"));
                label39.SetValue(View.MarginProperty, new Thickness(0));
                label39.SetValue(Label.TextColorProperty, Color.Green);
                label39.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
                label39.SetValue(Label.FontFamilyProperty, "yekan");
                label39.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
                label39.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                stackDesc4.Children.Add(label39);
                stackDesc1.Children.Add(stackDesc4);

                var stackDesc5 = new StackLayout();
                stackDesc5.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                stackDesc5.SetBinding(View.MarginProperty, new Binding("textmargin"));

                var label43 = new Label();
                // MaxLines of 1 keeps each text line to a single row, so a long "temptell" value
                // cannot grow the row past "height1".
                label43.SetBinding(Label.TextProperty, new Binding("temptell"));
                label43.SetValue(Label.MaxLinesProperty, 1);
                label43.SetBinding(Label.FontSizeProperty, new Binding("fontsize"));
                label43.SetValue(View.MarginProperty, new Thickness(0));
                label43.SetValue(Label.TextColorProperty, Color.DarkBlue);
                label43.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
                label43.SetValue(Label.FontFamilyProperty, "yekan");
                label43.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
                label43.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                stackDesc5.Children.Add(label43);
                stackDesc1.Children.Add(stackDesc5);

                stackInternetPic.Children.Add(stackDesc1);
                stackMain.Children.Add(stackInternetPic);

                // Separator line one unit tall, with 5 units above and below. Each row therefore
                // ends with 11 units of vertical space after its content.
                var boxView62 = new BoxView();
                boxView62.SetValue(View.MarginProperty, new Thickness(0, 5, 0, 5));
                boxView62.SetValue(VisualElement.HeightRequestProperty, 1.0);
                boxView62.SetValue(VisualElement.BackgroundColorProperty, Color.LightGray);
                stackMain.Children.Add(boxView62);

                // The caller receives the whole tree typed as object, with stackMain as its root.
                return stackMain;
            }
        }
    }
}
