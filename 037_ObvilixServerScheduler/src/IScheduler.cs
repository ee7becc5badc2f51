/*
 * Declares the WCF service contract through which clients schedule and remove events, read event
 * and action instances inside a time window, look up definitions, detect conflicts, and import or
 * merge calendars. It also defines a delegate type for firing an event for a product.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.SDK;


namespace Obvilix.Server.Scheduler
{
    [ServiceContract(Namespace = "Obvilix.Sheduler", Name = "Contract")]
    public interface IScheduler
    {
        [OperationContract(Name = "GetSchedulerFactory")]
        SchedulerFactory GetSchedulerFactory();

        /// <summary>
        /// numberOfConflicts is a ref parameter, so over WCF its value goes out with the request
        /// and the service's value comes back in the reply, next to the returned error code.
        /// </summary>
        [OperationContract(Name = "ScheduleEvent")]
        SchedulerErrorCodes ScheduleEvent(EventDefinition eventToSchedule, ref int numberOfConflicts, Calendar calendar = null, DateTime? conflictsDetectEndTime = null);

        [OperationContract(Name = "GetEventIterator")]
        IEnumerator<EventInstance> GetEventIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null);

        [OperationContract(Name = "GetActionIterator")]
        IEnumerator<ActionInstance> GetActionIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null);

        [OperationContract(Name = "GetDefaultCalendar")]
        Calendar GetDefaultCalendar();

        [OperationContract(Name = "GetConflicts")]
        List<EventsConflictInfo> GetConflicts(DateTime startTime, DateTime endTime, List<Calendar> calendars = null);

        /// <summary>
        /// WCF needs each operation in a contract to have its own name, so this C# overload of
        /// GetConflicts is exposed as GetConflictsWithEvent. The two GetEventDefinition overloads
        /// are told apart the same way.
        /// </summary>
        [OperationContract(Name = "GetConflictsWithEvent")]
        List<EventsConflictInfo> GetConflicts(EventDefinition eventDefinition, DateTime? startTime = null, DateTime? endTime = null);

        [OperationContract(Name = "GetEventDefinitionByEventId")]
        EventDefinition GetEventDefinition(EventID eventId);

        [OperationContract(Name = "RemoveEvent")]
        SchedulerErrorCodes RemoveEvent(EventDefinition eventToDelete, Calendar calendar = null);

        [OperationContract(Name = "ImportCalendar")]
        SchedulerErrorCodes ImportCalendar(Calendar calendarToImport);

        [OperationContract(Name = "MergeCalendars")]
        Calendar MergeCalendars(Calendar calendar1, Calendar calendar2, bool removeAfterMerging = true);

        [OperationContract(Name = "MergeCalendarsList")]
        Calendar MergeCalendarsList(List<Calendar> calendars, bool removeAfterMerging = true);

        [OperationContract(Name = "HasConflicts")]
        int HasConflicts(EventDefinition eventDefinition, TimeSpan conflictDetectionPeriod);

        [OperationContract(Name = "GetEventDefinitionByTaskId")]
        EventDefinition GetEventDefinition(TaskId taskId);

    }

    /// <summary>
    /// Handler signature that takes a product identifier and scheduler event arguments and returns
    /// a bool.
    /// </summary>
    public delegate bool DelegateFireEvent(string productId, SchedulerEventArgs eventArgs);
}
