/*
 * Manages one WFS service entry in the configuration. It requests the service's GetCapabilities
 * document over HTTP, parses it into a scratch ServiceRow and its child rows, and then either
 * adopts those rows as a new service or merges them into the stored row. A single WebClient sends
 * either a GET (key-value) or a POST (XML) request, and its completion handlers pass the bytes to
 * ParseResult. ParseResult walks the XML with one shared XmlReader that CreateOperation and
 * ReadOnlineResource also advance. In update mode, Update matches parsed rows to stored rows by
 * name or mode, edits the parent's dataset and view-model lists, and returns a change log. Each
 * completed request ends in the Completed event.
 */
using System;
using System.Net;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Linq;

using Map.AddIn.WFS.Commands;
using Map.AddIn.WFS.Models;
using static Map.AddIn.WFS.Models.DataSetConfiguration2;
using static Map.AddIn.WFS.AddIn;

namespace Map.AddIn.WFS.ViewModels
{
    /// <summary>
    /// Shows one stored row (serviceRow) through its properties and keeps a scratch row (temp) for
    /// parsing. The update flag, set by the constructor or by GetCapabilities, decides whether
    /// ParseResult ends by adopting temp or by merging it into serviceRow.
    /// </summary>
    public class ServiceViewModel : ViewModelBase
    {
        #region private members

        /// <summary>
        /// Shared reader for the capabilities document being parsed. ParseResult, CreateOperation
        /// and ReadOnlineResource all work from its current position. A helper must therefore leave
        /// it on the end element of what it consumed, and attributes must be read before the next
        /// Read.
        /// </summary>
        private XmlReader xr;
        /// <summary>
        /// In the new-service constructor this is replaced by the parent's dataset. In the
        /// constructor for an existing row it stays a separate dataset, so the parsed rows live
        /// apart from the stored configuration until Update copies them over. GetCapabilities
        /// makes a new one for each update run.
        /// </summary>
        DataSetConfiguration2 DataSetTemp = new DataSetConfiguration2();
        /// <summary>
        /// Scratch row that ParseResult fills from the response. It is always added to DataSetTemp
        /// with a new Guid and the credentials of the row or parent it was made from. It is the row
        /// handed to Update, or adopted as serviceRow for a new service.
        /// </summary>
        ServiceRow temp;
        /// <summary>
        /// False only for a service built from a URL. The existing-row constructor and
        /// GetCapabilities set it to true, so ParseResult merges into serviceRow instead of
        /// replacing it.
        /// </summary>
        private bool update = false;
        private string updateLog;
        private ObservableCollection<FeatureTypeViewModel> featureTypes;
        private ObservableCollection<OperationViewModel> operations;
        private double progress;
        private ServiceRow serviceRow;
        /// <summary>
        /// Query-string entries kept by CreateKvpRequest as they were before placeholder
        /// replacement; ReadOnlineResource copies the login and password entries onto GET
        /// resources.
        /// </summary>
        private List<string> query = new List<string>();
        /// <summary>
        /// Host of the last URL built by CreateKvpRequest, or null if that URL did not parse as an
        /// absolute URI; IsQueryHost compares resource addresses against it.
        /// </summary>
        private string queryHost;
        private string version = string.Empty;
        /// <summary>
        /// One client serves every request of this view model. initialize attaches its handlers,
        /// and each request method cancels any pending request before starting.
        /// </summary>
        private WebClient webClient = new WebClient();

        #endregion

        #region constructors

        /// <summary>
        /// Sets up a service that does not exist yet. The parsed rows go straight into the parent's
        /// dataset, so after a successful parse temp only has to be adopted as serviceRow.
        /// </summary>
        public ServiceViewModel(ConfigurationViewModel parent)
        {
            Parent = parent;
            DataSetTemp = parent.Source;
            // This row is never added to a table. It only carries a version taken from the URL, so
            // the Version property can steer the request and the schema choice until ParseResult
            // replaces serviceRow with temp.
            serviceRow = DataSetTemp.Service.NewServiceRow();
            query = new List<string>();

            string[] a = parent.ServiceUrl.Split(new char[] { '&', '?' }, StringSplitOptions.RemoveEmptyEntries);

            if (a.Length > 1)
            {
                for (int i = 1; i < a.Length; i++)
                {
                    string[] l = a[i].Split(new char[] { '=' });

                    if(l.Length == 2)
                    {
                        string key = l[0];
                        string value = l[1];

                        switch (key.ToLower())
                        {
                            case "version" :
                                serviceRow.Version = value;
                                break;
                        }
                    }
                }

            }

            // The scratch row joins the parent's dataset at once. If the request later fails,
            // OnCompletedEvent takes it out again, because update is false in this constructor.
            temp = DataSetTemp.Service.NewServiceRow();
            temp.Id = Guid.NewGuid();
            DataSetTemp.Service.AddServiceRow(temp);
            temp.RequiresAuthentication = parent.RequiresAuthentication;
            if (!String.IsNullOrEmpty(parent.UserName))
                temp.UserName = parent.UserName;
            if (!String.IsNullOrEmpty(parent.Password))
                temp.Password = parent.Password;
            featureTypes = new ObservableCollection<FeatureTypeViewModel>();
            operations = new ObservableCollection<OperationViewModel>();
            // initialize runs last because it reads the credentials that were just copied onto
            // temp.
            initialize();
        }

        /// <summary>
        /// Wraps a stored row. update is set here, so any later parse is merged through Update, and
        /// the view-model lists are built from the stored child rows. Any exception is written to
        /// the host as critical and is not rethrown, so the caller can receive an object whose
        /// later setup steps did not run.
        /// </summary>
        public ServiceViewModel(ServiceRow serviceRow, ConfigurationViewModel parent)
        {
            try
            {
                Parent = parent;

            this.serviceRow = serviceRow;            
            // CreateTemp puts the scratch row into this view model's own DataSetTemp, which keeps
            // it out of the parent's dataset.
            CreateTemp();
            update = true;
            featureTypes = new ObservableCollection<FeatureTypeViewModel>();
            operations = new ObservableCollection<OperationViewModel>();
            Create(serviceRow);
            initialize();
            }
            catch (Exception ex)
            {
                Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Critical);
            }

        }

        /// <summary>
        /// Adds a new scratch row to DataSetTemp with the live row's credentials.
        /// </summary>
        private void CreateTemp()
        {
            temp = DataSetTemp.Service.NewServiceRow();
            temp.Id = Guid.NewGuid();
            DataSetTemp.Service.AddServiceRow(temp);
            temp.RequiresAuthentication = serviceRow.RequiresAuthentication;
            if (!serviceRow.IsUserNameNull())
                temp.UserName = serviceRow.UserName;
            if (!serviceRow.IsPasswordNull())
                temp.Password = serviceRow.Password;
        }

        /// <summary>
        /// Configures the shared web client. Credentials are set only when authentication is
        /// required and both user name and password are present. They come from temp as it is at
        /// this moment, so a scratch row made later by GetCapabilities does not change them.
        /// </summary>
        private void initialize()
        {
            // The system default proxy is used, authenticated with the current user's default
            // credentials.
            webClient.Proxy = WebRequest.DefaultWebProxy;
            webClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webClient.Headers.Add("user-agent", "WFS Booster");
            webClient.Encoding = Encoding.UTF8;

            if (temp.RequiresAuthentication && !temp.IsPasswordNull() && !temp.IsUserNameNull())
            {
                NetworkCredential credential = new NetworkCredential();                
                credential.UserName = temp.UserName;
                credential.Password = temp.Password;
                webClient.Credentials = credential;
            }

            // Handlers are attached here and nowhere else. A second call would attach them again,
            // and each completion would then be handled twice.
            webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(WebClient_DownloadDataCompleted);
            webClient.UploadDataCompleted += new UploadDataCompletedEventHandler(WebClient_UploadDataCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(webClient_UploadProgressChanged);
        }

        #endregion

        #region public properties

      /// <summary>
      /// Configuration that owns this service. Its Source dataset holds the stored rows, Services
      /// lists this view model, and Update rebinds entries in its Layers.
      /// </summary>
      public  ConfigurationViewModel Parent { get; private set; }

        public bool RequiresAuthentication
        {
            get 
            {
                return serviceRow.RequiresAuthentication;
            }
            set 
            {
                serviceRow.RequiresAuthentication = value;
                OnPropertyChanged("RequiresAuthentication");
            }
        }

        /// <summary>
        /// A null column reads as false, so a service whose capabilities had no paging constraint
        /// shows paging as off.
        /// </summary>
        public bool ImplementsResultPaging
        {
            get
            {
                if (serviceRow.IsImplementsResultPagingNull())
                    return false;
                return serviceRow.ImplementsResultPaging;
            }
            set 
            {
                serviceRow.ImplementsResultPaging = value;
                OnPropertyChanged("ImplementsResultPaging");
            }
        }

        /// <summary>
        /// A null sort column reads as an empty string instead of throwing.
        /// </summary>
        public string SortBy
        {
            get
            {
                if (serviceRow.IsSortByNull())
                    return "";
                return serviceRow.SortBy;
            }
            set 
            {
                serviceRow.SortBy = value;
                OnPropertyChanged("SortBy");
            }
        }

        public string UpdateLog
        {
            get 
            {
                return updateLog;
            }
            set 
            {
                updateLog = value;
                OnPropertyChanged("UpdateLog");
            }
        }

        /// <summary>
        /// Filled through CreateOperation from a CountDefault constraint inside an operation, then
        /// copied here by Update.
        /// </summary>
        public int CountDefault
        {
            get 
            {
                return serviceRow.CountDefault;
            }
            set 
            {
                serviceRow.CountDefault = value;
                OnPropertyChanged("CountDefault");
            }
        }

        public string UserName
        {
            get 
            {
                return serviceRow.UserName;
            }
            set 
            {
                serviceRow.UserName = value;
                OnPropertyChanged("UserName");
            }
        }

        public string Password
        {
            get 
            {
                return serviceRow.Password;
            }
            set 
            {
                serviceRow.Password = value;
                OnPropertyChanged("Password");
            }
        }
       
        public ObservableCollection<FeatureTypeViewModel> FeatureTypes
        {
            get { return featureTypes; }
        }       

        public ObservableCollection<OperationViewModel> Operations
        {
            get { return operations; }
        }

        public string Name
        {
            get { return serviceRow.Name; }
            set 
            {
                serviceRow.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Title
        {
            get { return serviceRow.Title; }
            set 
            {
                serviceRow.Title = value;
                OnPropertyChanged("Title");
            }
           
        }

        public string Abstract
        {
            get { return serviceRow.Abstract; }
            set 
            {
                serviceRow.Abstract = value;
                OnPropertyChanged("Abstract");
            }
        }

        /// <summary>
        /// A null version reads as "1.1.0". This value picks the schema in ParseResult, the
        /// attribute that ReadOnlineResource reads, the version in CreateXmlRequest, and the
        /// version that CreateKvpRequest adds when the address has none.
        /// </summary>
        public string Version
        {
          get
            {
                if (serviceRow.IsVersionNull())
                    return "1.1.0";
                return serviceRow.Version; 
            }
            set 
            {
                serviceRow.Version = value;
                OnPropertyChanged("Version");
            }
        }

        public double Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public ServiceRow Row
        {
            get { return serviceRow; }
        }

        ICommand removeCommand;
        /// <summary>
        /// The command is created on first access and the same instance is returned afterwards.
        /// </summary>
        public ICommand RemoveCommand
        {
            get 
            {
                if (removeCommand == null)
                {
                    removeCommand = new DelegateCommand(() => Remove());
                }
                return removeCommand; 
            }
        }

        /// <summary>
        /// Tears down this service. Removed handlers run first, while the row is still in the table
        /// and this view model is still in Parent.Services. Feature types are then notified, before
        /// the service row leaves the parent's dataset and the view model leaves the list.
        /// </summary>
        private void Remove()
        {
            if (Removed != null)
                Removed(this);

            foreach (FeatureTypeViewModel featureType in featureTypes)
            {
                featureType.NotifyRemove();
            }            
            
            Parent.Source.Service.RemoveServiceRow(serviceRow);
            Parent.Services.Remove(this);
        }
        #endregion

        #region public events

        /// <summary>
        /// Raised by Remove before any row or list entry is removed.
        /// </summary>
        public event Action<ServiceViewModel> Removed;
        /// <summary>
        /// Raised once per finished request, after parsing or on failure. The arguments carry the
        /// response text, the parsed row and any error.
        /// </summary>
        public event CompletedEventHandler Completed;
        protected virtual void OnCompletedEvent(CompletedEventArgs e)
        {
            // A failed update shows its error in the update log. A new service whose request
            // failed takes its scratch row out of the configuration again.
            if (e.Error != null && update)
                UpdateLog = e.Error.Message;
            else if (e.Error != null && temp.RowState != System.Data.DataRowState.Detached)
                Parent.Source.Service.RemoveServiceRow(temp);
            if (Completed != null)
                Completed(this, e);
        }

        public event Action<ValidationEventArgs> ValidationError;
        
        #endregion

        #region public delegates

        public delegate void CompletedEventHandler(object sender, CompletedEventArgs e);

        #endregion

        #region private functions

        /// <summary>
        /// Both transfer directions report 0 to 100 into Progress, so a POST shows upload progress
        /// and a GET shows download progress.
        /// </summary>
        void webClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
        }

        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
            
        }

        /// <summary>
        /// A successful POST hands the response bytes to ParseResult. A failed one goes straight to
        /// OnCompletedEvent with no text and no row. The user state is passed through unchanged in
        /// both cases.
        /// </summary>
        private void WebClient_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            if(e.Error == null)
            {
                ParseResult(e.Result, e.UserState);
            }
            else
            {
                CompletedEventArgs args = new CompletedEventArgs(null, null, e.Error, e.UserState);                
                OnCompletedEvent(args);
            }
        }

        /// <summary>
        /// Same split for GET responses: bytes go to ParseResult, and errors go to
        /// OnCompletedEvent.
        /// </summary>
        private void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                ParseResult(e.Result, e.UserState);
            }
            else
            {
                CompletedEventArgs args = new CompletedEventArgs(null, null, e.Error, e.UserState);
                OnCompletedEvent(args);
            }
        }

        /// <summary>
        /// Turns a capabilities response into rows under temp, then adopts or merges them. Schema
        /// problems go to the ValidationError event and do not stop the read. A badly formed
        /// document, or any other exception, reaches the catch, which logs it and completes with
        /// that error.
        /// </summary>
        private void ParseResult(byte[] result, object userState)
        {
            try
            {
            Encoding encoding = webClient.Encoding;
            Stream s = new MemoryStream(result);          
            XmlReaderSettings settings = new XmlReaderSettings();            
            settings.ValidationType = ValidationType.Schema;            

            // The schema set fetches the WFS schema and everything it imports through this
            // resolver.
            XmlCachingResolver resolver = new XmlCachingResolver(true);
            settings.Schemas.XmlResolver = resolver;            
            settings.ValidationEventHandler += new ValidationEventHandler(xrs_ValidationEventHandler);

            // The service's Version chooses the WFS schema. Any value other than "1.1.0" loads the
            // 1.0.0 capabilities schema.
            if (Version == "1.1.0")
            {
                settings.Schemas.Add("http://www.opengis.net/wfs", "http://schemas.opengis.net/wfs/1.1.0/wfs.xsd");
            }
            else
            {
                settings.Schemas.Add("http://www.opengis.net/wfs", "http://schemas.opengis.net/wfs/1.0.0/WFS-capabilities.xsd");
            }
             
            xr = XmlReader.Create(s, settings);
            
            // The outer loop only looks for the WFS_Capabilities element, and the inner loop then
            // walks its content up to the matching end element. Each section case has its own loop
            // that stops on that section's end element, and the Read after the switch moves past
            // it.
            while (xr.Read())
            {
                if (xr.LocalName == "WFS_Capabilities")
                {
                    // The version attribute of the response is stored on temp, not the version
                    // that was requested. A missing value leads to the "Version not found"
                    // completion further down.
                    string tempVersion = xr.GetAttribute("version");
                    temp.Version = tempVersion;

                    while (xr.LocalName != "WFS_Capabilities" || xr.NodeType != XmlNodeType.EndElement)
                    {
                        if (xr.NodeType == XmlNodeType.Element)
                        {
                            switch (xr.LocalName)
                            {
                                // Each FeatureType becomes a row under temp in DataSetTemp. Its
                                // children are read only when they are non-empty elements, because
                                // each case does one Read to reach the text, and an empty element
                                // has no text to reach.
                                case "FeatureTypeList":
                                    while(xr.LocalName != "FeatureTypeList" || xr.NodeType != XmlNodeType.EndElement)
                                    {
                                        if(xr.LocalName == "FeatureType")
                                        {
                                            FeatureTypeRow ft = DataSetTemp.FeatureType.NewFeatureTypeRow();
                                            ft.Id = Guid.NewGuid();
                                            ft.ServiceRow = temp;

                                            DataSetTemp.FeatureType.AddFeatureTypeRow(ft);

                                            while(xr.LocalName != "FeatureType" || xr.NodeType != XmlNodeType.EndElement)
                                            {
                                                if (xr.NodeType == XmlNodeType.Element && !xr.IsEmptyElement)
                                                {
                                                    switch (xr.LocalName)
                                                    {
                                                        case "Name":
                                                            {
                                                                xr.Read();
                                                                ft.Name = xr.Value;
                                                                // Example: "topp:roads" is kept whole as the name.
                                                                // The prefix "topp" is resolved against the
                                                                // namespace declarations in scope at that node. An
                                                                // unprefixed name gets an empty namespace.
                                                                if (xr.Value.IndexOf(':') != -1)
                                                                {
                                                                    string ns = xr.Value.Substring(0, xr.Value.IndexOf(':'));
                                                                    ft.NameSpace = xr.LookupNamespace(ns);
                                                                }
                                                                else
                                                                {
                                                                    ft.NameSpace = "";
                                                                }
                                                                break;
                                                            }
                                                        case "Title":
                                                            {
                                                                xr.Read();
                                                                ft.Title = xr.Value;
                                                                break;
                                                            }
                                                        case "Abstract":
                                                            {
                                                                xr.Read();
                                                                ft.Abstract = xr.Value;
                                                                break;
                                                            }
                                                        case "DefaultSRS":
                                                        case "DefaultCRS":
                                                            {
                                                                // Adds an SRS row for the feature type and also
                                                                // records the normalized value as the feature type's
                                                                // DefaultSRS, so a later DefaultSRS element would
                                                                // overwrite it.
                                                                SRSRow defaultSRS = DataSetTemp.SRS.NewSRSRow();
                                                                xr.Read();
                                                                string srs = xr.Value;
                                                                string[] parts = xr.Value.Split(new char[] { ':', '/', '#' });

                                                                // URN and URL forms are cut down to EPSG codes.
                                                                // Example: "urn:ogc:def:crs:EPSG::4326" splits into
                                                                // 7 parts and becomes "EPSG:4326", and so does
                                                                // "http://www.opengis.net/def/crs/EPSG/0/4326".
                                                                // "EPSG:4326" has only 2 parts and is kept as it is.
                                                                if (parts.Length > 2)
                                                                {
                                                                    srs = "EPSG:" + parts[parts.Length - 1];
                                                                }
                                                                string value = srs;

                                                                defaultSRS.Name = value;
                                                                defaultSRS.FeatureTypeRow = ft;

                                                                
                                                                ft.DefaultSRS = value;
                                                                DataSetTemp.SRS.AddSRSRow(defaultSRS);
                                                                break;
                                                            }
                                                        case "OtherSRS":
                                                        case "OtherCRS":
                                                            {
                                                                SRSRow otherSRS = DataSetTemp.SRS.NewSRSRow();
                                                                xr.Read();
                                                                string srs = xr.Value;
                                                                string[] parts = xr.Value.Split(new char[] { ':', '/', '#' });

                                                                if (parts.Length > 2)
                                                                {
                                                                    srs = "EPSG:" + parts[parts.Length - 1];
                                                                }
                                                                string value = srs;

                                                                otherSRS.Name = value;
                                                                otherSRS.FeatureTypeRow = ft;
                                                                DataSetTemp.SRS.AddSRSRow(otherSRS);
                                                                break;
                                                            }
                                                        case "NoSRS":
                                                            {
                                                                SRSRow noneSRS = DataSetTemp.SRS.NewSRSRow();
                                                                xr.Read();
                                                                // The row is always named "None", while DefaultSRS
                                                                // takes the text read after the element.
                                                                noneSRS.Name = "None";
                                                                noneSRS.FeatureTypeRow = ft;
                                                                ft.DefaultSRS = xr.Value;
                                                                DataSetTemp.SRS.AddSRSRow(noneSRS);
                                                                break;
                                                            }
                                                        case "SRS":
                                                            {
                                                                // The 1.0.0 form is used as written, without the
                                                                // EPSG normalization. It also becomes DefaultSRS, so
                                                                // when there are several SRS elements the last one
                                                                // is the default.
                                                                SRSRow srsRow = DataSetTemp.SRS.NewSRSRow();
                                                                xr.Read();
                                                                srsRow.Name = xr.Value;
                                                                srsRow.FeatureTypeRow = ft;
                                                                ft.DefaultSRS = xr.Value;
                                                                DataSetTemp.SRS.AddSRSRow(srsRow);
                                                                break;
                                                            }
                                                    }
                                                }

                                                xr.Read();
                                            }
                                        }

                                        xr.Read();
                                    }
                                    break;
                                case "OperationsMetadata":
                                    // The OWS form of the operation list. Each Operation element
                                    // is handed to CreateOperation, which consumes it up to its
                                    // end element. Its Get, Post and Constraint children therefore
                                    // never reach this loop.
                                    while (xr.LocalName != "OperationsMetadata" || xr.NodeType != XmlNodeType.EndElement)
                                    {
                                        #region 2.0.0

                                        if (xr.LocalName == "Operation" && xr.NodeType == XmlNodeType.Element)
                                        {
                                                CreateOperation(temp, xr.GetAttribute("name"));
                                        }

                                        #endregion
                                        else if (xr.LocalName == "Constraint" && xr.NodeType == XmlNodeType.Element)
                                        {
                                            // Only the service-level paging constraint is read
                                            // here. The loop reads forward to the DefaultValue
                                            // text and stops at the Constraint end element.
                                            // bool.TryParse ignores case, so "TRUE" gives true,
                                            // and any value it cannot parse stores false.
                                            if (xr.GetAttribute("name") == "ImplementsResultPaging")
                                            {
                                                while (xr.LocalName != "Constraint" || xr.NodeType != XmlNodeType.EndElement)
                                                {
                                                    xr.Read();
                                                    if (xr.LocalName == "DefaultValue" && xr.NodeType != XmlNodeType.EndElement)
                                                    {
                                                        xr.Read();
                                                        bool irp = false;
                                                        bool.TryParse(xr.Value, out irp);
                                                        temp.ImplementsResultPaging = irp;
                                                    }
                                                }


                                            }
                                        }

                                        xr.Read();
                                    }

                                    break;
                                case "Capability":
                                    // The 1.0.0 operation list. Every element under it except
                                    // Request is taken as an operation named by its local name;
                                    // for example, <GetFeature> becomes the operation
                                    // "GetFeature". CreateOperation consumes each subtree, so
                                    // DCPType and HTTP children never reach this check.
                                    while (xr.LocalName != "Capability" || xr.NodeType != XmlNodeType.EndElement)
                                    {
                                       
                                        if (xr.NodeType == XmlNodeType.Element && xr.LocalName != "Request" && xr.LocalName != "Capability")
                                        {                                            
                                                CreateOperation(temp, xr.LocalName);
                                        }
                                        
                                        
                                        xr.Read();
                                    }
                                    break;
                                case "ServiceProvider":
                                    // ProviderName becomes the service name. An empty element is
                                    // skipped so that the extra Read does not step past it.
                                    while (xr.LocalName != "ServiceProvider" || xr.NodeType != XmlNodeType.EndElement)
                                    {
                                        if (xr.LocalName == "ProviderName" && xr.NodeType == XmlNodeType.Element)
                                        {
                                            if (!xr.IsEmptyElement)
                                            {
                                                xr.Read();
                                                temp.Name = xr.Value;
                                            }
                                        }
                                        xr.Read();
                                    }
                                    break;
                                case "ServiceIdentification":
                                    // OWS title and abstract. The 1.0.0 Service section below also
                                    // supplies the name.
                                    while (xr.LocalName != "ServiceIdentification" || xr.NodeType != XmlNodeType.EndElement)
                                    {
                                        if (xr.NodeType == XmlNodeType.Element && !xr.IsEmptyElement)
                                        {
                                            switch (xr.LocalName)
                                            {
                                                case "Title":
                                                    {
                                                        xr.Read();
                                                        temp.Title = xr.Value;
                                                        break;
                                                    }
                                                case "Abstract":
                                                    {
                                                        xr.Read();
                                                        temp.Abstract = xr.Value;
                                                        break;
                                                    }
                                            }
                                        }
                                        xr.Read();
                                    }
                                    break;
                                // 1.0.0 service metadata. It writes the same columns as the OWS
                                // sections, so whichever section comes later in the document wins.
                                case "Service":
                                    while (xr.LocalName != "Service" || xr.NodeType != XmlNodeType.EndElement)
                                    {
                                        if (xr.NodeType == XmlNodeType.Element && !xr.IsEmptyElement)
                                        {
                                            switch (xr.LocalName)
                                            {
                                                case "Name":
                                                    {
                                                        xr.Read();
                                                        temp.Name = xr.Value;
                                                        break;
                                                    }
                                                case "Title":
                                                    {
                                                        xr.Read();
                                                        temp.Title = xr.Value;
                                                        break;
                                                    }
                                                case "Abstract":
                                                    {
                                                        xr.Read();
                                                        temp.Abstract = xr.Value;
                                                        break;
                                                    }
                                            }
                                        }
                                        xr.Read();
                                    }
                                    break;
                            }
                        }
                        

                        xr.Read();
                    }
                    

                }

                
                
            }
        

            // The stream is closed only after the reader has finished the whole document.
            s.Close();            

            // A response without a capabilities version counts as failed. The completion carries
            // the raw text and the error, but no row.
            if (temp.IsVersionNull())
            {
                CompletedEventArgs args = new CompletedEventArgs(encoding.GetString(result), null, new Exception("Version not found"), userState);
                OnCompletedEvent(args);
                return;
            }

            // Name fallback: an empty or missing name takes the title, so Title "Roads" gives Name
            // "Roads". With no title either, the name becomes "WFS".
            if (temp.IsNameNull() || temp.Name == "")
            {
                if (temp.IsTitleNull() || temp.Title == "")
                {
                    temp.Name = "WFS";
                }
                else
                {
                    temp.Name = temp.Title;
                }
            }

            // In update mode the parsed rows are merged into the stored row, and the change log is
            // shown. Otherwise temp, which is already in the parent's dataset, becomes the stored
            // row, and its child rows become view models.
            if (update)
            {
                UpdateLog = Update(temp);
                UpdateAttributes();
            }
            else
            {
                serviceRow = temp;
                Create(temp);
            }

            // Success completes with the decoded response text and the scratch row, which for a
            // new service is now also serviceRow.
            CompletedEventArgs ca = new CompletedEventArgs(encoding.GetString(result), temp, null, userState);
            OnCompletedEvent(ca);
            }
            catch (Exception ex)
            {
                // Any failure while parsing or merging is logged as critical and still completes
                // with that error, so a caller waiting on Completed hears back.
                Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Critical);
                OnCompletedEvent(new CompletedEventArgs(null, null, ex, userState));
            }


        }

        private void UpdateAttributes()
        {
            foreach (FeatureTypeViewModel featureType in featureTypes)
            {
                
            }
        }
        
        /// <summary>
        /// Builds one view model for each child feature type and operation row of the given row. It
        /// appends to the existing lists without clearing them.
        /// </summary>
        private void Create(ServiceRow serviceRow)
        {
            foreach (FeatureTypeRow ft in serviceRow.GetFeatureTypeRows())
            {                
                featureTypes.Add(new FeatureTypeViewModel(ft, this));
            }
            foreach (OperationRow or in serviceRow.GetOperationRows())
            {
                operations.Add(new OperationViewModel(or));
            }
        }

        /// <summary>
        /// Appends a line only when the text forms differ. A null column arrives as DBNull, whose
        /// text is empty, so null and "" count as equal. Example: old Title "Roads" and new "Main
        /// roads" give "Title: Roads -&gt; Main roads".
        /// </summary>
        private StringBuilder Log(string column, object oldValue, object newValue, StringBuilder sb)
        {
            if (oldValue.ToString() != newValue.ToString())
            {
                sb.AppendLine(column + ": " + oldValue.ToString() + " -> " + newValue.ToString());
            }

            return sb;
        }

        /// <summary>
        /// Update changes from Capabilities
        /// </summary>
        private string Update(ServiceRow temp)
        {
            // Merges the parsed rows into the stored ones. Operations are matched by name, HTTP
            // verbs by mode, and feature types, SRS entries and attributes by name. Changes go
            // into the parent's dataset and the view-model lists, and each change is written to
            // the returned log.
            StringBuilder logger = new StringBuilder();

            logger.AppendLine("Service: " + serviceRow.Name);

            string column = "Name";
            logger = Log(column, serviceRow[column], temp[column], logger);
            // Each service column is logged before it is copied, and it is copied only when the
            // parsed value is present. Example: stored Abstract "A" with no parsed Abstract logs
            // "Abstract: A -> " and leaves the Abstract as "A". The setters raise PropertyChanged.
            if (!temp.IsNameNull())
                Name = temp.Name;
            column = "Abstract";
            logger = Log(column, serviceRow[column], temp[column], logger);
            if (!temp.IsAbstractNull())
                Abstract = temp.Abstract;
            column = "Title";
            logger = Log(column, serviceRow[column], temp[column], logger);
            if (!temp.IsTitleNull())
                Title = temp.Title;
            column = "Version";
            logger = Log(column, serviceRow[column], temp[column], logger);
            if (!temp.IsVersionNull())
                Version = temp.Version;
            column = "ImplementsResultPaging";
            logger = Log(column, serviceRow[column], temp[column], logger);
            if (!temp.IsImplementsResultPagingNull())
                ImplementsResultPaging = temp.ImplementsResultPaging;
            column = "CountDefault";
            logger = Log(column, serviceRow[column], temp[column], logger);
            if (!temp.IsCountDefaultNull())
                CountDefault = temp.CountDefault;

            int count;            

            #region operations
            // Operations missing from the response are removed first. The loop runs backwards
            // because removing from the collection shifts the later indexes.
            for (int j = operations.Count-1; j >= 0; j--)              
            {                
                OperationViewModel operation = operations[j];
                bool add = true;
                foreach (OperationRow tempOperationRow in temp.GetOperationRows())
                {
                    if (tempOperationRow.Name == operation.Name)
                    {
                        add = false;
                        break;
                    }
                }
                if (add)
                {
                    logger.AppendLine("Operation removed: " + operation.Name);
                    Parent.Source.Operation.RemoveOperationRow(operation.Row);
                    operations.Remove(operation);
                }
            }

            // Only the operations present before this pass are searched, so operations appended
            // below are not matched again.
            count = operations.Count;

            foreach (OperationRow tempOperationRow in temp.GetOperationRows())
            {
                bool add = true;
                for (int i = 0; i < count; i++)
                {
                    OperationViewModel operation = operations[i];
                    if (tempOperationRow.Name == operation.Name)
                    {
                        add = false;

                        #region http verbs

                        // A matched operation's verbs get the same two passes: verbs whose mode
                        // the response lacks are removed, then the rest are updated or added.
                        for (int k = operation.HTTP.Count - 1; k >= 0; k--)
                        {
                            HTTPViewModel httpOld = operation.HTTP[k];
                            bool httpAdd = true;
                            foreach (HTTPRow httpNew in tempOperationRow.GetHTTPRows())
                            {
                                if (httpNew.Mode == httpOld.Mode)
                                {
                                    httpAdd = false;
                                    break;
                                }
                            }
                            if (httpAdd)
                            {
                                logger.AppendLine("HTTP removed: " + httpOld.Mode);
                                Parent.Source.HTTP.RemoveHTTPRow(httpOld.Row);
                                operation.HTTP.Remove(httpOld);
                            }
                        }

                        int countHttp = operation.HTTP.Count;
                        foreach (HTTPRow tempHttpRow in tempOperationRow.GetHTTPRows())
                        {
                            bool hadd = true;
                            for (int hi = 0; hi < countHttp; hi++)
                            {
                                HTTPViewModel httpVM = operation.HTTP[hi];
                                if (tempHttpRow.Mode == httpVM.Mode)
                                {
                                    hadd = false;
                                    // An existing verb keeps its row and id; only its address is
                                    // logged and replaced.
                                    column = "OnlineResource";
                                    logger = Log(column, httpVM.OnlineResource, tempHttpRow[column], logger);
                                    httpVM.OnlineResource = tempHttpRow.OnlineResource;
                                    // When the matched verb is the operation's selected one, the
                                    // parsed operation's selection is moved onto the parsed verb
                                    // of the same mode. A new verb handled after this point is
                                    // then no longer taken as the parsed selection.
                                    if (httpVM.Id == operation.HttpId)
                                    {
                                        tempOperationRow.HttpId = tempHttpRow.Id;
                                    }
                                    break;
                                }
                            }

                            if (!hadd)
                                continue;




                            // A verb new to this operation gets a fresh id and is added under the
                            // stored operation row.
                            HTTPRow httpRow = Parent.Source.HTTP.NewHTTPRow();
                            httpRow.Id = Guid.NewGuid();
                            if (!tempHttpRow.IsModeNull())
                                httpRow.Mode = tempHttpRow.Mode;
                            if (!tempHttpRow.IsOnlineResourceNull())
                                httpRow.OnlineResource = tempHttpRow.OnlineResource;
                            httpRow.OperationRow = operation.Row;
                            Parent.Source.HTTP.AddHTTPRow(httpRow);

                            // The new verb becomes the selected one only if the response selected
                            // it (Get before Post, from CreateOperation) and the current selection
                            // is no longer among the operation's verbs. The check runs before the
                            // new view model is added to operation.HTTP.
                            if (tempHttpRow.Id == tempOperationRow.HttpId)
                            {
                                if (operation.HTTP.SingleOrDefault(m => m.Id == operation.HttpId) == null)
                                {
                                    operation.HttpId = httpRow.Id;
                                }
                            }

                            logger.AppendLine("HTTP added: " + httpRow.Mode);

                            operation.HTTP.Add(new HTTPViewModel(httpRow));
                        }
                        #endregion
                        

                        break;
                    }
                }
                if (add)
                {
                    // An operation new to the service is copied together with its verbs. The verbs
                    // keep their parsed ids, so HttpId, taken from the parsed selection, points at
                    // one of the copied verbs.
                    OperationRow operationRow = Parent.Source.Operation.NewOperationRow();
                    operationRow.Id = Guid.NewGuid();
                    operationRow.Name = tempOperationRow.Name;
                    operationRow.ServiceRow = serviceRow;
                    operationRow.HttpId = tempOperationRow.GetHTTPRows().Single(m => m.Id == tempOperationRow.HttpId).Id;
                    Parent.Source.Operation.AddOperationRow(operationRow);
                    logger.AppendLine("Operation added: " + operationRow.Name);

                    //create http rows
                    foreach (HTTPRow tempHttpRow in tempOperationRow.GetHTTPRows())
                    {
                        HTTPRow httpRow = Parent.Source.HTTP.NewHTTPRow();
                        httpRow.Id = tempHttpRow.Id;
                        if (!tempHttpRow.IsModeNull())
                            httpRow.Mode = tempHttpRow.Mode;
                        if (!tempHttpRow.IsOnlineResourceNull())
                            httpRow.OnlineResource = tempHttpRow.OnlineResource;
                        httpRow.OperationRow = operationRow;
                        Parent.Source.HTTP.AddHTTPRow(httpRow);
                        logger.AppendLine("HTTP added: " + httpRow.Mode);
                    }

                    operations.Add(new OperationViewModel(operationRow));
                }
            }
            #endregion

            // Feature types missing from the response are removed. Every layer entry, in any
            // layer, that refers to them by FeatureTypeId is removed with them.
            for (int i = featureTypes.Count-1; i >= 0; i--)
            {
                FeatureTypeViewModel featureType = featureTypes[i];
                bool add = true;
                foreach (FeatureTypeRow tempFTRow in temp.GetFeatureTypeRows())
                {
                    if (tempFTRow.Name == featureType.Name)
                    {
                        add = false;
                        break;
                    }
                }
                if (add)
                {
                    logger.AppendLine("FeatureType removed: " + featureType.Name);
                    foreach (LayerViewModel layer in Parent.Layers)
                    {
                       for (int j = layer.LayerFeatures.Count - 1; j >= 0; j--)
                        {
                            LayerFeatureTypeViewModel lftvm = layer.LayerFeatures[j];
                            if (lftvm.Row.FeatureTypeId == featureType.Id)
                            {
                                logger.AppendLine("LayerFeatureType: " + featureType.Name + " removed from layer: " + layer.Name);
                                lftvm.Remove();
                            }
                        }

                    }
                    Parent.Source.FeatureType.RemoveFeatureTypeRow(featureType.Row);
                    featureTypes.Remove(featureType);
                }
            }

                // Only the feature types left after removal are searched, so the ones appended
                // below are not matched again.
                count = featureTypes.Count;

                foreach (FeatureTypeRow tempFeatureTypeRow in temp.GetFeatureTypeRows())
                {
                    bool add = true;
                    for (int i = 0; i < count; i++)
                    {
                        FeatureTypeViewModel featureType = featureTypes[i];
                        if (tempFeatureTypeRow.Name == featureType.Name)
                        {
                            add = false;
                            #region Featuretype
                            #region srs

                            // SRS entries are matched by name. Example: stored EPSG:4326 and
                            // EPSG:3857 against parsed EPSG:4326 and EPSG:25832 logs "SRS removed:
                            // EPSG:3857" and "SRS added: EPSG:25832". New entries copy their name
                            // and Use.
                            for (int j = featureType.SRS.Count - 1; j >= 0; j--)
                            {
                                SRSViewModel srs = featureType.SRS[j];
                                bool sadd = true;
                                foreach (SRSRow tempSrsRow in tempFeatureTypeRow.GetSRSRows())
                                {
                                    if (tempSrsRow.Name == srs.Name)
                                    {
                                        sadd = false;
                                        break;
                                    }
                                }
                                if (sadd)
                                {
                                    logger.AppendLine("SRS removed: " + srs.Name);
                                    Parent.Source.SRS.RemoveSRSRow(srs.Row);
                                    featureType.SRS.Remove(srs);
                                }
                            }

                            int scount = featureType.SRS.Count;

                            foreach (SRSRow tempSRSRow in tempFeatureTypeRow.GetSRSRows())
                            {
                                bool sadd = true;
                                for (int j = 0; j < scount; j++)
                                {
                                    SRSViewModel srs = featureType.SRS[j];
                                    if (tempSRSRow.Name == srs.Name)
                                    {
                                        sadd = false;
                                        break;
                                    }
                                }

                                if (sadd)
                                {

                                    SRSRow srsRow = Parent.Source.SRS.NewSRSRow();
                                    if (!tempSRSRow.IsNameNull())
                                        srsRow.Name = tempSRSRow.Name;
                                    if (!tempSRSRow.IsUseNull())
                                        srsRow.Use = tempSRSRow.Use;
                                    srsRow.FeatureTypeRow = featureType.Row;
                                    Parent.Source.SRS.AddSRSRow(srsRow);

                                    featureType.SRS.Add(new SRSViewModel(srsRow));

                                    logger.AppendLine("SRS added: " + srsRow.Name);
                                }
                            }

                            #endregion                            
                            #region attributes

                            // Attributes are downloaded for the parsed feature type only when the
                            // stored one already has attributes. An answer that fails to parse
                            // leaves the stored attributes as they are.
                            if (featureType.Row.GetAttributeRows().Length != 0)
                            {
                                // Attributes of the parsed feature type come only from this
                                // download, because ParseResult creates none. With no stored
                                // attributes there is no download, and the passes below change
                                // nothing. On error, the break leaves the search for this feature
                                // type, and the next parsed feature type is still merged.
                                Models.DescribeFeatureTypeViewModel dftvm = new Models.DescribeFeatureTypeViewModel(tempFeatureTypeRow);
                                dftvm.Download();
                                if (dftvm.Error != null)
                                {
                                    Host.WriteMessage(dftvm.Error.Message, dftvm.Error.StackTrace, MessagePriority.High);
                                    break;
                                }
                            }

                            AttributeRow[] attributeRows = featureType.Row.GetAttributeRows();
                            // Top-level attributes missing from the parsed feature type are
                            // removed. Those still present go to DeleteAttribute, which does the
                            // same for their children. SingleOrDefault throws when two parsed
                            // attributes share a name; the catch logs it and moves on to the next
                            // attribute.
                            for (int j = attributeRows.Length - 1; j >= 0; j--)
                            {
                                AttributeRow attributeRow = attributeRows[j];
                                try
                                {
                                    AttributeRow tempAttributeRow = tempFeatureTypeRow.GetAttributeRows().SingleOrDefault(m => m.Name == attributeRow.Name);
                                    if (tempAttributeRow == null)
                                    {
                                        logger.AppendLine("Attribute removed: " + attributeRow.Name);
                                        Parent.Source.Attribute.RemoveAttributeRow(attributeRow);
                                    }
                                    else
                                    {
                                        //do subattributterow
                                        DeleteAttribute(featureType, attributeRow.GetAttributeRows(), tempAttributeRow.GetAttributeRows(), logger);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Critical);
                                }
                            }

                            // Parsed attributes are then added or refreshed. A new one keeps its
                            // parsed id, is linked by FeatureTypeId and gets its children through
                            // CreateAttribute. An existing one has Type, Documentation and
                            // NameSpace refreshed, keeps its UniqueId, and its children go through
                            // TestAttribute.
                            foreach (AttributeRow tempAttributeRow in tempFeatureTypeRow.GetAttributeRows())
                            {
                                try
                                {
                                    //find attribute with same name, if found, update values
                                    AttributeRow attributeRow = featureType.Row.GetAttributeRows().SingleOrDefault(m => m.Name == tempAttributeRow.Name);
                                    if (attributeRow == null)
                                    {
                                        attributeRow = Parent.Source.Attribute.NewAttributeRow();
                                        attributeRow.Id = tempAttributeRow.Id;
                                        attributeRow.FeatureTypeId = featureType.Row.Id;
                                        if (!tempAttributeRow.IsNameNull())
                                            attributeRow.Name = tempAttributeRow.Name;
                                        if (!tempAttributeRow.IsTypeNull())
                                            attributeRow.Type = tempAttributeRow.Type;
                                        if (!tempAttributeRow.IsDocumentationNull())
                                            attributeRow.Documentation = tempAttributeRow.Documentation;
                                        if (!tempAttributeRow.IsNameSpaceNull())
                                            attributeRow.NameSpace = tempAttributeRow.NameSpace;
                                        if (!tempAttributeRow.IsUniqueIdNull())
                                            attributeRow.UniqueId = tempAttributeRow.UniqueId;                                        
                                        Parent.Source.Attribute.AddAttributeRow(attributeRow);
                                        logger.AppendLine("Attribute created: " + attributeRow.Name);
                                        //do subattributeRow
                                        foreach (AttributeRow sub in tempAttributeRow.GetAttributeRows())
                                        {
                                            CreateAttribute(attributeRow.Id, sub, logger);
                                        }
                                    }
                                    else
                                    {
                                        if (!tempAttributeRow.IsTypeNull())
                                            attributeRow.Type = tempAttributeRow.Type;
                                        if (!tempAttributeRow.IsDocumentationNull())
                                            attributeRow.Documentation = tempAttributeRow.Documentation;
                                        if (!tempAttributeRow.IsNameSpaceNull())
                                            attributeRow.NameSpace = tempAttributeRow.NameSpace;
                                        TestAttribute(attributeRow, tempAttributeRow, logger);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Critical);
                                }
                            }

                            #endregion
                            #endregion

                            // Stops at the first stored feature type with this name.
                            break;
                        }
                    }

                    if (add)
                    {
                        // A feature type new to the service gets a fresh id, its text columns and
                        // its SRS rows. It gets no attribute rows here.
                        FeatureTypeRow featureTypeRow = Parent.Source.FeatureType.NewFeatureTypeRow();
                        featureTypeRow.Id = Guid.NewGuid();
                        if (!tempFeatureTypeRow.IsNameNull())
                            featureTypeRow.Name = tempFeatureTypeRow.Name;
                        featureTypeRow.ServiceRow = serviceRow;
                        if (!tempFeatureTypeRow.IsAbstractNull())
                            featureTypeRow.Abstract = tempFeatureTypeRow.Abstract;
                        if (!tempFeatureTypeRow.IsNameSpaceNull())
                            featureTypeRow.NameSpace = tempFeatureTypeRow.NameSpace;
                        if (!tempFeatureTypeRow.IsTitleNull())
                            featureTypeRow.Title = tempFeatureTypeRow.Title;
                        if (!tempFeatureTypeRow.IsDefaultSRSNull())
                            featureTypeRow.DefaultSRS = tempFeatureTypeRow.DefaultSRS;
                        Parent.Source.FeatureType.AddFeatureTypeRow(featureTypeRow);

                        logger.AppendLine("FeatureType added: " + featureTypeRow.Name);

                        foreach (SRSRow tempSRSRow in tempFeatureTypeRow.GetSRSRows())
                        {
                            SRSRow srsRow = Parent.Source.SRS.NewSRSRow();
                            if (!tempSRSRow.IsNameNull())
                                srsRow.Name = tempSRSRow.Name;
                            if (!tempSRSRow.IsUseNull())
                                srsRow.Use = tempSRSRow.Use;                            
                            srsRow.FeatureTypeRow = featureTypeRow;
                            Parent.Source.SRS.AddSRSRow(srsRow);

                            logger.AppendLine("SRS added: " + srsRow.Name);
                        }

                        featureTypes.Add(new FeatureTypeViewModel(featureTypeRow, this));
                    }
                }

                // The list is rebuilt from the stored rows, so each view model reflects the SRS
                // and attribute rows changed above. The layer entries are rebound to these new
                // objects next.
                featureTypes.Clear();
                foreach (FeatureTypeRow ftr in serviceRow.GetFeatureTypeRows())
                {
                    featureTypes.Add(new FeatureTypeViewModel(ftr, this));
                }

                // Layer entries of this service still point at the old view models. Each one is
                // unchecked, released, removed and added again, bound to the new view model with the
                // same FeatureTypeId. The loop runs backwards because RemoveFeature shrinks the list.
                foreach (LayerViewModel layer in Parent.Layers)
                {
                    for (int j = layer.LayerFeatures.Count - 1; j >= 0; j--)
                    {
                        LayerFeatureTypeViewModel lftvm = layer.LayerFeatures[j];
                        if (lftvm.FeatureType.Service.Row.Id == Row.Id)
                        {
                            LayerFeatureTypeRow lftr = lftvm.Row;
                            lftvm.Checked = false;
                            lftvm.Dispose();
                            layer.RemoveFeature(lftvm);
                            foreach (FeatureTypeViewModel ftvm in FeatureTypes)
                            {
                                if (ftvm.Row.Id == lftr.FeatureTypeId)
                                {
                                    layer.AddFeature(new LayerFeatureTypeViewModel(lftr, ftvm, layer));
                                }
                            }                            
                        }
                    }
                }

                return logger.ToString();
            }

        /// <summary>
        /// Walks the parsed children of an attribute and adds or refreshes the stored children with
        /// the same name, recursing to any depth. It never removes anything, because
        /// DeleteAttribute has already done that. A failure on one child is logged, and the
        /// remaining children are still handled.
        /// </summary>
        private void TestAttribute(Map.AddIn.WFS.Models.DataSetConfiguration2.AttributeRow row, AttributeRow tempRow, StringBuilder sb)
        {
            foreach (AttributeRow tempRow2 in tempRow.GetAttributeRows())
            {                
                try
                {
                AttributeRow row2 = row.GetAttributeRows().SingleOrDefault(m => m.Name == tempRow2.Name);
                if (row2 == null)
                {
                    CreateAttribute(row.Id, tempRow2, sb);
                }
                else
                {                    
                    if (!tempRow2.IsTypeNull())
                        row2.Type = tempRow2.Type;
                    if (!tempRow2.IsDocumentationNull())
                        row2.Documentation = tempRow2.Documentation;
                    if (!tempRow2.IsNameSpaceNull())
                        row2.NameSpace = tempRow2.NameSpace;
                    TestAttribute(row2, tempRow2, sb);
                }
                }
                catch (Exception ex)
                {
                    Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.Critical);
                }
            }
        }

        /// <summary>
        /// Copies a parsed attribute and its whole subtree under the given parent attribute id,
        /// keeping the parsed ids. Lines are logged parent first: a parsed "address" with child
        /// "street" logs "Attribute created: address", then "Attribute created: street".
        /// </summary>
        private void CreateAttribute(Guid parentId, AttributeRow tempRow, StringBuilder sb)
        {
            AttributeRow row = Parent.Source.Attribute.NewAttributeRow();
            row.Id = tempRow.Id;
            // Child attributes link to their parent through AttributeId, while top-level
            // attributes in Update link through FeatureTypeId.
            row.AttributeId = parentId;

            if (!tempRow.IsNameNull())
                row.Name = tempRow.Name;
            if (!tempRow.IsTypeNull())
                row.Type = tempRow.Type;
            if (!tempRow.IsDocumentationNull())
                row.Documentation = tempRow.Documentation;
            if (!tempRow.IsNameSpaceNull())
                row.NameSpace = tempRow.NameSpace;
            if (!tempRow.IsUniqueIdNull())
                row.UniqueId = tempRow.UniqueId;
            Parent.Source.Attribute.AddAttributeRow(row);

            sb.AppendLine("Attribute created: " + row.Name);

            foreach (AttributeRow subTempRow in tempRow.GetAttributeRows())
            {
                CreateAttribute(row.Id, subTempRow, sb);
            }
        }

        /// <summary>
        /// Removes stored attributes that have no parsed attribute of the same name at the same
        /// level, and recurses into the pairs that match. Duplicate parsed names make
        /// SingleOrDefault throw, and the exception reaches the caller's try in Update.
        /// </summary>
        private void DeleteAttribute(FeatureTypeViewModel featureType, AttributeRow[] rows, AttributeRow[] tempRows, StringBuilder sb)
        {
            for (int i = rows.Length - 1; i >= 0; i--)
            {
                AttributeRow row = rows[i];
                AttributeRow tempRow = tempRows.SingleOrDefault(m => m.Name == row.Name);
                if (tempRow == null)
                {
                    //do delete attribute
                    sb.AppendLine("Attribute removed: " + row.Name);
                    Parent.Source.Attribute.RemoveAttributeRow(row);
                }
                else
                {
                    DeleteAttribute(featureType, row.GetAttributeRows(), tempRow.GetAttributeRows(), sb);
                }
            }
        }

      

        /// <summary>
        /// Reads one operation, starting at the reader's current element, up to the end element
        /// with the same local name, so the caller's loop continues after it. The caller supplies
        /// the name: the name attribute for OWS, the element name for 1.0.0.
        /// </summary>
        private void CreateOperation(ServiceRow serviceRow, string name)
        {
            string key = xr.LocalName;

            OperationRow operationRow = DataSetTemp.Operation.NewOperationRow();
            operationRow.Id = Guid.NewGuid();
            operationRow.Name = name;
            operationRow.ServiceRow = serviceRow;
            

            Dictionary<string, HTTPRow> httpRows = new Dictionary<string, HTTPRow>();

            while (xr.LocalName != key || xr.NodeType != XmlNodeType.EndElement)
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    // Mode is the element name, so it is "Get" or "Post". ReadOnlineResource reads
                    // an attribute of the current element, so it must run before the next Read. A
                    // second verb of the same mode makes Dictionary.Add throw, and ParseResult's
                    // catch turns that into a failed completion.
                    if (xr.LocalName == "Get" || xr.LocalName == "Post")
                    {
                        HTTPRow httpRow = DataSetTemp.HTTP.NewHTTPRow();
                        httpRow.Id = Guid.NewGuid();
                        httpRow.Mode = xr.LocalName;
                        httpRow.OnlineResource = ReadOnlineResource(httpRow.Mode);
                        httpRow.OperationRow = operationRow;
                        httpRows.Add(httpRow.Mode, httpRow);
                    }
                    else if (xr.LocalName == "Constraint" && xr.NodeType == XmlNodeType.Element)
                    {
                        // A value of "1000" stores 1000, and text that does not parse stores 0.
                        // The value is written to temp, not to the row passed in.
                        if (xr.GetAttribute("name") == "CountDefault")
                        {
                            while (xr.LocalName != "Constraint" || xr.NodeType != XmlNodeType.EndElement)
                            {
                                xr.Read();
                                if (xr.LocalName == "DefaultValue" && xr.NodeType != XmlNodeType.EndElement)
                                {
                                    xr.Read();
                                    int countDefault = 0;
                                    int.TryParse(xr.Value, out countDefault);
                                    temp.CountDefault = countDefault;
                                }
                            }

                        }
                    }
                }
                xr.Read();
            }

            // Get is the selected verb when present, otherwise Post. With neither, HttpId stays
            // unset.
            if (httpRows.ContainsKey("Get"))
            {
                operationRow.HttpId = httpRows["Get"].Id;
            }
            else
            {
                if (httpRows.ContainsKey("Post"))
                {
                    operationRow.HttpId = httpRows["Post"].Id;
                }
            }

            // The operation row goes into its table before its HTTP rows, so each HTTP row is
            // added after the row it points to.
            DataSetTemp.Operation.AddOperationRow(operationRow);

            foreach (HTTPRow httpRow in httpRows.Values)
            {
                DataSetTemp.HTTP.AddHTTPRow(httpRow);
            }
        }

        /// <summary>
        /// Returns the address of the current Get or Post element. The attribute name depends on
        /// the stored row's Version property, not on the parsed version: 1.1.0 and 2.0.0 read
        /// xlink:href by its prefixed name, and other versions read onlineResource.
        /// </summary>
        private string ReadOnlineResource(string mode)
        {
            string resource = "";

            if (Version == "1.1.0" || Version == "2.0.0")
            {
                resource = xr.GetAttribute("xlink:href");
            }
            else
            {
                resource = xr.GetAttribute("onlineResource");
            }

            if (mode.ToUpper() == "GET")
            {
                if (!resource.Contains("?"))
                {
                    resource += "?";
                }

                if (IsQueryHost(resource))
                {
                    foreach (string q in query)
                    {
                        if ((q.ToUpper().Contains("LOGIN") && !resource.ToUpper().Contains("LOGIN")) || (q.ToUpper().Contains("PASSWORD") && !resource.ToUpper().Contains("PASSWORD")))
                        {
                            resource = resource + q + "&";
                        }
                    }
                }
            }

            return resource;

        }

        /// <summary>
        /// Decides whether the kept query entries may be copied onto a resource. An address that is
        /// not absolute counts as the same host. An absolute one must match queryHost, ignoring
        /// case, and a null queryHost never matches.
        /// </summary>
        private bool IsQueryHost(string resource)
        {
            Uri resourceUri;
            if (!Uri.TryCreate(resource, UriKind.Absolute, out resourceUri))
                return true;
            return queryHost != null && string.Equals(resourceUri.Host, queryHost, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region getcapabilities functions

        /// <summary>
        /// Builds the XML body for a POST GetCapabilities request; the returned text includes the
        /// declaration. Only versions 1.1.0 and 1.0.0 get a schemaLocation, and other versions are
        /// sent without one.
        /// </summary>
        public string CreateXmlRequest()
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.InsertBefore(xmldecl, doc.DocumentElement);
            XmlElement root = doc.CreateElement("GetCapabilities", "http://www.opengis.net/wfs");
            doc.AppendChild(root);
            root.SetAttribute("version", Version);
            root.SetAttribute("service", "WFS");
            root.SetAttribute("xmlns", "http://www.opengis.net/wfs");
            root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            switch (this.Version)
            {
                case "1.1.0":
                    {
                        root.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://www.opengis.net/wfs ../wfs/1.1.0/wfs.xsd");
                        break;
                    }
                case "1.0.0":
                    {
                        root.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://www.opengis.net/wfs ../wfs/1.0.0/WFS-basic.xsd");
                        break;
                    }
            }
            
            return doc.InnerXml;
        }

        /// <summary>
        /// Builds the GET URL from the stored address. Existing request and service parameters are
        /// dropped, other parameters keep their order, service=WFS is added, and the version is
        /// added only when the address had none. The kept list also becomes query for
        /// ReadOnlineResource.
        /// </summary>
        public string CreateKvpRequest(string uri)
        {
            query = new List<string>();

            string b = "";
            bool versionFound = false;

            string[] a = uri.Split(new char[] { '&', '?' }, StringSplitOptions.RemoveEmptyEntries);
            b = a[0];
            
            if(a.Length > 1)
            {
                for (int i = 1; i < a.Length; i++)
                {
                    string aa = a[i];
                    string[] l = aa.Split(new char[] { '=' });
                    if (l.Length == 2)
                    {
                        string key = l[0];
                        string value = l[1];

                        switch (key.ToLower())
                        {
                            case "request" :
                                continue;
                            case "service":
                                continue;
                            case "version":
                                query.Add(aa);
                                versionFound = true;
                                continue;
                            default:
                                query.Add(aa);
                                continue;
                                
                        }
                    }
                    // Parts without exactly one '=' are kept as they are.
                    query.Add(aa);
                }
            }

            query.Add("service=WFS");
            if (!versionFound)
            {
                query.Add("version=" + Version);
            }


            string q = "";
            foreach (string v in query)
            {
                q += "&" + v;
            }
            // query always holds at least service=WFS, so q is never empty, and Substring(1) only
            // drops the leading '&'.
            q = b + "?" + q.Substring(1);

            // Each <name> placeholder is replaced by Host.ReadVariable(name). The lazy pattern
            // stops at the first '>', so "<A>&<B>" gives two matches. The replacement applies to
            // the URL only; the entries in query keep their placeholders.
            string pattern = "<.+?>";
            MatchCollection matches = Regex.Matches(q, pattern);
            foreach (Match match in matches)
            {
                string key = match.Value.Trim(new char[] { '<', '>' });
                string replacement = Host.ReadVariable(key);
                q = q.Replace(match.Value, replacement);
            }

            Uri requestUri;
            // queryHost is taken after placeholders are filled in, from the URL before the request
            // parameter is appended.
            queryHost = Uri.TryCreate(q, UriKind.Absolute, out requestUri) ? requestUri.Host : null;

            return q + "&request=GetCapabilities";


        }

        /// <summary>
        /// Cancels any pending request and posts the XML body to the address without its query
        /// string; WebClient_UploadDataCompleted receives the response. query and queryHost keep
        /// their earlier values.
        /// </summary>
        public void GetCapabilitiesPostAsync(string uri)
        {
            webClient.CancelAsync();
            Uri webUri = null;
            if (uri.Contains('?'))
                webUri = new Uri(uri.Substring(0, uri.IndexOf('?')));
            else
            {
                webUri = new Uri(uri);
            }
            string request = CreateXmlRequest();
            webClient.UploadDataAsync(webUri, null, Encoding.UTF8.GetBytes(request));            
        }

        /// <summary>
        /// Cancels any pending request, writes the built URL to the shared log and downloads it;
        /// WebClient_DownloadDataCompleted receives the result.
        /// </summary>
        public void GetCapabilitiesGetAsync(string uri)
        {
            webClient.CancelAsync();
            Uri webUri = new Uri(CreateKvpRequest(uri));

            Models.Logger.Log.AppendLine("GetCapabilities " + webUri.AbsoluteUri);
            webClient.DownloadDataAsync(webUri);
        }

        /// <summary>
        /// Requests capabilities through the currently selected verb of the GetCapabilities
        /// operation. If there is none, nothing is sent and Completed is not raised. Each run parses
        /// into a new scratch dataset and row and merges them into the live row.
        /// </summary>
        public void GetCapabilities()
        {
            // Progress restarts at 0, and a fresh scratch dataset and row are made, so rows from
            // an earlier run are not merged again.
            Progress = 0;
            DataSetTemp = new DataSetConfiguration2();
            CreateTemp();
            update = true;
            foreach (OperationRow operationRow in serviceRow.GetOperationRows())
            {
                if (operationRow.Name.ToUpper() == "GETCAPABILITIES")
                {
                    foreach (HTTPRow httpRow in operationRow.GetHTTPRows())
                    {
                        if (httpRow.Id == operationRow.HttpId)
                        {
                            // Any mode other than GET, compared without case, is sent as POST.
                            if(httpRow.Mode.ToUpper() == "GET")
                            {
                                GetCapabilitiesGetAsync(httpRow.OnlineResource);
                                return;
                            }
                            else
                            {
                                GetCapabilitiesPostAsync(httpRow.OnlineResource);
                                return;
                            }
                        }
                    }
                    return;
                }
            }
        }
        #endregion

        #region xmlvalidation

        /// <summary>
        /// Forwards schema validation messages. Because ParseResult attaches this handler, such
        /// messages do not throw; with no subscriber they are dropped and reading continues.
        /// </summary>
        void xrs_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (ValidationError != null)
                ValidationError(e);
        }

        #endregion



    }
}
