/*
 * Runs one filtered WFS request against a fixed URI and reports its state through bindable
 * progress properties. Turning Enabled on sends the request, and turning it off cancels it. When
 * the download ends, the bytes go to a WfsParser built for the parent layer, and the outcome is
 * shown by text and colour and passed to Done. Attribute and Content are only held and notified
 * here, because the request is the URI given at construction.
 */
using System;
using System.Text;
using Map.AddIn.WFS.Commands;
using System.Net;
using System.Windows.Media;

namespace Map.AddIn.WFS.ViewModels
{
    public class FilterViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised with true after a successful parse and with false after a failure or a
        /// cancellation.
        /// </summary>
        public event Action<bool> Done;

        private MyWebClient webClient;
        private Models.WfsParser wfsParser;
        private Uri uri;
        public FilterViewModel(Uri uri, NetworkCredential credidential, bool enabled, string attribute, string content, LayerFeatureTypeViewModel parent)
        {
            wfsParser = new Models.WfsParser(parent);
            this.uri = uri;
            this.Attribute = attribute;
            this.Content = content;
            this.webClient = new MyWebClient();
            // The system's default proxy is used with the current user's credentials, while the
            // server gets the credentials passed in.
            this.webClient.Proxy = WebRequest.DefaultWebProxy;
            this.webClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
            this.webClient.Headers.Add("user-agent", "WFS Booster");
            this.webClient.Encoding = System.Text.Encoding.UTF8;
            this.webClient.Credentials = credidential;
            this.webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(WebClient_DownloadDataCompleted);
            this.webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            // Enabled is set once webClient exists, because passing true starts the request.
            this.Enabled = enabled;
        }

        private void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // With no Done subscriber the result is neither parsed nor shown.
            if (Done != null)
            {
                if (e.Error == null)
                {
                    ProgressText = "OK";
                    try
                    {
                        // The returned count is shown as text, so 42 becomes "42 items".
                        int c = wfsParser.ParseResult(e.Result);
                        ProgressText = c.ToString() + " items";
                        ProgressColor = Brushes.LightGreen;
                        Done(true);
                    }
                    catch(Exception ex)
                    {
                        ProgressColor = Brushes.Red;
                        ProgressText = "Error";
                        AddIn.Host.WriteMessage(ex.Message,ex.StackTrace,MessagePriority.High);
                        Done(false);
                    }
                }
                else
                {
                    // A request cancelled while the filter was enabled again is sent again. Other
                    // cancellations keep the cleared progress text, and download errors are shown
                    // and logged; both leave the colour as is and raise Done(false).
                    if (e.Cancelled && enabled)
                    {
                        Start();
                        return;
                    }
                    if (!e.Cancelled)
                    {
                        ProgressText = "ERROR";
                        AddIn.Host.WriteMessage(e.Error.Message, e.Error.StackTrace, MessagePriority.Low);
                    }
                    Done(false);
                }
            }
        }

        /// <summary>
        /// Yellow while a request is pending, light green after a successful parse and red after a
        /// parse error.
        /// </summary>
        private Brush _ProgressColor = Brushes.Yellow;
        public Brush ProgressColor
        {
            get
            {
                return _ProgressColor;
            }
            set
            {
                // Assigning the current brush raises no notification; ProgressText and the other
                // checked setters behave the same way.
                if (_ProgressColor != value)
                {
                    _ProgressColor = value;
                    OnPropertyChanged("ProgressColor");
                }
            }
        }
        private bool enabled;

        /// <summary>
        /// Only a real change acts: true sends the request and false cancels it, while assigning
        /// the current value does nothing.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnPropertyChanged("Enabled");
                    if (enabled)
                    {
                        Start();
                    }
                    else
                    {
                        Stop();
                    }
                }
            }
        }
        private string attribute;
        private string content;
        public string Attribute
        {
            get
            {
                return attribute;
            }
            set
            {
                attribute = value;
                OnPropertyChanged("Attribute");
            }
        }
        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
                OnPropertyChanged("Content");
            }
        }

        /// <summary>
        /// If a download is running, cancelling is asynchronous and its completed handler runs
        /// later with Cancelled set; the progress display is reset at once.
        /// </summary>
        public void Stop()
        {
            IsIndeterminate = false;
            webClient.CancelAsync();
            Progress = 0;
            ProgressText = "";
        }
        public void Start()
        {
            // Puts the indicator in its pending state before any request goes out.
            IsIndeterminate = true;
            ProgressText = "Sending Request";
            ProgressColor = Brushes.Yellow;
            // A cancelled request that has not ended yet keeps the client busy; its completed
            // handler sends this one.
            if (!webClient.IsBusy)
            {
                webClient.DownloadDataAsync(uri);
            }
        }
        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            IsIndeterminate = false;
            // The value is -1 when the server sends no length; then only the received byte count
            // is shown and the bar stays indeterminate, and otherwise ProgressPercentage drives
            // it.
            if (e.TotalBytesToReceive == -1)
            {
                IsIndeterminate = true;
                ProgressText = e.BytesReceived.ToString() + " bytes received";
            }
            else
            {
                IsIndeterminate = false;
                Progress = e.ProgressPercentage;
                ProgressText = "Downloading...";
            }

        }
        private string _ProgressText;
        public string ProgressText
        {
            get
            {
                return _ProgressText;
            }
            set
            {
                if (_ProgressText != value)
                {
                    _ProgressText = value;
                    OnPropertyChanged("ProgressText");
                }
            }
        }

        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get
            {
                return _IsIndeterminate;
            }
            set
            {
                if (_IsIndeterminate != value)
                {
                    _IsIndeterminate = value;
                    OnPropertyChanged("IsIndeterminate");
                }
            }
        }
        private double progress;

        public double Progress
        {
            get
            {
                return progress;
            }
            set
            {
                if (progress != value)
                {
                    progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }
    }
}
