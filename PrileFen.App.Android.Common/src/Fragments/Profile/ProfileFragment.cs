/*
 * Shows a profile and settings screen as a RecyclerView list whose rows are worked out from a view
 * model holding the tenant, its secondary navigation and the user profile. On resume, the fragment
 * either rebuilds the row list from view model data it already has, or shows the loading view and
 * fetches the data on a background task, posting UI work back to the view. LoadItems writes the
 * ordered row kinds to the items field, and the adapter callbacks (GetItemViewResource, BindItem,
 * ItemClicked and ButtonClicked) look rows up in that list by position. The list must therefore be
 * rebuilt before the adapter is told a new count. Sign-in and profile-change fragment results
 * reset the view model and start a fresh load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Browser.CustomTabs;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;

namespace PrileFen.App.Android.Common.Fragments.Profile;

/// <summary>
/// Implements IFragmentResultListener so that the sign-in and profile-change results registered in
/// OnCreate arrive in OnFragmentResult.
/// </summary>
public class ProfileFragment: Fragment, IFragmentResultListener
{
	private VodService vodService;
	private LocalizationService localizationService;
	private NavigationService navigationService;
	private MaterialToolbar toolbar;
	private LoadingView loadingView;
	private RecyclerView recyclerView;
	private RecyclerViewAdapter adapter;
	/// <summary>
	/// LoadProfileAsync fills this state and LoadItems reads it. IsInitialized decides whether
	/// LoadItems builds the full list or an empty one.
	/// </summary>
	private ProfileViewModel viewModel;

	/// <summary>
	/// Row kinds. Divider separates groups. Navigation repeats once per secondary navigation entry,
	/// and those rows always sit next to each other.
	/// </summary>
	private enum Item
	{
		Divider,
		Reauthenticate,
		AppSettings,
		VerifyDevice,
		UpdateProfile,
		UpdatePin,
		UpdateUserName,
		UpdatePassword,
		Newsletters,
		FrequentlyAskedQuestions,
		TermsOfUse,
		PrivacyPolicy,
		AboutUs,
		Cooperations,
		Navigation,
		Contact,
		Imprint,
		SignOut
	}

	/// <summary>
	/// Tenant and navigation are fetched only while missing, but the user profile is fetched on
	/// every call. It runs on a background task, so any UI work is posted to the view.
	/// </summary>
	private async Task LoadProfileAsync()
	{
		try
		{
			if (viewModel.Tenant == null)
			{
				viewModel.Tenant = await vodService.GetTenantAsync();
			}

			if (!viewModel.Navigation.Any())
			{
				var navigation = await vodService.GetNavigationAsync();

				viewModel.Navigation = navigation.Secondary;
			}

			viewModel.UserProfile = await vodService.Authentication.GetUserProfileAsync();
		}
		catch (ServiceException exception)
		{
			// With a tenant known, a failed profile or navigation fetch leaves UserProfile null
			// and the list is built without profile rows. Without a tenant nothing can be listed,
			// so an alert offers a retry that calls this method again.
			if (viewModel.Tenant != null)
			{
				viewModel.UserProfile = null;
			}
			else
			{
				View?.Post(() =>
				{
					// Skips the alert when the fragment is no longer resumed. OnResume restarts
					// the load anyway while IsInitialized is still false.
					if (!IsResumed)
					{
						return;
					}

					navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, exception, async () => await LoadProfileAsync());
				});
			}
		}

		// Only a load that ends with a tenant and an uninitialized model shows the list.
		// OnFragmentResult clears IsInitialized, so a reload after sign-in refreshes the list here
		// too.
		if (!viewModel.IsInitialized && viewModel.Tenant != null)
		{
			// Set before posting so that LoadItems inside the posted action builds the full list
			// instead of the empty one.
			viewModel.IsInitialized = true;

			View?.Post(() =>
			{
				if (!IsResumed)
				{
					return;
				}

				LoadItems();

				// The adapter learns the new row count only after LoadItems has replaced items, so
				// positions it asks for exist.
				adapter.NotifyChanged(items.Count());

				loadingView.SetIsLoading(false, true);
			});
		}
	}

	/// <summary>
	/// The toolbar's navigation icon closes the screen through the root navigation host.
	/// </summary>
	private void CloseClicked(Object sender, EventArgs e)
	{
		AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).NavigateUp();
	}

	private void ButtonClicked(Object sender, EventArgs e)
	{
		// Climbs from the clicked button to the row root, which is the view whose parent is the
		// RecyclerView, and then reads its adapter position. Example: button → LinearLayout → row
		// root → RecyclerView. The LinearLayout's parent is not the RecyclerView, so the next step
		// checks the row root, whose parent matches. The loop ends without action if the top of
		// the hierarchy is reached.
		for (var view = (sender as Button)!.Parent; view.Parent != null; view = view.Parent)
		{
			if (view.Parent is RecyclerView)
			{
				var bindingAdapterPosition = recyclerView!.GetChildViewHolder(view as View)!.BindingAdapterPosition;
				var item = items.ElementAt(bindingAdapterPosition);

				switch (item)
				{
					case Item.Reauthenticate:
						var bundle = new Bundle();

						// The instance id goes along so a result can come back under the
						// "{InstanceId}-SignedIn" key this fragment listens for.
						bundle.SetValue("ListenerInstanceId", viewModel.InstanceId);

						NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_sign_in, bundle);

						break;
					case Item.SignOut:
						// Sign-out waits for a confirmation dialog. The service call runs off the
						// UI thread and the navigation to the welcome screen is posted back to the
						// view.
						var menuItem = new MaterialAlertDialogBuilder(Activity)
							.SetTitle(localizationService.Get("Views:Dialog:SignOut:Title"))
							.SetMessage(localizationService.Get("Views:Dialog:SignOut:Message"))
							.SetPositiveButton(localizationService.Get("Views:Dialog:SignOut:SignOutButton"), (s, f) => Task.Run(async () =>
							{
								await vodService.Authentication.SignOutAsync();

								View?.Post(() => AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_welcome));
							}))
							.SetNegativeButton(localizationService.Get("Views:Dialog:SignOut:CancelButton"), (s, g) => {})
							.Show()
							.GetButton((Int32)DialogButtonType.Positive);

						// The positive button is fetched after Show, because the dialog creates
						// its buttons when shown, and then tinted with the negative text colour.
						menuItem.SetTextColor(this.GetColor(Resource.Color.text_negative));

						break;
				}

				// The row is found, so the climb stops here.
				break;
			}
		}
	}

	private IEnumerable<Item> items;

	/// <summary>
	/// Maps a row kind to its layout id, which the adapter also uses as the view type; UnbindItem
	/// compares ItemViewType against the button layout. Both button rows share one layout and all
	/// text rows share the one-line layout.
	/// </summary>
	private int GetItemViewResource(int position)
	{
		switch (items.ElementAt(position))
		{
			case Item.Divider:

				return Resource.Layout.view_list_item_divider;

			case Item.Reauthenticate:
			case Item.SignOut:

				return Resource.Layout.view_list_item_button;

			case Item.AppSettings:
			case Item.VerifyDevice:
			case Item.UpdateProfile:
			case Item.UpdatePin:
			case Item.UpdateUserName:
			case Item.UpdatePassword:
			case Item.Newsletters:
			case Item.FrequentlyAskedQuestions:
			case Item.TermsOfUse:
			case Item.PrivacyPolicy:
			case Item.AboutUs:
			case Item.Cooperations:
			case Item.Navigation:
			case Item.Contact:
			case Item.Imprint:

				return Resource.Layout.view_list_item_one_line;

			default:

				throw new NotSupportedException("This kind of item is not supported.");
		}
	}

	/// <summary>
	/// Registers the child views once per created holder, chosen by layout, so BindItem can fetch
	/// them with GetView.
	/// </summary>
	private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
	{
		if (viewResource == Resource.Layout.view_list_item_button)
		{
			viewHolder.RegisterView<MaterialButton>(Resource.Id.button);
		}
		else if (viewResource == Resource.Layout.view_list_item_one_line)
		{
			viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
		}
	}

	/// <summary>
	/// Fills a row's text or button. For button rows the handler is removed before it is added, so
	/// rebinding a recycled holder never attaches ButtonClicked twice.
	/// </summary>
	private void BindItem(RecyclerViewHolder viewHolder, int position)
	{
		switch (items.ElementAt(position))
		{
			case Item.Reauthenticate:

				var reauthenticateButton = viewHolder.GetView<MaterialButton>(Resource.Id.button);

				reauthenticateButton.Text = localizationService.Get("Views:Profile:ReauthenticateMenuItemLabel");
				// The Reauthenticate row exists only after initialization, which requires a
				// tenant, so the null-forgiving operator holds.
				reauthenticateButton.SupportBackgroundTintList = viewModel.Tenant!.HighlightColor.ToColorStateList();
				reauthenticateButton.Click -= ButtonClicked;
				reauthenticateButton.Click += ButtonClicked;

				break;

			case Item.AppSettings:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:AppSettings:TabHeader");

				break;

			case Item.VerifyDevice:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:VerifyDevice:TabHeader");

				break;

			case Item.UpdateProfile:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:UpdateProfile:TabHeader");

				break;

			case Item.UpdatePin:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:UpdatePin:TabHeader");

				break;

			case Item.UpdateUserName:

				// The localization key ends with the UserNameKind. LoadItems adds this row only
				// when Account.Local is not null.
				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get($"Views:UpdateUserName:TabHeader:{viewModel.UserProfile!.Account.Local!.UserNameKind}");

				break;

			case Item.UpdatePassword:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:UpdatePassword:TabHeader");

				break;

			case Item.Newsletters:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Newsletters:TabHeader");

				break;

			case Item.FrequentlyAskedQuestions:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:FrequentlyAskedQuestions:TabHeader");

				break;

			case Item.TermsOfUse:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:TermsOfUse:TabHeader");

				break;

			case Item.PrivacyPolicy:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:PrivacyPolicy:TabHeader");

				break;

			case Item.AboutUs:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:AboutUs:TabHeader");

				break;

			case Item.Cooperations:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Cooperations:TabHeader");

				break;

			case Item.Contact:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Contact:TabHeader");

				break;

			case Item.Imprint:

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Imprint:TabHeader");

				break;

			case Item.Navigation:

				// The offset into viewModel.Navigation is the row position minus the index of the
				// first Navigation row. Example: Navigation rows at 10, 11 and 12, position 11 →
				// 11 − 10 = 1, which is the second entry.
				var navigationItem = viewModel.Navigation.ElementAt(position - items.ToList().IndexOf(Item.Navigation));

				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = navigationItem.Title;

				break;

			case Item.SignOut:

				var menuItemButton = viewHolder.GetView<MaterialButton>(Resource.Id.button);

				menuItemButton.Text = localizationService.Get("Views:Profile:SignOutMenuItemLabel");
				menuItemButton.SupportBackgroundTintList = this.GetColorStateList(Resource.Color.button_negative);
				menuItemButton.Click -= ButtonClicked;
				menuItemButton.Click += ButtonClicked;

				break;
		}
	}

	/// <summary>
	/// Removes the click handler from recycled button rows so a holder does not keep ButtonClicked
	/// while unbound.
	/// </summary>
	private void UnbindItem(RecyclerViewHolder viewHolder)
	{
		if (viewHolder.ItemViewType == Resource.Layout.view_list_item_button)
		{
			viewHolder.GetView<MaterialButton>(Resource.Id.button).Click -= ButtonClicked;
		}
	}

	/// <summary>
	/// Handles taps on whole rows. Dividers and button rows have no case here; their buttons go
	/// through ButtonClicked.
	/// </summary>
	private void ItemClicked(RecyclerViewHolder viewHolder)
	{
		switch (items.ElementAt(viewHolder.BindingAdapterPosition))
		{
			case Item.VerifyDevice:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_verify_device);

				break;

			case Item.AppSettings:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_app_settings);

				break;

			case Item.UpdateProfile:

				var profileBundle = new Bundle();

				// The current profile is handed to the edit screen in the bundle. UpdatePin and
				// UpdateUserName below do the same.
				profileBundle.SetValue("UserProfile", viewModel.UserProfile);

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_update_profile, profileBundle);

				break;

			case Item.UpdatePin:

				var pinBundle = new Bundle();

				pinBundle.SetValue("UserProfile", viewModel.UserProfile);

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_update_pin, pinBundle);

				break;

			case Item.UpdateUserName:

				var userNameBundle = new Bundle();

				userNameBundle.SetValue("UserProfile", viewModel.UserProfile);

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_update_user_name, userNameBundle);

				break;

			case Item.UpdatePassword:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_update_password);

				break;

			case Item.Newsletters:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_newsletters);

				break;

			case Item.FrequentlyAskedQuestions:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_frequently_asked_questions);

				break;

			case Item.TermsOfUse:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_terms_of_use);

				break;

			case Item.PrivacyPolicy:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_privacy_policy);

				break;

			case Item.AboutUs:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_about_us);

				break;

			case Item.Cooperations:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_cooperations);

				break;

			case Item.Contact:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_contact);

				break;

			case Item.Imprint:

				NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_profile_to_imprint);

				break;

			case Item.Navigation:

				var navigationItem = viewModel.Navigation.ElementAt(viewHolder.BindingAdapterPosition - items.ToList().IndexOf(Item.Navigation));

				// URL targets open in a custom tab whose toolbar uses the tenant highlight colour.
				// Any other target first leaves this screen on the root navigation host, then
				// navigates with the action id and bundle from navigationService.
				if (navigationItem.Target is UrlTarget urlTarget)
				{
					var tenantBrowserColorScheme = new CustomTabColorSchemeParams.Builder().SetToolbarColor((int)viewModel.Tenant!.HighlightColor.ToColor()).Build();
					var tenantBrowserIntent = new CustomTabsIntent.Builder().SetDefaultColorSchemeParams(tenantBrowserColorScheme).Build();

					tenantBrowserIntent.LaunchUrl(Activity, global::Android.Net.Uri.Parse(urlTarget.Url));
				}
				else
				{
					AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).NavigateUp();

					AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(navigationItem.Target), navigationService.GetBundle(navigationItem.Target, navigationItem.Title));
				}

				break;
		}
	}

	/// <summary>
	/// Builds the ordered row list. Before initialization it stores an empty list, so the adapter
	/// shows no rows behind the loading view.
	/// </summary>
	private void LoadItems()
	{
		var items = new List<Item>();

		if (!viewModel.IsInitialized)
		{
			this.items = items;

			return;
		}

		// The property pattern is false for a null profile, so only a signed-in profile needing
		// reauthentication adds the button.
		if (viewModel.UserProfile is { IsReauthenticationRequired: true })
		{
			items.Add(Item.Reauthenticate);
			items.Add(Item.Divider);
		}

		items.Add(Item.AppSettings);
		items.Add(Item.Divider);

		// Profile rows appear only with a user profile. Their trailing divider is added only if at
		// least one row qualified, which avoids two dividers in a row.
		if (viewModel.UserProfile != null)
		{
			var profileItems = new List<Item>();

			if (viewModel.Tenant!.Features.Contains(Feature.Profile))
			{
				// Example: CanChangeName false, two correspondence languages and one country → 2 >
				// 1, so UpdateProfile is added.
				if (viewModel.UserProfile.CanChangeName!.Value || viewModel.UserProfile.AvailableCorrespondenceLanguages.Count() > 1 || viewModel.UserProfile.AvailableCountries.Count() > 1)
				{
					profileItems.Add(Item.UpdateProfile);
				}

				if (viewModel.UserProfile.CanChangePin!.Value)
				{
					profileItems.Add(Item.UpdatePin);
				}

				if (viewModel.UserProfile.Account.Local != null)
				{
					if (viewModel.UserProfile.Account.Local.CanChangeUserName)
					{
						profileItems.Add(Item.UpdateUserName);
					}

					if (viewModel.UserProfile.Account.Local.CanChangePassword)
					{
						profileItems.Add(Item.UpdatePassword);
					}
				}
			}

			if (viewModel.UserProfile.IsDeviceAuthorizationSupported)
			{
				profileItems.Add(Item.VerifyDevice);
			}

			if (profileItems.Any())
			{
				items.AddRange(profileItems);

				items.Add(Item.Divider);
			}
		}

		if (viewModel.Tenant!.Features.Contains(Feature.Newsletters))
		{
			items.Add(Item.Newsletters);
		}

		items.Add(Item.FrequentlyAskedQuestions);
		items.Add(Item.Divider);
		items.Add(Item.AboutUs);

		if (viewModel.Tenant!.Features.Contains(Feature.Cooperations))
		{
			items.Add(Item.Cooperations);
		}

		items.Add(Item.Contact);
		items.Add(Item.Divider);

		// One Navigation row per entry. Example: three entries → three Navigation rows, then a
		// Divider.
		if (viewModel.Navigation.Any())
		{
			items.AddRange(viewModel.Navigation.Select(
				n => Item.Navigation
			).ToList());

			items.Add(Item.Divider);
		}

		items.Add(Item.TermsOfUse);
		items.Add(Item.PrivacyPolicy);
		items.Add(Item.Imprint);
		items.Add(Item.Divider);
		items.Add(Item.SignOut);

		this.items = items;
	}

	/// <summary>
	/// Services and the view model are resolved before any view exists. Both result listeners are
	/// tied to this fragment's lifecycle on the activity's fragment manager.
	/// </summary>
	public override void OnCreate(Bundle? savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		vodService = this.GetService<VodService>();
		localizationService = this.GetService<LocalizationService>();
		navigationService = this.GetService<NavigationService>();

		viewModel = this.GetViewModel<ProfileViewModel>();

		Activity!.SupportFragmentManager.SetFragmentResultListener($"{viewModel.InstanceId}-SignedIn", this, this);
		Activity!.SupportFragmentManager.SetFragmentResultListener("ProfileChanged", this, this);
	}

	/// <summary>
	/// LoadItems runs first because the adapter below is created with the current row count.
	/// </summary>
	public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
	{
		LoadItems();

		var view = inflater.Inflate(Resource.Layout.fragment_profile, container, false)!;

		loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
		loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(0.5);

		toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
		toolbar.Title = localizationService!.Get("Views:Profile:TabHeader");
		toolbar.NavigationClick += CloseClicked;

		recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view)!;
		recyclerView.HasFixedSize = true;

		var layoutManager = new RecyclerLinearLayoutManager(this.Activity!, RecyclerLinearLayoutManager.Vertical)
		{
			ItemPrefetchEnabled = false
		};

		recyclerView.SetLayoutManager(layoutManager);

		// Every adapter callback routes back to this fragment's methods, which share the items
		// list.
		adapter = new RecyclerViewAdapter(items!.Count())
		{
			ViewResourceProvider = position => GetItemViewResource(position),
			InitializationProvider = (viewHolder, viewResource) => InitializeItem(viewHolder, viewResource),
			BindingProvider = (viewHolder, position) => BindItem(viewHolder, position),
			UnbindingProvider = viewHolder => UnbindItem(viewHolder),
			ClickedHandler = viewHolder => ItemClicked(viewHolder)
		};

		recyclerView.SetAdapter(adapter);

		// With no item animator, count changes from NotifyChanged appear without animation.
		recyclerView.SetItemAnimator(null);

		return view;
	}

	/// <summary>
	/// Releases the view objects and nulls the fields, so the null checks keep a second call from
	/// touching disposed objects.
	/// </summary>
	public override void OnDestroyView()
	{
		if (recyclerView != null)
		{
			recyclerView.GetLayoutManager()?.Dispose();
			recyclerView.SetLayoutManager(null);
			recyclerView.SetAdapter(null);
			recyclerView.Dispose();

			recyclerView = null;
		}

		if (adapter != null)
		{
			adapter.Dispose();

			adapter = null;
		}

		if (toolbar != null)
		{
			toolbar.NavigationClick -= CloseClicked;
			toolbar.Dispose();

			toolbar = null;
		}

		if (loadingView != null)
		{
			loadingView.Dispose();
			loadingView = null;
		}

		base.OnDestroyView();

		navigationService.FreeViewResources();
	}

	public override void OnResume()
	{
		base.OnResume();

		// Sends an activity event on every resume without waiting for it.
		Task.Run(async () => await vodService.Events.SendActivityAsync());

		// An initialized model, for example when returning from a sub-screen, only rebuilds the
		// rows from cached data. Otherwise the loading view is shown and a load starts.
		if (viewModel.IsInitialized)
		{
			navigationService.FreeAllViewResources();

			LoadItems();

			loadingView.SetIsLoading(false, false);
		}
		else
		{
			loadingView.SetIsLoading(true);

			Task.Run(async () => await LoadProfileAsync());
		}
	}

	/// <summary>
	/// Clears the same two keys registered in OnCreate.
	/// </summary>
	public override void OnDestroy()
	{
		Activity!.SupportFragmentManager.ClearFragmentResultListener($"{viewModel.InstanceId}-SignedIn");
		Activity!.SupportFragmentManager.ClearFragmentResultListener("ProfileChanged");

		base.OnDestroy();
	}

	public void OnFragmentResult(string requestKey, Bundle bundle)
	{
		// Resets the profile but keeps the tenant and navigation. LoadItems then yields an empty
		// list, the adapter count drops to 0 and the loading view stays up until LoadProfileAsync
		// shows the new list.
		if (requestKey == $"{viewModel.InstanceId}-SignedIn" || requestKey == "ProfileChanged")
		{
			viewModel.IsInitialized = false;
			viewModel.UserProfile = null;

			LoadItems();

			adapter!.NotifyChanged(items!.Count());

			loadingView.SetIsLoading(true, false);

			Task.Run(async () => await LoadProfileAsync());
		}
	}
}
