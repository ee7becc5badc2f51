/*
 * Sets the groups manager's three default periods, each built with TimeSpan(hours, minutes,
 * seconds): one minute, two minutes and five seconds.
 */
using System;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Persistence, lock and notification periods of the groups manager.
    /// </summary>
    public class GroupsManagerConfig : ServerConfigXmlBase
    {
        public GroupsManagerConfig()
        {
            PersistenceInterval = new TimeSpan(0, 1, 0);
            LockKeepAlivePeriod = new TimeSpan(0, 2, 0);
            DefaultGroupChangeNotificationPeriod = new TimeSpan(0, 0, 5);
        }

        public TimeSpan PersistenceInterval { get; set; }
        public TimeSpan LockKeepAlivePeriod { get; set; }
        public TimeSpan DefaultGroupChangeNotificationPeriod { get; set; }
    }
}
