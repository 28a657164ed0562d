/*
 * Builds and sends WFS GetFeature requests for one feature type placed on a map layer, then hands
 * each response to a parser and to one cache per feature. The constructor derives the base GET
 * address and HTTP mode from the service's GetFeature operation and configures a shared web
 * client. It then calls SetTransformation, which picks the coordinate system the requests are
 * written in. Setting Checked to true runs GetFeature, which sends one of five things depending on
 * the mode and the UseTiles, UseFilter and SeparateFilter flags: a POST body, an extent request
 * that pages itself, a combined filter request, or a chain of tile or filter downloads advanced by
 * their Done events and two queues. Completed downloads end in ParseResult, which totals the
 * caches and updates the progress properties. Host refreshes are reposted to the dispatcher
 * captured at construction, and Remove unchecks the entry, drops the subscriptions and deletes the
 * backing row.
 */
using Map.AddIn.WFS.Models;
using static Map.AddIn.WFS.Models.DataSetConfiguration2;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Map.AddIn.WFS.Properties;
using Map.AddIn.WFS.Commands;
using System.Threading;

namespace Map.AddIn.WFS.ViewModels
{

    public class LayerFeatureTypeViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Parser bound to this instance; each completed upload or download body passes through its
        /// ParseResult before the caches are totalled by the private ParseResult here.
        /// </summary>
        private WfsParser parser;
        /// <summary>
        /// Backing data row: Name, SortOrder and SaveAttributes read and write it directly,
        /// SetStyles reads its style rows, and Remove deletes it from the layer data set.
        /// </summary>
        private LayerFeatureTypeRow row;
        private ObservableCollection<StyleViewModel> styles = new ObservableCollection<StyleViewModel>();
        /// <summary>
        /// Fixed number format with '.' as decimal separator, used for every coordinate written
        /// into a request, so 10.5 is sent as "10.5" even where the current culture would write
        /// "10,5".
        /// </summary>
        private NumberFormatInfo nfi;
        /// <summary>
        /// Service version copied once in the constructor; it selects TypeNames or TypeName, the
        /// BBOX code suffix and the schema location of the XML bodies.
        /// </summary>
        private string version;
        /// <summary>
        /// Base request URL. In Get mode it already carries service, version, request and type name
        /// parameters; in other modes it is the endpoint with its query removed. Request strings
        /// start from it.
        /// </summary>
        private string address;
        /// <summary>
        /// HTTP mode of the chosen binding; GetFeature compares its upper-case form with "POST" and
        /// "GET", and any other value sends nothing.
        /// </summary>
        private string mode;
        /// <summary>
        /// Single client for POST, extent, paged and combined filter requests. Clear and GetFeature
        /// swap it for a freshly configured one when it is still busy after CancelAsync, since a
        /// WebClient runs only one request at a time.
        /// </summary>
        private MyWebClient webClient;
        /// <summary>
        /// Tiles waiting to download one after another; tile_Done enables the head of the queue, so
        /// with TileAll off only one queued tile is started at a time.
        /// </summary>
        private Queue<TileViewModel> tileQueue = new Queue<TileViewModel>();
        /// <summary>
        /// Same chain for the filter requests when SeparateFilter is on, advanced by
        /// filterViewModel_Done.
        /// </summary>
        private Queue<FilterViewModel> filterQueue = new Queue<FilterViewModel>();
        private int maximum;
        private double progress;
        /// <summary>
        /// Edge length of each tile cell, in the units of the host extent; NaN, zero or a negative
        /// value makes UseTiles build no grid.
        /// </summary>
        private double tileSize = 1000;
        /// <summary>
        /// Dispatcher of the thread that ran the constructor; Host_Refreshed reposts itself onto it
        /// when raised from another thread.
        /// </summary>
        private Dispatcher currentDispatcher;
        /// <summary>
        /// Stays null unless the service requires authentication and has both a user name and a
        /// password; it is handed to each new web client and to every tile and filter view model.
        /// </summary>
        private NetworkCredential credidentials;
        private bool listenGeometryLocated;
        private bool showTiles;
        private bool tileAll;
        private bool useTiles;
        private string filter;
        private ICoordinateSystem coordinateSystem;
        private ITransformation tranformation;
        /// <summary>
        /// Offset of the next result page; GetFeature resets it to 0 and each completed paged
        /// download adds that page's feature count.
        /// </summary>
        private int startIndex;

        public ObservableCollection<FilterViewModel> Filters { get; set; }
        public ObservableCollection<TileViewModel> Tiles { get; set; }
        public ObservableCollection<FeatureCacheViewModel> Features { get; set; }
        public FeatureTypeViewModel FeatureType { get; private set; }
        public LayerViewModel Layer { get; set; }
        /// <summary>
        /// UseFilter, GetFeatureWithLock and SeparateFilter raise no change notification;
        /// GetFeature and CreateXmlRequest read them only at the moment a request is built.
        /// </summary>
        public bool UseFilter { get; set; }
        public bool GetFeatureWithLock { get; set; }
        public bool SeparateFilter { get; set; }
        /// <summary>
        /// Only ParseResult reads it here, as the detail text of the no-features warning.
        /// </summary>
        public string Xml { get; private set; }

        /// <summary>
        /// Creates the per-feature caches, derives address and mode from the service's GetFeature
        /// operation, configures the web client and chooses the coordinate system; the parser is
        /// created last, after CoordinateSystem and Transformation have been set.
        /// </summary>
        public LayerFeatureTypeViewModel(LayerFeatureTypeRow row, FeatureTypeViewModel featureType,LayerViewModel layer)
        {
            Filters = new ObservableCollection<FilterViewModel>();
            Features = new ObservableCollection<FeatureCacheViewModel>();
            Tiles = new ObservableCollection<TileViewModel>();
            currentDispatcher = Dispatcher.CurrentDispatcher;
            // Exceptions that reach this dispatcher are written to the host message log.
            currentDispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(currentDispatcher_UnhandledException);
            // Host refreshes rerun GetFeature through Refresh while Checked is true; Dispose
            // removes this subscription.
            AddIn.Host.Refreshed += new EventHandler<RefreshedEventArgs>(Host_Refreshed);
            this.row = row;
            nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = ",";
            FeatureType = featureType;
            Layer = layer;
            SetStyles();
            // When the feature type raises Removed, this layer entry removes itself as well.
            featureType.Removed += new Action<FeatureTypeViewModel>(featureType_Removed);
            // One FeatureCacheViewModel per feature of the type; their Progress changes are
            // averaged into this instance's Progress by fcvm_PropertyChanged.
            foreach (var item in featureType.Features)
            {
                var fcvm = new FeatureCacheViewModel(this, item);
                fcvm.PropertyChanged += new PropertyChangedEventHandler(fcvm_PropertyChanged);
                Features.Add(fcvm);
            }
            version = featureType.Row.ServiceRow.Version;
            // Only the first operation named GetFeature is used, and within it only the HTTP row
            // whose Id equals the operation's HttpId; if none matches, address and mode stay null.
            foreach (OperationRow item in featureType.Row.ServiceRow.GetOperationRows())
            {
                if (item.Name == "GetFeature")
                {
                    foreach (HTTPRow httpRow in item.GetHTTPRows())
                    {
                        if (httpRow.Id == item.HttpId)
                        {
                            // Get binding: the online resource URL is rebuilt so that its own
                            // parameters survive while service, version and request are supplied
                            // here.
                            if (httpRow.Mode == "Get")
                            {
                                List<string> kvps = new List<string>();
                                string url = "";

                                //Parse query and non-service parameters.
                                string[] parms = httpRow.OnlineResource.Split(new char[] { '&', '?' }, StringSplitOptions.RemoveEmptyEntries);
                                // Splitting on both '?' and '&' puts the base URL first; e.g.
                                // "base?map=a&SERVICE=X&flag" gives ["base", "map=a", "SERVICE=X",
                                // "flag"]. Empty pieces from "&&" or a trailing '&' are dropped.
                                url = parms[0];
                                if (parms.Length > 1)
                                {
                                    for (int i = 1; i < parms.Length; i++)
                                    {
                                        string parm = parms[i];
                                        string[] pair = parm.Split(new char[] { '=' });
                                        // Only pieces with exactly one '=' are checked: request,
                                        // version and service, in any letter case, are dropped
                                        // because they are added again below, while every other
                                        // piece, including a bare flag or a value containing '=',
                                        // is kept as written.
                                        if (pair.Length == 2)
                                        {
                                            string parameter = pair[0];
                                            string parameterValue = pair[1];
                                            switch (parameter.ToLower())
                                            {
                                                case "request":
                                                case "version":
                                                case "service":
                                                    break;
                                                default:
                                                    kvps.Add(parm);
                                                    break;
                                            }
                                        }
                                        else
                                        { 
                                            kvps.Add(parm);
                                        }
                                    }
                                }

                                //Add service parameters
                                kvps.Add("service=WFS");
                                // With version 1.1.0 the example above leaves kvps as ["map=a",
                                // "flag", "service=WFS", "version=1.1.0"].
                                kvps.Add("version=" + version);


                                address = "";
                                foreach (var pair in kvps)
                                {
                                    address += "&" + pair;
                                }
                                // kvps always holds at least the two service entries, so
                                // Substring(1) only strips the leading '&'; the example becomes
                                // "base?map=a&flag&service=WFS&version=1.1.0".
                                address = url + "?" + address.Substring(1);

                                // Each <name> placeholder in the URL is replaced by the host
                                // variable of that name, e.g. "key=<token>" becomes "key="
                                // followed by ReadVariable("token"). The lazy pattern stops at the
                                // first '>', so two placeholders in one URL are matched
                                // separately.
                                string pattern = @"<.+?>";
                                foreach (Match match in Regex.Matches(address, pattern))
                                {
                                    string search = match.Value.Trim(new char[] { '<', '>' });
                                    string value = AddIn.Host.ReadVariable(search);
                                    // Replace changes every occurrence of the matched text, so a
                                    // placeholder that appears twice is filled by the first lookup
                                    // and the later match finds nothing left to replace.
                                    address = address.Replace(match.Value, value);
                                }


                                // Appended after the placeholder pass, so request and type name
                                // parameters are never scanned for placeholders.
                                address += "&request=GetFeature";
                                string nonServiceParms = "";
                                foreach (var pair in kvps)
                                {
                                    nonServiceParms += "&" + pair;
                                }

                                // For 2.0.0 a prefixed name such as "app:Roads" also sends
                                // "&namespaces=xmlns(app,ns)", with ns being
                                // FeatureType.NameSpace, so the prefix can be resolved; other
                                // versions send only TypeName.
                                if (version == "2.0.0")
                                {
                                    address += "&TypeNames=" + FeatureType.Name;
                                    if (FeatureType.Name.IndexOf(':') != -1)
                                    {
                                        string prefix = FeatureType.Name.Substring(0, FeatureType.Name.IndexOf(':'));
                                        address += "&namespaces=xmlns(" + prefix + "," + FeatureType.NameSpace + ")";
                                    }
                                }
                                else
                                {
                                    address += "&TypeName=" + FeatureType.Name;
                                }
                            }
                            else if (httpRow.OnlineResource.Contains("?"))
                            {
                                // Other modes send to the endpoint alone, so any query string in
                                // the online resource is cut off at the first '?'.
                                address = httpRow.OnlineResource.Substring(0, httpRow.OnlineResource.IndexOf('?'));
                            }
                            else
                            {
                                address = httpRow.OnlineResource;
                            }
                            // The break below stops at the first matching HTTP row; the outer
                            // break stops after the first GetFeature operation.
                            mode = httpRow.Mode;
                            break;
                        }
                    }
                    break;
                }
            }

            webClient = new MyWebClient();
            // System proxy with the current user's default credentials. The same setup is repeated
            // wherever the client is replaced, and the four completion and progress handlers have
            // to be attached to each new client or its results are never processed.
            webClient.Proxy = WebRequest.DefaultWebProxy;
            webClient.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webClient.Headers.Add("user-agent", "WFS Booster");
            webClient.Encoding = System.Text.Encoding.UTF8;
            // Credentials are attached only when authentication is required and neither the user
            // name nor the password column is null.
            if (featureType.Row.ServiceRow.RequiresAuthentication && !featureType.Row.ServiceRow.IsPasswordNull() && !featureType.Row.ServiceRow.IsUserNameNull())
            {
                credidentials = new NetworkCredential();
                credidentials.UserName = featureType.Row.ServiceRow.UserName;
                credidentials.Password = featureType.Row.ServiceRow.Password;
                webClient.Credentials = credidentials;
            }
            webClient.UploadDataCompleted += new UploadDataCompletedEventHandler(WebClient_UploadDataCompleted);
            webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(WebClient_DownloadDataCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(webClient_UploadProgressChanged);

            // Chooses CoordinateSystem and Transformation for the host's current map coordinate
            // system and sets Enabled; FeatureType must already be assigned because the lookup
            // reads its SRS list.
            SetTransformation(AddIn.Host.ActiveModel.CurrentCoordinateSystem);

            parser = new WfsParser(this);
        }

        /// <summary>
        /// Averages the Progress of all caches: each cache adds 100 to count, so two caches at 50
        /// and 100 give 150 out of 200 and Progress = 100 * 150 / 200 = 75.
        /// </summary>
        void fcvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Progress")
            {
                double progress = 0;
                int count = 0;
                foreach (var item in Features)
                {
                    count += 100;
                    progress += item.Progress;
                }
                Progress = 100 * progress / (float)count;
            }
        }


        /// <summary>
        /// Shows or hides every existing tile when the value changes; UseTiles also shows a rebuilt
        /// grid at once when this is on.
        /// </summary>
        public bool ShowTiles
        {
            get { return showTiles; }
            set
            {
                if (showTiles != value)
                {
                    showTiles = value;
                    OnPropertyChanged("ShowTiles");
                    if (showTiles)
                    {
                        foreach (TileViewModel tile in Tiles)
                        {
                            tile.Show();
                        }
                    }
                    else
                    {
                        foreach (TileViewModel tile in Tiles)
                        {
                            tile.Hide();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only read by GetFeature: when on, all tiles are enabled at once; when off, they are
        /// queued and downloaded one by one.
        /// </summary>
        public bool TileAll
        {
            get { return tileAll; }
            set
            {
                if (tileAll != value)
                {
                    tileAll = value;
                    OnPropertyChanged("TileAll");
                }
            }
        }

        /// <summary>
        /// Any change hides and discards the current grid. When turned on with a usable TileSize, a
        /// new grid is laid over the current host extent; turning it off leaves Tiles empty.
        /// </summary>
        public bool UseTiles
        {
            get
            {
                return useTiles;
            }
            set
            {
                if (useTiles != value)
                {
                    useTiles = value;
                    OnPropertyChanged("UseTiles");
                    foreach (TileViewModel tile in Tiles)
                    {
                        tile.Hide();
                    }
                    Tiles.Clear();
                    // Example: extent (0,0)-(2500,1500) with tileSize 1000 gives columns starting
                    // at x 0, 1000 and 2000, the last clipped to 2500, and rows starting at y 0
                    // and 1000, the second clipped to 1500: six tiles, named "1" to "6" column by
                    // column.
                    if (useTiles && !double.IsNaN(tileSize) && tileSize > 0)
                    {
                        // The grid is fixed to the extent at the moment UseTiles turns on;
                        // refreshes and later pans do not rebuild it.
                        IBox box = AddIn.Host.GetExtent();
                        IPoint low = box.Low;
                        IPoint high = box.High;
                        double x = low.X;
                        // The do-while loops create at least one tile even when the extent has
                        // zero width or height.
                        do
                        {
                            double right = x + tileSize;
                            if (right > high.X)
                            {
                                right = high.X;
                            }
                            double y = low.Y;
                            do
                            {
                                double top = y + tileSize;
                                if (top > high.Y)
                                {
                                    top = high.Y;
                                }
                                // The tile extent gets its own Point objects, separate from the
                                // corners passed to CreateKvpRequest, where those corners go
                                // through MapToFeature.
                                IPoint tileLow = new Point(x, y);
                                IPoint tileHigh = new Point(right, top);
                                IPoint extLow = new Point(x, y);
                                IPoint extHigh = new Point(right, top);
                                IBox extent = new Box(extLow, extHigh);
                                // Each tile gets its own extent request URL, the shared
                                // credentials and a name equal to its 1-based position in Tiles.
                                TileViewModel tile = new TileViewModel(CreateKvpRequest(tileLow, tileHigh), credidentials, false, (Tiles.Count + 1).ToString(), this, extent);
                                tile.Done += new Action<bool>(tile_Done);
                                Tiles.Add(tile);
                                y += tileSize;
                            }
                            while (y < high.Y);
                            x += tileSize;
                        }
                        while (x < high.X);
                        if (showTiles)
                        {
                            foreach (TileViewModel tile in Tiles)
                            {
                                tile.Show();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses results only when the tile reports success, then enables the next queued tile
        /// either way, so one failed tile does not stop the chain.
        /// </summary>
        void tile_Done(bool obj)
        {
            if (obj)
            {
                ParseResult();
            }
            if (tileQueue.Count > 0)
            {
                tileQueue.Dequeue().Enabled = true;
            }
        }

        /// <summary>
        /// Changing the size only raises the notification; the grid is rebuilt only when UseTiles
        /// changes value.
        /// </summary>
        public double TileSize
        {
            get
            {
                return tileSize;
            }
            set
            {
                if (tileSize != value)
                {
                    tileSize = value;
                    OnPropertyChanged("TileSize");
                }
            }
        }

        /// <summary>
        /// Setting a filter replaces Filters with one view model per comparison found in the XML.
        /// Parse errors are written to the host log and leave Filters empty, while the raw text
        /// stays stored and is still sent by the combined filter request.
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                Filters.Clear();
                XmlTextReader xmlReader = new XmlTextReader(new StringReader(value));
                // A null resolver keeps the XML reader from fetching external resources such as
                // DTDs while the filter loads.
                xmlReader.XmlResolver = null;
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(xmlReader);
                    CreateFilter(xmlDoc.DocumentElement);
                }
                catch (Exception ex)
                {
                    AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Error);
                }
                OnPropertyChanged("Filter");
            }
        }

        /// <summary>
        /// Walks the filter tree depth first: each PropertyIsEqualTo or
        /// PropertyIsGreaterThanOrEqualTo element becomes a FilterViewModel, and any other node,
        /// such as And or Or, is searched for further comparisons. Nodes inside a matched
        /// comparison are not searched.
        /// </summary>
        private void CreateFilter(XmlNode parentNode)
        {
            foreach (XmlNode n in parentNode.ChildNodes)
            {
                if (n.LocalName == "PropertyIsEqualTo" || n.LocalName == "PropertyIsGreaterThanOrEqualTo")
                {
                    // Separate filter requests carry no BBOX; CoordinateSystem must already be
                    // set, since its EPSG code is read here.
                    string uri = address + "&srsName=" + CoordinateSystem.EPSG + "&Filter=";
                    string filter = "<Filter xmlns=\"http://www.opengis.net/ogc\">" + n.OuterXml + "</Filter>";
                    // Each comparison is wrapped as a standalone Filter in the OGC namespace, or
                    // in the FES 2.0 namespace when the service version is 2.0.0.
                    if(FeatureType.Service.Version=="2.0.0")
                    {
                        filter = "<Filter xmlns=\"http://www.opengis.net/fes/2.0\">" + n.OuterXml + "</Filter>";
                    }
                    string definition = "";
                    string literal = "";

                    // definition takes the property name from ValueReference or PropertyName and
                    // literal takes the comparison value; if several such children appear, the
                    // last one wins.
                    foreach (XmlNode child in n.ChildNodes)
                    {
                        switch (child.LocalName)
                        {
                            case "ValueReference":
                            case "PropertyName":
                                definition = child.InnerText;
                                break;
                            case "Literal":
                                literal = child.InnerText;
                                break;
                            default:
                                break;
                        }
                    }

                    // The filter XML is URL-encoded before it is appended after "&Filter=".
                    FilterViewModel filterViewModel = new FilterViewModel(new Uri(uri + HttpUtility.UrlEncode(filter)), credidentials, false, definition, literal, this);
                    filterViewModel.Done += new Action<bool>(filterViewModel_Done);
                    Filters.Add(filterViewModel);
                }
                else
                {
                    CreateFilter(n);
                }
            }
        }

        /// <summary>
        /// Same chaining as tile_Done, applied to the separate filter requests.
        /// </summary>
        private void filterViewModel_Done(bool obj)
        {
            if (obj)
            {
                ParseResult();
            }
            if (filterQueue.Count > 0)
            {
                filterQueue.Dequeue().Enabled = true;
            }
        }

        /// <summary>
        /// Sets the styles.
        /// </summary>
        public void SetStyles()
        {
            // Appends one StyleViewModel per style row of the backing row without clearing styles
            // first, so a second call lists each style twice.
            foreach (StyleRow sr in row.GetStyleRows())
            {
                styles.Add(new StyleViewModel(sr, this));
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Resets the entry: caches are emptied, filters and tiles disabled and both queues
            // dropped, so no queued download starts afterwards, and progress is cleared.
            foreach (FeatureCacheViewModel fcviewmodel in Features)
            {
                fcviewmodel.ClearCache();
            }
            foreach (var filter in Filters)
            {
                filter.Enabled = false;
            }
            foreach (var tile in Tiles)
            {
                tile.Enabled = false;
            }
            tileQueue.Clear();
            filterQueue.Clear();
            IsIndeterminate = false;
            // CancelAsync alone can leave the client busy until its callback runs; a busy client
            // is disposed and replaced by one configured like the constructor's, so a new request
            // can start right away.
            webClient.CancelAsync();
            if (webClient.IsBusy)
            {
                webClient.Dispose();
                webClient = new MyWebClient();
                webClient.Proxy = WebRequest.DefaultWebProxy;
                webClient.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                webClient.Headers.Add("user-agent", "WFS Booster");
                webClient.Credentials = credidentials;
                webClient.Encoding = System.Text.Encoding.UTF8;
                webClient.UploadDataCompleted += new UploadDataCompletedEventHandler(WebClient_UploadDataCompleted);
                webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(WebClient_DownloadDataCompleted);
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(webClient_UploadProgressChanged);
            }
            Progress = 0d;
            ProgressText = "";
        }

        /// <summary>
        /// Sets the transformation.
        /// </summary>
        /// <param name="cs">The cs.</param>
        public void SetTransformation(ICoordinateSystem cs)
        {
            // Picks the coordinate system for requests in three passes and stops at the first hit:
            // the map system itself if the feature type offers it among its used SRS entries, then
            // a transformation from the map system to the type's DefaultSRS, then a transformation
            // to any SRS the type lists.
            bool set = false;
            foreach (SRSViewModel srs in FeatureType.SRS)
            {
                if (srs.Use)
                {
                    // The map system's code is split at ':'; a code without ':' skips this pass.
                    string[] array = cs.EPSG.Split(new char[] { ':' });
                    if (array.Length > 1)
                    {
                        // e.g. "EPSG:1234" builds the case-insensitive pattern "EPSG:+1234", which
                        // matches SRS names written "epsg:1234" or "EPSG::1234".
                        if (new Regex("EPSG:+" + array[1], RegexOptions.IgnoreCase).IsMatch(srs.Name))
                        {
                            CoordinateSystem = cs;
                            set = true;
                            // Requests are then made directly in the map system and need no
                            // transformation.
                            Transformation = null;
                            break;
                        }
                    }
                }
            }
            if (!set)
            {
                foreach (ITransformation tform in AddIn.Host.Transformations)
                {
                    // The second pass needs an exact EPSG match on both sides of the
                    // transformation; CoordinateSystem becomes the feature side.
                    if (tform.MapCoordinateSystem.EPSG == cs.EPSG && tform.FeatureCoordinateSystem.EPSG == FeatureType.DefaultSRS)
                    {
                        Transformation = tform;
                        CoordinateSystem = tform.FeatureCoordinateSystem;
                        set = true;
                        break;
                    }
                }
            }
            if (!set)
            {
                // The first transformation that fits any of the used SRS wins, as in the loops above.
                foreach (ITransformation tform in AddIn.Host.Transformations)
                {
                    foreach (SRSViewModel srs in FeatureType.SRS)
                    {
                        // Unlike the first pass, SRS names are compared exactly and regardless of
                        // their Use flag.
                        if (tform.MapCoordinateSystem.EPSG == cs.EPSG && srs.Name == tform.FeatureCoordinateSystem.EPSG)
                        {
                            Transformation = tform;
                            CoordinateSystem = tform.FeatureCoordinateSystem;
                            set = true;
                            break;
                        }
                    }
                    if (set) break;
                }
            }
            if (!set)
            {
                // With no usable system Enabled turns false, and CoordinateSystem and
                // Transformation keep whatever they held before, which is null on the
                // constructor's call.
                Enabled = false;
            }
            else
            { 
                Enabled = true;
            }
        }

        void currentDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            AddIn.Host.WriteMessage(e.Exception.Message, e.Exception.StackTrace, MessagePriority.Error);
        }

        void Host_Refreshed(object sender, RefreshedEventArgs e)
        {
            // Refresh touches bound properties and the web client, so a call from another thread
            // is reposted to the captured dispatcher and this handler runs again there.
            if (currentDispatcher.Thread != Thread.CurrentThread)
            {
                currentDispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandler<RefreshedEventArgs>(Host_Refreshed), sender, e);
                return;
            }
            Refresh();
        }

        void featureType_Removed(FeatureTypeViewModel obj)
        {
            Remove();
        }

        public ObservableCollection<StyleViewModel> Styles
        {
            get { return styles; }
        }

        /// <summary>
        /// Name, SortOrder and SaveAttributes write straight through to the data row and raise the
        /// notification on every assignment, even when the value is unchanged.
        /// </summary>
        public string SaveAttributes
        {
            get { return row.SaveAttributes; }
            set 
            { 
                row.SaveAttributes = value;
                OnPropertyChanged("SaveAttributes");
            }
        }

        public string Name
        {
            get { return row.Name; }
            set
            {
                row.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public int SortOrder
        {
            get { return row.SortOrder; }
            set
            {
                row.SortOrder = value;
                OnPropertyChanged("SortOrder");
            }
        }

        public LayerFeatureTypeRow Row
        {
            get { return row; }
        }

        /// <summary>
        /// Only SetTransformation assigns this; the request builders read its EPSG code, so it must
        /// be set before any request is made.
        /// </summary>
        public ICoordinateSystem CoordinateSystem
        {
            get
            {
                return coordinateSystem;
            }
            private set
            {
                if (coordinateSystem != value)
                {
                    coordinateSystem = value;
                    OnPropertyChanged("CoordinateSystem");
                }
            }
        }

        /// <summary>
        /// Null when requests use the map system directly; otherwise MapToFeature converts the
        /// extent corners into the feature system before each request.
        /// </summary>
        public ITransformation Transformation
        {
            get
            {
                return tranformation;
            }
            private set
            {
                if (tranformation != value)
                {
                    tranformation = value;
                    OnPropertyChanged("Transformation");
                }
            }
        }



        bool _Enabled;
        /// <summary>
        /// Reflects whether SetTransformation found a usable coordinate system.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        Brush _ProgressColor = Brushes.Yellow;
        /// <summary>
        /// Yellow while a request is running, light green once items are counted, red after a parse
        /// error.
        /// </summary>
        public Brush ProgressColor
        {
            get
            {
                return _ProgressColor;
            }
            set
            {
                if (_ProgressColor != value)
                {
                    _ProgressColor = value;
                    OnPropertyChanged("ProgressColor");
                }
            }
        }

        string _ProgressText;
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

        bool _IsIndeterminate;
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



        bool _Checked;
        /// <summary>
        /// Turning on starts a fetch. Turning off cancels the client, deletes drawn elements,
        /// resets progress and disables every filter and tile, with both queues cleared so the
        /// chains stop.
        /// </summary>
        public bool Checked
        {
            get
            {
                return _Checked;
            }
            set
            {
                if (_Checked != value)
                {
                    _Checked = value;
                    OnPropertyChanged("Checked");
                    if (_Checked)
                    {
                        GetFeature();
                    }
                    else
                    {
                        ProgressText = "";
                        // Unlike Clear, a still-busy client is not replaced here; GetFeature does
                        // that on the next fetch.
                        webClient.CancelAsync();
                        DeleteElements();
                        IsIndeterminate = false;
                        Progress = 0d;
                        foreach (var filter in Filters)
                        {
                            filter.Enabled = false;
                        }
                        foreach (var tile in Tiles)
                        {
                            tile.Enabled = false;
                        }
                        tileQueue.Clear();
                        filterQueue.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        /// <value>The progress.</value>
        public double Progress
        {
            // Raises the notification on every assignment, with no equality check;
            // fcvm_PropertyChanged and the progress handlers write it.
            get { return progress; }
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public int Maximum
        {
            get { return maximum; }
            set
            {
                maximum = value;
                OnPropertyChanged("Maximum");
            }
        }

        
        /// <summary>
        /// Creates the XML request.
        /// </summary>
        /// <returns></returns>
        public string CreateXmlRequest()
        {
            // Builds the POST body: a GetFeature, or a GetFeatureWithLock when that flag is on,
            // with one Query on this type and a BBOX filter over the current host extent. Returns
            // null and logs the error if anything throws.
            try
            {
                IBox box = AddIn.Host.GetExtent();
                IPoint low = box.Low;
                IPoint high = box.High;
                // Corners are moved into the feature system first; unlike the KVP request there is
                // no axis swap and no fence option.
                if (Transformation != null)
                {
                    Transformation.MapToFeature(ref low);
                    Transformation.MapToFeature(ref high);
                }
                box = new Box(low, high);
                string prefix = "";
                // A prefixed type name such as "app:Roads" declares xmlns:app with the type's
                // namespace so the typeName attribute resolves.
                if (FeatureType.Name.IndexOf(':') != -1)
                {
                    prefix = FeatureType.Name.Substring(0, FeatureType.Name.IndexOf(':'));
                }
                StringWriter wri = new StringWriterUTF8(Encoding.UTF8);
                XmlTextWriter xml = new XmlTextWriter(wri);
                xml.Formatting = Formatting.Indented;
                xml.WriteStartDocument();
                if (GetFeatureWithLock)
                {
                    xml.WriteStartElement("GetFeatureWithLock");
                }
                else
                {
                    xml.WriteStartElement("GetFeature");
                }
                xml.WriteAttributeString("version", version);
                xml.WriteAttributeString("service", "WFS");
                xml.WriteAttributeString("xmlns", "http://www.opengis.net/wfs");
                xml.WriteAttributeString("xmlns:ogc", "http://www.opengis.net/ogc");
                xml.WriteAttributeString("xmlns:gml", "http://www.opengis.net/gml");
                if (prefix != "")
                {
                    xml.WriteAttributeString("xmlns:" + prefix, FeatureType.NameSpace);
                }
                xml.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // Schema locations are written only for 1.0.0 and 1.1.0; other versions get none.
                switch (version)
                {
                    case "1.0.0":
                        xml.WriteAttributeString("xsi:schemaLocation", "http://www.opengis.net/wfs http://schemas.opengis.net/wfs/1.0.0/WFS-basic.xsd");
                        break;
                    case "1.1.0":
                        xml.WriteAttributeString("xsi:schemaLocation", "http://www.opengis.net/wfs ../wfs/1.1.0/wfs.xsd");
                        break;
                    default:
                        break;
                }
                xml.WriteStartElement("Query");
                xml.WriteAttributeString("typeName", FeatureType.Name);
                xml.WriteStartElement("ogc:Filter");
                xml.WriteStartElement("ogc:BBOX");
                // The BBOX content depends on the version read from the backing row's service, and
                // only 1.0.0 and 1.1.0 are handled; any other version leaves the BBOX element
                // empty.
                switch (row.FeatureTypeRow.ServiceRow.Version)
                {

                    case "1.0.0":
                        xml.WriteStartElement("gml:Box");
                        xml.WriteAttributeString("srsName", CoordinateSystem.EPSG);
                        xml.WriteStartElement("gml:coordinates");
                        // 1.0.0 writes one coordinates string, e.g. "10.5,20,30,40" for low
                        // (10.5,20) and high (30,40); 1.1.0 writes lowerCorner "10.5 20" and
                        // upperCorner "30 40".
                        xml.WriteString(box.Low.X.ToString(nfi) + "," + box.Low.Y.ToString(nfi) + "," + box.High.X.ToString(nfi) + "," + box.High.Y.ToString(nfi));
                        xml.WriteEndElement();
                        xml.WriteEndElement();
                        break;
                    case "1.1.0":
                        xml.WriteStartElement("gml:Envelope");
                        xml.WriteAttributeString("srsName", CoordinateSystem.EPSG);
                        xml.WriteStartElement("gml:lowerCorner");
                        xml.WriteString(box.Low.X.ToString(nfi) + " " + box.Low.Y.ToString(nfi));
                        xml.WriteEndElement();
                        xml.WriteStartElement("gml:upperCorner");
                        xml.WriteString(box.High.X.ToString(nfi) + " " + box.High.Y.ToString(nfi));
                        xml.WriteEndElement();
                        xml.WriteEndElement();
                        break;
                    default:
                        break;
                }
                // These four close BBOX, Filter, Query and the root element in that order; the
                // version cases have already closed their own children.
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                return wri.ToString();
            }
            catch (Exception ex)
            {
                AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Creates the lock request.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public string CreateLockRequest(string id)
        {
            // Builds a LockFeature body that locks one feature of this type by its GML id; like
            // CreateXmlRequest it returns null after logging any exception.
            try
            {
                string prefix = "";
                if (FeatureType.Name.IndexOf(':') != -1)
                {
                    prefix = FeatureType.Name.Substring(0, FeatureType.Name.IndexOf(':'));
                }
                StringWriter wri = new StringWriterUTF8(Encoding.UTF8);
                XmlTextWriter xml = new XmlTextWriter(wri);
                xml.Formatting = Formatting.Indented;
                xml.WriteStartDocument();
                xml.WriteStartElement("LockFeature");
                xml.WriteAttributeString("version", version);
                xml.WriteAttributeString("service", "WFS");
                xml.WriteAttributeString("xmlns", "http://www.opengis.net/wfs");
                xml.WriteAttributeString("xmlns:ogc", "http://www.opengis.net/ogc");
                xml.WriteAttributeString("xmlns:gml", "http://www.opengis.net/gml");
                if (prefix != "")
                {
                    xml.WriteAttributeString("xmlns:" + prefix, FeatureType.NameSpace);
                }
                xml.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                switch (version)
                {
                    case "1.0.0":
                        xml.WriteAttributeString("xsi:schemaLocation", "http://www.opengis.net/wfs ../wfs/1.0.0/WFS-basic.xsd");
                        break;
                    case "1.1.0":
                        xml.WriteAttributeString("xsi:schemaLocation", "http://www.opengis.net/wfs ../wfs/1.1.0/wfs.xsd");
                        break;
                    default:
                        break;
                }
                xml.WriteStartElement("Lock");
                xml.WriteAttributeString("typeName", FeatureType.Name);
                xml.WriteStartElement("ogc:Filter");
                // The filter holds a single GmlObjectId whose gml:id is the given id, so the lock
                // names only that feature.
                xml.WriteStartElement("ogc:GmlObjectId");
                xml.WriteAttributeString("gml:id", id);
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                return wri.ToString();
            }
            catch (Exception ex)
            {
                AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Creates the request URI.
        /// </summary>
        /// <returns></returns>
        public Uri CreateKvpRequest()
        {
            // Builds the extent request used for the single and paged GET: address plus BBOX,
            // srsName and, when the service pages results, count, startIndex and sortBy.
            string requestString = this.address;
            IBox box = null;
            // The bounding box comes from the fence when the UseFence setting is on, otherwise
            // from the host's current extent.
            if (Settings.Default.UseFence)
            {
                box = AddIn.Host.GetExtentFromFence();
            }
            else
            {
                box = AddIn.Host.GetExtent();
            }
            IPoint low = box.Low;
            IPoint high = box.High;
            if (Transformation != null)
            {
                Transformation.MapToFeature(ref low);
                Transformation.MapToFeature(ref high);
            }
            // For EPSG:4326 the X and Y of each corner are swapped before writing, so a low corner
            // (5,50) is sent as "50,5".
            if (CoordinateSystem.EPSG == "EPSG:4326")
            {
                IPoint lowlat = new Point(low.Y, low.X);
                IPoint highlat = new Point(high.Y, high.X);
                box = new Box(lowlat, highlat);
            }
            else
            {
                box = new Box(low, high);
            }
            // e.g. address A, box (1,2)-(3,4), version 1.1.0 and EPSG:1234 give
            // "A&BBOX=1,2,3,4,EPSG:1234&srsName=EPSG:1234"; for 1.0.0 the BBOX has no code suffix.
            requestString += "&BBOX=" + box.Low.X.ToString(nfi) + "," + box.Low.Y.ToString(nfi) + "," + box.High.X.ToString(nfi) + "," + box.High.Y.ToString(nfi);
            if (version == "2.0.0")
            { 
                requestString+=","+CoordinateSystem.EPSG;
            }
            if (version == "1.1.0")
            {
                requestString += "," + CoordinateSystem.EPSG;
            }
            requestString += "&srsName=" + CoordinateSystem.EPSG;
            // Paging is added only when the service implements it and CountDefault is above 0;
            // with CountDefault 500 the first request adds "&count=500&startIndex=0", and sortBy
            // follows only when SortBy is not the empty string.
            if (FeatureType.Service.ImplementsResultPaging)
            {
                if (FeatureType.Service.CountDefault > 0)
                {
                    requestString += "&count=" + FeatureType.Service.CountDefault.ToString() + "&startIndex=" + startIndex.ToString();
                    if (FeatureType.Service.SortBy!="")
                    {
                        requestString += "&sortBy=" + FeatureType.Service.SortBy ;
                    }
                } 
            }
            return new Uri(requestString);
        }

        /// <summary>
        /// Creates the KVP request.
        /// </summary>
        /// <param name="low">The low.</param>
        /// <param name="high">The high.</param>
        /// <returns></returns>
        public Uri CreateKvpRequest(IPoint low, IPoint high)
        {
            // Tile variant: srsName comes before BBOX, the BBOX gets the code suffix only for
            // 2.0.0, and no paging parameters are added. The corners come from the tile, not from
            // the host extent.
            string requestString = this.address + "&srsName=" + CoordinateSystem.EPSG;
            if (Transformation != null)
            {
                Transformation.MapToFeature(ref low);
                Transformation.MapToFeature(ref high);
            }
            IBox box = new Box(low, high);
            // EPSG:4326 swaps the axes as the extent request does.
            if (CoordinateSystem.EPSG == "EPSG:4326")
            {
                // Swaps X and Y of both tile corners, as for the extent request.
                box = new Box(new Point(low.Y, low.X), new Point(high.Y, high.X));
            }
            requestString += "&BBOX=" + box.Low.X.ToString(nfi) + "," + box.Low.Y.ToString(nfi) + "," + box.High.X.ToString(nfi) + "," + box.High.Y.ToString(nfi);
            if (version == "2.0.0")
            {
                requestString += "," + CoordinateSystem.EPSG;
            }
            return new Uri(requestString);
        }

        /// <summary>
        /// Gets the feature.
        /// </summary>
        public void GetFeature()
        {
            // Starts a fresh fetch: makes sure the client can send, resets progress, paging and
            // caches, then sends the request that matches the mode and the tile and filter flags.
            // Any exception turns off the busy indicator and is logged.
            try
            {
                webClient.CancelAsync();
                if (webClient.IsBusy)
                {
                    webClient.Dispose();
                    webClient = new MyWebClient();
                    webClient.Proxy = WebRequest.DefaultWebProxy;
                    webClient.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    webClient.Headers.Add("user-agent", "WFS Booster");
                    webClient.Credentials = credidentials;
                    webClient.Encoding = System.Text.Encoding.UTF8;
                    webClient.UploadDataCompleted += new UploadDataCompletedEventHandler(WebClient_UploadDataCompleted);
                    webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(WebClient_DownloadDataCompleted);
                    webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                    webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(webClient_UploadProgressChanged);
                }
                // If the client still reports busy after the swap above, nothing is sent.
                if (!webClient.IsBusy)
                {
                    // startIndex goes back to 0 so paging restarts at the first page.
                    startIndex = 0;
                    Progress = 0;
                    ProgressText = "Sending Request...";
                    IsIndeterminate = true;
                    ProgressColor = Brushes.Yellow;
                    // Each cache is emptied before new results arrive.
                    foreach (FeatureCacheViewModel fcvm in Features)
                    {
                        fcvm.Clear();
                    }
                    switch (mode.ToUpper())
                    {
                        case "POST":
                            // POST sends the XML body to address, which in non-Get modes is the
                            // bare endpoint; the reply ends in WebClient_UploadDataCompleted.
                            string data = CreateXmlRequest();
                            webClient.UploadDataAsync(new Uri(address), Encoding.UTF8.GetBytes(data));
                            break;
                        case "GET":
                            #region Get
                            // Tiles take precedence: when UseTiles is on, the break below skips
                            // the filter and extent requests entirely.
                            if (UseTiles)
                            {
                                //Use tiles
                                if (TileAll)
                                {
                                    foreach (var tile in Tiles)
                                    {
                                        tile.Enabled = true;
                                    }
                                }
                                else
                                {
                                    //Queue the downloads
                                    tileQueue.Clear();
                                    // Queued mode: all tiles are enqueued and the first is
                                    // enabled, and tile_Done enables each following one. With an
                                    // empty Tiles list Dequeue throws and the catch below logs it.
                                    foreach (var tile in Tiles)
                                    {
                                        tileQueue.Enqueue(tile);
                                    }
                                    tileQueue.Dequeue().Enabled = true;
                                }
                                break;
                            }
                            // Without tiles, UseFilter chooses between one request per comparison,
                            // chained through filterQueue, and a single request carrying the whole
                            // Filter text; with UseFilter off the extent request goes out and its
                            // completion handler pages through further results.
                            if (UseFilter)
                            {
                                if (SeparateFilter)
                                {
                                    //Filter in seperate requests
                                    filterQueue.Clear();
                                    // An empty Filters list makes Dequeue below throw, which the
                                    // catch logs.
                                    foreach (var filter in Filters)
                                    {
                                        filterQueue.Enqueue(filter);
                                    }
                                    filterQueue.Dequeue().Enabled = true;
                                }
                                else
                                {
                                    //filter all in one request
                                    string requestString = this.address + "&srsName=" + CoordinateSystem.EPSG;
                                    // The combined request sends srsName and the URL-encoded
                                    // Filter text but no BBOX, and it is not paged.
                                    requestString += "&Filter=" + HttpUtility.UrlEncode(Filter);
                                    webClient.DownloadDataAsync(new Uri(requestString));
                                }
                            }
                            else
                            {
                                //Filter by extent
                                webClient.DownloadDataAsync(CreateKvpRequest());
                            }
                            #endregion
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                IsIndeterminate = false;
                AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Error);
            }
        }

        /// <summary>
        /// Handles the UploadProgressChanged event of the webClient control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Net.UploadProgressChangedEventArgs"/> instance containing the event data.</param>
        private void webClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            // TotalBytesToReceive of -1 means the length is unknown, so only the byte count is
            // shown with an indeterminate bar; otherwise the percentage drives Progress.
            ProgressColor = Brushes.Yellow;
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

        /// <summary>
        /// Handles the DownloadDataCompleted event of the WebClient control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Net.DownloadDataCompletedEventArgs"/> instance containing the event data.</param>
        private void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // Handles results of the single and paged GET requests and of the all-in-one filter
            // request, which is not paged. Tile and separate filter downloads finish through their
            // own Done events.
            if (e.Error == null)
            {
                try
                {
                    // The parser returns how many features this response held; that count drives
                    // paging below.
                    int count = parser.ParseResult(e.Result);

                    ParseResult();

                    //paging
                    if (!UseFilter && FeatureType.Service.ImplementsResultPaging && FeatureType.Service.CountDefault > 0)
                    {
                        // Example with CountDefault 500: pages returning 500, 500 and 120 move
                        // startIndex to 500, 1000 and 1120, and a further request follows each;
                        // only a page with 0 features ends the loop. Each page is built from the
                        // extent current at that moment.
                        if (count != 0)
                        {
                            startIndex += count;
                            Uri url = CreateKvpRequest();
                            webClient.DownloadDataAsync(url);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ProgressColor = Brushes.Red;
                    ProgressText = "Error";
                    AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Error);
                }
            }
            else
            {
                // Transport errors are logged with priority None and leave the progress display as
                // it was.
                AddIn.Host.WriteMessage(e.Error.Message,e.Error.StackTrace, MessagePriority.None);
            }
        }

        /// <summary>
        /// Handles the UploadDataCompleted event of the WebClient control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Net.UploadDataCompletedEventArgs"/> instance containing the event data.</param>
        private void WebClient_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            // POST results are parsed the same way but are never paged.
            if (e.Error == null)
            {
                try
                {
                    parser.ParseResult(e.Result);
                    ParseResult();
                }
                catch (Exception ex)
                {
                    ProgressColor = Brushes.Red;
                    ProgressText = "Error";
                    AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Error);
                }
            }
            else
            {
                AddIn.Host.WriteMessage(e.Error.Message,e.Error.StackTrace, MessagePriority.None);
            }
        }

        /// <summary>
        /// Handles the DownloadProgressChanged event of the WebClient control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Net.DownloadProgressChangedEventArgs"/> instance containing the event data.</param>
        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Same display rules as webClient_UploadProgressChanged, applied to GET downloads.
            ProgressColor = Brushes.Yellow;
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

        /// <summary>
        /// Deletes the elements.
        /// </summary>
        public void DeleteElements()
        {
            // Removes drawn elements through each cache; Checked calls this when turned off, while
            // Clear empties caches with ClearCache instead.
            foreach (FeatureCacheViewModel fcviewmodel in Features)
            {
                fcviewmodel.Delete();
            }
        }

        private void Refresh()
        {
            // A refresh refetches only while the entry is checked; unchecked entries ignore host
            // refreshes.
            if (Checked)
            {
                webClient.CancelAsync();
                IsIndeterminate = false;
                Progress = 0d;
                GetFeature();
            }
        }

        /// <summary>
        /// Totals the features held by all caches. With any items the bar turns green with a count
        /// such as "42 items" and every cache that is not busy parses its data; with none, a
        /// warning is logged.
        /// </summary>
        private void ParseResult()
        {
            try
            {
                int total = 0;
                foreach (var f in Features)
                {
                    total += f.Total;
                }
                if (total > 0)
                {
                    ProgressColor = Brushes.LightGreen;
                    ProgressText = total.ToString() + " items";
                    foreach (var fcvm in Features)
                    {
                        // Busy caches are skipped here and are handled only by a later call.
                        if (!fcvm.IsBusy)
                        {
                            fcvm.ParseResult();
                        }
                    }
                }
                else
                {
                    ProgressText = "0 items";
                    AddIn.Host.WriteMessage("No features found", Xml, MessagePriority.Warning);
                }
            }
            catch (Exception ex)
            {

                AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Error);
            }
        }

        /// <summary>
        /// Remove command.
        /// </summary>
        /// <value>The remove command.</value>
        public ICommand RemoveCommand
        {
            get
            {
                // The command is created on first access and reused afterwards; AddStyleCommand
                // works the same way.
                if (removeCommand == null)
                {
                    removeCommand = new DelegateCommand(Remove);
                }
                return removeCommand;
            }
        }

        public void Dispose()
        {
            // The host and dispatcher subscriptions are released here. The web client handlers
            // are left as they are.
            AddIn.Host.Refreshed -= new EventHandler<RefreshedEventArgs>(Host_Refreshed);
            currentDispatcher.UnhandledException -= new DispatcherUnhandledExceptionEventHandler(currentDispatcher_UnhandledException);
        }

        /// <summary>
        /// Removes this instance.
        /// </summary>
        public void Remove()
        {
            // Unchecking deletes what was drawn, and Dispose stops the refreshes.
            Checked = false;
            Dispose();
            // Removed is raised before the row is deleted from the data set and before this entry
            // leaves Layer.LayerFeatures.
            if (Removed != null)
            {
                Removed(this);
            }
            Layer.Parent.Source.LayerFeatureType.RemoveLayerFeatureTypeRow(row);
            Layer.LayerFeatures.Remove(this);
        }

        /// <summary>
        /// Raised from Remove, with this instance as the argument.
        /// </summary>
        public event Action<LayerFeatureTypeViewModel> Removed;

        DelegateCommand removeCommand;

        DelegateCommand addStyleCommand;
        public ICommand AddStyleCommand
        {
            get
            {
                if (addStyleCommand == null)
                {
                    addStyleCommand = new DelegateCommand(AddStyle);
                }
                return addStyleCommand;
            }
        }

        private void AddStyle()
        {
            // A new style row gets a fresh Guid, points at this row's Id through FeatureId and
            // starts with the name "New Style"; the row goes into the shared Style table and its
            // view model into Styles.
            StyleRow sr = Layer.Parent.Source.Style.NewStyleRow();
            sr.Id = Guid.NewGuid();
            sr.FeatureId = row.Id;
            sr.Name = "New Style";
            Layer.Parent.Source.Style.AddStyleRow(sr);
            styles.Add(new StyleViewModel(sr,this));
        }
    }
}
