using System;
using System.Windows.Controls;

namespace AppBuilder.Util
{
    public class NavigationUtil
    {
        /// <summary>
        /// Opens the page at the app-relative uri, such as "/Tutorial.xaml"; Back returns.
        /// </summary>
        public static void goTo(Page page, string uri)
        {
            page.NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }
    }
}
