/*
 * Builds the view tree for a single row that shows item data, and takes every value it shows from
 * binding-context properties looked up by name. Two cached images, each wrapped in a framed
 * column, sit side by side with a column of labels. A tap recognizer covers the row, and a thin
 * grey line sits below it. The widths, the shared height, the corner radius, the margins, the font
 * size and the colours are also bound, so the item object sets the whole layout. If a name is
 * missing or misspelled on the item, that binding fails and the property keeps its default.
 */
using System;
using FFImageLoading.Forms;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class SerialByDevice : ContentPage
    {

        #region LoadDataTemplate

        /// <summary>
        /// Every call creates new, unshared views. The row therefore holds no state of its own, and
        /// all per-item values arrive through its BindingContext.
        /// </summary>
        View LoadDataTemplate()
        {
            // While the image loads, and when it fails to load, the local placeholder is shown.
            // Downsampling decodes the picture at the size it is laid out, not its full size, and
            // cached downloads are reused for seven days.
            CachedImage userImage = new CachedImage()
            {
                DownsampleToViewSize = true,
                CacheDuration = TimeSpan.FromDays(7),
                LoadingPlaceholder = "xprofile.png",
                ErrorPlaceholder = "xprofile.png",
                BackgroundColor = Color.White,
                HeightRequest = 500,
                Aspect = Aspect.Fill,
            };
            userImage.SetBinding(CachedImage.SourceProperty, "userimg");

            Frame userFrame = new Frame()
            {
                Padding = 1,
                Content = userImage
            };
            // Both frames bind the same frameedge and framemargin properties, so the two pictures
            // always share the same rounding and spacing.
            userFrame.SetBinding(Frame.CornerRadiusProperty, "frameedge");
            userFrame.SetBinding(View.MarginProperty, "framemargin");

            StackLayout userStack = new StackLayout()
            {
                Children =
                {
                    new Grid()
                    {
                        Children =
                        {
                            userFrame
                        }
                    }
                }
            };
            // Only the width differs between the two image columns, width1 here and width2 below.
            // Both use height1, which is also the height of the whole row, so the pictures line up
            // with it.
            userStack.SetBinding(VisualElement.WidthRequestProperty, "width1");
            userStack.SetBinding(VisualElement.HeightRequestProperty, "height1");

            CachedImage pigeonImage = new CachedImage()
            {
                DownsampleToViewSize = true,
                CacheDuration = TimeSpan.FromDays(7),
                LoadingPlaceholder = "xpigeon.png",
                ErrorPlaceholder = "xpigeon.png",
                BackgroundColor = Color.White,
                HeightRequest = 500,
                Aspect = Aspect.Fill,
            };
            pigeonImage.SetBinding(CachedImage.SourceProperty, "pigeonimg");

            Frame pigeonFrame = new Frame()
            {
                Padding = 1,
                Content = pigeonImage
            };
            pigeonFrame.SetBinding(Frame.CornerRadiusProperty, "frameedge");
            pigeonFrame.SetBinding(View.MarginProperty, "framemargin");

            StackLayout pigeonStack = new StackLayout()
            {
                Children =
                {
                    new Grid()
                    {
                        Children =
                        {
                            pigeonFrame
                        }
                    }
                }
            };
            pigeonStack.SetBinding(VisualElement.WidthRequestProperty, "width2");
            pigeonStack.SetBinding(VisualElement.HeightRequestProperty, "height1");

            // Every label binds the same fontsize, so changing that one value scales all the text
            // together.
            Label userNameLabel = new Label()
            {
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            userNameLabel.SetBinding(Label.TextProperty, "username");
            userNameLabel.SetBinding(Label.FontSizeProperty, "fontsize");
            userNameLabel.SetBinding(Label.TextColorProperty, "color1");

            Label tellLabel = new Label()
            {
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan",
                VerticalOptions = LayoutOptions.Start
            };
            tellLabel.SetBinding(Label.TextProperty, "tell");
            tellLabel.SetBinding(Label.FontSizeProperty, "fontsize");
            // Unlike the user name label, the other labels also bind margin1, so the offset of
            // these lines can be tuned apart from the name.
            tellLabel.SetBinding(View.MarginProperty, "margin1");
            tellLabel.SetBinding(Label.TextColorProperty, "color2");

            Label pelakLabel = new Label()
            {
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan",
                VerticalOptions = LayoutOptions.Start
            };
            pelakLabel.SetBinding(Label.TextProperty, "pelak");
            pelakLabel.SetBinding(Label.FontSizeProperty, "fontsize");
            pelakLabel.SetBinding(View.MarginProperty, "margin1");
            pelakLabel.SetBinding(Label.TextColorProperty, "color1");

            // This label is the only one not set to bold, and it uses color2 so that it stands out
            // from the pelak and salpelak values beside it.
            Label keshvarPelakLabel = new Label()
            {
                MaxLines = 1,
                FontFamily = "yekan",
                VerticalOptions = LayoutOptions.Start
            };
            keshvarPelakLabel.SetBinding(Label.TextProperty, "keshvarpelak");
            keshvarPelakLabel.SetBinding(Label.FontSizeProperty, "fontsize");
            keshvarPelakLabel.SetBinding(View.MarginProperty, "margin1");
            keshvarPelakLabel.SetBinding(Label.TextColorProperty, "color2");

            Label salPelakLabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1,
                FontFamily = "yekan",
                VerticalOptions = LayoutOptions.Start
            };
            salPelakLabel.SetBinding(Label.TextProperty, "salpelak");
            salPelakLabel.SetBinding(Label.FontSizeProperty, "fontsize");
            salPelakLabel.SetBinding(View.MarginProperty, "margin1");
            salPelakLabel.SetBinding(Label.TextColorProperty, "color1");

            //جزئیات
            StackLayout detailStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    new StackLayout()
                    {
                        // Each group gets its own inner stack, so pelakLabel, keshvarPelakLabel
                        // and salPelakLabel sit on one line while the name and tell take a line
                        // each.
                        Orientation = StackOrientation.Vertical,
                        Children =
                        {
                            userNameLabel
                        }
                    },
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            tellLabel
                        }
                    },
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            pelakLabel,
                            keshvarPelakLabel,
                            salPelakLabel
                        }
                    }
                }
            };
            // The total row width is width1 + width2 + width3 plus two default spacings of 6
            // between the columns. For example, 80 + 80 + 200 + 12 = 372.
            detailStack.SetBinding(VisualElement.WidthRequestProperty, "width3");

            // CommandParameter is bound to id, so slTag_Tapped can read the tapped item's id from
            // the event's TappedEventArgs.Parameter.
            TapGestureRecognizer slTag = new TapGestureRecognizer();
            slTag.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
            slTag.Tapped += slTag_Tapped;

            StackLayout rowStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    userStack,
                    pigeonStack,
                    detailStack
                }
            };
            rowStack.SetBinding(VisualElement.HeightRequestProperty, "height1");
            // The recognizer goes on the row rather than on a child, so the images and the labels
            // together form one tap target.
            rowStack.GestureRecognizers.Add(slTag);

            // The separator is 1 unit high with 5 units above and 5 below. The outer stack's
            // default spacing adds more space between the row and the line.
            StackLayout SLMain = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    rowStack,
                    new BoxView(){Margin = new Thickness(0,5,0,5), HeightRequest=1,BackgroundColor=Color.LightGray}
                }
            };

            return SLMain;
        }

        #endregion

    }
}
