/*
 * Fetches a WFS DescribeFeatureType schema for one feature type and turns it into attribute rows
 * in the configuration data set. A constructor finds the service's DescribeFeatureType endpoint
 * and HTTP mode and prepares a WebClient. DownloadAsync or Download then sends either a key-value
 * GET URL or an XML POST body. Both paths end in ParseResult, which compiles the returned schema,
 * finds the elements named after the feature type and adds an attribute tree under the feature
 * type row. The tree is kept only if it contains a GML type, and Completed is raised whether the
 * request succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Text.RegularExpressions;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.Models
{
    /// <summary>
    /// A data model for a Web Feature Service Feature Type
    /// </summary>
    public class DescribeFeatureTypeViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised when parsing has finished or when the transfer or the parse failed; in the
        /// failure case Error holds the exception.
        /// </summary>
        public event Action<DescribeFeatureTypeViewModel> Completed;
        /// <summary>
        /// When it has subscribers, schema warnings and errors go to them instead of the host
        /// message log.
        /// </summary>
        public event Action<ValidationEventArgs> ValidationError;

        public string Xml { get; private set; }
        
        /// <summary>
        /// Exception from a failed transfer or parse, set just before Completed is raised.
        /// </summary>
        public Exception Error { get; private set;}

        /// <summary>
        /// Feature type name, possibly prefixed as in "app:Road"; ParseResult matches its local
        /// part and log messages start with it.
        /// </summary>
        public string Name { get { return name; } set { name = value; OnPropertyChanged("Name"); } }
        string name = "";
        /// <summary>
        /// Service version; it chooses between the 2.0.0 TypeNames parameter and the older
        /// TypeName, and it chooses the POST schemaLocation.
        /// </summary>
        string version;
        /// <summary>
        /// Endpoint of the DescribeFeatureType operation; it may carry a query string, which GET
        /// keeps and POST drops.
        /// </summary>
        string uri;
        WebClient webClient;
        /// <summary>
        /// HTTP mode of the endpoint, compared case-insensitively against GET and POST.
        /// </summary>
        string mode;
        /// <summary>
        /// Set when DownloadAsync finds the client busy; the completed handlers then start the
        /// request again instead of handling the cancelled result.
        /// </summary>
        bool resend;

        public double Progress { get { return progress; } set { progress = value; OnPropertyChanged("Progress"); } }
        double progress;
        /// <summary>
        /// Data set that receives the new attribute rows; FeatureTypeRow is the parent of the root
        /// rows.
        /// </summary>
        DataSetConfiguration2 Source;
        DataSetConfiguration2.FeatureTypeRow FeatureTypeRow;

        /// <summary>
        /// Gets the feature type view model
        /// </summary>
        public FeatureTypeViewModel FeatureType { get; private set; }

        /// <summary>
        /// Gets the layer feature type view model
        /// </summary>
        public LayerFeatureTypeViewModel Feature { get; private set; }

        /// <summary>
        /// Creates a custom model from a layer feature type view model
        /// </summary>
        /// <param name="item"></param>
        public DescribeFeatureTypeViewModel(LayerFeatureTypeViewModel item)
        {
            // Only this constructor sets Feature and FeatureType; the row-based constructor leaves
            // them null.
            Feature = item;
            FeatureType = item.FeatureType;
            FeatureTypeRow = item.FeatureType.Row;
            Source = item.FeatureType.Service.Parent.Source;
            Name = item.FeatureType.Name;
            version = item.FeatureType.Service.Version;
            // Takes the first DescribeFeatureType operation and, within it, the HTTP row whose Id
            // equals the operation's HttpId; if nothing matches, uri and mode stay null.
            foreach (DataSetConfiguration2.OperationRow operationRow in item.FeatureType.Service.Row.GetOperationRows())
            {
                if (operationRow.Name == "DescribeFeatureType")
                {
                    foreach (DataSetConfiguration2.HTTPRow httpRow in operationRow.GetHTTPRows())
                    {
                        if (httpRow.Id == operationRow.HttpId)
                        {
                            uri = httpRow.OnlineResource;
                            mode = httpRow.Mode;
                            break;
                        }
                    }
                    // Stops after the first operation with this name, even when none of its HTTP
                    // rows matched.
                    break;
                }
            }
            webClient = new WebClient();
            webClient.Proxy = WebRequest.DefaultWebProxy;
            // The proxy authenticates with the credentials of the current security context,
            // separately from the service credentials set below.
            webClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webClient.Headers.Add("user-agent", "WFS Booster");
            webClient.Encoding = Encoding.UTF8;
            // Service credentials are attached only when the service requires authentication and
            // both user name and password are stored in its row.
            if (item.FeatureType.Service.RequiresAuthentication && !item.FeatureType.Service.Row.IsPasswordNull() && !item.FeatureType.Service.Row.IsUserNameNull())
            {
                NetworkCredential cred = new NetworkCredential();
                cred.UserName = item.FeatureType.Service.UserName;
                cred.Password = item.FeatureType.Service.Password;
                webClient.Credentials = cred;
            }
            // Upload completions (POST) and download completions (GET) both lead into ParseResult.
            webClient.UploadDataCompleted += WebClient_UploadDataCompleted;
            webClient.DownloadDataCompleted += WebClient_DownloadDataCompleted;
            webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
            webClient.UploadProgressChanged += webClient_UploadProgressChanged;
        }

        /// <summary>
        /// Creates a custom model from a feature type row
        /// </summary>
        /// <param name="item"></param>
        public DescribeFeatureTypeViewModel(DataSetConfiguration2.FeatureTypeRow item)
        {
            // Same endpoint lookup and WebClient setup as the other constructor, but the service
            // is read directly from the data set rows.
            FeatureTypeRow = item;
            // The row's owning data set is where ParseResult adds the attribute rows.
            Source = item.Table.DataSet as DataSetConfiguration2;
            Name = item.Name;
            version = item.ServiceRow.Version;
            foreach (DataSetConfiguration2.OperationRow operationRow in item.ServiceRow.GetOperationRows())
            {
                if (operationRow.Name == "DescribeFeatureType")
                {
                    foreach (DataSetConfiguration2.HTTPRow httpRow in operationRow.GetHTTPRows())
                    {
                        if (httpRow.Id == operationRow.HttpId)
                        {
                            uri = httpRow.OnlineResource;
                            mode = httpRow.Mode;
                            break;
                        }
                    }
                    break;
                }
            }
            webClient = new WebClient();
            webClient.Proxy = WebRequest.DefaultWebProxy;
            webClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webClient.Headers.Add("user-agent", "WFS Booster");
            if (item.ServiceRow.RequiresAuthentication && !item.ServiceRow.IsPasswordNull() && !item.ServiceRow.IsUserNameNull())
            {
                NetworkCredential cred = new NetworkCredential();
                cred.UserName = item.ServiceRow.UserName;
                cred.Password = item.ServiceRow.Password;
                webClient.Credentials = cred;
            }
            webClient.Encoding = Encoding.UTF8;
            webClient.UploadDataCompleted += WebClient_UploadDataCompleted;
            webClient.DownloadDataCompleted += WebClient_DownloadDataCompleted;
            webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
            webClient.UploadProgressChanged += webClient_UploadProgressChanged;
        }

        private void webClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            // Progress receives the WebClient percentage, 0 to 100, and notifies bindings.
            Progress = e.ProgressPercentage;
        }

        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Receives errors found while compiling the schema set, including schemas it imports or
        /// includes; without subscribers the message is logged with the endpoint as detail.
        /// </summary>
        private void schemaSet_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (ValidationError != null)
            {
                ValidationError(e);
            }
            else
            {
                AddIn.Host.WriteMessage(Name+":"+e.Message, uri, MessagePriority.High);
            }
        }

        /// <summary>
        /// Receives errors raised while reading the schema document itself; the fallback log entry
        /// carries the exception's stack trace.
        /// </summary>
        void ValidationCallback(object sender, ValidationEventArgs args)
        {
            if (ValidationError != null)
            {
                ValidationError(args);
            }
            else
            {
                AddIn.Host.WriteMessage(Name+":"+args.Message, args.Exception.StackTrace, MessagePriority.High);
            }
        }

        /// <summary>
        /// A cancelled request whose replacement is pending is restarted rather than reported, so
        /// only the latest DownloadAsync produces a result.
        /// </summary>
        private void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (resend)
            {
                DownloadAsync();
            }
            else if (e.Error == null)
            {
                ParseResult(e.Result);
            }
            else
            {
                // Parsing is skipped on failure; the exception is exposed through Error before
                // Completed fires.
                Error = e.Error;
                if (Completed != null)
                {
                    Completed(this);
                }
            }
        }

        /// <summary>
        /// Does the same as the download handler, for POST requests.
        /// </summary>
        private void WebClient_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            if (resend)
            {
                DownloadAsync();
            }
            else if (e.Error == null)
            {
                ParseResult(e.Result);
            }
            else
            {
                Error = e.Error;
                if (Completed != null)
                {
                    Completed(this);
                }
            }
        }

        /// <summary>
        /// Any exception here, such as a null result or malformed XML, is caught and reported
        /// through Error and Completed rather than thrown to the caller.
        /// </summary>
        private void ParseResult(byte[] result)
        {
            try
            {
                Stream schemaStream = new MemoryStream(result); 
                // Schema errors go to ValidationCallback; XML that cannot be parsed still throws
                // into the catch block below.
                XmlSchema schema = XmlSchema.Read(XmlReader.Create(schemaStream), ValidationCallback );
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.ValidationEventHandler += schemaSet_ValidationEventHandler;
                // Schemas that the response imports or includes, such as GML, are resolved through
                // the caching resolver.
                schemaSet.XmlResolver = new XmlCachingResolver(true);
                schemaSet.Add(schema);
                // Compile has to run before the loops below, because Elements and
                // ElementSchemaType are only filled in by compilation.
                schemaSet.Compile();
                List<XmlSchemaElement> typeElements = new List<XmlSchemaElement>();
                // Only the local part of the name is matched: "app:Road" gives pos 3 and becomes
                // "Road", and a name without a colon is used unchanged.
                int pos = Name.IndexOf(':');
                string name = Name;
                if (pos != -1 && Name.Length > pos)
                {
                    name = Name.Substring(pos + 1);
                }
                // The global elements of the returned schema are compared by local name only, so
                // every top-level element with that name is taken.
                foreach (System.Collections.DictionaryEntry entry in schema.Elements)
                {
                    XmlSchemaElement element = (XmlSchemaElement)entry.Value;
                    if (element.Name == name)
                    {
                        typeElements.Add(element);
                    }
                }
                foreach (XmlSchemaElement element in typeElements)
                {
                    if (element.ElementSchemaType is XmlSchemaComplexType)
                    {
                        // Each matching complex element becomes a root attribute row tied to the
                        // feature type; the rows for its members hang off it through AttributeId.
                        DataSetConfiguration2.AttributeRow attributeRow = Source.Attribute.NewAttributeRow();
                        attributeRow.Id = Guid.NewGuid();
                        attributeRow.FeatureTypeId = FeatureTypeRow.Id;
                        attributeRow.Name = element.Name;
                        attributeRow.Documentation = "";
                        attributeRow.UniqueId = attributeRow.Id;
                        // The row is added before its members are read, and HasGeometry reaches
                        // those child rows through the row's relation.
                        Source.Attribute.AddAttributeRow(attributeRow);
                        ReadComplexType(element.ElementSchemaType as XmlSchemaComplexType, attributeRow);
                        // A tree in which no row has a GML namespace is removed again.
                        if (!HasGeometry(attributeRow))
                        {
                            Source.Attribute.RemoveAttributeRow(attributeRow);
                        }
                    }
                }
              
                schemaStream.Close();
                if (Completed != null)
                {
                    Completed(this);
                }
            }
            catch (Exception ex)
            {
                Error = ex;
                if (Completed != null)
                {
                    Completed(this);
                }
            }
        }

        /// <summary>
        /// Depth-first search over the row and its child rows; it returns true at the first row
        /// whose namespace starts with the GML prefix, so any GML version counts.
        /// </summary>
        private bool HasGeometry(DataSetConfiguration2.AttributeRow row)
        {
            if (row.NameSpace.StartsWith("http://www.opengis.net/gml"))
            {
                return true;
            }
            else
            {
                foreach (DataSetConfiguration2.AttributeRow childRow in row.GetAttributeRows())
                {
                    if (HasGeometry(childRow))
                    {
                        return true;
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Fills attributeRow from a compiled complex type and adds a child row for each member,
        /// recursing into complex members; an anonymous type leaves Type and NameSpace empty.
        /// </summary>
        private void ReadComplexType(XmlSchemaComplexType node, DataSetConfiguration2.AttributeRow attributeRow)
        {
            attributeRow.Type = node.QualifiedName.Name;
            attributeRow.NameSpace = node.QualifiedName.Namespace;
            
            if (node.Annotation != null)
            {
               // The texts of all documentation items in the annotation are appended to
               // Documentation without separators.
               foreach (var item in node.Annotation.Items )
               {
                   if (item is XmlSchemaDocumentation)
                   {
                       foreach (XmlNode markup in (item as XmlSchemaDocumentation).Markup)
                       {
                           attributeRow.Documentation += markup.Value;
                       }
                   }
               }
            }
            // Only sequence content is expanded; a type whose top-level particle is anything else
            // gets no child rows.
            if (node.ContentTypeParticle is XmlSchemaSequence)
            {
                foreach (var item in (node.ContentTypeParticle as XmlSchemaSequence).Items)
                {
                    if (item is XmlSchemaElement)
                    {
                        XmlSchemaElement element = item as XmlSchemaElement;
                        // Non-GML members are always kept. A GML member is kept only under a
                        // non-GML parent and only if it is not one of the listed standard GML
                        // object properties, so a GML type is never expanded into its own GML
                        // members.
                        if (!element.QualifiedName.Namespace.StartsWith("http://www.opengis.net/gml") ||
                            (element.QualifiedName.Namespace.StartsWith("http://www.opengis.net/gml") && !attributeRow.NameSpace.StartsWith("http://www.opengis.net/gml") && element.QualifiedName.Name != "metaDataProperty" && element.QualifiedName.Name != "description" && element.QualifiedName.Name != "name" && element.QualifiedName.Name != "boundedBy" && element.QualifiedName.Name != "location" && element.QualifiedName.Name != "identifier" && element.QualifiedName.Name != "descriptionReference"))
                        {
                            // Each kept member becomes a child row linked to its parent through
                            // AttributeId, not through FeatureTypeId.
                            DataSetConfiguration2.AttributeRow childAttributeRow = Source.Attribute.NewAttributeRow();
                            childAttributeRow.Id = Guid.NewGuid();
                            childAttributeRow.AttributeId = attributeRow.Id;
                            childAttributeRow.Documentation = "";
                            Source.Attribute.AddAttributeRow(childAttributeRow);
                            childAttributeRow.Name = element.QualifiedName.Name;
                            if (element.ElementSchemaType is XmlSchemaComplexType)
                            {
                                ReadComplexType(element.ElementSchemaType as XmlSchemaComplexType, childAttributeRow);
                            }
                            else
                            {
                                // A simple member stores its XmlTypeCode name, so an xs:double
                                // member gets "Double"; it takes the namespace of the enclosing
                                // type, not its own.
                                childAttributeRow.Type = element.ElementSchemaType.Datatype.TypeCode.ToString();
                                childAttributeRow.NameSpace = node.QualifiedName.Namespace;
                            }
                        }
                        
                    }
                    else if (item is XmlSchemaChoice)
                    {
                        // A choice is reduced to its first alternative, and only when that
                        // alternative is an element; it passes the same GML filter and is merged
                        // into the current row instead of getting a child row, so a complex
                        // alternative overwrites the row's Type and NameSpace.
                        XmlSchemaChoice choice = item as XmlSchemaChoice;
                        if (choice.Items.Count>0 && choice.Items[0] is XmlSchemaElement)
                        {
                            XmlSchemaElement element = choice.Items[0] as XmlSchemaElement;
                            if (!element.QualifiedName.Namespace.StartsWith("http://www.opengis.net/gml") ||
                                (element.QualifiedName.Namespace.StartsWith("http://www.opengis.net/gml") &&
                                !attributeRow.NameSpace.StartsWith("http://www.opengis.net/gml") &&
                                element.QualifiedName.Name != "metaDataProperty" &&
                                element.QualifiedName.Name != "description" &&
                                element.QualifiedName.Name != "name" &&
                                element.QualifiedName.Name != "boundedBy" && 
                                element.QualifiedName.Name != "location" && 
                                element.QualifiedName.Name != "identifier" &&
                                element.QualifiedName.Name != "descriptionReference")
                               )
                            {
                                if (element.ElementSchemaType is XmlSchemaComplexType)
                                {
                                    ReadComplexType(element.ElementSchemaType as XmlSchemaComplexType, attributeRow);
                                }
                                else
                                {
                                    attributeRow.Type = element.ElementSchemaType.Datatype.TypeCode.ToString();
                                }
                            }
                        }
                    }
                }
            }

            
        }

        /// <summary>
        /// Builds the GET URL. Example: endpoint "base?SERVICE=WFS&amp;map=&lt;m&gt;", version
        /// 1.1.0 and name "app:Road" give
        /// "base?map=X&amp;service=WFS&amp;version=1.1.0&amp;request=DescribeFeatureType&amp;TypeName=app:Road",
        /// where X is the host variable m.
        /// </summary>
        public string CreateKvpRequest()
        {
            List<string> keyValuePairs = new List<string>();
            string uri2 = "";
            // Splitting on both '?' and '&' makes the first piece the base address, and empty
            // pieces from "&&" or a trailing '?' disappear.
            string[] split = uri.Split(new char[]{'&','?'},StringSplitOptions.RemoveEmptyEntries);
            uri2 = split[0];
            if (split.Length > 1)
            {
                for (int i = 1; i < split.Length; i++)
                {
                    string uriPart = split[i];
                    string[] split2 = uriPart.Split(new char[] { '=' });
                    // Existing request, version and service parameters are dropped because fresh
                    // ones are appended; a piece that is not a single key=value pair is kept as it
                    // is.
                    if (split2.Length == 2)
                    {
                        string name = split2[0];
                        if (name.ToLower() != "request" && name.ToLower() != "version" && name.ToLower() != "service")
                        {
                            keyValuePairs.Add(uriPart);
                        }
                    }
                    else
                    {
                        keyValuePairs.Add(uriPart);
                    }
                }
            }
            keyValuePairs.Add("service=WFS");
            keyValuePairs.Add("version=" + version);
            string result = "";
            foreach (string keyValuePair in keyValuePairs)
            {
                result += "&" + keyValuePair;
            }
            // Substring(1) strips the leading '&'; the list cannot be empty, since service and
            // version were just added.
            result = uri2 + "?" + result.Substring(1);
            // Each <name> placeholder is replaced by the host variable of that name; this runs
            // before the type name is appended, so placeholders in the type name are not replaced.
            string pattern = @"<.+?>";
            MatchCollection matches = Regex.Matches(result, pattern);
            foreach (Match match in matches)
            {
                string param = match.Value.Trim(new char[] { '<', '>' });
                string paramValue = AddIn.Host.ReadVariable(param);
                result = result.Replace(match.Value, paramValue);
            }
            result += "&request=DescribeFeatureType";
            // WFS 2.0.0 uses TypeNames and binds the name's prefix through the namespaces
            // parameter, so "app:Road" adds xmlns(app,<feature type namespace>); other versions
            // use TypeName.
            if (version == "2.0.0")
            {
                result += "&TypeNames=" + FeatureTypeRow.Name;
                if (FeatureTypeRow.Name.IndexOf(':') != -1)
                {
                    string prefix = FeatureTypeRow.Name.Substring(0, FeatureTypeRow.Name.IndexOf(':'));
                    result += "&namespaces=xmlns("+prefix+","+FeatureTypeRow.NameSpace+")";
                }
            }
            else
            {
                result += "&TypeName=" + FeatureTypeRow.Name;
            }
            
            return result;
        }

        /// <summary>
        /// Builds the POST body: a wfs DescribeFeatureType element with the full type name in a
        /// TypeName child, which declares the name's prefix for the feature type namespace when the
        /// name has a prefix.
        /// </summary>
        public string CreateXmlRequest()
        {
            string prefix = "";
            if (FeatureTypeRow.Name.IndexOf(':') != -1)
            {
                prefix = FeatureTypeRow.Name.Substring(0, FeatureTypeRow.Name.IndexOf(':'));
            }
            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
            xmldoc.InsertBefore(xmldecl, xmldoc.DocumentElement);
            XmlElement describeFeatureType = xmldoc.CreateElement("DescribeFeatureType", "http://www.opengis.net/wfs");
            xmldoc.AppendChild(describeFeatureType);
            describeFeatureType.SetAttribute("version",version);
            describeFeatureType.SetAttribute("service", "WFS");
            describeFeatureType.SetAttribute("xmlns", "http://www.opengis.net/wfs");
            if (prefix != "")
            {
                describeFeatureType.SetAttribute("xmlns:" + prefix, FeatureTypeRow.NameSpace);
            }
            describeFeatureType.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            // A schemaLocation hint is written only for versions 1.0.0 and 1.1.0; other versions
            // get none.
            switch(version)
            {
                case "1.0.0":
                    describeFeatureType.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://www.opengis.net/wfs ../wfs/1.0.0/WFS-basic.xsd");
                    break;
                case "1.1.0":
                    describeFeatureType.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://www.opengis.net/wfs ../wfs/1.1.0/wfs.xsd");
                    break;
           }
            XmlElement typeName = xmldoc.CreateElement("TypeName", "http://www.opengis.net/wfs");
            describeFeatureType.AppendChild(typeName);
            XmlText text = xmldoc.CreateTextNode(FeatureTypeRow.Name);
            typeName.AppendChild(text);
            // The document's InnerXml includes the XML declaration inserted above.
            return xmldoc.InnerXml;
        }

        /// <summary>
        /// Any running request is cancelled first because one WebClient allows only one operation
        /// at a time; while the cancelled request has not finished, its completed handler sends
        /// this one. Results arrive through the completed handlers, which skip parsing on error
        /// and raise Completed with Error set.
        /// </summary>
        public void DownloadAsync()
        {
            resend = webClient.IsBusy;
            webClient.CancelAsync();
            if (resend)
            {
                return;
            }
            // POST sends the XML body to the endpoint without its query string, and GET sends the
            // key-value URL; any other mode sends nothing, so no completed handler runs and
            // Completed is not raised.
            string uriRequest = "";
            switch (mode.ToUpper())
            {
                case "POST":

                    uriRequest = CreateXmlRequest();
                    Uri uri2 = null;
                    if (uri.Contains("?"))
                    {
                        uri2 = new Uri(uri.Substring(0, uri.IndexOf('?')));
                    }
                    else
                    {
                        uri2 = new Uri(uri);
                    }
                    webClient.UploadDataAsync(uri2, Encoding.UTF8.GetBytes(uriRequest));


                    break;
                case "GET":
                    uriRequest = CreateKvpRequest();
                    webClient.DownloadDataAsync(new Uri(uriRequest));

                    break;
                default:

                    break;
            }
        }

        /// <summary>
        /// Blocking variant: transfer exceptions reach the caller directly, and only ParseResult
        /// reports through Error and Completed, on the calling thread. With a mode other than GET
        /// or POST, result stays null and ParseResult reports the resulting exception through
        /// Error.
        /// </summary>
        public void Download()
        {
            webClient.CancelAsync();
            byte[] result = null;
            Uri uri2 = null;
            string uriRequest;
            switch (mode.ToUpper())
            {
                case "POST":
                    uriRequest = CreateXmlRequest();
                    if (uri.Contains("?"))
                    {
                        uri2 = new Uri(uri.Substring(0, uri.IndexOf('?')));
                    }
                    else
                    {
                        uri2 = new Uri(uri);
                    }

                    result = webClient.UploadData(uri2, Encoding.UTF8.GetBytes(uriRequest));

                    break;
                case "GET":
                    uri2 = new Uri(CreateKvpRequest());
                    result = webClient.DownloadData(uri2);
                    break;
                default:

                    break;
            }
            ParseResult(result);
        }
    }
}
