// Test helper: a signed-in app. Once the welcome screen shows, the sign-in goes through the app's
// own library (as its sign-in screen would), then the app starts again, so the splash screen leads
// to the main screen.
using AndroidHost;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.Tests
{
    public static class Helpers
    {
        public static Host SignedIn(this Host host, string brand = "001", string user = "anna@north.library.example", string password = "anna-pass")
        {
            host.Start(brand);
            // The welcome screen has run its first-run check, so the next start goes straight on.
            host.WaitForText("image bitmap");
            host.Settle();
            var vodService = ((AndroidApplication)host.Application).Services.Get<VodService>();
            // Off the UI thread: the library's awaits must not wait for a queue nobody pumps here.
            Task.Run(async () =>
            {
                var signIn = await vodService.Authentication.GetSignInAsync();
                await vodService.Authentication.SignInAsync(signIn.Browserless.First(), user, password);
            }).GetAwaiter().GetResult();
            host.Restart();
            return host;
        }
    }
}
