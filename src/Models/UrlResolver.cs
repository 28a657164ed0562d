/*
 * Resolves XML schema references to files in a local schema cache and downloads each one the first
 * time it is needed. ResolveUri maps every reference to a cache path and fetches the remote file
 * with WebClient when that path does not exist yet. If the download fails, it retries under
 * schemas.opengis.net. It also records the remote address of each cached file, so that later
 * relative references can be rebuilt against it. CheckCacheFile throws for any mapped path outside
 * the cache root.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Net;

namespace Map.AddIn.WFS.Models
{
    public class UrlResolver : XmlUrlResolver
    {
        /// <summary>
        /// Read from a host variable in the constructor. It is concatenated directly with host
        /// names, so a value without a trailing separator merges the host into its last folder
        /// name.
        /// </summary>
        private string cachePath = "";
        private Dictionary<string, string> schemas = new Dictionary<string, string>();

        public UrlResolver()
            : base()
        {
            cachePath = AddIn.Host.ReadVariable("ADDINDK_WFS_SCHEMACACHE");
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            return base.GetEntity(absoluteUri, role, ofObjectToReturn);
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            int pathEndPos = relativeUri.LastIndexOf('/');
            string fileName = "", remoteFileName = "", newFolder = "";
            // Relative case: for "gml/a.xsd" against base C:\c\h\x.xsd, folder is "gml" and the
            // local file is C:\c\h\gml\a.xsd. The remote is the base's URL up to its last '/',
            // followed by "/gml/a.xsd".
            if ((pathEndPos == -1) || (!relativeUri.Contains("://")))
            {
                string relFileName = relativeUri;
                string folder = "", baseFolder = "";
                if (pathEndPos != -1 && relativeUri.Length > pathEndPos)
                {
                    relFileName = relativeUri.Substring(pathEndPos + 1, relativeUri.Length - pathEndPos - 1);
                }
                if (baseUri.IsAbsoluteUri)
                {
                    baseFolder = Path.GetDirectoryName(baseUri.LocalPath);
                }
                if (pathEndPos != -1)
                {
                    folder = relativeUri.Substring(0, pathEndPos);
                }
                baseFolder = (Path.GetFullPath(baseFolder + "\\" + folder)).TrimEnd(new char[] { '\\' });
                fileName = CheckCacheFile(Path.GetFullPath(baseFolder + "\\" + relFileName));

                string baseRemoteFile = schemas[Path.GetFullPath(baseUri.LocalPath)];
                remoteFileName = baseRemoteFile.Substring(0, baseRemoteFile.LastIndexOf('/')) + "/" + relativeUri;
                newFolder = baseFolder;
            }
            else
            {
                Uri uri = new Uri(relativeUri);
                fileName = CheckCacheFile(Path.GetFullPath(cachePath + uri.Host + "\\" + uri.LocalPath));
                remoteFileName = relativeUri;
                newFolder = Path.GetDirectoryName(fileName);
            }
            if (!File.Exists(fileName))
            {
                WebClient client = new WebClient();
                client.Proxy = WebRequest.DefaultWebProxy;
                client.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                client.Headers.Add("user-agent", @"WFS Booster");
                Directory.CreateDirectory(newFolder);
                try
                {
                    client.DownloadFile(remoteFileName, fileName);
                }
                catch
                {
                    // On any download failure, it retries the same path on schemas.opengis.net,
                    // cached under that host's folder. A second failure is only reported, and the
                    // missing path is still returned.
                    Uri uri = new Uri(remoteFileName);
                    uri = new Uri("http://schemas.opengis.net" + uri.LocalPath);
                    fileName = CheckCacheFile(Path.GetFullPath(cachePath + uri.Host + "\\" + uri.LocalPath));
                    remoteFileName = uri.AbsoluteUri;
                    if (!File.Exists(fileName))
                    {
                        newFolder = Path.GetDirectoryName(fileName);
                        Directory.CreateDirectory(newFolder);
                        try
                        {
                            client.DownloadFile(remoteFileName, fileName);
                        }
                        catch (Exception error)
                        {
                            AddIn.Host.WriteMessage(error.Message, error.StackTrace, MessagePriority.High);
                        }
                    }
                }
                client.Dispose();
            }
            // The same file can be resolved many times, so the mapping is only added once.
            if (!schemas.ContainsKey(fileName))
            {
                schemas.Add(fileName, remoteFileName);
            }
            relativeUri = fileName;
            // The local path is returned as the URI, so GetEntity opens the cached copy.
            return base.ResolveUri(baseUri, relativeUri);
        }

        private string CheckCacheFile(string fileName)
        {
            // Appending "_" before taking the directory turns both "C:\cache\" and the empty cache
            // path into the cache folder itself.
            string root = Path.GetDirectoryName(Path.GetFullPath(cachePath + "_"));
            // Without the trailing separator, "C:\cacheX\..." would pass the prefix test for
            // "C:\cache".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            if (!fileName.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new XmlException("Schema location outside of the schema cache: " + fileName);
            }
            return fileName;
        }
    }
}
