// Test helpers: a signed-in app (signed in through the app's own library once the welcome screen
// shows, as its sign-in screen would, then started again, so the splash screen leads to the main
// screen), and opening a screen through the app's global navigation actions the way a tile tap does.
using Android.OS;
using AndroidHost;
using Xunit;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Common.Services.Vod;
using Resource = PrileFen.App.Android.Common.Resource;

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
            host.WaitFor(() => RootNavigation(host).CurrentDestination?.Id == Resource.Id.fragment_main);
            host.Settle();
            return host;
        }

        /// <summary>A new device with brand 001 signed in as a library-north user of the seed (user@north.library.example, password user-pass).</summary>
        public static Host SignedIn(string user = "anna") => new Host().SignedIn("001", user + "@north.library.example", user + "-pass");

        /// <summary>Brand 001 from its start to the list of sign-in methods (the first-run intro closed on the way).</summary>
        public static Host OpenSignInMethods(this Host host)
        {
            host.Start("001");
            host.WaitForView("button_close");
            host.Tap("button_close");
            host.WaitForView("button_proceed");
            host.Tap("button_proceed");
            host.WaitForText("Library account");
            return host;
        }

        /// <summary>Fills in the user name and password form and taps sign in.</summary>
        public static void SignIn(this Host host, string userName, string password)
        {
            host.WaitForView("text_input_edit_text_user_name");
            host.Type("text_input_edit_text_user_name", userName);
            host.Type("text_input_edit_text_password", password);
            host.Tap("button_sign_in");
        }

        /// <summary>What the main screen's profile button does, once the main screen shows.</summary>
        public static void ShowProfile(this Host host)
        {
            host.WaitFor(() => RootNavigation(host).CurrentDestination?.Id == Resource.Id.fragment_main);
            // The button is enabled once the main screen has loaded its tenant.
            Assert.True(host.WaitFor(() =>
            {
                try
                {
                    host.Menu("item_profile");
                    return true;
                }
                catch (Exception exception) when (exception is InvalidOperationException or ArgumentException)
                {
                    return false;
                }
            }), host.Screen());
            host.WaitForText("Sign out");
        }

        /// <summary>A user of brand 001's tenant in the backend's seed, by the start of the user name.</summary>
        public static VodServer.User User(this Backend backend, string userNameStart) =>
            backend.State.Seed.Tenants[0].Users.First(u => u.UserName.StartsWith(userNameStart, StringComparison.Ordinal));

        public static AndroidX.Navigation.NavController RootNavigation(this Host host) =>
            AndroidX.Navigation.Navigation.FindNavController(host.Device.TopActivity, Resource.Id.nav_host_fragment_root);

        /// <summary>Navigates with a global action (e.g. action_any_to_movie) and an id argument.</summary>
        public static void Open(this Host host, int actionId, string key, string id)
        {
            var bundle = new Bundle();
            bundle.SetValue(key, id);
            host.RootNavigation().TryNavigate(actionId, bundle);
            host.Settle();
        }
    }
}
