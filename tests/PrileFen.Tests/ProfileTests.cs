/*
 * UI tests that drive the app in an Android host against a backend started at the top of each test
 * and disposed at its end. A user is signed in either through the sign-in screens, or by
 * OpenProfile, which signs in through VodService and restarts the host before showing the profile
 * menu. Each test then opens menu rows by their visible text with Open or Choose. It checks both
 * what the screen shows and what the backend recorded, through backend.User and backend.State.
 * Dialogs are answered through the standard Android alert buttons: button1 is the positive answer
 * and button2 the negative one.
 */
using System.Text.Json;
using Android.Widget;
using AndroidHost;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Common.Services.Vod;
using VodServer;
using Xunit;
using Navigation = AndroidX.Navigation.Navigation;
using Resource = _Microsoft.Android.Resource.Designer.Resource;

namespace PrileFen.Tests
{
    /// <summary>The profile menu and its screens: profile, PIN, user name, password, device, newsletters, contact, FAQ, legal pages, app settings, sign-out.</summary>
    public class ProfileTests
    {
        [Fact]
        public void SignOutLeadsToTheWelcomeScreenAlsoAfterARestart()
        {
            using var backend = Backend.Start();
            var host = new Host().OpenSignInMethods();
            // Row 0 of the sign-in methods is the library account form that host.SignIn fills in.
            host.Item("recycler_view", 0);
            host.SignIn("anna@north.library.example", "anna-pass");
            WaitUntilSignedIn(host);
            host.ShowProfile();

            host.Tap("button");
            host.WaitForText("Do you want to sign out?");
            // Cancelling the confirmation must leave the user signed in, so the sign-out button is
            // still there afterwards.
            host.Tap("button2");
            Assert.NotNull(host.Find("button"));
            host.Tap("button");
            // Confirming this time signs the user out and returns the app to the welcome screen.
            host.Tap("button1");

            host.WaitForView("button_proceed");
            // The restart shows that the sign-out was stored: the app starts on the welcome screen
            // again and not in the signed-in app.
            host.Restart();
            host.WaitForView("button_proceed");
        }

        [Fact]
        public void ProfileMenuFollowsTheProfileAndReloadsAfterSigningInAgain()
        {
            using var backend = Backend.Start();
            // The flag makes the profile offer "Sign in again" instead of "Sign out" and hide the
            // account changes checked below.
            backend.User("10002000").ReauthenticationRequired = true;
            var host = new Host().OpenSignInMethods();
            SignInOnTheProviderPage(host);
            WaitUntilSignedIn(host);
            host.ShowProfile();
            Assert.Equal("Sign in again", ((TextView)host.Find("button")).Text);
            Assert.DoesNotContain("Change e-mail address", host.Screen());
            Assert.DoesNotContain("Change password", host.Screen());

            // Row 0 of the profile menu starts the new sign-in through the same provider page.
            host.Item("recycler_view", 0);
            SignInOnTheProviderPage(host);

            // The menu reloads after sign-in completes, so the test polls for the button text; the
            // screen dump is the failure message.
            Assert.True(host.WaitFor(() => (host.Find("button") as TextView)?.Text == "Sign out"), host.Screen());
            Assert.Contains("Edit profile", host.Screen());
            // Signing in again clears the backend's flag for this user.
            Assert.False(backend.User("10002000").ReauthenticationRequired);
            Open(host, "Accessibility");
            // The row opens no screen but hands the tenant's URL to a VIEW intent, and the wait
            // matches that intent's printed form.
            host.WaitForText("VIEW dat=https://north.library.example/accessibility");
        }

        [Fact]
        public void ProfileMenuAndAppSettingsFollowTheTenantsFeatures()
        {
            using var backend = Backend.Start();
            // Brand 002 needs a tenant, so "library-south" is selected before signing in.
            var host = OpenProfile("tom", "tom-pass", "002", "library-south");
            Assert.DoesNotContain("Cooperations", host.Screen());
            // Tom's user name and password are kept by the library, which connects no devices and
            // sets PINs up to age 16.
            var screen = host.Screen();
            Assert.DoesNotContain("Change user name", screen);
            Assert.DoesNotContain("Change password", screen);
            Assert.DoesNotContain("Connect a device", screen);
            Open(host, "PIN");
            var ages = (AutoCompleteTextView)host.WaitForView("auto_complete_text_view_pin_starting_age");
            // With row 16 stored as age 16 (see the PIN test), the 17 entries run from age 0 up to
            // the tenant's limit of 16.
            Assert.Equal(17, ages.Adapter.Count);
            host.Back();

            Open(host, "App settings");

            host.WaitForText("Sort rentals by");
            // The settings list only the sort options the tenant's features allow: rentals here,
            // but not purchases.
            Assert.DoesNotContain("Sort purchases by", host.Screen());
        }

        [Fact]
        public void UpdateProfileSavesNameCountryAndLanguage()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("anna@north.library.example", "anna-pass");
            Open(host, "Edit profile");
            host.WaitForText("Anna Weber");

            // A name made only of spaces counts as empty and keeps the save button disabled.
            host.Type("text_input_edit_text_name", "  ");
            Assert.False(host.Find("button_update_profile").Enabled);
            host.Type("text_input_edit_text_name", "Anna Berg");
            host.Tap("text_view_country");
            host.WaitForText("United Kingdom");
            host.Type("item_search", "aus");
            // Typing "aus" filters the country list; row 0 is picked once a single row is left,
            // and the Austria check below confirms the pick.
            host.WaitFor(() => ((RecyclerView)host.Find("recycler_view")).GetAdapter().ItemCount == 1);
            host.Item("recycler_view", 0);
            host.WaitForText("Austria");
            // Row 1 of the correspondence languages is stored as "de", as the final assertion
            // shows.
            host.Item("recycler_view_correspondence_language", 1);
            host.Tap("button_update_profile");

            host.WaitForText("Your profile was saved.");
            var anna = backend.User("anna@");
            // Comparing a tuple checks name, country code and language in one assertion.
            Assert.Equal(("Anna Berg", "AT", "de"), (anna.Name, anna.Country, anna.CorrespondenceLanguage));
        }

        [Fact]
        public void UpdatePinAsksToSignInAgainThenSavesThePinAndItsStartingAge()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("ben@north.library.example", "ben-pass");
            Open(host, "PIN");
            host.WaitForText("From age 12");

            // A single space is not accepted as a PIN, so the button stays disabled.
            host.Type("text_input_edit_text_pin", " ");
            Assert.False(host.Find("button_update_pin").Enabled);
            host.Type("text_input_edit_text_pin", "5678");
            // Row 16 of the age list is saved as starting age 16.
            host.Item("auto_complete_text_view_pin_starting_age", 16);
            host.Tap("button_update_pin");
            // Saving a PIN needs a fresh sign-in; button1 accepts the prompt and opens the library
            // account form.
            host.WaitForText("To change the PIN, sign in once more.");
            host.Tap("button1");
            SignInAgain(host, "ben@north.library.example", "ben-pass");

            host.WaitForText("Your PIN was saved.");
            Assert.Equal(("5678", 16), (backend.User("ben@").Pin, backend.User("ben@").PinStartingAge));
        }

        [Fact]
        public void RemovingThePinAlsoAsksToSignInAgain()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("ben@north.library.example", "ben-pass");
            Open(host, "PIN");

            // The remove button only exists while a PIN is set, and it disappears once the PIN is
            // removed.
            host.WaitForView("button_remove_pin");
            host.Tap("button_remove_pin");
            host.Tap("button1");
            SignInAgain(host, "ben@north.library.example", "ben-pass");

            host.WaitForText("Your PIN was saved.");
            Assert.Null(backend.User("ben@").Pin);
            Assert.Null(host.Find("button_remove_pin"));
        }

        [Fact]
        public void UpdateUserNameChecksTheAddressAndReportsOneInUse()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("anna@north.library.example", "anna-pass");
            Open(host, "Change e-mail address");
            host.WaitForText("anna@north.library.example");

            // The address is checked while typing, before any request, and an invalid one disables
            // the button.
            host.Type("text_input_edit_text_user_name", "anna.weber");
            Assert.Contains("This is not a valid e-mail address.", host.Screen());
            Assert.False(host.Find("button_update_user_name").Enabled);
            // A well-formed address that another account uses passes the local check, so only the
            // server's answer rejects it.
            host.Type("text_input_edit_text_user_name", "ben@north.library.example");
            host.Tap("button_update_user_name");
            host.WaitForText("This e-mail address belongs to another account.");
            host.Tap("button1");
            host.Type("text_input_edit_text_user_name", "anna.weber@north.library.example");
            host.Tap("button_update_user_name");

            host.WaitForText("Your e-mail address was changed.");
            // The account can now be found under the new address.
            Assert.NotNull(backend.User("anna.weber@"));
        }

        [Fact]
        public void UpdatePasswordNeedsMatchingNewPasswordsAndTheRightOldOne()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("anna@north.library.example", "anna-pass");
            Open(host, "Change password");
            host.WaitForView("text_input_edit_text_old_password");

            host.Type("text_input_edit_text_old_password", "wrong");
            host.Type("text_input_edit_text_new_password", "new-pass");
            // The trailing space makes the confirmation differ from the new password, so the
            // comparison does not trim and the button stays disabled.
            host.Type("text_input_edit_text_confirm_password", "new-pass ");
            Assert.False(host.Find("button_update_password").Enabled);
            host.Type("text_input_edit_text_confirm_password", "new-pass");
            // A wrong current password is only caught by the server, which answers with an alert.
            host.Tap("button_update_password");
            host.WaitForText("The current password is not correct.");
            host.Tap("button1");
            host.Type("text_input_edit_text_old_password", "anna-pass");
            host.Tap("button_update_password");

            host.WaitForText("Your password was changed.");
            // After success the form is cleared, so the new password no longer stands in its
            // field.
            Assert.Equal("", ((TextView)host.Find("text_input_edit_text_new_password")).Text);
            Assert.Equal("new-pass", backend.User("anna@").Password);
        }

        [Fact]
        public void VerifyDeviceConnectsTheDeviceThatShowsTheCode()
        {
            using var backend = Backend.Start();
            // A device code for the first tenant, valid for ten minutes, is placed directly into
            // the backend's state under the key "tv".
            var tv = new DeviceCode { Tenant = backend.State.Seed.Tenants[0], UserCode = "KXRT-MWPD", Expires = DateTime.UtcNow.AddMinutes(10) };
            backend.State.DeviceCodes["tv"] = tv;
            var host = OpenProfile("anna@north.library.example", "anna-pass");
            Open(host, "Connect a device");
            host.WaitForView("text_input_edit_text_user_code");

            // Only the second half differs from the stored code, so the server rejects it.
            host.Type("text_input_edit_text_user_code", "KXRT-AAAA");
            host.Tap("button_verify");
            host.WaitForText("The code is wrong or has expired.");
            host.Tap("button1");
            // A failed check empties the code field.
            Assert.Equal("", ((TextView)host.Find("text_input_edit_text_user_code")).Text);
            // The lower-case code is accepted, so matching ignores case; Submit confirms through
            // the keyboard action instead of the button.
            host.Type("text_input_edit_text_user_code", "kxrt-mwpd");
            host.Submit("text_input_edit_text_user_code");

            host.WaitForText("The device is connected.");
            // The assertion reads the object stored above, so the backend must record the
            // verifying user on that same instance.
            Assert.Equal("anna@north.library.example", tv.VerifiedBy?.UserName);
        }

        [Fact]
        public void NewslettersSubscribeAndUnsubscribeAValidAddress()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("anna@north.library.example", "anna-pass");
            Open(host, "Newsletters");
            host.WaitForText("Kids' corner news");

            host.Type("text_input_edit_text_email_address", "anna@");
            Assert.Contains("This is not a valid e-mail address.", host.Screen());
            Assert.False(host.Find("button_subscribe").Enabled);
            host.Type("text_input_edit_text_email_address", "anna@north.library.example");
            host.Tap("button_subscribe");
            host.WaitForText("You will get this newsletter.");
            host.Tap("button1");
            // The address lands in the first tenant's subscriber list for the newsletter
            // "n-north-weekly", and the newsletter screen stays open.
            Assert.Contains("anna@north.library.example", backend.State.Seed.Tenants[0].NewsletterSubscribers["n-north-weekly"]);
            Assert.Contains("Kids' corner news", host.Screen());

            host.Tap("button_unsubscribe");
            host.WaitForText("You will no longer get this newsletter.");
            host.Tap("button1");
            // A second unsubscribe with the same address reports that it is not subscribed, rather
            // than succeeding again.
            host.Tap("button_unsubscribe");
            host.WaitForText("This address does not get the newsletter.");
        }

        [Fact]
        public void ContactFormIsSentOnlyWithNameValidAddressAndMessage()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("anna@north.library.example", "anna-pass");
            Open(host, "Contact");
            host.WaitForText("We answer within two working days.");

            host.Type("text_input_edit_text_name", "Anna");
            host.Type("text_input_edit_text_email_address", "anna@");
            host.Type("text_input_edit_text_message", "Please add more documentaries.");
            Assert.Contains("This is not a valid e-mail address.", host.Screen());
            Assert.False(host.Find("button_submit").Enabled);
            host.Type("text_input_edit_text_email_address", "anna@north.library.example");
            // A blank name disables sending again, even with a valid address and message.
            host.Type("text_input_edit_text_name", " ");
            Assert.False(host.Find("button_submit").Enabled);
            host.Type("text_input_edit_text_name", "Anna");
            // The two recipients are radio buttons in one group, so choosing the tenant group
            // unchecks the tenant.
            host.Tap("radio_button_tenant_group");
            Assert.False(((RadioButton)host.Find("radio_button_tenant")).Checked);
            host.Tap("button_submit");

            host.WaitForText("Your message was sent.");
            // Single fails unless exactly one message arrived; serializing it to JSON lets the
            // test check the recipient choice and the text by their property names.
            var sent = JsonSerializer.Serialize(backend.State.Seed.Tenants[0].ContactMessages.Single());
            Assert.Contains("\"SendToTenantGroup\":true", sent);
            Assert.Contains("Please add more documentaries.", sent);
            // A sent message empties the message field.
            Assert.Equal("", ((TextView)host.Find("text_input_edit_text_message")).Text);
        }

        [Fact]
        public void FrequentlyAskedQuestionsAreGroupedAndOpenTheirAnswer()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("anna@north.library.example", "anna-pass");
            Open(host, "Questions and answers");
            host.WaitForText("Playback");

            Open(host, "Why am I asked for a PIN?");

            host.WaitForText("You set a PIN for films from a certain age on.");
            // Tapping the toolbar goes back from the answer to the grouped question list.
            host.Tap("toolbar");
            host.WaitForText("I forgot my password.");
        }

        [Fact]
        public void LegalAndAboutPagesShowTheTenantsTexts()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("anna@north.library.example", "anna-pass");

            // Each pair is a menu row and a text from its page; after each page the toolbar leads
            // back to the profile, which the "Sign out" text shows.
            foreach (var (row, text) in new[] { ("Imprint", "24103 Kiel"), ("Privacy policy", "What we store"), ("Terms of use", "1. Use"), ("About us", "Who we are"), ("Cooperations", "Film archive partners") })
            {
                Open(host, row);
                host.WaitForText(text);
                host.Tap("toolbar");
                host.WaitForText("Sign out");
            }
        }

        [Fact]
        public void PageThatCannotBeLoadedClosesAfterTheAlert()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("anna@north.library.example", "anna-pass");

            // The backend is stopped only after sign-in, so only the page load fails.
            Backend.Down();
            Open(host, "Imprint");
            host.WaitForText("Service unavailable");
            // Dismissing the alert closes the page that could not load, leaving the profile menu.
            host.Tap("button1");

            host.WaitForText("Sign out");
        }

        [Fact]
        public void AppSettingsAreStoredAndKeptAcrossRestarts()
        {
            using var backend = Backend.Start();
            var host = OpenProfile("anna@north.library.example", "anna-pass");
            Open(host, "App settings");
            host.WaitForText("Sort watchlist by");

            // Each call picks an option by its row in the dialog list; the values expected after
            // the restart are Title, Light, No and Low.
            Choose(host, "Sort watchlist by", 1);
            Choose(host, "Sort purchases by", 0);
            Choose(host, "Sort rentals by", 0);
            Choose(host, "Show expired rentals", 0);
            Choose(host, "Download quality", 2);
            Choose(host, "Appearance", 1);
            // The appearance is applied at once: row 1 sets the app-wide night mode to off.
            Assert.Equal(AppCompatDelegate.ModeNightNo, AppCompatDelegate.DefaultNightMode);

            host.Restart();
            // The restarted app must settle before its night mode and stored settings are read.
            host.Settle();
            Assert.False(host.Device.IsNightMode);
            host.ShowProfile();
            Open(host, "App settings");
            host.WaitForText("Recently added");
            var screen = host.Screen();
            foreach (var text in new[] { "Light", "Title", "No", "Low" })
            {
                // The screen dump shows each chosen value in quotes, so matching the quoted word
                // avoids hits in labels.
                Assert.Contains("\"" + text + "\"", screen);
            }
            var downloadsService = ((AndroidApplication)host.Application).Services.Get<DownloadsService>();
            // The download quality is also stored where the downloads service reads it; Task.Run
            // moves the async call onto the thread pool before blocking on Result.
            Assert.Equal(VideoQuality.Low, Task.Run(() => downloadsService.GetDownloadSettingsAsync()).Result.VideoQuality);
        }

        /// <summary>The brand signed in (through the library, as the tenant choice and the sign-in form do) with the profile menu open.</summary>
        private static Host OpenProfile(string userName, string password, string brand = "001", string tenantId = null)
        {
            var host = new Host();
            host.Start(brand);
            host.WaitForView("button_close");
            // Closing the first screen leads to the welcome screen, whose proceed button signals
            // that the app is ready.
            host.Tap("button_close");
            host.WaitForView("button_proceed");
            var vodService = ((AndroidApplication)host.Application).Services.Get<VodService>();
            // Sign-in runs through the service instead of the screens; a given tenant is selected
            // first, so the sign-in methods are those of that tenant.
            Task.Run(async () =>
            {
                if (tenantId != null)
                {
                    await vodService.SelectTenantAsync(tenantId);
                }
                // The first browserless method takes the user name and password directly, with no
                // web page.
                var signIn = (await vodService.Authentication.GetSignInAsync()).Browserless.First();
                await vodService.Authentication.SignInAsync(signIn, userName, password);
            }).GetAwaiter().GetResult();
            // The restart brings up the app with the stored session before the profile menu is
            // shown.
            host.Restart();
            host.ShowProfile();
            return host;
        }

        /// <summary>The sign-in closed and the welcome screen left for the main destination.</summary>
        private static void WaitUntilSignedIn(Host host)
        {
            var root = Navigation.FindNavController(host.Device.TopActivity, Resource.Id.nav_host_fragment_root);
            // Signing in is done once the root navigation no longer has the welcome screen on its
            // back stack; the screen dump explains a timeout.
            Assert.True(host.WaitFor(() => !root.BackStack.Any(e => e.Destination.Id == Resource.Id.fragment_welcome)), host.Screen());
        }

        /// <summary>Taps the row of the list that shows the text.</summary>
        private static void Open(Host host, string text)
        {
            host.WaitForText(text);
            var list = (RecyclerView)host.Find("recycler_view");
            // Each adapter position is checked for a visible TextView with exactly this text;
            // First throws when no row matches, and only rows with a view holder can match.
            var row = Enumerable.Range(0, list.GetAdapter().ItemCount)
                .First(i => AndroidHost.ScreenPrinter.VisibleViews(list.FindViewHolderForAdapterPosition(i).ItemView).OfType<TextView>().Any(v => v.Text == text));
            host.Item("recycler_view", row);
        }

        /// <summary>Opens a setting's choice dialog and picks option n.</summary>
        private static void Choose(Host host, string setting, int option)
        {
            Open(host, setting);
            host.WaitForView("list");
            // The option number is the row in the dialog's list.
            host.Item("list", option);
            // Settling lets the choice close its dialog and take effect before the next setting is
            // opened.
            host.Settle();
        }

        /// <summary>The provider's web page, which signs its session user in.</summary>
        private static void SignInOnTheProviderPage(Host host)
        {
            host.WaitForText("Library account");
            // Row 2 of the sign-in methods is the provider's web page.
            host.Item("recycler_view", 2);
            host.WaitForText("Sign in on the City ID page.");
            host.Tap("button_sign_in");
        }

        /// <summary>The sign-in the profile opens: the library account's form.</summary>
        private static void SignInAgain(Host host, string userName, string password)
        {
            host.WaitForText("Library account");
            // Row 0 of the sign-in methods is the library account form, which host.SignIn fills in
            // and sends.
            host.Item("recycler_view", 0);
            host.SignIn(userName, password);
        }

    }
}
