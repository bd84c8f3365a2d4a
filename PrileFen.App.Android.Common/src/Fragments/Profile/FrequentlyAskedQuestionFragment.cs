/*
 * Shows one frequently asked question and its answer, with the answer's links colored and
 * formatted from the tenant's highlight color and domain. OnCreate resolves the services and
 * builds the view model from the navigation arguments. OnCreateView fills the question at once,
 * but fills the answer only if the tenant is already loaded. Otherwise OnResume shows the loading
 * view and starts LoadTenantAsync on a background thread. A successful load posts InitializeItems
 * back to the view, and a ServiceException posts an alert whose retry runs the load again.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace PrileFen.App.Android.Common.Fragments.Profile;

public class FrequentlyAskedQuestionFragment : Fragment
{
    private VodService? vodService;
    
    private LocalizationService? localizationService;
    
    private NavigationService? navigationService;

    private LoadingView? loadingView;

    private Google.Android.Material.AppBar.MaterialToolbar? toolbar;

    private TextView? questionTextView;

    private TextView? answerTextView;

    private FrequentlyAskedQuestionViewModel? viewModel;

    private void InitializeItems()
    {
        // Runs from a posted callback, which may arrive after the fragment's view was destroyed;
        // skipping then is fine because OnCreateView shows the data once IsInitialized is
        // set.
        if (answerTextView == null || loadingView == null)
            return;

        // Tenant is assigned in LoadTenantAsync before IsInitialized is set, so it is present
        // whenever this is posted.
        answerTextView!.SetLinkTextColor(viewModel!.Tenant!.HighlightColor.ToColor());
        answerTextView!.TextFormatted = viewModel!.Question.Answer.ToTextFormatted(viewModel!.Tenant.Domain);

        loadingView!.SetIsLoading(false, true);
    }

    private void CloseClicked(object? sender, EventArgs e)
    {
        NavHostFragment.FindNavController(this).NavigateUp();
    }

    private async Task LoadTenantAsync()
    {
        try
        {
            // This runs on a thread-pool thread started from OnResume, so every view update after
            // the await goes through View.Post.
            viewModel!.Tenant = await vodService!.GetTenantAsync();

            // Only the first successful load posts InitializeItems, so repeated loads cannot fill
            // the answer twice.
            if (!viewModel.IsInitialized)
            {
                viewModel.IsInitialized = true;

                View?.Post(InitializeItems);
            }
        }
        catch (ServiceException ex)
        {
            View?.Post(() =>
            {
                // If the fragment is paused, the error is dropped. IsInitialized stays false, so
                // the next OnResume starts a fresh load.
                if (!IsResumed)
                    return;

                // Tenant is still null after a failed first load, so the alert gets a null
                // highlight color. The retry callback calls this method again.
                navigationService!.ShowAlert(this, viewModel!.Tenant?.HighlightColor, ex, async () => await LoadTenantAsync());
            });
        }
    }

    public override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        vodService = this.GetService<VodService>();
        localizationService = this.GetService<LocalizationService>();
        navigationService = this.GetService<NavigationService>();
        // Arguments carries the "Question" value that the list fragment puts in its Bundle before
        // navigating here.
        viewModel = this.GetViewModel<FrequentlyAskedQuestionViewModel>(Arguments);
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        View? view = inflater.Inflate(Resource.Layout.fragment_frequently_asked_question, container, false);

        loadingView = view!.FindViewById<LoadingView>(Resource.Id.loading_view);
        // The progress indicator appears only after 1.5 s of loading.
        loadingView!.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

        toolbar = view.FindViewById<Google.Android.Material.AppBar.MaterialToolbar>(Resource.Id.toolbar);
        toolbar!.Title = localizationService!.Get("Views:FrequentlyAskedQuestions:AnswerTabHeader");
        toolbar.NavigationClick += CloseClicked;

        questionTextView = view.FindViewById<TextView>(Resource.Id.text_view_question);
        questionTextView!.Text = viewModel!.Question.Question;

        answerTextView = view.FindViewById<TextView>(Resource.Id.text_view_answer);
        // LinkMovementMethod makes the links in the formatted answer respond to taps.
        answerTextView!.MovementMethod = global::Android.Text.Method.LinkMovementMethod.Instance;
        
        // A view recreated after the tenant has loaded gets no posted InitializeItems, so the
        // answer is filled here directly.
        if (viewModel.IsInitialized)
        {
            answerTextView!.SetLinkTextColor(viewModel.Tenant.HighlightColor.ToColor());
            answerTextView.TextFormatted = viewModel.Question.Answer.ToTextFormatted(viewModel.Tenant.Domain);
        }

        return view;
    }

    public override void OnDestroyView()
    {
        questionTextView?.Dispose();
        questionTextView = null;
        
        answerTextView?.Dispose();
        answerTextView = null;

        if (toolbar != null)
        {
            toolbar.NavigationClick -= CloseClicked;
            toolbar.Dispose();
            toolbar = null;
        }

        loadingView?.Dispose();
        loadingView = null;

        base.OnDestroyView();

        navigationService!.FreeViewResources();
    }

    public override void OnResume()
    {
        base.OnResume();

        if (viewModel!.IsInitialized)
        {
            // This runs on the already-loaded path only. No load is started, and the loading view
            // is hidden without the flag that InitializeItems passes.
            navigationService!.FreeAllViewResources();
            
            loadingView!.SetIsLoading(false, false);
        }
        else
        {
            loadingView!.SetIsLoading(true, false);

            // Task.Run keeps the service call off the UI thread.
            Task.Run(async () => await LoadTenantAsync());
        }
    }
}
