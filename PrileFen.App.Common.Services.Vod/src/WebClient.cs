/*
 * Groups web page addresses held as plain strings, which any code can read but only code in the
 * same assembly can assign.
 */
namespace PrileFen.App.Common.Services.Vod
{
    public class WebClient
    {
        /// <summary>
        /// Each property stays null until assembly code assigns it, since none has an initializer.
        /// </summary>
        public string UserProfileUri { get; internal set; }

        public string FrequentlyAskedQuestionsUri { get; internal set; }

        public string HelpAndDevicesUri { get; internal set; }

        public string TermsOfUseUri { get; internal set; }

        public string PrivacyPolicyUri { get; internal set; }

        public string AboutUsUri { get; internal set; }

        public string CooperationsUri { get; internal set; }

        public string ContactUri { get; internal set; }

        public string ImprintUri { get; internal set; }
    }
}
