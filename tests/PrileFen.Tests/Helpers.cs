// Test helpers: a signed-in app (signed in through the app's own library, then restarted, as a
// user who signed in earlier starts it again), and opening a screen through the app's global
// navigation actions the way a tile tap does.
using Android.OS;
using AndroidHost;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Common.Services.Vod;
using Resource = PrileFen.App.Android.Common.Resource;

namespace PrileFen.Tests
{
    public static class Helpers
    {
        public static void SignedIn(this Host host, string brand, string user, string password)
        {
            host.Start(brand);
            var vodService = ((AndroidApplication)host.Application).Services.Get<VodService>();
            Task.Run(async () =>
            {
                var signIn = await vodService.Authentication.GetSignInAsync();
                await vodService.Authentication.SignInAsync(signIn.Browserless.First(), user, password);
            }).GetAwaiter().GetResult();
            host.Restart();
            host.Settle();
        }

        /// <summary>Navigates with a global action (e.g. action_any_to_movie) and an id argument.</summary>
        public static void Open(this Host host, int actionId, string key, string id)
        {
            var bundle = new Bundle();
            bundle.SetValue(key, id);
            AndroidX.Navigation.Navigation.FindNavController(host.Device.TopActivity, Resource.Id.nav_host_fragment_root).TryNavigate(actionId, bundle);
            host.Settle();
        }
    }
}
