/*
 * Keeps the OSGi bundle context from Start in a static property so other classes, such as
 * LLCManager, can reach it.
 */
namespace UIShell.LLCService
{
    public class Activator : UIShell.OSGi.IBundleActivator
    {
        public static UIShell.OSGi.IBundleContext Context { get; private set; }

        public void Start(UIShell.OSGi.IBundleContext context)
        {
            Context = context;
        }

        public void Stop(UIShell.OSGi.IBundleContext context)
        {
        }
    }
}
