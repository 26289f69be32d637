/*
 * Builds the about-box texts once, in the constructor, from the UI resource table, plus a build
 * string made from the application version.
 */
using RalreLin.Common;
using RalreLin.UI.Properties;

namespace RalreLin.UI.About
{
    public class AboutViewModel : ViewModelBase, IAboutViewModel
    {
        /// <summary>
        /// Setters are private and this class raises no change notification, so the values are
        /// fixed once construction ends.
        /// </summary>
        public string ApplicationName { get; private set; }

        public string Build { get; private set; }

        public string Copyright { get; private set; }

        public string HelpDeskEmail { get; private set; }

        public string HelpDeskEmailUrl { get; private set; }

        public string HelpDeskWebpage { get; private set; }

        public string HelpDeskWebpageUrl { get; private set; }

        public string ApplicationWebpage { get; private set; }

        public string PhoneNumber { get; private set; }

        public string ApplicationWebpageUrl { get; private set; }


        public AboutViewModel()
        {
            Build = string.Format(Resources.AboutView_Build,
                Global.Version.Split('.'));
            ApplicationName = Resources.AboutView_ApplicationName;
            ApplicationWebpage = Resources.AboutView_ApplicationWebpage;
            ApplicationWebpageUrl = Resources.AboutView_ApplicationWebpageUrl;
            HelpDeskWebpage = Resources.AboutView_HelpDeskWebpage;
            HelpDeskWebpageUrl = Resources.AboutView_HelpDeskWebpageUrl;
            HelpDeskEmail = Resources.AboutView_HelpDeskEmail;
            HelpDeskEmailUrl = Resources.AboutView_HelpDeskEmailUrl;
            PhoneNumber = Resources.AboutView_PhoneNumber;
            Copyright = Resources.AboutView_Copyright;
        }
    }
}
