/*
 * Walks the sign-in flows of brands 001 and 002 against a started backend. It covers the first-run
 * intro, the list of sign-in methods, the user name and password form with its failure and terms
 * dialogs, the web page method, the tenant picker's search, and the re-authentication dialog.
 * Tests reach the form through `OpenSignInMethods` and `OpenSignInForm`. They judge success by
 * `AssertOnMain`, which looks at the root navigation back stack rather than at screen text. Seed
 * users are read directly to check flags that the backend changes, such as accepted terms and
 * required re-authentication.
 */
using AndroidHost;
using AndroidX.Navigation;
using Xunit;
using Resource = _Microsoft.Android.Resource.Designer.Resource;

namespace PrileFen.Tests
{
    /// <summary>Welcome, first run, choose tenant, sign in (form, terms, web page) and re-authentication.</summary>
    public class SignInTests
    {
        [Fact]
        public void Brand001SignsInWithUserNameAndPasswordAndStaysSignedInAfterRestart()
        {
            using var backend = Backend.Start();
            var host = OpenSignInForm();

            host.SignIn("anna@north.library.example", "anna-pass");

            AssertOnMain(host);
            // The sign-in is stored, so after a restart the app goes straight to the main screen
            // again.
            host.Restart();
            AssertOnMain(host);
        }

        [Fact]
        public void SignInButtonNeedsANonBlankUserNameAndAPassword()
        {
            using var backend = Backend.Start();
            var host = OpenSignInForm();
            var button = host.Find("button_sign_in");

            Assert.False(button.Enabled);
            host.Type("text_input_edit_text_password", "anna-pass");
            // A user name of blanks keeps the button disabled even with a password.
            host.Type("text_input_edit_text_user_name", "   ");
            Assert.False(button.Enabled);
            // Submitting from the password field while the button is disabled starts nothing, so
            // the form stays editable.
            host.Submit("text_input_edit_text_password");
            Assert.True(host.Find("text_input_edit_text_user_name").Enabled);
            host.Type("text_input_edit_text_user_name", "anna@north.library.example");
            // A password of one blank is enough: only the user name has to be non-blank, while the
            // password must just be non-empty.
            host.Type("text_input_edit_text_password", " ");
            Assert.True(button.Enabled);
            host.Type("text_input_edit_text_password", "");
            Assert.False(button.Enabled);
        }

        [Fact]
        public void WrongPasswordAndLockedUserShowTheFailureDialog()
        {
            using var backend = Backend.Start();
            var host = OpenSignInForm();

            host.SignIn("anna@north.library.example", "wrong");
            host.WaitForText("Signing in did not work.");
            host.Tap("button1");
            // After a wrong password the form can be used again.
            Assert.True(host.Find("button_sign_in").Enabled);

            host.SignIn("clara@north.library.example", "clara-pass");
            host.WaitForText("This account is locked.");
            host.Tap("button1");
            // A locked account leaves the user in the sign-in dialog on the back stack, not on the
            // main screen.
            Assert.Contains(Root(host).BackStack, e => e.Destination.Id == Resource.Id.fragment_sign_in_root);
        }

        [Fact]
        public void TermsMustBeAcceptedToCompleteTheSignIn()
        {
            using var backend = Backend.Start();
            var host = OpenSignInForm();
            var david = backend.State.Seed.Tenants.Single(t => t.Id == "library-north").Users.Single(u => u.UserName.StartsWith("david"));

            host.SignIn("david@north.library.example", "david-pass");
            host.WaitForText("Terms of use");
            // `button2` declines the terms. The sign-in is not completed, and the user's flag
            // stays false.
            host.Tap("button2");
            Assert.True(host.Find("button_sign_in").Enabled);
            Assert.False(david.TermsAccepted);

            host.Tap("button_sign_in");
            host.WaitForText("Terms of use");
            // Accepting the terms finishes the same sign-in and sets the flag in the backend.
            host.Tap("button1");
            AssertOnMain(host);
            Assert.True(david.TermsAccepted);
        }

        [Fact]
        public void WebPageSignInCompletesWithTheRedirectTheProviderSends()
        {
            using var backend = Backend.Start();
            var host = new Host().OpenSignInMethods();

            // Item 2 is the web page method. The backend's provider redirects back, and that
            // finishes the sign-in without a form.
            host.Item("recycler_view", 2);
            host.WaitForText("Sign in on the City ID page.");
            host.Tap("button_sign_in");

            AssertOnMain(host);
        }

        [Fact]
        public void Brand002ChoosesATenantBySearchAndSignsInThere()
        {
            using var backend = Backend.Start();
            var host = OpenBrand002Welcome();
            host.Tap("button_proceed");
            var list = (AndroidX.RecyclerView.Widget.RecyclerView)host.WaitForView("recycler_view");
            host.WaitForText("South County Library");
            host.Menu("item_search");
            // Opening the search field still lists both tenants.
            Assert.Equal(2, list.GetAdapter().ItemCount);

            host.Type("item_search", "zzz");
            Assert.True(host.WaitFor(() => list.GetAdapter().ItemCount == 0));
            // A query of blanks counts as empty and shows all tenants again.
            host.Type("item_search", "   ");
            Assert.True(host.WaitFor(() => list.GetAdapter().ItemCount == 2));
            host.Type("item_search", "county");
            Assert.True(host.WaitFor(() => list.GetAdapter().ItemCount == 1));

            host.Item("recycler_view", 0);
            host.WaitForText("School ID");
            // Going back from the tenant's methods and choosing the tenant again must show its
            // methods a second time.
            host.Back();
            host.WaitForText("County library");
            host.Item("recycler_view", 0);
            host.WaitForText("School ID");
            host.Item("recycler_view", 0);
            host.WaitForView("text_input_edit_text_user_name");
            // Brand 002's tenant accepts a bare user name.
            host.SignIn("tom", "tom-pass");
            AssertOnMain(host);
        }

        [Fact]
        public void TenantSearchTypedWhileTheListStillLoadsShowsOnlyItsOwnResults()
        {
            using var backend = Backend.Start();
            var host = OpenBrand002Welcome();
            // Tenant list requests are delayed, so the query is typed while the list is still
            // loading.
            backend.Slow("/sign-in");
            host.Tap("button_proceed");
            host.WaitForView("loading_view");
            host.Menu("item_search");
            host.Type("item_search", "county");

            host.WaitForText("County library");
            host.Settle();
            // The list loaded late must still be filtered by the query typed earlier, leaving one
            // tenant.
            Assert.Equal(1, ((AndroidX.RecyclerView.Widget.RecyclerView)host.Find("recycler_view")).GetAdapter().ItemCount);
        }

        [Fact]
        public void FirstRunIntroIsShownOncePerVersionCode()
        {
            using var backend = Backend.Start();
            var host = new Host();
            host.Start("001");
            host.WaitForText("Good to know");
            host.Tap("button_close");

            // After a restart the intro is not shown again, and the welcome screen comes straight
            // away.
            host.Restart();
            host.WaitForView("button_proceed");
            host.Settle();
            Assert.DoesNotContain("Good to know", host.Screen());
        }

        [Fact]
        public void ReauthenticationSignsInAgainAndReturnsTheSignedInResult()
        {
            using var backend = Backend.Start();
            var host = OpenSignInForm();
            var eva = backend.State.Seed.Tenants.Single(t => t.Id == "library-north").Users.Single(u => u.UserName.StartsWith("eva"));
            host.SignIn("eva@north.library.example", "eva-pass");
            AssertOnMain(host);
            // Eva's sign-in succeeds but leaves her flagged for re-authentication. That flag is
            // what makes playback ask for it.
            Assert.True(eva.ReauthenticationRequired);

            // What the movie and episode screens do when playback asks for a new sign-in: listen for
            // the result under their instance id and open the re-authentication dialog.
            var activity = (AndroidX.Fragment.App.FragmentActivity)host.Device.TopActivity;
            var listener = new ResultListener();
            // The request key is the listener instance id passed below, "movie", followed by
            // "-SignedIn".
            activity.SupportFragmentManager.SetFragmentResultListener("movie-SignedIn", activity, listener);
            var arguments = new Android.OS.Bundle();
            arguments.PutString("ListenerInstanceId", "movie");
            Root(host).Navigate(Resource.Id.fragment_reauthenticate_root, arguments);
            host.WaitForText("Library account");
            host.Item("recycler_view", 0);
            host.WaitForView("text_input_edit_text_user_name");
            host.SignIn("eva@north.library.example", "eva-pass");

            // Exactly one result has to reach the listener, and the backend flag is then cleared.
            Assert.True(host.WaitFor(() => listener.Keys.Count == 1), host.Screen());
            Assert.False(eva.ReauthenticationRequired);
        }

        /// <summary>
        /// Records the request key of each fragment result it receives, so the test can count them.
        /// </summary>
        private sealed class ResultListener : Java.Lang.Object, AndroidX.Fragment.App.IFragmentResultListener
        {
            public List<string> Keys { get; } = new List<string>();

            public void OnFragmentResult(string requestKey, Android.OS.Bundle result) => this.Keys.Add(requestKey);
        }

        private static NavController Root(Host host) => Navigation.FindNavController(host.Device.TopActivity, Resource.Id.nav_host_fragment_root);

        /// <summary>Brand 002 from its start to the welcome screen (the first-run intro closed on the way).</summary>
        private static Host OpenBrand002Welcome()
        {
            var host = new Host();
            host.Start("002");
            host.WaitForView("button_close");
            host.Tap("button_close");
            host.WaitForView("button_proceed");
            return host;
        }

        /// <summary>The user name and password form of the library account.</summary>
        private static Host OpenSignInForm()
        {
            var host = new Host().OpenSignInMethods();
            host.Item("recycler_view", 0);
            host.WaitForView("text_input_edit_text_user_name");
            return host;
        }

        /// <summary>Signed in: the navigation left the welcome screen and its sign-in dialogs for the main screen.</summary>
        private static void AssertOnMain(Host host)
        {
            // Any of these destinations still on the back stack means the sign-in has not
            // finished.
            int[] signedOut = { Resource.Id.fragment_splash, Resource.Id.fragment_welcome, Resource.Id.fragment_sign_in_root, Resource.Id.fragment_select_tenant_root };
            Assert.True(host.WaitFor(() => !Root(host).BackStack.Any(e => signedOut.Contains(e.Destination.Id))), host.Screen());
            Assert.Equal(Resource.Id.fragment_main, Root(host).CurrentDestination.Id);
        }
    }
}
