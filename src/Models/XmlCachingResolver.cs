/*
 * Resolves external XML resources. When HTTP caching is enabled, it fetches http and https streams
 * itself with a default HTTP cache policy. A resource path containing /gml/ is redirected to the
 * same path on the fixed schema host, so GML schemas referenced from different servers resolve to
 * one cacheable location. Any failure of its own request falls back to the base resolver on the
 * original address.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Xml;

namespace Map.AddIn.WFS.Models
{
    class XmlCachingResolver : XmlUrlResolver
    {
		public XmlCachingResolver(bool enableHttpCaching) : base() {
			this.enableHttpCaching = enableHttpCaching;
		}

		/// <summary>
		/// Keeps a copy of the credentials for its own requests while still passing them to the
		/// base resolver.
		/// </summary>
		public override ICredentials Credentials {
			set {
				this.credentials = value;
				base.Credentials = value;
			}
		}

		/// <summary>
		/// Set once in the constructor; when false, every request goes to the base resolver.
		/// </summary>
		bool enableHttpCaching;
		ICredentials credentials;

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
			if (absoluteUri == null)
				throw new ArgumentNullException("absoluteUri");

            if (absoluteUri.Scheme == "http" || absoluteUri.Scheme == "https")
			{
				if (enableHttpCaching)
				{
					if (ofObjectToReturn == null || ofObjectToReturn == typeof(Stream))
					{
						// Example: the path "/x/gml/base/feature.xsd" becomes
						// "/gml/base/feature.xsd" on the schema host.
						int rootIndex = absoluteUri.AbsolutePath.IndexOf("/gml/");
						if (rootIndex != -1)
						{
							try
							{
								string path = absoluteUri.AbsolutePath.Substring(rootIndex);
								WebRequest req = WebRequest.Create(new Uri("http://schemas.opengis.net" + path));
								// The default cache level lets a response come from the system
								// HTTP cache when the cache holds it.
								req.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Default);
								if (credentials != null)
									req.Credentials = credentials;
								return req.GetResponse().GetResponseStream();
							}
							catch
							{
								// Any error in building or sending the request falls back to the
								// base resolver fetching the original URI.
								return base.GetEntity(absoluteUri, role, ofObjectToReturn);
							}
						}
						else
						{
							try
							{
								WebRequest req = WebRequest.Create(absoluteUri);
								req.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Default);
								if (credentials != null)
									req.Credentials = credentials;
								return req.GetResponse().GetResponseStream();
							}
							catch
							{
								return base.GetEntity(absoluteUri, role, ofObjectToReturn);
							}
						}
					}
				}
			}
			// Other schemes, disabled caching, and requested types other than Stream go straight
			// to the base resolver.
			return base.GetEntity(absoluteUri, role, ofObjectToReturn);
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            return base.ResolveUri(baseUri, relativeUri);
        }
    }
}
