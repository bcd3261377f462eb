/*
 * Builds the row view for a list of race results. CreateItemTemplate hands Xamarin.Forms a
 * factory, and CreateItemView builds one fresh view tree for each row. Each tree has three columns
 * (photo, details, result) above a thin separator. Every value shown, along with sizes, margins
 * and paddings, is bound by property name to the row's BindingContext, so the bound item controls
 * both content and layout. CreateTextLabel and CreateIconLabel share the "fontsize" binding, which
 * keeps text, icons and the gender image at one scale.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class ViewOnlineRahkesh
    {
        private DataTemplate CreateItemTemplate()
        {
            // Passing the method as a factory means each row gets its own views and recognizer. A
            // single shared instance cannot sit in more than one row.
            return new DataTemplate(CreateItemView);
        }

        private View CreateItemView()
        {
            // The item's "rotbe" value becomes the CommandParameter, so itemClick_Tapped can read
            // it from the tapped recognizer and tell rows apart.
            var itemClick = new TapGestureRecognizer();
            itemClick.SetBinding(TapGestureRecognizer.CommandParameterProperty, "rotbe");
            itemClick.Tapped += itemClick_Tapped;

            // Photo column
            var pigeonImage = new CachedImage
            {
                DownsampleToViewSize = true,
                CacheDuration = TimeSpan.FromDays(7),
                BackgroundColor = Color.White,
                HeightRequest = 500,
                Aspect = Aspect.Fill
            };
            // The image requests a height of 500 but sits inside a column whose height is bound to
            // "height1". With Aspect.Fill it stretches to whatever size the column gives it.
            pigeonImage.SetBinding(CachedImage.SourceProperty, "pigeonimg");

            // The 1-unit padding leaves a thin border of frame around the photo. Corner radius and
            // margin are set per item.
            var imageFrame = new Frame
            {
                Padding = new Thickness(1),
                Content = pigeonImage
            };
            imageFrame.SetBinding(Frame.CornerRadiusProperty, "frameedge");
            imageFrame.SetBinding(View.MarginProperty, "framemargin");

            var imageGrid = new Grid();
            imageGrid.Children.Add(imageFrame);

            var imageColumn = new StackLayout();
            // The photo column width comes from "col1". The details column uses "col2" and the
            // result column uses "col3", so the item sets how the row's width is divided.
            imageColumn.SetBinding(VisualElement.WidthRequestProperty, "col1");
            // The photo and details columns both bind their height to "height1", so they stay the
            // same height.
            imageColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");
            imageColumn.Children.Add(imageGrid);

            // Pigeon details column
            var nameRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            nameRow.Children.Add(CreateTextLabel("rotbe", Color.Blue));
            nameRow.Children.Add(CreateTextLabel("pigeonname", Color.DarkBlue));

            var ringRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0)
            };
            // "textmargin" is bound on every row after the first in a column, but not on nameRow
            // or endTimeRow. The margin therefore only adds space between rows, not above the
            // first one.
            ringRow.SetBinding(View.MarginProperty, "textmargin");
            ringRow.Children.Add(CreateTextLabel("sall", Color.DarkBlue));
            ringRow.Children.Add(CreateTextLabel("ringcountry", Color.Black));
            ringRow.Children.Add(CreateTextLabel("pelak", Color.Blue));

            var genderImage = new CachedImage
            {
                DownsampleToViewSize = true,
                CacheDuration = TimeSpan.FromDays(7),
                Aspect = Aspect.AspectFit
            };
            genderImage.SetBinding(CachedImage.SourceProperty, "gender");
            // Binding width and height to "fontsize" makes the gender image a square the size of
            // the text beside it.
            genderImage.SetBinding(VisualElement.HeightRequestProperty, "fontsize");
            genderImage.SetBinding(VisualElement.WidthRequestProperty, "fontsize");

            var colorRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            colorRow.SetBinding(View.MarginProperty, "textmargin");
            colorRow.Children.Add(genderImage);
            colorRow.Children.Add(CreateTextLabel("pigeoncolor", Color.Black));

            var detailsColumn = new StackLayout { Spacing = 0 };
            detailsColumn.SetBinding(Layout.PaddingProperty, "col2padding");
            detailsColumn.SetBinding(VisualElement.WidthRequestProperty, "col2");
            detailsColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");
            detailsColumn.Children.Add(nameRow);
            detailsColumn.Children.Add(ringRow);
            detailsColumn.Children.Add(colorRow);

            // Race result column
            var endTimeLabel = CreateTextLabel("endtime", Color.FromHex("#555555"));
            endTimeLabel.VerticalTextAlignment = TextAlignment.Center;

            var endTimeRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // Icon labels have fixed text and take only their font size from the item.
            endTimeRow.Children.Add(CreateIconLabel("🕑"));
            endTimeRow.Children.Add(endTimeLabel);

            var raceTimeLabel = CreateTextLabel("timerace", Color.FromHex("#666666"));
            raceTimeLabel.VerticalTextAlignment = TextAlignment.Center;

            var raceTimeRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            raceTimeRow.SetBinding(View.MarginProperty, "textmargin");
            raceTimeRow.Children.Add(CreateIconLabel("⏳"));
            raceTimeRow.Children.Add(raceTimeLabel);

            var speedLabel = CreateTextLabel("speed", Color.FromHex("#777777"));
            speedLabel.VerticalTextAlignment = TextAlignment.Center;

            // Built directly rather than with CreateTextLabel, so it keeps the default font
            // family. FillAndExpand lets it take the width left in the speed row after the icon
            // and speed label.
            var deviceLabel = new Label
            {
                MaxLines = 1,
                Margin = new Thickness(0),
                TextColor = Color.FromHex("#88CCDD"),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            deviceLabel.SetBinding(Label.TextProperty, "device");
            deviceLabel.SetBinding(Label.FontSizeProperty, "fontsize");

            var speedRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            speedRow.SetBinding(View.MarginProperty, "textmargin");
            speedRow.Children.Add(CreateIconLabel("⚡"));
            speedRow.Children.Add(speedLabel);
            speedRow.Children.Add(deviceLabel);

            // LayoutOptions.End pushes the result rows to the bottom of the row. This column has
            // no height binding, unlike the other two.
            var resultColumn = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Spacing = 0
            };
            resultColumn.SetBinding(Layout.PaddingProperty, "col2padding");
            resultColumn.SetBinding(VisualElement.WidthRequestProperty, "col3");
            resultColumn.Children.Add(endTimeRow);
            resultColumn.Children.Add(raceTimeRow);
            resultColumn.Children.Add(speedRow);

            // Row
            var itemRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // The tap is attached to the three-column row only, so taps on the separator do
            // nothing.
            itemRow.GestureRecognizers.Add(itemClick);
            itemRow.Children.Add(imageColumn);
            itemRow.Children.Add(detailsColumn);
            itemRow.Children.Add(resultColumn);

            // A 1-unit light line with 5 units above and below separates this row from the next.
            var separator = new BoxView
            {
                Margin = new Thickness(0, 5, 0, 5),
                HeightRequest = 1,
                BackgroundColor = Color.LightGray
            };

            var root = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            root.Children.Add(itemRow);
            root.Children.Add(separator);
            return root;
        }

        /// <summary>
        /// Makes a single-line bold label whose text is bound to the given path. Its font size is
        /// bound to "fontsize" on the same item, so all text in a row scales together.
        /// </summary>
        private static Label CreateTextLabel(string path, Color textColor)
        {
            var label = new Label
            {
                MaxLines = 1,
                Margin = new Thickness(0),
                TextColor = textColor,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            label.SetBinding(Label.TextProperty, path);
            label.SetBinding(Label.FontSizeProperty, "fontsize");
            return label;
        }

        /// <summary>
        /// Gives the icon the row's "fontsize" so it lines up with the centred text beside it.
        /// </summary>
        private static Label CreateIconLabel(string icon)
        {
            var label = new Label
            {
                Text = icon,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            label.SetBinding(Label.FontSizeProperty, "fontsize");
            return label;
        }
    }
}
