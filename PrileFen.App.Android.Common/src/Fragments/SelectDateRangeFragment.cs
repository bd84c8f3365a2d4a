/*
 * Shows a fixed list of date ranges and hands the chosen range's start and end years back to the
 * fragment that opened it. OnCreate resolves the services and the view model from the fragment
 * arguments. OnCreateView builds the toolbar and a recycler whose adapter reads
 * AvailableDateRanges by position. Tapping a row posts a fragment result and navigates up, and
 * OnDestroyView unhooks and disposes what OnCreateView created. There is no search, so the list
 * keeps the count it was built with.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Pages;
using Google.Android.Material.AppBar;
using Microsoft.Extensions.DependencyInjection;

namespace PrileFen.App.Android.Common.Fragments
{
   public class SelectDateRangeFragment : Fragment
   {
      private VodService vodService;
      private LocalizationService localizationService;
      private NavigationService navigationService;
      private MaterialToolbar toolbar;
      private RecyclerView recyclerView;
      private RecyclerLinearLayoutManager layoutManager;
      private RecyclerViewAdapter adapter;
      /// <summary>
      /// Set in OnCreate and kept across view teardown; it supplies the ranges, the listener id and
      /// the IsInitialized flag.
      /// </summary>
      private SelectDateRangeViewModel viewModel;

      private void CloseClicked(object sender, EventArgs e)
      {
         NavHostFragment.FindNavController(this).NavigateUp();
      }

      private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
      {
         viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
      }

      private void BindItem(RecyclerViewHolder viewHolder, int position)
      {
         // Position indexes AvailableDateRanges directly, matching the count given to the adapter
         // when it was created.
         viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = this.viewModel.AvailableDateRanges.ElementAt(position).Title;
      }

      private void ItemClicked(RecyclerViewHolder viewHolder)
      {
         var resultBundle = new Bundle();
         // BindingAdapterPosition maps the tapped holder back to its range, and both years come
         // from that one entry.
         resultBundle.SetValue("StartYear", this.viewModel.AvailableDateRanges.ElementAt(viewHolder.BindingAdapterPosition).StartYear);
         resultBundle.SetValue("EndYear", this.viewModel.AvailableDateRanges.ElementAt(viewHolder.BindingAdapterPosition).EndYear);
         // The request key starts with ListenerInstanceId, so only the listener registered under
         // that id receives "StartYear" and "EndYear".
         this.Activity!.SupportFragmentManager.SetFragmentResult(this.viewModel.ListenerInstanceId + "-DateRangeSelected", resultBundle);
         NavHostFragment.FindNavController(this).NavigateUp();
      }

      public override void OnCreate(Bundle? savedInstanceState)
      {
         base.OnCreate(savedInstanceState);
         this.vodService = this.GetService<VodService>();
         this.localizationService = this.GetService<LocalizationService>();
         this.navigationService = this.GetService<NavigationService>();
         this.viewModel = this.GetViewModel<SelectDateRangeViewModel>(Arguments!);
      }

      public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
      {
         //--- setup ui

         var rootView = inflater.Inflate(Resource.Layout.fragment_select_date_range, container, false);

         this.toolbar = rootView.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
         this.toolbar!.Title = this.localizationService.Get("Views:SelectDateRange:TabHeader");
         this.toolbar.NavigationClick += this.CloseClicked;

         this.recyclerView = rootView.FindViewById<RecyclerView>(Resource.Id.recycler_view);
         this.recyclerView.HasFixedSize = true;

         this.layoutManager = new RecyclerLinearLayoutManager(this.Activity!, RecyclerView.Vertical)
         {
            ItemPrefetchEnabled = false
         };
         this.recyclerView.SetLayoutManager(this.layoutManager);

         // The adapter is sized once from AvailableDateRanges and routes layout, setup, binding
         // and clicks to this fragment's methods.
         this.adapter = new RecyclerViewAdapter(this.viewModel.AvailableDateRanges.Count())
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

         if (this.toolbar != null)
         {
            // Unsubscribes before disposing so no click reaches a released toolbar.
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
         // Set after the check, so only the first resume counts as initial.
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
