/*
 * Defines a page that shows a list of races, with its binding context set to the shared collection
 * App.gc.observableracelists. LoadRaceItemTemplate builds each race row in code: an image in a
 * framed box beside a text column. Sizes, margins and font sizes are bound to properties of the
 * row's item. Captions are bound to a "Loc" resource object. Tapping a row passes that row's f_id
 * to raceitemrun_Tapped, which stores the matching entry from App.gc.athleteracesdata in
 * App.gc.selectedathleterace before pushing ClubRaceMax.
 */
using FFImageLoading.Forms;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubRaceList : ContentPage
    {
        public ClubRaceList()
        {
            InitializeComponent();
            this.BindingContext = App.gc.observableracelists;
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only iOS gets 30 units of top padding; other platforms keep the default zero
                // padding.
                this.Padding = new Thickness(0, 30, 0, 0);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // A new ClubMax page is pushed instead of popping this one, so each back press adds a
            // page to the navigation stack.
            Navigation.PushAsync(new ClubMax());
            // Returning true marks the back press as handled, which stops the default pop.
            return true;
        }

        private void raceitemrun_Tapped(object sender, EventArgs e)
        {
            // The sender is expected to be the row StackLayout that owns the tap recognizer; for
            // any other sender the as-cast yields null and the next line throws.
            var rc = (sender as StackLayout);
            // The first recognizer is read because the template attaches exactly one, whose
            // CommandParameter is bound to the row's f_id.
            string parameter = (string)rc.GestureRecognizers[0].CommandParameter;
            // First() throws InvalidOperationException when no entry has this id; when several
            // match, the earliest one is used.
            var tiles = App.gc.athleteracesdata.Where(tt => tt.id == parameter).First();
            // The selection is stored in shared state before the push so that the next page can
            // read it.
            App.gc.selectedathleterace = tiles;
            Navigation.PushAsync(new ClubRaceMax());
        }

        private View LoadRaceItemTemplate()
        {
            object loc;
            // Page resources are checked first, then application resources; the indexer throws
            // KeyNotFoundException if neither holds "Loc".
            if (!Resources.TryGetValue("Loc", out loc))
                loc = Application.Current.Resources["Loc"];

            // Builds a label whose text comes from a property of the row's binding context, with
            // its size taken from infosize.
            Label InfoLabel(string path, Color color)
            {
                var label = new Label { FontFamily = "yekan", TextColor = color };
                label.SetBinding(Label.TextProperty, path);
                label.SetBinding(Label.FontSizeProperty, "infosize");
                return label;
            }

            Label LocLabel(string key, Color color)
            {
                var label = new Label { FontFamily = "yekan", TextColor = color };
                // The text is bound to an indexer path such as "[distance]" on the Loc object
                // rather than on the row item, while the font size still follows the row.
                label.SetBinding(Label.TextProperty, new Binding(key, source: loc));
                label.SetBinding(Label.FontSizeProperty, "infosize");
                return label;
            }

            StackLayout InfoRow(params View[] children)
            {
                var row = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal };
                // Each info row takes its margin from the item's textmargin property.
                row.SetBinding(View.MarginProperty, "textmargin");
                foreach (var child in children)
                    row.Children.Add(child);
                return row;
            }

            var tap = new TapGestureRecognizer();
            // The f_id bound here is the parameter that raceitemrun_Tapped reads to find the race.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "f_id");
            tap.Tapped += raceitemrun_Tapped;

            // The image is downsampled to its view size and cached for seven days, and Aspect.Fill
            // stretches it to fill the frame.
            var image = new CachedImage
            {
                DownsampleToViewSize = true,
                CacheDuration = TimeSpan.FromDays(7),
                BackgroundColor = Color.White,
                HeightRequest = 500,
                Aspect = Aspect.Fill
            };
            image.SetBinding(CachedImage.SourceProperty, "imagefilename");

            var frame = new Frame { BorderColor = Color.DarkBlue, Padding = new Thickness(1), Content = image };
            frame.SetBinding(Frame.CornerRadiusProperty, "frameedge");
            frame.SetBinding(View.MarginProperty, "framemargin");

            var imageBox = new StackLayout { Children = { new Grid { Children = { frame } } } };
            // The image box takes col1 as its width and col0 as its height; the text column uses
            // col2 and the same col0, so both halves share one height.
            imageBox.SetBinding(VisualElement.WidthRequestProperty, "col1");
            imageBox.SetBinding(VisualElement.HeightRequestProperty, "col0");

            var idLabel = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan",
                MaxLines = 1,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            idLabel.SetBinding(Label.TextProperty, "f_id");
            idLabel.SetBinding(Label.FontSizeProperty, "clubsize");

            var subjectLabel = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan",
                MaxLines = 1,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            subjectLabel.SetBinding(Label.TextProperty, "f_subject");
            subjectLabel.SetBinding(View.MarginProperty, "textmargin2");
            subjectLabel.SetBinding(Label.FontSizeProperty, "clubsize");

            // The pigeon count is followed by the localized "[pigeon1]" caption, and both are
            // shown in red on the title line.
            var countLabel = InfoLabel("pigeoncount", Color.Red);
            countLabel.SetBinding(View.MarginProperty, "textmargin3");
            countLabel.MaxLines = 1;
            countLabel.FontAttributes = FontAttributes.Bold;
            countLabel.VerticalOptions = LayoutOptions.Center;

            var pigeonLabel = LocLabel("[pigeon1]", Color.Red);
            pigeonLabel.MaxLines = 1;
            pigeonLabel.VerticalOptions = LayoutOptions.Center;

            var titleRow = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Children = { idLabel, subjectLabel, countLabel, pigeonLabel }
            };

            var clubNameLabel = InfoLabel("namebashga", Color.Black);
            clubNameLabel.SetBinding(View.MarginProperty, "textmargin2");

            var kilometerLabel = InfoLabel("f_kilometr", Color.Blue);
            kilometerLabel.SetBinding(View.MarginProperty, "textmargin3");
            kilometerLabel.FontAttributes = FontAttributes.Bold;

            var startLabel = InfoLabel("startdatetime", Color.Green);
            startLabel.SetBinding(View.MarginProperty, "textmargin2");
            startLabel.FontAttributes = FontAttributes.Bold;

            var privateLabel = InfoLabel("khososi", Color.Black);
            // This label fills the rest of its row and aligns its text to the end, placing it
            // opposite the "[future_race]" caption.
            privateLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            privateLabel.HorizontalTextAlignment = TextAlignment.End;

            var textColumn = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0),
                Children =
                {
                    titleRow,
                    InfoRow(InfoLabel("f_clubid", Color.Black), clubNameLabel),
                    InfoRow(LocLabel("[distance]", Color.Blue), kilometerLabel, LocLabel("[fly_km]", Color.Blue)),
                    InfoRow(LocLabel("[frees]", Color.Green), startLabel),
                    InfoRow(LocLabel("[future_race]", Color.Red), privateLabel)
                }
            };
            // The padding, width and height of the text column all come from bindings on the row
            // item.
            textColumn.SetBinding(Layout.PaddingProperty, "textpadding");
            textColumn.SetBinding(VisualElement.WidthRequestProperty, "col2");
            textColumn.SetBinding(VisualElement.HeightRequestProperty, "col0");

            var item = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { imageBox, textColumn }
            };
            // The recognizer is placed on the inner row, so taps on the divider below it are not
            // handled.
            item.GestureRecognizers.Add(tap);

            // Each row is wrapped together with a 1-unit light gray divider that has 5 units of
            // space above and below it.
            return new StackLayout
            {
                Children =
                {
                    item,
                    new BoxView { Margin = new Thickness(0, 5, 0, 5), HeightRequest = 1, BackgroundColor = Color.LightGray }
                }
            };
        }
    }
}
