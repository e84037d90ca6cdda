// Stand-in for the UIShell.OSGi plug-in framework, which no package registry serves: only the members that
// the bundles call, and a context that a host fills with extensions.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace UIShell.OSGi
{
    public interface IBundleActivator
    {
        void Start(IBundleContext context);

        void Stop(IBundleContext context);
    }

    public interface IBundleContext
    {
        event EventHandler<ExtensionEventArgs> ExtensionChanged;

        List<Extension> GetExtensions(string extensionPoint);
    }

    public class ExtensionEventArgs : EventArgs
    {
        public ExtensionEventArgs(string extensionPoint)
        {
            ExtensionPoint = extensionPoint;
        }

        public string ExtensionPoint { get; private set; }
    }

    /// <summary>
    /// A bundle is its assembly: classes named in its extensions are loaded from there.
    /// </summary>
    public class Bundle
    {
        private readonly Assembly mAssembly;

        public Bundle(Assembly assembly)
        {
            mAssembly = assembly;
        }

        public Type LoadClass(string typeName)
        {
            return mAssembly.GetType(typeName, true);
        }
    }

    public class Extension
    {
        public Extension(Bundle owner, List<XmlNode> data)
        {
            Owner = owner;
            Data = data;
        }

        public Bundle Owner { get; private set; }

        /// <summary>
        /// The extension's elements and comments, in their order.
        /// </summary>
        public List<XmlNode> Data { get; private set; }
    }

    /// <summary>
    /// The context the host hands to every bundle's activator.
    /// </summary>
    public class BundleContext : IBundleContext
    {
        private readonly Dictionary<string, List<Extension>> mExtensions = new Dictionary<string, List<Extension>>();

        public event EventHandler<ExtensionEventArgs> ExtensionChanged;

        public List<Extension> GetExtensions(string extensionPoint)
        {
            List<Extension> list;
            return mExtensions.TryGetValue(extensionPoint, out list) ? new List<Extension>(list) : new List<Extension>();
        }

        /// <summary>
        /// Adds an extension to a point, its data given as XML nodes, and raises ExtensionChanged for that point.
        /// </summary>
        public void AddExtension(string extensionPoint, Bundle owner, string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<Extension>" + xml + "</Extension>");
            List<XmlNode> data = new List<XmlNode>();
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                if (node is XmlElement || node is XmlComment)
                {
                    data.Add(node);
                }
            }
            if (!mExtensions.ContainsKey(extensionPoint))
            {
                mExtensions.Add(extensionPoint, new List<Extension>());
            }
            mExtensions[extensionPoint].Add(new Extension(owner, data));
            if (ExtensionChanged != null)
            {
                ExtensionChanged(this, new ExtensionEventArgs(extensionPoint));
            }
        }
    }
}
