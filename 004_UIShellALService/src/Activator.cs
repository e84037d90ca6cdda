/*
 * Bundle activator that stores the context passed to Start in a static property, which ALManager
 * reads to query and watch extensions; Stop leaves it set.
 */
using System;
using UIShell.OSGi;

namespace UIShell.ALService
{
    public class Activator : IBundleActivator
    {
        private static IBundleContext mContext;

        public static IBundleContext Context
        {
            get { return mContext; }
            private set { mContext = value; }
        }

        #region IBundleActivator 成员

        public void Start(IBundleContext context)
        {
            Context = context;
        }

        public void Stop(IBundleContext context)
        {
        }
        #endregion
    }
}
