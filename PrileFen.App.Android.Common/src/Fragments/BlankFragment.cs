/*
 * Fragment that shows only the fragment_blank layout, inflated into its container without
 * attaching it, because the fragment manager adds the returned view itself.
 */
using Android.Views;
using AndroidX.Fragment.App;

namespace PrileFen.App.Android.Common.Fragments
{
    public class BlankFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_blank, container, false);
        }
    }
}
