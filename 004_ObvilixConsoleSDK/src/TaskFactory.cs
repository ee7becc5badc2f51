/*
 * Abstract factory for tasks, schedules and time triggers. Subclasses must supply the workstation
 * set and the four-argument CreateTask; every other method has a virtual default that calls the
 * matching constructor. The trigger constructors are protected internal, so outside this assembly
 * the factory is the way to obtain triggers unless a type derives from one. Shorter monthly
 * overloads forward to the fuller virtual method, and the interval overloads start from the
 * simpler one, so overriding the called method changes both.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    public abstract class TaskFactory
    {
        #region Delegate Definitions

        /// <summary>
        /// Delegate for remoting callback to get user name
        /// </summary>
        /// <returns></returns>
        public delegate String GetCurrentUserDelegate();

        #endregion

        #region Delegates

        /// <summary>
        /// Null until SetMembershipManagerGetter stores a callback; being protected, it is there
        /// for subclasses to invoke.
        /// </summary>
        protected GetCurrentUserDelegate m_getCurrentUserDelegate;

        #endregion

        #region Additional Methods

        public void SetMembershipManagerGetter(GetCurrentUserDelegate getCurrentUserDelegate)
        {
            // Replaces any earlier callback; passing null clears it.
            m_getCurrentUserDelegate = getCurrentUserDelegate;
        }

        #endregion

        #region Main Factory Methods

        public abstract TaskWorkstations CreateTaskWorkstations(IEnumerable<WorkstationId> workstations);
        public abstract Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, 
            ETaskTense tense, ActionBehaviour taskActionBehaviour);
        public virtual Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense)
        {
            // The three-argument default builds a Task without an ActionBehaviour.
            return new Task(configuration, workstations, tense);
        }

        #endregion

        #region Naked TaskSchedule Methods

        public virtual TaskSchedule CreateTaskSchedule()
        {
            return new TaskSchedule();
        }

        #endregion

        #region Specific Trigger Methods

        public virtual OneTimeTrigger CreateOneTimeTrigger(DateTime fireTime)
        {
            return new OneTimeTrigger(fireTime);
        }

        public virtual DailyTrigger CreateDailyTrigger(DateTime fireTime)
        {
            return new DailyTrigger(fireTime);
        }

        public virtual DailyTrigger CreateDailyTrigger(DateTime fireTime, UInt16 intervalDays)
        {
            // Calls the virtual one-argument overload, so an override that returns a derived
            // trigger still gets the interval, e.g. intervalDays 3 replaces the default of 1.
            DailyTrigger trigger = CreateDailyTrigger(fireTime);
            trigger.DaysInterval = intervalDays;
            return trigger;
        }

        public virtual WeeklyTrigger CreateWeeklyTrigger(DateTime fireTime, DaysOfTheWeek weekDays)
        {
            return new WeeklyTrigger(fireTime, weekDays) 
            { 
                WeekDays = weekDays,
            };
        }

        public virtual WeeklyTrigger CreateWeeklyTrigger(DateTime fireTime, DaysOfTheWeek weekDays, UInt16 weeklyInterval)
        {
            WeeklyTrigger trigger = CreateWeeklyTrigger(fireTime, weekDays);
            trigger.WeeklyInterval = weeklyInterval;
            return trigger;
        }

        public virtual MonthlyDayOfTheWeekTrigger CreateMonthlyDayOfTheWeekTrigger(
            DateTime fireTime, DaysOfTheWeek daysOfTheWeek, WhichWeek whichWeeks)
        {
            // Defaults to every month and forwards to the four-argument overload.
            MonthsOfTheYear months = MonthsOfTheYear.AllMonths;
            return CreateMonthlyDayOfTheWeekTrigger(fireTime, daysOfTheWeek, whichWeeks, months);
        }
        
        public virtual MonthlyDayOfTheWeekTrigger CreateMonthlyDayOfTheWeekTrigger(
            DateTime fireTime, DaysOfTheWeek daysOfTheWeek, WhichWeek whichWeeks, MonthsOfTheYear months)
        {
            return new MonthlyDayOfTheWeekTrigger(fireTime, daysOfTheWeek, whichWeeks, months);
        }

        public virtual MonthlyTrigger CreateMonthlyTrigger(DateTime fireTime, Int32[] daysOfMonth)
        {
            // Defaults to every month; the overload it calls takes months before the day numbers.
            MonthsOfTheYear months = MonthsOfTheYear.AllMonths;
            return CreateMonthlyTrigger(fireTime, months, daysOfMonth);
        }
        
        public virtual MonthlyTrigger CreateMonthlyTrigger(DateTime fireTime, MonthsOfTheYear months, Int32[] daysOfMonth)
        {
            return new MonthlyTrigger(fireTime, months, daysOfMonth);
        }

        #endregion
    }
}
