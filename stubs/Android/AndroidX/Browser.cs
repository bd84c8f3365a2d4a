// Stand-in for AndroidX.Browser's Custom Tabs: a custom tab is a browser the system shows, so
// launching one hands a view intent for the address (with the toolbar colour it was given) to the
// system, which keeps it among the device's sent intents.
using Android.Content;

namespace AndroidX.Browser.CustomTabs
{
    public class CustomTabColorSchemeParams : Java.Lang.Object
    {
        private CustomTabColorSchemeParams(int? toolbarColor)
        {
            this.ToolbarColor = toolbarColor;
        }

        public int? ToolbarColor { get; }

        public class Builder : Java.Lang.Object
        {
            private int? toolbarColor;

            public Builder SetToolbarColor(int color)
            {
                this.toolbarColor = color;
                return this;
            }

            public CustomTabColorSchemeParams Build() => new CustomTabColorSchemeParams(this.toolbarColor);
        }
    }

    public class CustomTabsIntent : Java.Lang.Object
    {
        public const string ExtraToolbarColor = "android.support.customtabs.extra.TOOLBAR_COLOR";

        private CustomTabsIntent(Intent intent)
        {
            this.Intent = intent;
        }

        public Intent Intent { get; }

        public void LaunchUrl(Context context, Android.Net.Uri url)
        {
            this.Intent.SetData(url);
            context.StartActivity(this.Intent);
        }

        public class Builder : Java.Lang.Object
        {
            private CustomTabColorSchemeParams colorScheme;

            public Builder SetDefaultColorSchemeParams(CustomTabColorSchemeParams colorScheme)
            {
                this.colorScheme = colorScheme;
                return this;
            }

            public CustomTabsIntent Build()
            {
                var intent = new Intent(Intent.ActionView);
                if (this.colorScheme?.ToolbarColor is int color)
                {
                    intent.PutExtra(ExtraToolbarColor, color);
                }
                return new CustomTabsIntent(intent);
            }
        }
    }
}
