/*
 * Downloads one tile of a WFS layer and marks the tile's area on the map. The constructor makes a
 * "Tile" host feature and a Shape over the tile's box, which Show and Hide add to and remove from
 * the active model. Enabled starts or cancels a download of the fixed URI. The finished bytes go
 * to a WfsParser for the parent layer, and progress text, colour and Done report the outcome.
 */
using System;
using System.Text;
using Map.AddIn.WFS.Commands;
using System.Net;
using System.Windows.Media;

namespace Map.AddIn.WFS.ViewModels
{
    public class TileViewModel : ViewModelBase
    {
        public event Action<bool> Done;
        private MyWebClient webClient;
        private Uri uri;
        private Models.WfsParser wfsParser;
        private Models.Shape shape;

        public TileViewModel(Uri uri, NetworkCredential credidential, bool enabled, string name, LayerFeatureTypeViewModel parent, IBox box)
        {
            // A host feature named "Tile", with no fill, gives the outline its look; the shape
            // uses it as its geometry feature.
            var tileFeature = AddIn.Host.CreateFeature("Tile","Tile","0","0",0,0,"0",
                1, FillModeEnum.FillMode_None, "<None>", 1, "", "", "", 0, 0, "", "", 0, 0, 0, false,
                false, false, PatternModeEnum.PatternMode_SameLineWidth, 0, 0, 0);
            // The shape is built once here and is reused by every Show and Hide call.
            shape = new Models.Shape(box);
            shape.GeometryFeature = tileFeature;
            shape.IsTransient = true;

            wfsParser = new Models.WfsParser(parent);
            this.uri = uri;
            this.Name = name;
            this.webClient = new MyWebClient();
            this.webClient.Proxy = WebRequest.DefaultWebProxy;
            this.webClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
            this.webClient.Headers.Add("user-agent", "WFS Booster");
            this.webClient.Credentials = credidential;
            this.webClient.Encoding = System.Text.Encoding.UTF8;
            this.webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(WebClient_DownloadDataCompleted);
            this.webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            // Enabled is set once webClient exists, because passing true starts the download.
            this.Enabled = enabled;
        }

        private void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // If nothing subscribes to Done, the downloaded bytes are ignored.
            if (Done != null)
            {
                if (e.Error == null)
                {
                    ProgressText = "OK";
                    try
                    {
                        // The count returned by the parser is displayed, so 7 becomes "7 items"
                        // with a light-green indicator.
                        int c = wfsParser.ParseResult(e.Result);
                        ProgressText = c.ToString() + " items";
                        ProgressColor = Brushes.LightGreen;
                        Done(true);
                    }
                    catch (Exception ex)
                    {
                        // A parse failure shows red with "Error" and is logged at high priority.
                        ProgressColor = Brushes.Red;
                        ProgressText = "Error";
                        AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.High);
                        Done(false);
                    }
                }
                else
                {
                    // A download cancelled while the tile was enabled again is sent again. Other
                    // cancellations keep the cleared progress text, and download errors are shown
                    // and logged; both leave the colour unchanged and raise Done(false).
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
        /// Starts yellow and returns to yellow each time Start runs.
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
                // Assigning the brush it already holds raises no notification.
                if (_ProgressColor != value)
                {
                    _ProgressColor = value;
                    OnPropertyChanged("ProgressColor");
                }
            }
        }
        private bool enabled;

        /// <summary>
        /// Acts only on a change: becoming true starts the download and becoming false cancels it.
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
        private bool show;
        /// <summary>
        /// Show and Hide both use the model that is active when they are called, so Hide removes
        /// the shape only from the model active at that moment.
        /// </summary>
        public void Show()
        {
            AddIn.Host.ActiveModel.AddGeometry(shape);
        }
        public void Hide()
        {
            AddIn.Host.ActiveModel.RemoveGeometry(shape);
        }
        private string name;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Progress and text are cleared at once; a running download ends later through the
        /// completed handler with Cancelled set.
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
            // The bar spins until the first progress report arrives.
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
            // A length of -1 means the server gave none, so the received byte count replaces a
            // percentage.
            if (e.TotalBytesToReceive == -1)
            {
                IsIndeterminate = true;
                ProgressText = e.BytesReceived.ToString() + " bytes received";
            }
            else
            {
                IsIndeterminate = false;
                // With a known length, the percentage reported by the client drives the bar.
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
                // As with the other checked setters, an unchanged value raises no notification.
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
