// Stand-in for Infralution.Localization.Wpf, which no package registry serves: the UI culture switch JalraLio uses.
using System.Globalization;
using System.Threading;

namespace Infralution.Localization.Wpf
{
    public static class CultureManager
    {
        /// <summary>
        /// The culture the program's resources are read in, for the current thread and the threads started after.
        /// </summary>
        public static CultureInfo UICulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set
            {
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
            }
        }
    }
}
