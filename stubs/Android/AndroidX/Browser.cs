// Stand-in for AndroidX.Browser's Custom Tabs: the intent asks the system to show the address in a
// browser tab tinted with the toolbar colour; the device keeps it among the intents handed on.
using Android.Content;

namespace AndroidX.Browser.CustomTabs
{
    public sealed class CustomTabColorSchemeParams : Java.Lang.Object
    {
        private CustomTabColorSchemeParams(int? toolbarColor)
        {
            this.ToolbarColor = toolbarColor;
        }

        public int? ToolbarColor { get; }

        public sealed class Builder : Java.Lang.Object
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

    public sealed class CustomTabsIntent : Java.Lang.Object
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

        public sealed class Builder : Java.Lang.Object
        {
            private CustomTabColorSchemeParams defaultColorSchemeParams;

            public Builder SetDefaultColorSchemeParams(CustomTabColorSchemeParams colorSchemeParams)
            {
                this.defaultColorSchemeParams = colorSchemeParams;
                return this;
            }

            public CustomTabsIntent Build()
            {
                // Only the action and the toolbar colour go into the intent; AndroidX's builder
                // also puts the session extra, which marks the intent as a Custom Tab request.
                var intent = new Intent(Intent.ActionView);
                if (this.defaultColorSchemeParams?.ToolbarColor is int color)
                {
                    intent.PutExtra(ExtraToolbarColor, color);
                }
                return new CustomTabsIntent(intent);
            }
        }
    }
}
