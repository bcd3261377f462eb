/*
 * Builds, in code, the view tree for one row of an online race list: a photo column, a details
 * column with title, ring plate and colour, and a result column with owner, time, speed and
 * device, followed by a separator line. Every shown value comes from a binding path resolved
 * against the returned view's binding context, so each call produces a fresh tree that any item
 * with matching properties can fill. Widths, heights, paddings, margins, corner radii and font
 * size are bound as well, so the item supplies its own layout metrics. Four static helpers create
 * the repeated label styles, and each of them binds font size to "fontsize". Tapping the row
 * raises itemClick_Tapped, with the item's "rotbe" value as the command parameter.
 */
using System;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class ViewOnlineRace : ContentPage
    {
        /// <summary>
        /// DarkGray serves as both border and fill of the ring plate frame and as the owner name
        /// colour; MidGray colours the time and LightMidGray the speed.
        /// </summary>
        private static readonly Color DarkGray = Color.FromHex("#555555");
        private static readonly Color MidGray = Color.FromHex("#666666");
        private static readonly Color LightMidGray = Color.FromHex("#777777");

        /// <summary>
        /// Returns a vertical stack holding one horizontal row and a separator. No data is read
        /// here; a binding path that is missing from the binding context leaves that property at
        /// its default.
        /// </summary>
        private View CreateRaceItemView()
        {
            var itemLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            // The gap between the row and the separator comes from the item's "pspacing" value.
            itemLayout.SetBinding(StackLayout.SpacingProperty, "pspacing");

            var itemClick = new TapGestureRecognizer { StyleId = "itemClick" };
            // Registering the recognizer in a name scope attached to this item makes it findable
            // by the name "itemClick" within this item's own tree. Each call gets a separate
            // scope, so repeated items don't clash.
            var nameScope = new NameScope();
            NameScope.SetNameScope(itemLayout, nameScope);
            ((INameScope)nameScope).RegisterName("itemClick", itemClick);

            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // The tapped handler receives this bound value as the Parameter of its
            // TappedEventArgs.
            itemClick.SetBinding(TapGestureRecognizer.CommandParameterProperty, "rotbe");
            itemClick.Tapped += itemClick_Tapped;
            // The recognizer sits on the row, not the outer stack, so taps on the separator do not
            // fire it.
            rowLayout.GestureRecognizers.Add(itemClick);

            // Photo column
            var photoColumn = new StackLayout();
            // Photo column size is bound to "col1" and "height1".
            photoColumn.SetBinding(VisualElement.WidthRequestProperty, "col1");
            photoColumn.SetBinding(VisualElement.HeightRequestProperty, "height1");

            var photoGrid = new Grid();
            var photoFrame = new Frame
            {
                Padding = new Thickness(1)
            };
            photoFrame.SetBinding(Frame.CornerRadiusProperty, "frameedge");
            photoFrame.SetBinding(View.MarginProperty, "framemargin");

            // Images are cached in memory only, for up to seven days. The same local placeholder
            // shows while loading and after a failed load. DownsampleToViewSize decodes at the
            // view's size, and Fill stretches the picture without keeping its aspect ratio.
            var pigeonImage = new CachedImage
            {
                CacheType = CacheType.Memory,
                BackgroundColor = Color.White,
                CacheDuration = TimeSpan.FromDays(7),
                LoadingPlaceholder = ImageSource.FromFile("xpigeon.png"),
                ErrorPlaceholder = ImageSource.FromFile("xpigeon.png"),
                DownsampleToViewSize = true,
                HeightRequest = 256,
                Aspect = Aspect.Fill
            };
            pigeonImage.SetBinding(CachedImage.SourceProperty, "pigeonimg");

            photoFrame.Content = pigeonImage;
            photoGrid.Children.Add(photoFrame);
            photoColumn.Children.Add(photoGrid);
            rowLayout.Children.Add(photoColumn);

            // Pigeon details column
            var detailsColumn = new StackLayout
            {
                Spacing = 0
            };
            // The details and result columns share the "col2padding" padding but take separate
            // widths from "col2" and "col3".
            detailsColumn.SetBinding(Layout.PaddingProperty, "col2padding");
            detailsColumn.SetBinding(VisualElement.WidthRequestProperty, "col2");

            var titleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // Title line: index and "srotbe" in dark blue, then the pigeon name in blue.
            titleLayout.Children.Add(CreateTitleLabel("index", Color.DarkBlue));
            titleLayout.Children.Add(CreateTitleLabel("srotbe", Color.DarkBlue));
            titleLayout.Children.Add(CreateTitleLabel("pigeonname", Color.Blue));
            detailsColumn.Children.Add(titleLayout);

            var plateLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Spacing = 1
            };
            plateLayout.SetBinding(View.MarginProperty, "textmargin2");

            // The frame's dark fill shows through the one-unit spacing between the plate labels,
            // which carry their own "pelakcolor" background, so it draws dividers between the
            // three segments.
            var plateFrame = new Frame
            {
                BorderColor = DarkGray,
                BackgroundColor = DarkGray,
                Padding = new Thickness(0)
            };
            // Corner radius is bound to "fontsize", so the plate's rounding grows with the text
            // size.
            plateFrame.SetBinding(Frame.CornerRadiusProperty, "fontsize");

            var plateParts = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 1,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            // The two outer segments take the bound "pelakpadding", while the middle country
            // segment gets a fixed padding of 2 on every side.
            var seasonLabel = CreatePlateLabel("sall");
            seasonLabel.SetBinding(Label.PaddingProperty, "pelakpadding");
            plateParts.Children.Add(seasonLabel);

            var countryLabel = CreatePlateLabel("ringcountry");
            countryLabel.Padding = new Thickness(2);
            plateParts.Children.Add(countryLabel);

            var ringLabel = CreatePlateLabel("pelak");
            ringLabel.SetBinding(Label.PaddingProperty, "pelakpadding");
            plateParts.Children.Add(ringLabel);

            plateFrame.Content = plateParts;
            plateLayout.Children.Add(plateFrame);
            detailsColumn.Children.Add(plateLayout);

            var colorLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // The gender icon is a square whose side equals "fontsize", so it matches the height
            // of the colour text beside it.
            var genderImage = new CachedImage
            {
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFit
            };
            genderImage.SetBinding(CachedImage.SourceProperty, "gender");
            genderImage.SetBinding(VisualElement.HeightRequestProperty, "fontsize");
            genderImage.SetBinding(VisualElement.WidthRequestProperty, "fontsize");
            colorLayout.Children.Add(genderImage);

            var colorLabel = CreateInfoLabel("pigeoncolor", Color.Black);
            colorLayout.Children.Add(colorLabel);
            detailsColumn.Children.Add(colorLayout);
            rowLayout.Children.Add(detailsColumn);

            // Race result column
            var resultColumn = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Spacing = 0
            };
            resultColumn.SetBinding(Layout.PaddingProperty, "col2padding");
            resultColumn.SetBinding(VisualElement.WidthRequestProperty, "col3");

            var ownerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // Icon labels carry fixed emoji text; only their size follows the item.
            ownerLayout.Children.Add(CreateIconLabel("👤"));
            ownerLayout.Children.Add(CreateInfoLabel("username", DarkGray));
            resultColumn.Children.Add(ownerLayout);

            var timeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // Only the time and speed lines take "textmargin"; the owner line has none.
            timeLayout.SetBinding(View.MarginProperty, "textmargin");
            timeLayout.Children.Add(CreateIconLabel("⏳"));
            timeLayout.Children.Add(CreateInfoLabel("timerace", MidGray));
            resultColumn.Children.Add(timeLayout);

            var speedLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            speedLayout.SetBinding(View.MarginProperty, "textmargin");
            speedLayout.Children.Add(CreateIconLabel("⚡"));
            speedLayout.Children.Add(CreateInfoLabel("speed", LightMidGray));

            // FillAndExpand lets the device text take whatever width is left in the speed line
            // after the icon and the speed value. Unlike the info labels, it does not set the
            // "yekan" font.
            var deviceLabel = new Label
            {
                MaxLines = 1,
                Margin = new Thickness(0),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            deviceLabel.SetBinding(Label.TextProperty, "device");
            deviceLabel.SetBinding(Label.FontSizeProperty, "fontsize");
            speedLayout.Children.Add(deviceLabel);

            resultColumn.Children.Add(speedLayout);
            rowLayout.Children.Add(resultColumn);
            itemLayout.Children.Add(rowLayout);

            // A one-unit light gray line closes each item below the row.
            var separator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.LightGray
            };
            itemLayout.Children.Add(separator);

            return itemLayout;
        }

        /// <summary>
        /// Bold, single-line "yekan" label aligned to the start. The caller picks the text path and
        /// colour.
        /// </summary>
        private static Label CreateTitleLabel(string textPath, Color textColor)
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
            label.SetBinding(Label.TextProperty, textPath);
            label.SetBinding(Label.FontSizeProperty, "fontsize");
            return label;
        }

        /// <summary>
        /// Plate segment label. FillAndExpand vertically lets the bound "pelakcolor" background
        /// cover the full plate height. It sets no margin or font family of its own.
        /// </summary>
        private static Label CreatePlateLabel(string textPath)
        {
            var label = new Label
            {
                MaxLines = 1,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Start
            };
            label.SetBinding(Label.TextProperty, textPath);
            label.SetBinding(Label.FontSizeProperty, "fontsize");
            label.SetBinding(VisualElement.BackgroundColorProperty, "pelakcolor");
            return label;
        }

        /// <summary>
        /// Same as the title label, except that the text is centred vertically, which lines it up
        /// with the icon or gender image beside it.
        /// </summary>
        private static Label CreateInfoLabel(string textPath, Color textColor)
        {
            var label = new Label
            {
                MaxLines = 1,
                Margin = new Thickness(0),
                TextColor = textColor,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan",
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            label.SetBinding(Label.TextProperty, textPath);
            label.SetBinding(Label.FontSizeProperty, "fontsize");
            return label;
        }

        /// <summary>
        /// Label with fixed text. Only its font size is bound, to "fontsize", so icons scale with
        /// the rest of the row.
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
