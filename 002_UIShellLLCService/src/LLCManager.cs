/*
 * Holds one shared registry of LLCBaseService instances, built from the bundles' "UIShell.LLC"
 * extensions and keyed by each instance's LLCType. The registry is rebuilt at construction and
 * whenever that extension point changes, and each rebuild then notifies OnExtensionChanged
 * subscribers. Callers choose the active service by name with SetCurrentLLC and read it through
 * CurrentLLC.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UIShell.OSGi;

namespace UIShell.LLCService
{
    public class LLCManager
    {
        #region Member Fields
        private const string LLC_NAME = "UIShell.LLC";
        /// <summary>
        /// The constructor reads Activator.Context, so the bundle must have started before this
        /// class is first used.
        /// </summary>
        private static LLCManager llcManager = new LLCManager();
        private EventHandler<EventArgs> _onExtensionChanged;
        private LLCBaseService _llcBaseService;
        #endregion

        #region Properties
        public static LLCManager Instance
        {
            get { return llcManager; }
        }

        public Dictionary<string, LLCBaseService> LLCDictionary { get; private set; }

        public event EventHandler<EventArgs> OnExtensionChanged
        {
            add { _onExtensionChanged += value; }
            remove { _onExtensionChanged -= value; }
        }
        #endregion

        #region Constructors
        private LLCManager()
        {
            LLCDictionary = new Dictionary<string, LLCBaseService>();
            this.ConvertLLC();
            Activator.Context.ExtensionChanged += new EventHandler<ExtensionEventArgs>(this.Context_ExtensionChanged);
        }
        #endregion

        #region Event Handlers
        private void Context_ExtensionChanged(object sender, ExtensionEventArgs e)
        {
            if (e.ExtensionPoint.Equals(LLC_NAME))
            {
                this.ConvertLLC();
            }
        }
        #endregion

        #region Methods
        public LLCBaseService CurrentLLC
        {
            get { return _llcBaseService; }
        }

        public void SetCurrentLLC(string llcName)
        {
            // An unknown name sets the current service to null instead of keeping the previous
            // one, and a null name throws.
            LLCDictionary.TryGetValue(llcName, out _llcBaseService);
        }

        private void ConvertLLC()
        {
            // Everything is rebuilt from scratch, but CurrentLLC keeps the instance it already
            // held.
            LLCDictionary.Clear();
            List<Extension> extensions = Activator.Context.GetExtensions(LLC_NAME);
            string typeValue =  "";
            LLCBaseService tmpLLC = null;
            foreach (Extension item in extensions)
            {
                foreach (XmlNode node in item.Data)
                {
                    if (node is XmlComment) continue;
                    // Each non-comment node needs a Type attribute naming a class that the
                    // extension's owning bundle can load.
                    typeValue = node.Attributes["Type"].Value;
                    tmpLLC = System.Activator.CreateInstance(item.Owner.LoadClass(typeValue)) as LLCBaseService;
                    // When two entries share an LLCType, the first one found stays and later ones
                    // are dropped.
                    if (LLCDictionary.ContainsKey(tmpLLC.LLCType)) continue;
                    LLCDictionary.Add(tmpLLC.LLCType, tmpLLC);
                }
            }

            // During the constructor's build nobody has subscribed yet, so only later rebuilds
            // notify listeners.
            if (_onExtensionChanged != null)
                _onExtensionChanged(this, new EventArgs());
        }
        #endregion
    }
}
