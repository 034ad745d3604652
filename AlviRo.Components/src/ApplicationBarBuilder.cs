/*
 * Builds a fresh application bar for a phone page, with up to four icon buttons and one or two
 * menu entries, and wires each entry to a static handler that navigates. Callers choose which
 * buttons appear through the boolean flags, and mark one as current through selected. The settings
 * entry is always present. Three of the handlers do not navigate forward; they store a view name
 * in isolated storage settings and go back, so the page they return to is steered by that stored
 * value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using AlviRo.Model;
using System.Windows.Resources;

namespace AlviRo.Components
{
    public class ApplicationBarBuilder
    {
        /// <summary>
        /// selected is compared with each button's label text, and the one equal to it gets the
        /// "Current" icon variant. For example, selected "限免" gives the free button
        /// "/Icons/freeCurrent.png" and the others their plain icons. The default "" matches none.
        /// Each call replaces Page.ApplicationBar with a new bar, so flags from an earlier call do
        /// not carry over.
        /// </summary>
        public static void BuildApplicationBar(PhoneApplicationPage Page, string selected = "", bool showHome = true, bool showFree = true, bool showCategory = true, bool showSearch = true, bool showGuessYouLike=true)
        {
            ApplicationBar appbar = new ApplicationBar();

            ApplicationBarIconButton home = new ApplicationBarIconButton { Text = "推荐", IconUri = new Uri(selected == "推荐" ? "/Icons/homeCurrent.png" : "/Icons/home.png", UriKind.Relative) };
            ApplicationBarIconButton free = new ApplicationBarIconButton { Text = "限免", IconUri = new Uri(selected == "限免" ? "/Icons/freeCurrent.png" : "/Icons/free.png", UriKind.Relative) };
            ApplicationBarIconButton category = new ApplicationBarIconButton { Text = "分类", IconUri = new Uri(selected == "分类" ? "/Icons/categoryCurrent.png" : "/Icons/category.png", UriKind.Relative) };
            ApplicationBarIconButton search = new ApplicationBarIconButton { Text = "搜索", IconUri = new Uri(selected == "搜索" ? "/Icons/searchCurrent.png" : "/Icons/search.png", UriKind.Relative) };

            home.Click += new EventHandler(home_Click);
            free.Click += new EventHandler(free_Click);
            category.Click += new EventHandler(category_Click);
            search.Click += new EventHandler(search_Click);

            ApplicationBarMenuItem guessYouLike = new ApplicationBarMenuItem { Text = "猜你喜欢" };
            ApplicationBarMenuItem settingAbout = new ApplicationBarMenuItem { Text = "设置＆关于" };
            guessYouLike.Click += new EventHandler(guessYouLike_Click);
            settingAbout.Click += new EventHandler(settingAbout_Click);



            // Buttons are added in a fixed order (home, free, category, search), with each one
            // skipped when its flag is false.
            if (showHome)
                appbar.Buttons.Add(home);
            if (showFree)
                appbar.Buttons.Add(free);
            if (showCategory)
                appbar.Buttons.Add(category);
            if (showSearch)
                appbar.Buttons.Add(search);

            if (showGuessYouLike)
                appbar.MenuItems.Add(guessYouLike);

            // Added unconditionally, so the menu holds either one or two items.
            appbar.MenuItems.Add(settingAbout);
            Page.ApplicationBar = appbar;


        }

        private static void settingAbout_Click(object sender, EventArgs e)
        {
            NavigationHelper.Navigation(new Uri("/Views/Setting/SettingAboutView.xaml", UriKind.Relative));
        }

        private static void guessYouLike_Click(object sender, EventArgs e)
        {
            NavigationHelper.Navigate(new Uri("/Views/More/ApplicationDetailList.xaml?type=guessyoulike", UriKind.Relative));
        }
        private static void search_Click(object sender, EventArgs e)
        {
            NavigationHelper.Navigation(new Uri("/Views/Other/Search.xaml", UriKind.Relative));
        }
        

        private static void category_Click(object sender, EventArgs e)
        {
            // Trims navigation history with RemoveUntil(1), stores the target view under
            // "MainPageViewPort", then goes back. free_Click and home_Click follow the same order
            // and differ only in the stored value.
            NavigationHelper.RemoveUntil(1);
            IsolatedStorageSettingsHelper.SetValue("MainPageViewPort", "Category");
            NavigationHelper.GoBack();

        }
        private static void free_Click(object sender, EventArgs e)
        {
            NavigationHelper.RemoveUntil(1);

            IsolatedStorageSettingsHelper.SetValue("MainPageViewPort", "Zune");
            NavigationHelper.GoBack();

        }

        private static void home_Click(object sender, EventArgs e)
        {

            NavigationHelper.RemoveUntil(1);
            IsolatedStorageSettingsHelper.SetValue("MainPageViewPort", "Remommend");
            NavigationHelper.GoBack();

        }



    }
}
