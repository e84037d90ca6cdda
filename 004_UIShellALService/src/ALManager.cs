/*
 * Singleton registry that builds one ALBaseService instance per extension node of the "UIShell.AL"
 * extension point and keys them by ALType. The static instance is created on first use of the type
 * and reads Activator.Context in its constructor, so the bundle must have started first. Whenever
 * that extension point changes, the dictionary is rebuilt and OnExtensionChanged is raised.
 * SetCurrentAL then picks one service by name.
 */
using UIShell.OSGi;
using System.Collections.Generic;
using System.Xml;

namespace UIShell.ALService
{
    public class ALManager
    {
        private const string AL_NAME = "UIShell.AL";
        /// <summary>
        /// ALManager
        /// </summary>
        private ALManager()
        {

            ALDictionary = new Dictionary<string, ALBaseService>();
            ConvertAL();
            Activator.Context.ExtensionChanged += new System.EventHandler<ExtensionEventArgs>(Context_ExtensionChanged);
        }
        #region 
        public event System.EventHandler<System.EventArgs> OnExtensionChanged;

        private void Context_ExtensionChanged(object sender, ExtensionEventArgs e)
        {
            if (e.ExtensionPoint.Equals(AL_NAME))
            {
                ConvertAL();
            }
        }
        #endregion

        public ALBaseService CurrentAL
        {
            get { return _currentAL; }
        }

        public void SetCurrentAL(string alName)
        {
            // An unknown name sets CurrentAL to null.
            ALDictionary.TryGetValue(alName, out _currentAL);
        }
        /// <summary>
        /// XML
        /// </summary>
        private void ConvertAL()
        {
            // Rebuilding creates new instances, while CurrentAL keeps the one chosen before.
            ALDictionary.Clear();

            List<Extension> list = Activator.Context.GetExtensions(AL_NAME);
            string adapterClassStr = "";

            ALBaseService atBase = null;
            foreach (Extension extension in list)
            {
                foreach (XmlNode node in extension.Data)
                {
                    if (node is XmlComment)
                    {
                        continue;
                    }

                    adapterClassStr = node.Attributes["Type"].Value;

                    // The Type attribute names a class loaded through the bundle that owns the
                    // extension, and the new instance is cast to ALBaseService.
                    atBase = System.Activator.CreateInstance(extension.Owner.LoadClass(adapterClassStr)) as ALBaseService;

                    // When ALType values are duplicated, the first one found is kept.
                    if (!ALDictionary.ContainsKey(atBase.ALType))
                        ALDictionary.Add(atBase.ALType, atBase);
                }
            }
            if (OnExtensionChanged != null)
            {
                OnExtensionChanged(this, new System.EventArgs());
            }
        }
        
        public Dictionary<string, ALBaseService> ALDictionary { get; private set; }
        private ALBaseService _currentAL;

        private static ALManager alManager = new ALManager();

        public static ALManager Instance
        {
            get
            {
                return alManager;
            }
        }
    }
}
