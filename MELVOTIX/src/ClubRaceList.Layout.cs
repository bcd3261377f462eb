/*
 * Builds the race-list page in code as a six-row grid: title, three tab buttons, spinner and retry
 * panel, a pull-to-refresh area with three lists, an "only my club" toggle and a footer. All three
 * lists bind to "Timers" on a MainViewModel binding context. Each list takes its item template
 * from its own loader, which receives the template, the list and its containers up to the page.
 * Texts bind to keys of the "Loc" resource.
 */
using System;
using System.Text.Json;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace MELVOTIX
{
    public partial class ClubRaceList : ContentPage
    {
        public string pagetype = "all"; //display club_owner's ads only or all races
        public bool InternetIteAccess;
        public static string allrouter { get; set; }

        private Label lblTitle;
        private StackLayout tabtitlerun;
        private Button btnrun;
        private StackLayout tabtitlenext;
        private Button btnnext;
        private StackLayout tabtitleend;
        private Button btnend;
        private ActivityIndicator ai1;
        private StackLayout part_retry;
        private Label lblretrymsg;
        private Button btnretry;
        private RefreshView part_view;
        private StackLayout tabrun;
        private CollectionView clv0;
        private StackLayout tabnext;
        private CollectionView clv1;
        private StackLayout tabend;
        private CollectionView clv2;
        /// <summary>
        /// The two Star columns on either side center the checkbox and label.
        /// </summary>
        private Grid slOnlyMyClub;
        private CheckBox cbxOnlyMyClub;
        private Label lblOnlyMyClub;
        private TapGestureRecognizer cbxOnlyMyClubClick;

        #region layout
        /// <summary>
        /// The page starts with the spinner running, part_view hidden, and only tabrun visible.
        /// </summary>
        private void InitializeComponent()
        {
            FlowDirection = FlowDirection.RightToLeft;
            BindingContext = new MainViewModel();

            object loc = Application.Current.Resources["Loc"];

            var mainGrid = new Grid
            {
                BackgroundColor = Color.WhiteSmoke,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // title
            var titleBar = new StackLayout { BackgroundColor = Color.DarkBlue };
            Grid.SetColumn(titleBar, 0);
            lblTitle = new Label
            {
                FontFamily = "yekan",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1,
                TextColor = Color.White
            };
            lblTitle.SetBinding(Label.TextProperty, new Binding("[all_race_of_area]", source: loc));
            titleBar.Children.Add(lblTitle);
            mainGrid.Children.Add(titleBar);

            // tab titles
            var tabTitles = new StackLayout { Padding = new Thickness(0) };
            Grid.SetRow(tabTitles, 1);
            var tabTitleRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0)
            };

            tabtitlerun = new StackLayout { Orientation = StackOrientation.Vertical, BackgroundColor = Color.DarkBlue };
            btnrun = CreateTabButton(loc, "[running]", Color.White);
            btnrun.Clicked += btnrun_Clicked;
            tabtitlerun.Children.Add(btnrun);
            tabTitleRow.Children.Add(tabtitlerun);

            tabtitlenext = new StackLayout { Orientation = StackOrientation.Vertical, BackgroundColor = Color.LightGray };
            btnnext = CreateTabButton(loc, "[future]", Color.Black);
            btnnext.Clicked += btnnext_Clicked;
            tabtitlenext.Children.Add(btnnext);
            tabTitleRow.Children.Add(tabtitlenext);

            tabtitleend = new StackLayout { Orientation = StackOrientation.Vertical, BackgroundColor = Color.LightGray };
            btnend = CreateTabButton(loc, "[finished]", Color.Black);
            btnend.Clicked += btnend_Clicked;
            tabtitleend.Children.Add(btnend);
            tabTitleRow.Children.Add(tabtitleend);

            tabTitles.Children.Add(tabTitleRow);
            mainGrid.Children.Add(tabTitles);

            // loading and retry
            var statusPanel = new StackLayout();
            Grid.SetRow(statusPanel, 2);
            ai1 = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                Color = Color.Blue,
                IsRunning = true
            };
            statusPanel.Children.Add(ai1);

            part_retry = new StackLayout { IsVisible = false };
            lblretrymsg = new Label
            {
                FontSize = 10,
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 100, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblretrymsg.SetBinding(Label.TextProperty, new Binding("[error]", source: loc));
            part_retry.Children.Add(lblretrymsg);

            btnretry = new Button
            {
                BackgroundColor = Color.SteelBlue,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20)
            };
            btnretry.SetBinding(Button.TextProperty, new Binding("[try_again2]", source: loc));
            btnretry.Clicked += btnretry_Clicked;
            part_retry.Children.Add(btnretry);
            statusPanel.Children.Add(part_retry);
            mainGrid.Children.Add(statusPanel);

            // tab contents
            part_view = new RefreshView
            {
                IsVisible = false,
                IsRefreshing = false
            };
            Grid.SetRow(part_view, 3);
            part_view.Refreshing += part_view_Refreshing;

            var scroll = new ScrollView { BackgroundColor = Color.WhiteSmoke };
            var tabsContent = new StackLayout();

            tabrun = new StackLayout { Orientation = StackOrientation.Vertical, IsVisible = true };
            var runList = new StackLayout();
            clv0 = new CollectionView();
            clv0.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Timers"));
            var runLoader = new fq { root = this };
            var runTemplate = new DataTemplate(runLoader.LoadDataTemplate);
            runLoader.parentValues = new object[] { runTemplate, clv0, runList, tabrun, tabsContent, scroll, part_view, mainGrid, this };
            clv0.ItemTemplate = runTemplate;
            runList.Children.Add(clv0);
            tabrun.Children.Add(runList);
            tabsContent.Children.Add(tabrun);

            tabnext = new StackLayout { Orientation = StackOrientation.Vertical, IsVisible = false };
            var nextList = new StackLayout();
            clv1 = new CollectionView();
            clv1.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Timers"));
            var nextLoader = new fr { root = this };
            var nextTemplate = new DataTemplate(nextLoader.LoadDataTemplate);
            nextLoader.parentValues = new object[] { nextTemplate, clv1, nextList, tabnext, tabsContent, scroll, part_view, mainGrid, this };
            clv1.ItemTemplate = nextTemplate;
            nextList.Children.Add(clv1);
            tabnext.Children.Add(nextList);
            tabsContent.Children.Add(tabnext);

            tabend = new StackLayout { Orientation = StackOrientation.Vertical, IsVisible = false };
            var endList = new StackLayout();
            clv2 = new CollectionView();
            clv2.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Timers"));
            var endLoader = new fs { root = this };
            var endTemplate = new DataTemplate(endLoader.LoadDataTemplate);
            endLoader.parentValues = new object[] { endTemplate, clv2, endList, tabend, tabsContent, scroll, part_view, mainGrid, this };
            clv2.ItemTemplate = endTemplate;
            endList.Children.Add(clv2);
            tabend.Children.Add(endList);
            tabsContent.Children.Add(tabend);

            scroll.Content = tabsContent;
            part_view.Content = scroll;
            mainGrid.Children.Add(part_view);

            // only my club
            slOnlyMyClub = new Grid
            {
                BackgroundColor = Color.DarkBlue,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(slOnlyMyClub, 4);
            slOnlyMyClub.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            slOnlyMyClub.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            slOnlyMyClub.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            slOnlyMyClub.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            cbxOnlyMyClub = new CheckBox
            {
                IsChecked = true,
                Color = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(cbxOnlyMyClub, 1);
            cbxOnlyMyClub.CheckedChanged += cbxOnlyMyClub_CheckedChanged;
            slOnlyMyClub.Children.Add(cbxOnlyMyClub);

            lblOnlyMyClub = new Label
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "yekan",
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(lblOnlyMyClub, 2);
            lblOnlyMyClub.SetBinding(Label.TextProperty, new Binding("[onlymyclub]", source: loc));
            cbxOnlyMyClubClick = new TapGestureRecognizer();
            cbxOnlyMyClubClick.Tapped += cbxOnlyMyClubClick_Tapped;
            lblOnlyMyClub.GestureRecognizers.Add(cbxOnlyMyClubClick);
            slOnlyMyClub.Children.Add(lblOnlyMyClub);
            mainGrid.Children.Add(slOnlyMyClub);

            // footer
            var footer = new StackLayout();
            Grid.SetRow(footer, 5);
            footer.Children.Add(new FooterMenu());
            mainGrid.Children.Add(footer);

            Content = mainGrid;
        }

        /// <summary>
        /// The key is an indexer path such as "[running]" on loc.
        /// </summary>
        private Button CreateTabButton(object loc, string key, Color textColor)
        {
            var button = new Button
            {
                TextColor = textColor,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = "yekan",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button))
            };
            button.SetBinding(Button.TextProperty, new Binding(key, source: loc));
            return button;
        }
        #endregion
    }
}
