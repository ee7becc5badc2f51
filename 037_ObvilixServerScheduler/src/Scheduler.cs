/*
 * Keeps the scheduler's calendars of event definitions in memory, saves them to a binary file, and
 * drives a background engine thread that fires scheduled actions. The constructor restores
 * calendars from the file if one exists and makes sure a default calendar is present. Queries
 * about events, action instances and conflicts build a temporary combined calendar and expand its
 * event definitions into instances for a time window. Any call that changes calendars or events
 * either signals the engine with the next fire time or saves the whole state again. Calendar list
 * access is guarded by the list's SyncRoot, and file access by a separate lock object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    internal class Scheduler : IDisposable
    {
        /// <summary>
        /// Restored calendars are searched for this name case-insensitively, and a calendar with
        /// this name is added if none is found.
        /// </summary>
        public static readonly string DEFAULT_CALENDAR_NAME = "DefaultCalendar";
        /// <summary>
        /// Combined calendars get this prefix plus a new braced GUID, so each one has a unique name
        /// and is never added to Calendars.
        /// </summary>
        public static readonly string TEMP_CALENDAR_NAME_PREFIX = "__TEMP__";
        
        private static readonly string InternalSchedulerInfoFileName = "Schedules.bin";
        private static readonly string CoreSchedulerInfoFileName = "CoreSchedules.bin";
        /// <summary>
        /// Chosen once in the constructor, and used afterwards for every restore, delete and save.
        /// </summary>
        private string SchedulerInfoFilePath; 

        private SchedulerFactoryImpl m_SchedulerFactory;
        private SchedulerEngineThread m_SchedulerEngineThread;
        public event DelegateFireEvent OnFireEvent;       
        private List<Calendar> m_Calendars;
        /// <summary>
        /// Holds the timestamp that was written at the last save. It keeps its default value when
        /// the constructor found no persisted file.
        /// </summary>
        public DateTime SchedulerShutdownTime { get; private set; }
        private object calendarsLock = new object();
        private Tracing m_Tracer;
        /// <summary>
        /// Makes reading, deleting and writing the persisted file happen one at a time within this
        /// instance.
        /// </summary>
        private object m_FileAccessLock;

        public List<Calendar> Calendars
        {
            get { return m_Calendars; }
            private set { m_Calendars = value; }
        }

        public Calendar DefaultCalendar { get; private set; }

        public static readonly int MAX_INSTANCES_COUNT = 3;

        public Scheduler(Tracing tracer)
        {
            m_Tracer = tracer;

            // The file name depends on the caller. A call from code in this same assembly uses the
            // internal schedules file, and any other caller uses the core schedules file, so the
            // two kinds of instance keep separate persisted state.
            if (Assembly.GetCallingAssembly().Equals(Assembly.GetExecutingAssembly()))
            {
                SchedulerInfoFilePath = SchedulerCommon.PersistedSchedulesFilePath(InternalSchedulerInfoFileName);
            }
            else
            {
                SchedulerInfoFilePath = SchedulerCommon.PersistedSchedulesFilePath(CoreSchedulerInfoFileName);
            }
            
            m_FileAccessLock = new object();

            // Only a fresh start with no persisted state passes true to the engine toggle below. A
            // restored scheduler passes false.
            var shouldTurnOnScheduler = true;
            var schedulerInfo = RestoreSchdulerInfoFromPersistentStore();

            // A missing, empty or unreadable file all come back as null, so they are handled like
            // a first start.
            if (schedulerInfo == null)
            {
                m_Calendars = new List<Calendar>();
                DefaultCalendar = new CalendarImpl(DEFAULT_CALENDAR_NAME);
                m_Calendars.Add(DefaultCalendar);
            }
            else
            {
                if (schedulerInfo.Calendars != null && schedulerInfo.Calendars.Count > 0)
                {
                    Calendars = schedulerInfo.Calendars;
                    // The lookup is case-insensitive, so a restored calendar named
                    // "defaultcalendar" is taken as the default one.
                    DefaultCalendar = FindCalendar(DEFAULT_CALENDAR_NAME);
                    if (DefaultCalendar == null)
                    {
                        DefaultCalendar = new CalendarImpl(DEFAULT_CALENDAR_NAME);
                        m_Calendars.Add(DefaultCalendar);
                    }
                }
                else
                {
                    m_Calendars = new List<Calendar>();
                    DefaultCalendar = new CalendarImpl(DEFAULT_CALENDAR_NAME);
                    m_Calendars.Add(DefaultCalendar);
                }
                shouldTurnOnScheduler = false;
                SchedulerShutdownTime = schedulerInfo.SchedulerShutdownTime;
            }

            m_SchedulerFactory = new SchedulerFactoryImpl();
            // The engine gets the restored info, which may be null, so it can pick up its own
            // persisted data.
            m_SchedulerEngineThread = new SchedulerEngineThread(this, schedulerInfo, m_Tracer);

            // The handler is attached before the engine state is toggled, so a fire raised once
            // the engine is running reaches OnFireEvent subscribers.
            m_SchedulerEngineThread.OnFireEvent += SchedulerEngineThread_OnFireEvent;
            m_SchedulerEngineThread.ToggleScheduleEngineState(shouldTurnOnScheduler);
        }
        
        /// <summary>
        /// Returns the first calendar whose name matches case-insensitively, or null if none
        /// matches.
        /// </summary>
        private Calendar FindCalendar(string calendarName)
        {
            Calendar returnCalendar = null;

            lock (((ICollection)Calendars).SyncRoot)
            {
                foreach (var calendar in Calendars)
                {
                    if (calendar.Name.Equals(calendarName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        returnCalendar = calendar;
                        break;
                    }
                }
            }

            return returnCalendar;
        }

        /// <summary>
        /// A calendar matches only when both its name (case-insensitive) and its ID are equal.
        /// MergeCalendars uses this to find the stored calendar behind a caller's copy.
        /// </summary>
        private Calendar FindCalendar(Calendar calendarToSearch)
        {
            Calendar returnCalendar = null;

            lock (((ICollection)Calendars).SyncRoot)
            {
                foreach (var calendar in Calendars)
                {
                    if (calendar.Name.Equals(calendarToSearch.Name, StringComparison.InvariantCultureIgnoreCase) && calendar.ID.Equals(calendarToSearch.ID))
                    {
                        returnCalendar = calendar;
                        break;
                    }
                }
            }

            return returnCalendar;
        }

        private Calendar FindCalendarByID(string calendarId)
        {
            Calendar returnCalendar = null;

            lock (((ICollection)Calendars).SyncRoot)
            {
                foreach (var calendar in Calendars)
                {
                    if (calendar.ID.Equals(calendarId))
                    {
                        returnCalendar = calendar;
                        break;
                    }
                }
            }

            return returnCalendar;
        }

        /// <summary>
        /// Searches a temporary union of all calendars' events and returns the first definition
        /// with this EventId, or null.
        /// </summary>
        public EventDefinition GetEventDefinition(EventID eventId)
        {
            EventDefinition eventDefinition = null;
            var calendar = CombineCalendars(Calendars);

            if (calendar == null)
            {
                return null;
            }
            lock (((ICollection)calendar.Events).SyncRoot)
            {
                foreach (var currentEventDefinition in calendar.Events)
                {
                    if (currentEventDefinition.EventId.Equals(eventId))
                    {
                        eventDefinition = currentEventDefinition;
                        break;
                    }
                }
            }

            return eventDefinition;
        }

        /// <summary>
        /// Works like the EventId lookup but matches on TaskId and returns the first match.
        /// </summary>
        public EventDefinition GetEventDefinition(TaskId taskId)
        {
            EventDefinition eventDefinition = null;
            var calendar = CombineCalendars(Calendars);

            if (calendar == null)
            {
                return null;
            }
            lock (((ICollection)calendar.Events).SyncRoot)
            {
                foreach (var currentEventDefinition in calendar.Events)
                {
                    if (currentEventDefinition.TaskId.Equals(taskId))
                    {
                        eventDefinition = currentEventDefinition;
                        break;
                    }
                }
            }

            return eventDefinition;
        }

        /// <summary>
        /// Returns false when no event has this TaskId. When asked, it also renames every action of
        /// the event. The state is then saved; save errors are logged inside the save method and do
        /// not change the result.
        /// </summary>
        public bool RenameEvent(TaskId taskId, string newName, bool bReplaceAllActionsName)
        {
            var sucess = false;
            try
            {
                var eventDefinition = GetEventDefinition(taskId);
                if (eventDefinition == null)
                {
                    m_Tracer.Trace("Failed to rename event, Taskname : " + newName);
                    return false;
                }
                eventDefinition.EventName = newName;
                if (bReplaceAllActionsName)
                {
                    foreach (var eventActionDefinition in eventDefinition.Actions)
                    {
                        eventActionDefinition.ActionName = newName;
                    }
                }
                sucess = true;
                SaveSchdulerInfoInPersistentStore();
            }
            catch(Exception e)
            {
                m_Tracer.Trace("Failed to rename event, Taskname : " + newName, e);
            }
            return sucess;
        }

        /// <summary>
        /// Builds a new calendar that holds the events of the given calendars, or of all calendars
        /// when the argument is null, in list order. The new calendar is not registered in
        /// Calendars. The lock is always taken on Calendars' SyncRoot, even when another list is
        /// being read.
        /// </summary>
        public Calendar CombineCalendars(List<Calendar> calendars)
        {
            var tempCalendar = new CalendarImpl(TEMP_CALENDAR_NAME_PREFIX + Guid.NewGuid().ToString("B"));

            lock (((ICollection)Calendars).SyncRoot)
            {
                foreach (var calendar in calendars ?? Calendars)
                {
                    tempCalendar.Events.AddRange(calendar.Events);
                }
            }

            return tempCalendar;
        }

        /// <summary>
        /// The instances are made eagerly here, and the iterator walks that finished list.
        /// </summary>
        public IEnumerator<EventInstance> GetEventIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            var eventInstancesForTimePeriod = GetCombinedEvents(startTime, endTime, calendars);
            return new EventIterator(eventInstancesForTimePeriod);
        }

        /// <summary>
        /// Expands each event definition into its instances within startTime and endTime.
        /// Definitions that return null are skipped, so the result is never null but may be empty.
        /// </summary>
        private List<EventInstance> GetCombinedEvents(DateTime startTime, DateTime endTime, List<Calendar> calendars)
        {
            if (calendars == null)
            {
                calendars = Calendars;
            }
            var combinedCalendar = CombineCalendars(calendars);

            var eventInstancesForTimePeriod = new List<EventInstance>();

            lock (((ICollection)combinedCalendar.Events).SyncRoot)
            {
                foreach (var eventDefinition in combinedCalendar.Events)
                {
                    List<EventInstance> generatedInstances = eventDefinition.CreateInstances(startTime, endTime);
                    if (generatedInstances != null)
                    {
                        eventInstancesForTimePeriod.AddRange(generatedInstances);
                    }
                }
            }

            return eventInstancesForTimePeriod;
        }

        /// <summary>
        /// Expands events the same way as GetCombinedEvents, then flattens the action instances of
        /// every event instance into one list, keeping calendar and event order.
        /// </summary>
        public IEnumerator<ActionInstance> GetActionIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            if (calendars == null)
            {
                calendars = Calendars;
            }

            var combinedCalendar = CombineCalendars(calendars);

            var actionInstancesForTimePeriod = new List<ActionInstance>();
            
            lock (((ICollection)combinedCalendar.Events).SyncRoot)
            {
                foreach (var eventDefinition in combinedCalendar.Events)
                {
                    var generatedInstances = eventDefinition.CreateInstances(startTime, endTime);
                    if (generatedInstances != null)
                    {
                        foreach (var instance in generatedInstances)
                        {
                            var currentActionInstances = instance.ActionInstances;
                            actionInstancesForTimePeriod.AddRange(currentActionInstances);
                        }
                    }
                }
            }

            return new ActionIterator(actionInstancesForTimePeriod);
         }

        /// <summary>
        /// An event with no end is expanded from its start to one year after now. Its instances are
        /// checked against all calendars' instances in the given window, and matches owned by the
        /// same EventId are left out so the event does not conflict with itself. Returns null only
        /// if the event yields no instance list.
        /// </summary>
        public List<EventsConflictInfo> GetConflicts(EventDefinition eventDefinition, DateTime startTime, DateTime endTime)
        {
            var combinedCalendar = CombineCalendars(Calendars);

            var combinedEventInstancesToCompareWith = GetCombinedEvents(startTime, endTime, Calendars);
            List<EventInstance> eventInstancesToCompare = null;

            if (!eventDefinition.EventEnd.HasValue)
            {
                eventInstancesToCompare = eventDefinition.CreateInstances(eventDefinition.EventStart, DateTime.Now.AddYears(1));
            }
            else
            {
                eventInstancesToCompare = eventDefinition.CreateInstances(eventDefinition.EventStart, eventDefinition.EventEnd.Value);
            }

            if (eventInstancesToCompare != null && combinedEventInstancesToCompareWith != null)
            {
                return GetConflicts(eventInstancesToCompare, combinedEventInstancesToCompareWith, eventDefinition.EventId);
            }

            return null;
        }

        /// <summary>
        /// Each instance in the first list is compared with every instance in the second list. Each
        /// instance with at least one hit gives one EventsConflictInfo that maps it to its hits.
        /// For example, if A1 conflicts with B1 and B3 and A2 conflicts with nothing, the result is
        /// a single entry {A1: [B1, B3]}. When eventToCompare is null, no owner is left out.
        /// </summary>
        private List<EventsConflictInfo> GetConflicts(List<EventInstance> eventListToCompare, List<EventInstance> eventListToCompareWith, EventID eventToCompare = null)
        {
            var conflicts = new List<EventsConflictInfo>();

            for (var eachEvent = 0; eachEvent < eventListToCompare.Count; eachEvent++)
            {
                var currentEventInstance = eventListToCompare[eachEvent];
                var conflictingEvents = new List<EventInstance>();

                for (var compareEach = 0; compareEach < eventListToCompareWith.Count; compareEach++)
                {
                    var compareInstance = eventListToCompareWith[compareEach];
                    if (currentEventInstance.IsEventConflictsWithGivenEvent(compareInstance))
                    {
                        if (eventToCompare == null || !eventToCompare.Equals(compareInstance.OwnerEventID))
                        {
                            conflictingEvents.Add(compareInstance);
                        }
                    }
                }

                if (conflictingEvents.Count > 0)
                {
                    var eventConflict = new Dictionary<EventInstance, List<EventInstance>> {{currentEventInstance, conflictingEvents}};
                    var conflict = new EventsConflictInfo(eventConflict);
                    conflicts.Add(conflict);
                }
            }

            return conflicts;
        }

        /// <summary>
        /// The same instance list is used on both sides with no owner filter, so whether an
        /// instance is reported against itself depends on IsEventConflictsWithGivenEvent.
        /// </summary>
        public List<EventsConflictInfo> GetConflicts(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            if (calendars == null)
            {
                calendars = Calendars;
            }

            var combinedCalendar = CombineCalendars(calendars);

            var combinedEventInstancesToCompareWith = GetCombinedEvents(startTime, endTime, calendars);

            return GetConflicts(combinedEventInstancesToCompareWith, combinedEventInstancesToCompareWith);
        }

        /// <summary>
        /// A calendar that is already registered (by Equals) is rejected with an exception.
        /// Otherwise the calendar is added, and each of its events goes through ScheduleEvent with
        /// that calendar, which calls AddEvent, signals the engine and saves the state once per
        /// event.
        /// </summary>
        public SchedulerErrorCodes ImportCalendar(Calendar calendarToImport)
        {
            if (Calendars.FirstOrDefault(cal => cal.Equals(calendarToImport)) != null )
            {
                m_Tracer.Trace("In Scheduler.ImportCalendar(). This calendar is already associated with current Scheduler instance.");
                throw new InvalidOperationException("This calendar is already associated with current Scheduler instance.");
            }

            Calendars.Add(calendarToImport);

            foreach (var eventDefinition in calendarToImport.Events)
            {
                ScheduleEvent(eventDefinition, calendarToImport);
            }

            return SchedulerErrorCodes.Succeeded;
        }

        public Calendar GetDefaultCalendar()
        {
            return DefaultCalendar;
        }

        /// <summary>
        /// Passes engine fires on to subscribers and returns false when there are none. With
        /// several subscribers, the multicast delegate returns the last one's result.
        /// </summary>
        private bool SchedulerEngineThread_OnFireEvent(string productId, SchedulerEventArgs eventArgs)
        {
            if (OnFireEvent != null)
            {
                return OnFireEvent(productId, eventArgs);
            }

            return false;
        }

        /// <summary>
        /// Returns null when the file is missing, empty, fails to deserialize (the error is logged)
        /// or holds something other than PersistentSchedulerInfo.
        /// </summary>
        private PersistentSchedulerInfo RestoreSchdulerInfoFromPersistentStore()
        {
            if (!File.Exists(SchedulerInfoFilePath))
            {
                return null;
            }

            PersistentSchedulerInfo returnSchdulerInfo = null;
            FileStream schedulerInfoFileStream = null;

            try
            {
                lock (m_FileAccessLock)
                {
                    using (schedulerInfoFileStream = new FileStream(SchedulerInfoFilePath, FileMode.Open, FileAccess.Read))
                    {
                        if (schedulerInfoFileStream != null && schedulerInfoFileStream.Length > 0)
                        {
                            var binaryFormatter = new BinaryFormatter();
                            schedulerInfoFileStream.Position = 0;
                            schedulerInfoFileStream.Seek(0, SeekOrigin.Begin);
                            returnSchdulerInfo = binaryFormatter.Deserialize(schedulerInfoFileStream) as PersistentSchedulerInfo;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_Tracer.Error("In Scheduler.RestoreSchdulerInfoFromPersistentStore(). ", e);
            }
            finally
            {
                if (schedulerInfoFileStream != null)
                {
                    schedulerInfoFileStream.Close();
                    schedulerInfoFileStream = null;
                }
            }

            return returnSchdulerInfo;
        }

        /// <summary>
        /// Returns true when the file is absent or was deleted, and false after logging a failed
        /// delete.
        /// </summary>
        private bool DeleteFile(string filePath)
        {
            var success = true;
            if (File.Exists(filePath))
            {
                lock (m_FileAccessLock)
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception e)
                    {
                        m_Tracer.Error("In Scheduler.DeleteFile(). ", e);
                        success = false;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Deletes the file and writes it again with a full snapshot. The snapshot holds the
        /// current time, which becomes SchedulerShutdownTime on the next restore, all calendars,
        /// and the engine's misfired actions. Errors are logged, not thrown.
        /// </summary>
        internal void SaveSchdulerInfoInPersistentStore()
        {
            // The result of the delete is ignored, and FileMode.Create below truncates any file
            // that is left.
            DeleteFile(SchedulerInfoFilePath);

            FileStream schedulerInfoFileStream = null;

            try
            {
                lock (m_FileAccessLock)
                {
                    using (schedulerInfoFileStream = new FileStream(SchedulerInfoFilePath, FileMode.Create, FileAccess.Write))
                    {
                        if (schedulerInfoFileStream != null)
                        {
                            var schedulerInfo = new PersistentSchedulerInfo(DateTime.Now, Calendars, m_SchedulerEngineThread.MisfiredActions);
                            var binaryFormatter = new BinaryFormatter();
                            schedulerInfoFileStream.Position = 0;
                            schedulerInfoFileStream.Seek(0, SeekOrigin.Begin);
                            binaryFormatter.Serialize(schedulerInfoFileStream, schedulerInfo);
                        } 
                    }
                }
            }
            catch (Exception e)
            {
                m_Tracer.Error("In Scheduler.SaveSchdulerInfoInPersistentStore(). ", e);
            }
            finally
            {
                if (schedulerInfoFileStream != null)
                {
                    schedulerInfoFileStream.Close();
                    schedulerInfoFileStream = null;
                }
            }
        }

        public SchedulerFactoryImpl GetSchedulerFactory()
        {
            return m_SchedulerFactory;
        }

        /// <summary>
        /// Looks up the calendar by name case-insensitively and throws if it is not found, then
        /// schedules the event as the calendar overload does.
        /// </summary>
        public SchedulerErrorCodes ScheduleEvent(string calendarName, EventDefinition eventToSchedule)
        {
            var calendar = FindCalendar(calendarName);

            if (calendar == null)
            {
                m_Tracer.Trace(string.Format("In Scheduler.ScheduleEvent(). Calendar not found. Name: {0}", calendarName));
                throw new Exception(string.Format("Calendar not found. Name: {0}", calendarName));
            }

            return ScheduleEvent(eventToSchedule, calendar);
        }

        /// <summary>
        /// A null calendar means DefaultCalendar. The AddEvent result is returned as it is. If the
        /// event has a first action to run, that action's expected fire time is stored as
        /// NextRunTime and sent to the engine. The state is saved on every call.
        /// </summary>
        public SchedulerErrorCodes ScheduleEvent(EventDefinition eventToSchedule, Calendar calendar = null)
        {
            if (calendar == null)
            {
                calendar = DefaultCalendar;
            }

            var calendarToUse = calendar;

            if (calendar == null)
            {
                throw new Exception(string.Format("Calendar not found. ID: {0}, Name: {1}", calendar.ID, calendar.Name));
            }

            var result = calendarToUse.AddEvent(eventToSchedule);
            var actionInstanceToFire = eventToSchedule.GetFirstActionToExecute();

            if (actionInstanceToFire != null)
            {
                eventToSchedule.TriggerInfo.NextRunTime = actionInstanceToFire.ExpectedFireTime;
                m_SchedulerEngineThread.SignalSchedulingChange(actionInstanceToFire.ExpectedFireTime);
            }

            SaveSchdulerInfoInPersistentStore();

            return result;
        }

        /// <summary>
        /// Conflicts are counted against the given calendar, or against all calendars when none is
        /// given, over a window from now until one year after EventStart or until
        /// conflictDetectEndTime. numberOfConflicts counts the new event's instances that hit at
        /// least one other instance, not the pairs. For example, five instances of which two
        /// overlap something gives 2. The count is left unchanged if either list is null. Conflicts
        /// never stop the event from being scheduled.
        /// </summary>
        public SchedulerErrorCodes ScheduleEvent(EventDefinition eventToSchedule, ref int numberOfConflicts, Calendar calendar = null, DateTime? conflictDetectEndTime = null)
        {
            List<EventInstance> eventInstancesToCompare = null;
            List<EventInstance> combinedEventInstancesToCompareWith = null;

            List<Calendar> listOfCalendarsToDetectConflicts = null;

            if (calendar != null)
            {
                listOfCalendarsToDetectConflicts = new List<Calendar>() {calendar };
            }
            else
            {
                listOfCalendarsToDetectConflicts = Calendars;
            }
            
            if (conflictDetectEndTime == null)
            {
                eventInstancesToCompare = eventToSchedule.CreateInstances(DateTime.Now, eventToSchedule.EventStart.AddYears(1));
                combinedEventInstancesToCompareWith = GetCombinedEvents(DateTime.Now, eventToSchedule.EventStart.AddYears(1), listOfCalendarsToDetectConflicts);

            }
            else
            {
                eventInstancesToCompare = eventToSchedule.CreateInstances(DateTime.Now, conflictDetectEndTime.Value);
                combinedEventInstancesToCompareWith = GetCombinedEvents(DateTime.Now, conflictDetectEndTime.Value, listOfCalendarsToDetectConflicts);
            }

            if (eventInstancesToCompare != null && combinedEventInstancesToCompareWith != null)
            {
                numberOfConflicts = (GetConflicts(eventInstancesToCompare, combinedEventInstancesToCompareWith)).Count;
            }
            return ScheduleEvent(eventToSchedule, calendar);
        }

        /// <summary>
        /// The engine's pending action instances are removed before the definition is deleted from
        /// the given calendar or from DefaultCalendar. The engine is then signalled with no
        /// specific time, and the state is saved.
        /// </summary>
        public SchedulerErrorCodes RemoveEvent(EventDefinition eventToDelete, Calendar calendar = null)
        {
            m_SchedulerEngineThread.RemoveActionInstances(eventToDelete);

            var returnResult = SchedulerErrorCodes.Failed;

            if (calendar != null)
            {
                returnResult = calendar.DeleteEvent(eventToDelete);
            }
            else
            {
                returnResult = DefaultCalendar.DeleteEvent(eventToDelete);
            }

            m_SchedulerEngineThread.SignalSchedulingChange(null);
            SaveSchdulerInfoInPersistentStore();

            return returnResult;
        }

        /// <summary>
        /// Returns a temporary combined calendar that is not registered. When removal is asked for,
        /// each source calendar is found by name and ID and taken out of Calendars, and names that
        /// are not found are logged. This method does not save the state.
        /// </summary>
        public Calendar MergeCalendars(List<Calendar> calendars, bool bRemoveAfterMerging = true)
        {
            var combinedCalendar = CombineCalendars(calendars);

            if (bRemoveAfterMerging)
            {
                foreach (var calendar in calendars)
                {
                    var calendarFound = FindCalendar(calendar);
                    if (calendarFound != null)
                    {
                        Calendars.Remove(calendarFound);
                    }
                    else
                    {
                        m_Tracer.Trace("In Scheduler.MergeCalendars(). Could not find Calendar " + calendar.Name);
                    }
                }
            }

            return combinedCalendar;
        }

        /// <summary>
        /// Does nothing while the engine still has action instances to fire for the event.
        /// Otherwise it makes the default number of instances. The first instance with actions
        /// sends its first action's fire time to the engine and keeps the event. If there is no
        /// such instance, the event is removed from the first calendar that holds it, and the state
        /// is saved.
        /// </summary>
        public void DeleteThisEventIfPossible(ActionInstance actionInstance, EventID eventId)
        {
            var eventToDeleteOK = true;

            var mayBeNewInstances = m_SchedulerEngineThread.HasActionInstancesToFire(eventId, actionInstance);
            List<EventInstance> newInstances = null;
            if(!mayBeNewInstances)
            {
                var eventDefinition = GetEventDefinition(eventId);
                if (eventDefinition != null)
                {
                    newInstances = eventDefinition.CreateDeafultNumberOfInstances();                  
                }
                var foundNewInstancesToFire = false;

                if (newInstances != null && newInstances.Count > 0)
                {
                    foreach (var newInstance in newInstances)
                    {
                        if (newInstance.ActionInstances != null && newInstance.ActionInstances.Count > 0)
                        {
                            m_SchedulerEngineThread.SignalSchedulingChange(newInstance.ActionInstances[0].ExpectedFireTime);
                            foundNewInstancesToFire = true;
                            break;
                        }
                    }
                }

                if (!foundNewInstancesToFire)
                {
                    eventToDeleteOK = false;
                }
            }

            if (!eventToDeleteOK)
            {
                var foundTheEvent = false;

                foreach (var calendar in Calendars)
                {
                    // This lock is taken on the calendar object, not on Calendars' SyncRoot.
                    lock (calendar)
                    {
                        for (var eachEvent = 0; eachEvent < calendar.Events.Count; eachEvent++)
                        {
                            if (calendar.Events[eachEvent].EventId.Equals(eventId))
                            {
                                foundTheEvent = true;
                                // Only the first event with a matching EventId is removed, and the
                                // search stops at the first calendar that held it.
                                calendar.Events.RemoveAt(eachEvent);
                                break;
                            }
                        }
                    }

                    if (foundTheEvent)
                    {
                        break;
                    }
                }

                SaveSchdulerInfoInPersistentStore();
            }
        }

        /// <summary>
        /// The engine is shut down first, and the state is saved after that, including the engine's
        /// MisfiredActions.
        /// </summary>
        public void Dispose()
        {
            m_SchedulerEngineThread.Shutdown();
            SaveSchdulerInfoInPersistentStore();
        }
        
        /// <summary>
        /// Hands off to the engine, which holds the misfired action list that is saved with the
        /// calendars.
        /// </summary>
        internal void RunMisfiredActions()
        {
            m_SchedulerEngineThread.HandleMisfiredEvents();
        }
    }
}
