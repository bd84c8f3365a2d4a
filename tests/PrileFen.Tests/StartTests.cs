using AndroidHost;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrileFen.Tests
{
    /// <summary>The start: MainApplication -> MainActivity -> splash -> welcome, per brand.</summary>
    public class StartTests
    {
        [Fact]
        public void Brand001StartsOnTheWelcomeScreenOfItsTenant()
        {
            using var backend = Backend.Start();
            var host = new Host();
            host.Start("001");

            var proceed = (TextView)host.WaitForView("button_proceed");
            host.WaitForText("image bitmap");

            // Texts from the localization, colour from the tenant (seed: #1E6FD9)
            Assert.Equal("Get started", proceed.Text);
            Assert.Equal(Color.ParseColor("#1E6FD9"), ((ColorDrawable)proceed.Background).Color);

            // The logo is rendered once and kept in the disk cache, where the next start reads it.
            host.Restart();
            host.WaitForText("image bitmap");
            Assert.Single(backend.Requested, path => path.EndsWith(".svg"));
            var cache = host.Device.CacheFolder;
            Assert.True(File.Exists(System.IO.Path.Combine(cache, "journal")));
            var key = File.ReadAllLines(System.IO.Path.Combine(cache, "journal")).Single().Split(' ')[0];
            Assert.True(File.Exists(System.IO.Path.Combine(cache, key)), string.Join(", ", Directory.GetFiles(cache)));
        }

        [Fact]
        public void Brand002StartsOnTheWelcomeScreenOfItsTenantGroup()
        {
            using var backend = Backend.Start();
            var host = new Host();
            host.Start("002");

            var proceed = host.WaitForView("button_proceed");
            host.WaitForText("image bitmap");

            // The tenant group's colour (seed: #5A3FC0), not a tenant's
            Assert.Equal(Color.ParseColor("#5A3FC0"), ((ColorDrawable)proceed.Background).Color);
        }

        [Fact]
        public void WelcomeScreenOffersARetryWhenTheBackendIsDown()
        {
            Backend.Down();
            var host = new Host();
            host.Start("001");

            host.WaitForText("Service unavailable");
            Assert.Equal("Try again", ((TextView)host.WaitForView("button1")).Text);
        }
    }
}
