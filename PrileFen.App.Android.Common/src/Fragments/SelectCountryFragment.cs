/*
 * Shows a searchable list of countries and hands the chosen country's id back to the fragment that
 * opened it. OnCreate resolves the services and the view model from the fragment arguments and
 * seeds Countries from AvailableCountries. OnCreateView builds the toolbar, the search box and a
 * recycler list whose adapter reads Countries by position. Each search edit stores the query on
 * the view model and, after a short delay, refilters Countries and tells the adapter the new
 * count. Tapping a row posts a fragment result and navigates up, and OnDestroyView unhooks and
 * disposes the views that OnCreateView created.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Geography;
using Google.Android.Material.AppBar;
using Microsoft.Extensions.DependencyInjection;

namespace PrileFen.App.Android.Common.Fragments
{
   public class SelectCountryFragment : Fragment
   {
      private VodService vodService;
      private LocalizationService localizationService;
      private NavigationService navigationService;
      private MaterialToolbar toolbar;
      private SearchView searchView;
      private RecyclerView recyclerView;
      private RecyclerLinearLayoutManager layoutManager;
      private RecyclerViewAdapter adapter;
      /// <summary>
      /// Set in OnCreate and kept when the view is torn down, so the search text, the filtered
      /// Countries and IsInitialized outlive OnDestroyView.
      /// </summary>
      private SelectCountryViewModel viewModel;

      private void CloseClicked(object sender, EventArgs e)
      {
         NavHostFragment.FindNavController(this).NavigateUp();
      }

      private void QueryTextChanged(object sender, EventArgs e)
      {
         // Blank or whitespace-only text becomes null, so clearing the box compares equal to an
         // unset search and schedules no reload.
         var search = this.searchView.Query;
         if (string.IsNullOrWhiteSpace(search))
         {
            search = null;
         }
         if (this.viewModel.Search == search)
         {
            return;
         }
         this.viewModel.Search = search;
         // Debounce: every edit records its query and waits 100 ms, and only reloads if Search
         // still holds that same value, so typing "fra" quickly gives one reload for "fra" instead
         // of three.
         Task.Run(async () =>
         {
            await Task.Delay(100);
            if (this.viewModel.Search == search)
            {
               // Hops back to the UI thread; if the view is already gone, View is null and nothing
               // is posted.
               this.View?.Post(() =>
               {
                  // A paused fragment skips the reload.
                  if (!this.IsResumed)
                  {
                     return;
                  }
                  this.LoadCountries();
               });
            }
         });
      }

      private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
      {
         viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
      }

      private void BindItem(RecyclerViewHolder viewHolder, int position)
      {
         // Position indexes the current filtered Countries, which matches the count last passed to
         // the adapter.
         viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = this.viewModel.Countries.ElementAt(position).Name;
      }

      private void ItemClicked(RecyclerViewHolder viewHolder)
      {
         var resultBundle = new Bundle();
         // BindingAdapterPosition maps the tapped holder back to its index in Countries.
         resultBundle.SetValue("CountryId", this.viewModel.Countries.ElementAt(viewHolder.BindingAdapterPosition).Id);
         // The request key starts with ListenerInstanceId, so the result reaches only the listener
         // registered under that id, with the id in "CountryId".
         this.Activity!.SupportFragmentManager.SetFragmentResult(this.viewModel.ListenerInstanceId + "-CountrySelected", resultBundle);
         NavHostFragment.FindNavController(this).NavigateUp();
      }

      private void LoadCountries()
      {
         if (!string.IsNullOrWhiteSpace(this.viewModel.Search))
         {
            // Case-insensitive substring match on upper-invariant text, for example "ger" matches
            // "Germany" and "Niger"; null names become empty and so never match a non-blank
            // search.
            this.viewModel.Countries = this.viewModel.AvailableCountries.Where(l => (l.Name ?? string.Empty).ToUpperInvariant().Contains(this.viewModel.Search.ToUpperInvariant())).ToList();
         }
         else
         {
            // No filter: Countries is the full AvailableCountries sequence itself.
            this.viewModel.Countries = this.viewModel.AvailableCountries;
         }
         // The adapter only learns the new count here, and BindItem then reads the rows from
         // Countries.
         this.adapter.NotifyChanged(this.viewModel.Countries.Count());
      }

      public override void OnCreate(Bundle? savedInstanceState)
      {
         base.OnCreate(savedInstanceState);
         this.vodService = this.GetService<VodService>();
         this.localizationService = this.GetService<LocalizationService>();
         this.navigationService = this.GetService<NavigationService>();
         this.viewModel = this.GetViewModel<SelectCountryViewModel>(Arguments!);
         
         // Only seeds the list when it is null, so a Countries list already held by the view model
         // is kept.
         if (this.viewModel.Countries == null)
         {
            this.viewModel.Countries = this.viewModel.AvailableCountries.ToList();
         }
      }

      public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
      {
         //--- setup ui

         var rootView = inflater.Inflate(Resource.Layout.fragment_select_country, container, false);

         this.toolbar = rootView.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
         this.toolbar!.Title = this.localizationService.Get("Views:SelectCountry:TabHeader");
         this.toolbar.InflateMenu(Resource.Menu.menu_select_country);
         this.toolbar.NavigationClick += this.CloseClicked;

         this.toolbar.Menu.FindItem(Resource.Id.item_search).SetTitle(this.localizationService.Get("Views:SelectCountry:SearchPlaceholder"));
         this.searchView = (this.toolbar.Menu.FindItem(Resource.Id.item_search)!.ActionView as SearchView)!;
         this.searchView.QueryTextChange += this.QueryTextChanged;
         this.searchView.LayoutParameters = new ViewGroup.LayoutParams(
             ViewGroup.LayoutParams.MatchParent,
             ViewGroup.LayoutParams.WrapContent
         );
         // Lifts the search view's width cap so it can stretch across the toolbar.
         this.searchView.MaxWidth = Int32.MaxValue;
         this.searchView.QueryHint = this.localizationService.Get("Views:SelectCountry:SearchPlaceholder");
         // Restores the stored search text without submitting it.
         this.searchView.SetQuery(this.viewModel.Search, false);
         // Clears the search plate background so the field blends with the toolbar.
         this.searchView.FindViewById(Resource.Id.search_plate).SetBackgroundColor(global::Android.Graphics.Color.Transparent);

         this.recyclerView = rootView.FindViewById<RecyclerView>(Resource.Id.recycler_view);
         this.recyclerView.HasFixedSize = true;

         this.layoutManager = new RecyclerLinearLayoutManager(this.Activity!, RecyclerView.Vertical)
         {
            ItemPrefetchEnabled = false
         };
         this.recyclerView.SetLayoutManager(this.layoutManager);

         // The adapter starts with the current Countries count and routes layout, setup, binding
         // and clicks to this fragment's methods.
         this.adapter = new RecyclerViewAdapter(this.viewModel.Countries.Count())
         {
            ViewResourceProvider = _ =>
            {
               return Resource.Layout.view_list_item_one_line;
            },
            InitializationProvider = (viewHolder, viewResource) =>
            {
               this.InitializeItem(viewHolder, viewResource);
            },
            BindingProvider = (viewHolder, position) =>
            {
               this.BindItem(viewHolder, position);
            },
            ClickedHandler = viewHolder =>
            {
               this.ItemClicked(viewHolder);
            }
         };
         this.recyclerView.SetAdapter(this.adapter);

         //--- return the ui

         return rootView;
      }

      public override void OnDestroyView()
      {
         //--- clean up ui

         if (this.recyclerView != null)
         {
            // Detaches the layout manager and adapter before they and the recycler are disposed.
            this.recyclerView.SetLayoutManager(null);
            this.recyclerView.SetAdapter(null);
            this.recyclerView.Dispose();
            this.recyclerView = null;
         }

         if (this.adapter != null)
         {
            this.adapter.Dispose();
            this.adapter = null;
         }

         if (this.layoutManager != null)
         {
            this.layoutManager.Dispose();
            this.layoutManager = null;
         }

         if (this.searchView != null)
         {
            // Unsubscribes before disposing so no callback reaches a released view.
            this.searchView.QueryTextChange -= this.QueryTextChanged;
            this.searchView.Dispose();
            this.searchView = null;
         }

         if (this.toolbar != null)
         {
            this.toolbar.NavigationClick -= this.CloseClicked;
            this.toolbar.Dispose();
            this.toolbar = null;
         }

         base.OnDestroyView();

         // Runs after the base teardown.
         this.navigationService.FreeViewResources();
      }

      public override void OnResume()
      {
         base.OnResume();

         //--- send activity

         Task.Run(async () =>
         {
            // Fire-and-forget; OnResume does not wait for the activity report.
            await this.vodService.Events.SendActivityAsync();
         });

         //--- hide keyboard

         var inputMethodManager = (this.Activity!.GetSystemService(Context.InputMethodService) as InputMethodManager)!;
         inputMethodManager.HideSoftInputFromWindow(this.View!.WindowToken, HideSoftInputFlags.None);

         //--- free view resources

         if (this.viewModel.IsInitialized)
         {
            // The first resume finds IsInitialized false and skips this; every later resume frees
            // all view resources.
            this.navigationService.FreeAllViewResources();
         }
         this.viewModel.IsInitialized = true;
      }

      public override void OnPause()
      {
         base.OnPause();

         //--- hide keyboard

         var inputMethodManager = (this.Activity!.GetSystemService(Context.InputMethodService) as InputMethodManager)!;
         // Also hides the keyboard when the fragment is paused, so it does not stay open over the
         // next screen.
         inputMethodManager.HideSoftInputFromWindow(this.View!.WindowToken, HideSoftInputFlags.None);
      }
   }
}
