// Stand-in for the AutoUpdater.NET library (namespace AutoUpdaterDotNET), which is not served here.
// It holds only the members the program calls: Start(url) downloads the update feed (XML with a
// <version> element, optionally <url>, <changelog>, <mandatory>) from the address given, compares
// it with the entry assembly's version and raises CheckForUpdateEvent with the result or the Error.
// ShowUpdateForm asks whether to open the download address of the new version.
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml;

namespace AutoUpdaterDotNET
{
    /// <summary>Result of one update check, handed to CheckForUpdateEvent.</summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        /// <summary>The failure of the check (WebException when the feed cannot be fetched); null on success.</summary>
        public Exception Error { get; set; }

        /// <summary>True when the feed's version is newer than the installed one.</summary>
        public bool IsUpdateAvailable { get; set; }

        /// <summary>Version named by the feed.</summary>
        public string CurrentVersion { get; set; }

        /// <summary>Version of the running program.</summary>
        public Version InstalledVersion { get; set; }

        /// <summary>Download address named by the feed (&lt;url&gt;).</summary>
        public string DownloadURL { get; set; }

        /// <summary>Change log address named by the feed (&lt;changelog&gt;).</summary>
        public string ChangelogURL { get; set; }

        /// <summary>Mandatory flag of the feed or of AutoUpdater.Mandatory.</summary>
        public bool Mandatory { get; set; }
    }

    public static class AutoUpdater
    {
        public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

        /// <summary>Raised once per Start with the result of the check.</summary>
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static bool Mandatory;
        public static bool ShowSkipButton = true;
        public static bool ShowRemindLaterButton = true;

        /// <summary>
        /// Fetches the feed at appCast on a worker thread and raises CheckForUpdateEvent on the
        /// caller's synchronization context (the UI thread when started from the UI).
        /// </summary>
        public static void Start(string appCast)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            Version installed = entry.GetName().Version;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                UpdateInfoEventArgs args = Check(appCast, installed);
                if (context != null)
                    context.Post(a => Raise((UpdateInfoEventArgs)a), args);
                else
                    Raise(args);
            });
        }

        private static UpdateInfoEventArgs Check(string appCast, Version installed)
        {
            UpdateInfoEventArgs args = new UpdateInfoEventArgs { InstalledVersion = installed, Mandatory = Mandatory };
            try
            {
                string xml;
                using (WebClient client = new WebClient())
                {
                    xml = client.DownloadString(appCast);
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNode version = doc.SelectSingleNode("//version");
                if (version == null)
                    throw new XmlException("The update feed has no <version> element.");
                args.CurrentVersion = version.InnerText.Trim();
                args.DownloadURL = doc.SelectSingleNode("//url")?.InnerText.Trim();
                args.ChangelogURL = doc.SelectSingleNode("//changelog")?.InnerText.Trim();
                XmlNode mandatory = doc.SelectSingleNode("//mandatory");
                if (mandatory != null && bool.TryParse(mandatory.InnerText.Trim(), out bool blnMandatory))
                    args.Mandatory = args.Mandatory || blnMandatory;
                args.IsUpdateAvailable = new Version(args.CurrentVersion) > installed;
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }
            return args;
        }

        private static void Raise(UpdateInfoEventArgs args)
        {
            CheckForUpdateEvent?.Invoke(args);
        }

        /// <summary>
        /// Tells the user about the new version and opens its download address when accepted.
        /// </summary>
        public static void ShowUpdateForm(UpdateInfoEventArgs args)
        {
            string text = "Version " + args.CurrentVersion + " is available (installed: " + args.InstalledVersion + ").";
            if (string.IsNullOrEmpty(args.DownloadURL))
            {
                System.Windows.Forms.MessageBox.Show(text, "Update");
                return;
            }
            System.Windows.Forms.MessageBoxButtons buttons = (args.Mandatory || !ShowRemindLaterButton)
                ? System.Windows.Forms.MessageBoxButtons.OK
                : System.Windows.Forms.MessageBoxButtons.OKCancel;
            if (System.Windows.Forms.MessageBox.Show(text + "\n" + args.DownloadURL, "Update", buttons) == System.Windows.Forms.DialogResult.OK)
            {
                Process.Start(args.DownloadURL);
            }
        }
    }
}
