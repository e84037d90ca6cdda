// Stand-in for Infralution.Localization.Wpf, which no package registry serves: JalraLio's language switch. The culture
// it sets is both the UI culture the resources are read in and the formatting culture numbers are read in.
using System.Globalization;
using System.Threading;

namespace Infralution.Localization.Wpf
{
    public static class CultureManager
    {
        /// <summary>
        /// The culture the program's resources and numbers are read in, for the current thread and the threads
        /// started after.
        /// </summary>
        public static CultureInfo UICulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set
            {
                Thread.CurrentThread.CurrentUICulture = value;
                Thread.CurrentThread.CurrentCulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentCulture = value;
            }
        }
    }
}
