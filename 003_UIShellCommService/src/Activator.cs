/*
 * Bundle activator that keeps the IBundleContext passed to Start in a static property, which
 * ChannelManager later reads to load channel extensions and follow their changes; Stop does
 * nothing.
 */
using System;
using UIShell.OSGi;

namespace UIShell.CommService
{
    /// <summary>
    /// Bundle的初始化类
    /// </summary>
    public class Activator : UIShell.OSGi.IBundleActivator
    {
        public static IBundleContext Context { get; private set; }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="context">IBundleContext对象</param>
        public void Start(UIShell.OSGi.IBundleContext context)
        {
            Activator.Context = context;
        }

        public void Stop(UIShell.OSGi.IBundleContext context)
        {
        }
    }
}
