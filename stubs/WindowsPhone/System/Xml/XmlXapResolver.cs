// Stand-in for the phone's XmlXapResolver: resolves a relative name such as WMAppManifest.xml
// against the app's packaged files, which lie beside its assembly.
using System;
using System.IO;

namespace System.Xml
{
    public class XmlXapResolver : XmlResolver
    {
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            return new Uri(Path.Combine(AppContext.BaseDirectory, relativeUri));
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            return File.OpenRead(absoluteUri.LocalPath);
        }
    }
}
