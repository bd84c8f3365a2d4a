using AndroidHost;
using Xunit;

namespace PrileFen.Tests
{
    /// <summary>Main shell and browsing: tabs, editorial pages, see-all lists, filter, pickers, text, deep links.</summary>
    public class BrowsingTests
    {
        [Fact]
        public void MainScreenShowsTheTenantsTabsAndSwitchesBetweenThem()
        {
            using var backend = Backend.Start();
            var host = new Host().SignedIn();

            // Landing page first, then the primary navigation of the seed; all three bottom items
            host.WaitForText("tabs: 0:*Start | 1:Kids | 2:Award winners | 3:Opening hours");
            host.WaitForText("menu: *item_home \"Home\", item_library \"Library\", item_downloads \"Downloads\"");
            host.WaitForText("New: The Last Night Train");

            host.Item("tab_layout_home", 1);
            host.WaitForText("Kids' corner");

            // A URL item opens a custom tab; the page stays
            host.Item("tab_layout_home", 3);
            host.Settle();
            Assert.Contains(host.Device.SentIntents, i => i.Data?.ToString() == "https://north.library.example/opening-hours");
            host.WaitForText("Kids' corner");

            // Library: its sections as tabs, sharing offered on the watchlist
            host.Menu("item_library");
            host.WaitForText("tabs: 0:*Watchlist | 1:Purchases | 2:Rentals");
            host.WaitForText("item_share \"Share\"");

            host.Menu("item_downloads");
            host.WaitForText("*item_downloads");
            Assert.Null(host.Find("tab_layout_library"));
        }
    }
}
