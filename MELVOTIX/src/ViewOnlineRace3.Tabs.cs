using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class ViewOnlineRace3 : ContentPage
    {
        public bool RefreshAgain = false;
        public bool ItsCached = false;

        int LocalTab = -1;
        /// <summary>
        /// Acts only when the tab changes. Values outside 0..2 are ignored and leave LocalTab as it
        /// was. Always returns 0, and exceptions are swallowed.
        /// </summary>
        public async Task<int> changeTAB(int iiTab)
        {
            try
            {
                if (iiTab != LocalTab)
                {
                    if ((iiTab < 0) || (iiTab > 2))
                        return 0;
                    LocalTab = iiTab;

                    // All three tabs are reset to inactive first, so exactly one is highlighted
                    // afterwards.
                    btnResult.TextColor = Color.Black;
                    tabtitlerun.BackgroundColor = Color.LightGray;
                    tabResult.IsVisible = false;

                    btnInfo.TextColor = Color.Black;
                    tabtitlenext.BackgroundColor = Color.LightGray;
                    tabInfo.IsVisible = false;

                    btnMorabian.TextColor = Color.Black;
                    tabtitleend.BackgroundColor = Color.LightGray;
                    tabMorabian.IsVisible = false;

                    if (LocalTab == 0)
                    {
                        lblTitle.MaxLines = 1;
                        lblTitle.Text = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
                        // The up/down control appears only past 100 pigeons, matching the
                        // 100-per-page split in MakeIndex.
                        if (pigeonCounter > 100)
                        {
                            slUpDown.IsVisible = true;
                        }
                        else
                        {
                            slUpDown.IsVisible = false;
                        }
                        btnResult.TextColor = Color.White;
                        tabtitlerun.BackgroundColor = Color.DarkBlue;
                        tabResult.IsVisible = true;
                    }
                    else if (LocalTab == 1)
                    {
                        lblTitle.MaxLines = 1;
                        lblTitle.Text = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe;
                        slUpDown.IsVisible = false;
                        btnInfo.TextColor = Color.White;
                        tabtitlenext.BackgroundColor = Color.DarkBlue;
                        tabInfo.IsVisible = true;
                    }
                    else if (LocalTab == 2)
                    {
                        lblTitle.MaxLines = 2;
                        lblTitle.Text = Localization.Instance["race"] + " " + App.selectedrace4online.onvanmosabeghe + Environment.NewLine + Localization.Instance["bashgah"] + " " + App.selectedrace4online.namebashga;
                        slUpDown.IsVisible = false;
                        btnMorabian.TextColor = Color.White;
                        tabtitleend.BackgroundColor = Color.DarkBlue;
                        tabMorabian.IsVisible = true;
                    }

                    // A failed scroll reset is ignored, so the tab switch still stands.
                    try
                    {
                        await xpart_view.ScrollToAsync(0,0,false);
                    }
                    catch { }
                }

                return 0;
            }
            catch (Exception ee)
            {
                return 0;
            }

        }

        /// <summary>
        /// Adds one "page N" entry per started block of 100 and never removes entries. Examples:
        /// 250 gives pages 1..3, 200 also gives 3, and 0 gives 1.
        /// </summary>
        void MakeIndex(int iiCount)
        {
            try
            {
                for (int i = 0; ; i++)
                {
                    String ss = Localization.Instance["page"] + " " + (i + 1).ToString();
                    // Entries are matched by text, so a repeat call adds only the missing pages.
                    if (!pikPage.Items.Contains(ss))
                    {
                        pikPage.Items.Add(ss);
                    }
                    if (i * 100 + 100 > iiCount)
                    {
                        break;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
