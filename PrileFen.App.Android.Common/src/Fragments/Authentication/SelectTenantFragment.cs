/*
 * Shows a searchable list of tenants, loads it from the vod service in the background, and on a
 * tap selects the tenant and moves on to sign-in. OnCreate gets the services and the view model,
 * OnCreateView builds the toolbar, search field and recycler, and OnResume either rebinds a list
 * already loaded or starts LoadTenantsAsync. Search changes wait 100 ms, then clear the list and
 * reload it. Background work returns to the UI thread through View.Post and drops its update when
 * the fragment is no longer resumed.
 */
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels.Authentication;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Range = PrileFen.App.Common.Services.Range;
using Navigation = AndroidX.Navigation.Navigation;

namespace PrileFen.App.Android.Common.Fragments.Authentication
{
	public class SelectTenantFragment : Fragment
	{
		private VodService vodService;
		private LocalizationService localizationService;
		private NavigationService navigationService;

		private MaterialToolbar toolbar;
		private SearchView searchView;
		private LoadingView loadingView;
		private RecyclerView recyclerView;
		private RecyclerLinearLayoutManager layoutManager;
		private RecyclerViewAdapter adapter;

		/// <summary>
		/// Holds the search text, loaded tenants, tenant group and whether the list has been
		/// announced; it is read and written both on the UI thread and inside background tasks.
		/// </summary>
		private SelectTenantViewModel viewModel;

		/// <summary>
		/// Navigates up on the root nav host's controller, not on one found from this fragment.
		/// </summary>
		private void CloseClicked(object sender, EventArgs e)
		{
			global::Android.App.Activity activity = Activity;
			NavController navController = Navigation.FindNavController(activity, Resource.Id.nav_host_fragment_root);
			navController.NavigateUp();
		}

		private void QueryTextChanged(object sender, EventArgs e)
		{
			string search = searchView.Query;
			// Blank or whitespace queries become null, so they match the cleared state, and a
			// query equal to the current one returns without reloading.
			if (string.IsNullOrWhiteSpace(search))
			{
				search = null;
			}
			if (viewModel.Search == search)
			{
				return;
			}
			viewModel.Search = search;

			// Debounce: typing "a" then "ab" quickly starts two tasks; the "a" task wakes after
			// 100 ms, sees Search is now "ab" and exits, so only the "ab" task reloads.
			async Task ProcessQueryChangedAsync()
			{
				await Task.Delay(100);
				if (viewModel.Search != search)
				{
					return;
				}
				View?.Post(() =>
				{
					if (!IsResumed)
					{
						return;
					}
					// Resetting IsInitialized makes the next LoadTenantsAsync announce its list,
					// and the empty list with a zero count clears the rows while it loads.
					viewModel.IsInitialized = false;
					viewModel.Tenants = new List<Tenant>();
					adapter.NotifyChanged(0, new Range(0, 0));
					_ = Task.Run(LoadTenantsAsync);
				});
			}
			_ = Task.Run(ProcessQueryChangedAsync);
		}

		private void InitializeItem(RecyclerViewHolder viewHolder)
		{
			viewHolder.RegisterView<global::Android.Widget.TextView>(Resource.Id.text_view_title);
			viewHolder.RegisterView<global::Android.Widget.TextView>(Resource.Id.text_view_subtitle);
		}

		private void BindItem(RecyclerViewHolder viewHolder, int position)
		{
			global::Android.Widget.TextView titleTextView = viewHolder.GetView<global::Android.Widget.TextView>(Resource.Id.text_view_title);
			global::Android.Widget.TextView subtitleTextView = viewHolder.GetView<global::Android.Widget.TextView>(Resource.Id.text_view_subtitle);

			// Position indexes the current Tenants sequence, which ElementAt walks from the start.
			Tenant tenant = viewModel.Tenants.ElementAt(position);
			titleTextView.Text = tenant.DisplayCategory;
			subtitleTextView.Text = tenant.PrimaryDisplayName;
		}

		private void ItemClicked(RecyclerViewHolder viewHolder)
		{
			// The position is read on the UI thread and the tenant captured before the background
			// task runs, so later list changes do not alter which tenant is selected.
			Tenant tenant = viewModel.Tenants.ElementAt(viewHolder.BindingAdapterPosition);
			_ = Task.Run(async () =>
			{
				await vodService.SelectTenantAsync(tenant.Id);
				View?.Post(() =>
				{
					if (!IsResumed)
					{
						return;
					}
					// The listener instance id from the view model travels with the chosen tenant
					// to the sign-in destination.
					Bundle bundle = new();
					bundle.SetValue("ListenerInstanceId", viewModel.ListenerInstanceId);
					bundle.SetValue("Tenant", tenant);
					NavController navController = NavHostFragment.FindNavController(this);
					navController.TryNavigate(Resource.Id.action_select_tenant_to_sign_in, bundle);
				});
			});
		}

		private async Task LoadTenantsAsync()
		{
			// The search is taken once at the start so the result can be checked against a search
			// that changed during the awaits.
			string search = viewModel.Search;
			try
			{
				IEnumerable<Tenant> tenants;
				// The tenant group is fetched only while none is cached; its HighlightColor later
				// colours the error alert.
				if (viewModel.TenantGroup == null)
				{
					viewModel.TenantGroup = await vodService.GetTenantGroupAsync();
				}
				if (!string.IsNullOrWhiteSpace(search))
				{
					tenants = await vodService.GetTenantsAsync(search);
				}
				else
				{
					tenants = await vodService.GetTenantsAsync(null);
				}
				// A load whose search has changed meanwhile is dropped; the load for the new search
				// announces its own list.
				if (viewModel.Search != search)
				{
					return;
				}
				viewModel.Tenants = tenants;
				// Only the first completed load after a reset notifies the adapter and hides the
				// loading view; otherwise the tenants are just stored.
				if (!viewModel.IsInitialized)
				{
					viewModel.IsInitialized = true;
					View?.Post(() =>
					{
						if (!IsResumed)
						{
							return;
						}
						// The new count is given both as the item count and as a range covering
						// every row from 0.
						adapter.NotifyChanged(Enumerable.Count(viewModel.Tenants), new Range(0, Enumerable.Count(viewModel.Tenants)));
						loadingView.SetIsLoading(false, true);
					});
				}
			}
			catch (ServiceException e)
			{
				// Only a ServiceException is caught; it shows an alert whose retry action is
				// ReloadAsync.
				View?.Post(() =>
				{
					if (!IsResumed)
					{
						return;
					}
					navigationService.ShowAlert(this, viewModel.TenantGroup?.HighlightColor, e, ReloadAsync);
				});
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			vodService = this.GetService<VodService>();
			localizationService = this.GetService<LocalizationService>();
			navigationService = this.GetService<NavigationService>();
			viewModel = this.GetViewModel<SelectTenantViewModel>(Arguments);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_select_tenant, container, false);

			toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
			toolbar.Title = localizationService.Get("Views:SelectTenant:TabHeader");
			toolbar.InflateMenu(Resource.Menu.menu_select_tenant);
			toolbar.NavigationClick += CloseClicked;
			toolbar.Menu.FindItem(Resource.Id.item_search).SetTitle(localizationService.Get("Views:SelectTenant:SearchTabHeader"));
			searchView = toolbar.Menu.FindItem(Resource.Id.item_search).ActionView as SearchView;
			searchView.QueryTextChange += QueryTextChanged;
			searchView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			// An unbounded MaxWidth lets the search field stretch across the whole toolbar.
			searchView.MaxWidth = int.MaxValue;
			searchView.QueryHint = localizationService.Get("Views:SelectTenant:SearchTabHeader");
			// Restores the view model's search text without submitting it.
			searchView.SetQuery(viewModel.Search, false);
			searchView.FindViewById(Resource.Id.search_plate).SetBackgroundColor(global::Android.Graphics.Color.Transparent);
			loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
			loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

			recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
			recyclerView.HasFixedSize = true;
			layoutManager = new(Activity!, RecyclerView.Vertical)
			{
				ItemPrefetchEnabled = false,
			};
			recyclerView.SetLayoutManager(layoutManager);
			// The adapter starts with the current tenant count, so a list loaded before the view
			// was recreated shows at once.
			adapter = new(Enumerable.Count(viewModel.Tenants))
			{
				ViewResourceProvider = (_) => Resource.Layout.view_list_item_two_line,
				InitializationProvider = (viewHolder, _) => InitializeItem(viewHolder),
				BindingProvider = BindItem,
				ClickedHandler = ItemClicked,
			};
			recyclerView.SetAdapter(adapter);

			return view;
		}

		public override void OnDestroyView()
		{
			// Layout manager and adapter are detached from the recycler before they are disposed,
			// and event handlers are removed before their views are disposed; the null checks let
			// teardown run even if a view was never created.
			if (recyclerView != null)
			{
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
			if (layoutManager != null)
			{
				layoutManager.Dispose();
				layoutManager = null;
			}
			if (loadingView != null)
			{
				loadingView.Dispose();
				loadingView = null;
			}
			if (searchView != null)
			{
				searchView.QueryTextChange -= QueryTextChanged;
				searchView.Dispose();
				searchView = null;
			}
			if (toolbar != null)
			{
				toolbar.NavigationClick -= CloseClicked;
				toolbar.Dispose();
				toolbar = null;
			}
			base.OnDestroyView();
			navigationService.FreeViewResources();
		}

		public override void OnResume()
		{
			base.OnResume();
			(Activity!.GetSystemService(global::Android.Content.Context.InputMethodService) as InputMethodManager)!.HideSoftInputFromWindow(View!.WindowToken, 0);
			// With a list already announced, the rows are rebound without a reload; otherwise the
			// loading view is shown and a load starts.
			if (viewModel.IsInitialized)
			{
				navigationService.FreeAllViewResources();
				adapter.NotifyChanged(viewModel.Tenants.Count());
				loadingView.SetIsLoading(false, false);
			}
			else
			{
				loadingView.SetIsLoading(true, false);
				_ = Task.Run(LoadTenantsAsync);
			}
		}

		public override void OnPause()
		{
			base.OnPause();
			(Activity!.GetSystemService(global::Android.Content.Context.InputMethodService) as InputMethodManager)!.HideSoftInputFromWindow(View!.WindowToken, 0);
		}

		/// <summary>
		/// Retry action for the error alert; it reruns the load with whatever search is current.
		/// </summary>
		private async Task ReloadAsync()
		{
			await LoadTenantsAsync();
		}
	}
}
