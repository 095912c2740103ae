/*
 * Watches WMI for deletions of Win32_USBControllerDevice instances and forwards them to a
 * caller-supplied handler. Because that class covers any USB device, the handler also fires for
 * removals unrelated to the security key. AddShieldEventWatcher starts the watcher, and
 * RemoveShieldEventWatcher stops it and drops the reference.
 */
using System;
using System.ServiceProcess;
using System.Management;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.Foundation;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class ShieldWatcher
    {
        /// <summary>
        /// Holds the single active watcher, or null when none is running.
        /// </summary>
        ManagementEventWatcher removeWatcher = null;

        //移除硬件安全锁
        public bool AddShieldEventWatcher(EventArrivedEventHandler shieldRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                ManagementScope scope = new ManagementScope(@"root\CIMV2");
                scope.Options.EnablePrivileges = true;

                // A null handler creates no watcher, yet the method still returns true.
                if (shieldRemoveHandler != null)
                {
                    // withinInterval is the WMI polling window, so a removal may be reported up to
                    // that long after it happens.
                    WqlEventQuery removeQuery = new WqlEventQuery("__InstanceDeletionEvent", withinInterval,
                                "TargetInstance isa 'Win32_USBControllerDevice'");

                    removeWatcher = new ManagementEventWatcher(scope, removeQuery);
                    removeWatcher.EventArrived += shieldRemoveHandler;
                    removeWatcher.Start();
                }

                return true;
            }
            catch
            {
                // Stops any watcher already created before the failure, then reports false.
                RemoveShieldEventWatcher();
                return false;
            }
        }

        //移除硬件安全锁
        public void RemoveShieldEventWatcher()
        {
            try
            {
                // Calling this when no watcher exists does nothing, and errors raised by Stop are
                // swallowed.
                if (removeWatcher != null)
                {
                    removeWatcher.Stop();
                    removeWatcher = null;
                }
            }
            catch
            {
            }
        }
    }
}
