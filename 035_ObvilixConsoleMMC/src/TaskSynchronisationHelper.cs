/*
 * Polls the data store's most recent status for a single workstation until a condition holds or a
 * timeout passes. Each public Wait method sleeps five seconds, adds five to an elapsed counter and
 * returns 2 once the counter exceeds the timeout in seconds. Otherwise it calls a private check
 * that returns 0 when the condition holds, and polling continues while that check returns -1. The
 * install and uninstall waits first capture a baseline core event time, so only a later service
 * start counts. Exceptions inside a wait loop are swallowed, and the status of the last completed
 * check is returned.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using System.Threading;

namespace Obvilix.Console.MMC
{
    class TaskSynchronisationHelper
    {
        #region Private Members
        Obvilix.Console.Common.Tracing m_tracer
            = new Obvilix.Console.Common.Tracing("PowerSaveLoadin", "TaskSynchronisationHelper");
        Obvilix.Console.SDK.Datastore.DataStoreAccessHelper m_dataStoreAccessHelper;
        /// <summary>
        /// Holds exactly the workstation passed to the constructor; the checks read index 0, and
        /// GetTimeIfLastEventIsServiceStart passes the whole list to GetStatusData.
        /// </summary>
        private List<Obvilix.Console.Common.WorkstationId> WorkstationIdLst;
        /// <summary>
        /// Used both as the sleep between polls and as the amount added to the elapsed counter;
        /// time spent inside a check is not counted, so a wait can run past its nominal timeout.
        /// </summary>
        const int STATUS_PULLING_DELAY_IN_SECONDS = 5;
        /// <summary>
        /// Power save status item ids built once in the constructor: IsInstalled reads Version,
        /// IsUninstalled reads LastEvent, IsLicenseSet reads License and the object-based
        /// IsStatusChanged treats Mode specially.
        /// </summary>
        StatusItemId m_sidPsVersion;
        StatusItemId m_sidPsLastEvent;
        StatusItemId m_sidPsLicense;
        StatusItemId m_sidPsMode;
        #endregion

        #region Constructors
        public TaskSynchronisationHelper(DataStoreAccessHelper dataStoreAccessHelper,
            WorkstationId i_selectedWorkstations)
        {
            this.m_dataStoreAccessHelper = dataStoreAccessHelper;
            WorkstationIdLst = new List<WorkstationId>();
            WorkstationIdLst.Add(i_selectedWorkstations);
            m_sidPsVersion = new StatusItemId(PowerSaveConstants.ProductId, "Version");
            m_sidPsLastEvent = new StatusItemId(PowerSaveConstants.ProductId, "LastEvent");
            m_sidPsLicense = new StatusItemId(PowerSaveConstants.ProductId, "License");
            m_sidPsMode = new StatusItemId(PowerSaveConstants.ProductId, "Mode");
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Waits until every non-empty expected item matches in the object-based IsStatusChanged,
        /// returning 0 on a match and 2 on timeout.
        /// </summary>
        public int WaitForStatusChanged(Dictionary<StatusItemId, Object> dictStatusItem, int timeOutInMinutes)
        {

            int retValue = 0;
            int status = -1;
            // Example: a timeout of 1 gives 60 seconds, so checks run at elapsed 5 through 60 (12
            // checks) and the 13th sleep gives 65 > 60 and returns 2; a timeout of 0 returns 2
            // after the first sleep without any check.
            int seconds = timeOutInMinutes * 60;
            // If the data store or a check throws, the empty catch ends the loop and returns the
            // status from the last completed check, which can still be -1.
            try
            {
                do
                {
                    //Give some delay since the file has been just uploaded now on the client
                    Thread.Sleep(STATUS_PULLING_DELAY_IN_SECONDS * 1000);

                    retValue = retValue + STATUS_PULLING_DELAY_IN_SECONDS;
                    if (retValue > seconds)
                    {
                        status = 2;
                        break;
                    }
                    status = IsStatusChanged(dictStatusItem);

                } while (status == -1);
            }
            catch (Exception)
            {
            }

            return status;
        }

        /// <summary>
        /// Returns 0 when every expected item that currently has a value matches, and -1 otherwise,
        /// which keeps the caller polling.
        /// </summary>
        private int IsStatusChanged(Dictionary<StatusItemId, Object> dictStatusItem)
        {
            int status = -1;
            StatusDataResult statusDataResult = m_dataStoreAccessHelper.GetStatusDataRecent();
            WorkstationStatus wksStatus;

            // A workstation absent from the recent data leaves wksStatus null, so the method
            // returns -1 and polling continues.
            statusDataResult.Data.TryGetValue(WorkstationIdLst[0], out wksStatus);
            if (wksStatus != null)
            {
                // An empty dictionary counts as matched as soon as the workstation has any recent
                // status.
                if (dictStatusItem.Count == 0)
                {
                    return 0;
                }

                Object objStatusValue;
                foreach (StatusItemId sid in dictStatusItem.Keys)
                {
                    objStatusValue = wksStatus.GetStatusItemValue(sid);
                    // Items whose current value is null or empty are skipped and do not change
                    // status, so if every item is empty the result stays -1.
                    if (objStatusValue != null && !string.IsNullOrEmpty(objStatusValue.ToString()))
                    {
                        status = -1;
                        // DateTime values must be strictly later than the expected value, with
                        // both parsed from their string forms; a current 10:05 against an expected
                        // 10:00 matches, while 10:00 does not.
                        if (objStatusValue.GetType() == typeof(DateTime))
                        {
                            DateTime st1 = DateTime.Parse(objStatusValue.ToString());
                            DateTime st2 = DateTime.Parse((dictStatusItem[sid]).ToString());
                            if (st1 > st2)
                            {
                                status = 0;
                            }
                        }
                        else
                        {
                            // Other types are compared by their string forms, so an int 5 and the
                            // string "5" match, but "05" and 5 do not.
                            string strObjStatusValue = objStatusValue.ToString();
                            if (strObjStatusValue.Equals(dictStatusItem[sid].ToString()))
                            {
                                status = 0;
                            }

                            if (status != 0)
                            {
                                // For the Mode item, a current value of "3" or "2" counts as
                                // matched whatever value was expected.
                                if (sid.Equals(m_sidPsMode) == true && ((strObjStatusValue.Equals("3")) || (strObjStatusValue.Equals("2"))))
                                {
                                    status = 0;
                                }
                            }
                        }
                        // The first mismatch stops the scan with -1, so 0 comes back only when
                        // every non-empty item matched.
                        if (status != 0)
                        {
                            break;
                        }
                    }
                }
            }
            return status;
        }
        ////// Wait for licence key status to be same as new license key status.
        public int WaitForSetLicense(string strLicenseKey, int timeOutInMinutes)
        {

            // Uses the same five-second cadence and the same timeout rule as the other waits, with
            // IsLicenseSet as its check.
            int retValue = 0;
            int status = -1;
            int seconds = timeOutInMinutes * 60;

            try
            {
                string newLicensceKey = strLicenseKey;
                do
                {
                    //Give some delay since the file has been just uploaded now on the client
                    Thread.Sleep(STATUS_PULLING_DELAY_IN_SECONDS * 1000);

                    retValue = retValue + STATUS_PULLING_DELAY_IN_SECONDS;
                    if (retValue > seconds)
                    {
                        status = 2;
                        break;
                    }
                    status = IsLicenseSet(newLicensceKey);

                } while (status == -1);
            }
            catch (Exception)
            {
            }

            return status;
        }


       /// <summary>
       /// Operator-based overload, called by ReassignPolicyActionProcessor with PolicyId and
       /// PolicyTimeStamp conditions; returns 0 on a match and 2 on timeout.
       /// </summary>
       public int WaitForStatusChanged(Dictionary<StatusItemId, StatusItemParam> dictStatusItem, int timeOutInMinutes)
        {

            int retValue = 0;
            int status = -1;
            int seconds = timeOutInMinutes * 60;
            try
            {
                do
                {
                    //Give some delay since the file has been just uploaded now on the client
                    Thread.Sleep(STATUS_PULLING_DELAY_IN_SECONDS * 1000);

                    retValue = retValue + STATUS_PULLING_DELAY_IN_SECONDS;
                    if (retValue > seconds)
                    {
                        status = 2;
                        break;
                    }
                    status = IsStatusChanged(dictStatusItem);

                } while (status == -1);
            }
            catch (Exception)
            {
            }

            return status;
        }

       /// <summary>
       /// Evaluates each item's operator against the workstation's current value and returns 0 only
       /// if the last evaluated item passed with no earlier failure.
       /// </summary>
       private int IsStatusChanged(Dictionary<StatusItemId, StatusItemParam> dictStatusItem)
       {
           int status = -1;
           StatusDataResult statusDataResult = m_dataStoreAccessHelper.GetStatusDataRecent();
           WorkstationStatus wksStatus;

           statusDataResult.Data.TryGetValue(WorkstationIdLst[0], out wksStatus);
           if (wksStatus != null)
           {
               Object objStatusValue;
               foreach (StatusItemId sid in dictStatusItem.Keys)
               {
                   objStatusValue = wksStatus.GetStatusItemValue(sid);
                   // Items with a null current value are skipped and leave status as it was.
                   if (objStatusValue != null)
                   {
                       string objStatusValueString = objStatusValue.ToString();
                       // A parse failure is swallowed, so status keeps its previous value (-1
                       // before any item passed) and the scan continues without breaking; an
                       // operator outside the switch also leaves status unchanged.
                       try
                       {
                           switch (dictStatusItem[sid].Operator)
                           {
                               // Equals compares string forms, so it also works for non-numeric
                               // values, while every other operator parses both sides with
                               // int.Parse; a current "7" with GreaterThan 5 gives 0, and "7" with
                               // LessThanEqualTo 7 gives 0.
                               case OperationEnum.Equals:
                                   if (objStatusValueString.Equals((dictStatusItem[sid].wksStatusItem).ToString()))
                                   {
                                       status = 0;
                                   }
                                   else
                                   {
                                       status = -1;
                                   }
                                   break;
                               case OperationEnum.GreaterThan:
                                   if (int.Parse(objStatusValueString) > int.Parse((dictStatusItem[sid].wksStatusItem).ToString()))
                                   {
                                       status = 0;
                                   }
                                   else
                                   {
                                       status = -1;
                                   }
                                   break;
                               case OperationEnum.GreaterThanEqualTo:
                                   if (int.Parse(objStatusValueString) >= int.Parse((dictStatusItem[sid].wksStatusItem).ToString()))
                                   {
                                       status = 0;
                                   }
                                   else
                                   {
                                       status = -1;
                                   }
                                   break;
                               case OperationEnum.LessThan:
                                   if (int.Parse(objStatusValueString) < int.Parse((dictStatusItem[sid].wksStatusItem).ToString()))
                                   {
                                       status = 0;
                                   }
                                   else
                                   {
                                       status = -1;
                                   }
                                   break;
                               case OperationEnum.LessThanEqualTo:
                                   if (int.Parse(objStatusValueString) <= int.Parse((dictStatusItem[sid].wksStatusItem).ToString()))
                                   {
                                       status = 0;
                                   }
                                   else
                                   {
                                       status = -1;
                                   }
                                   break;
                               // Unlike Equals, NotEquals compares parsed ints, so "07" against 7
                               // counts as equal here and gives -1.
                               case OperationEnum.NotEquals:
                                   if (int.Parse(objStatusValueString) != int.Parse((dictStatusItem[sid].wksStatusItem).ToString()))
                                   {
                                       status = 0;
                                   }
                                   else
                                   {
                                       status = -1;
                                   }
                                   break;
                           }
                           
                           // The first failing condition stops the scan with -1.
                           if (status == -1)
                           {
                               break;
                           }
                       }
                       catch (Exception)
                       {
                       }
                   }
               }
           }
           return status;
       }

       /// <summary>
       /// Returns -1 while the workstation is absent or its License item is null or empty;
       /// otherwise it returns 0 only when the stored value Equals the requested key.
       /// </summary>
       private int IsLicenseSet(string strNewLicenseKey)
       {
           int status = -1;

           StatusDataResult statusDataResult = m_dataStoreAccessHelper.GetStatusDataRecent();
           WorkstationStatus wksStatus;

           statusDataResult.Data.TryGetValue(WorkstationIdLst[0], out wksStatus);
           if (wksStatus != null)
           {
               Object objValue = wksStatus.GetStatusItemValue(m_sidPsLicense);
               if (objValue == null || string.IsNullOrEmpty(objValue.ToString()))
               {
                   return -1;
               }

               status = (objValue.Equals(strNewLicenseKey)) ? 0 : -1;
           }
           return status;
       }

        /// <summary>
        /// Wait for install status on this workstaion by pulling the Data Server and compare with targeted status.
        /// </summary>
        /// <param name="timeOutInMinutes">How long should the method wait</param>
        /// <returns>Indicates exit status 0 for target status matched and 2 for timeout</returns>
        public int WaitForInstall(int timeOutInMinutes, bool bActionNeedRestart)
        {
            // When bActionNeedRestart is set, the baseline is the current service-start time, if
            // any, and IsInstalled then needs a newer start; otherwise the baseline is null and
            // only the version is checked.
            int retValue = 0;
            int status = -1;
            int seconds = timeOutInMinutes * 60;

            try
            {
                // get Last event time
                DateTime? lastEventDateTime = bActionNeedRestart ? GetTimeIfLastEventIsServiceStart() : null;

                do
                {
                    //Give some delay since the file has been just uploaded now on the client
                    Thread.Sleep(STATUS_PULLING_DELAY_IN_SECONDS * 1000);

                    retValue = retValue + STATUS_PULLING_DELAY_IN_SECONDS;
                    if (retValue > seconds)
                    {
                        status = 2;
                        break;
                    }

                    status = IsInstalled(lastEventDateTime, bActionNeedRestart);

                } while (status == -1);
            }
            catch (Exception)
            {
            }

            return status;
        }

        /// <summary>
        /// Ready only when the restart condition, if required, holds and the Version item equals
        /// PowerSaveConstants.AssemblyVersion; an empty or different version keeps -1.
        /// </summary>
        private int IsInstalled(DateTime? lastEventDateTime, bool bActionNeedRestart)
        {
            int status = -1;

            StatusDataResult statusDataResult = m_dataStoreAccessHelper.GetStatusDataRecent();
            WorkstationStatus wksStatus;

            statusDataResult.Data.TryGetValue(WorkstationIdLst[0], out wksStatus);
            if (wksStatus != null)
            {
                if (bActionNeedRestart)
                {
                    status = IsFCAServiceStarted(wksStatus, lastEventDateTime);
                }
                else
                {
                    status = 0;
                }

                if (status == 0)
                {
                    Object objValue = wksStatus.GetStatusItemValue(m_sidPsVersion);
                    if (objValue != null && !string.IsNullOrEmpty(objValue.ToString()))
                    {
                        status = (objValue.ToString().Equals(PowerSaveConstants.AssemblyVersion)) ? 0 : -1;
                    }
                    else
                    {
                        status = -1;
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Wait for the Uninstall event on this workstaion by pulling the Data Server and compare with targeted event id.
        /// </summary>
        /// <param name="timeOutInMinutes">How long should the method wait</param>
        /// <returns>Indicates exit status 0 for target status matched and 2 for timeout</returns>
        public int WaitForUnInstallEvent(int timeOutInMinutes)
        {
            // Unlike WaitForInstall, this wait always captures the service-start baseline before
            // polling, so IsUninstalled needs a start event newer than it.
            int retValue = 0;
            int result = -1;
            int seconds = timeOutInMinutes * 60;

            try
            {
                // get Last event time
                DateTime? lastEventDateTime = GetTimeIfLastEventIsServiceStart();

                do
                {
                    //Give some delay since the file has been just uploaded now on the client
                    Thread.Sleep(STATUS_PULLING_DELAY_IN_SECONDS * 1000);

                    retValue = retValue + STATUS_PULLING_DELAY_IN_SECONDS;
                    if (retValue > seconds)
                    {
                        result = 2;
                        break;
                    }

                    result = IsUninstalled(lastEventDateTime);

                } while (result == -1);
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Requires a service start newer than the baseline and then looks at the LastEvent item.
        /// </summary>
        private int IsUninstalled(DateTime? lastEventDateTime)
        {
            int status = -1;

            StatusDataResult statusDataResult = m_dataStoreAccessHelper.GetStatusDataRecent();
            WorkstationStatus wksStatus;

            statusDataResult.Data.TryGetValue(WorkstationIdLst[0], out wksStatus);
            if (wksStatus != null)
            {
                status = IsFCAServiceStarted(wksStatus, lastEventDateTime);
                if (status == 0)
                {
                    Object objValue = wksStatus.GetStatusItemValue(m_sidPsLastEvent);
                    if (objValue != null && !string.IsNullOrEmpty(objValue.ToString()))
                    {
                        int loadInEvent = int.Parse(objValue.ToString());
                        // Inside the range 1001 to 1038, only 1022 gives 0 and the rest give -1; a
                        // value outside the range leaves the 0 from IsFCAServiceStarted, so 1022
                        // and 2000 both finish while 1010 keeps polling.
                        if (loadInEvent > 1000 && loadInEvent < 1039)
                        {
                            bool bContinue = false;

                            bContinue = (loadInEvent == 1022) ? true : false;
                            status = (bContinue) ? 0 : -1;
                        }
                    }
                    else
                    {
                        status = -1;
                    }
                }
            }
            return status;
        }

        #region Inline Functions
        /// <summary>
        /// Returns last event time with service start event
        /// </summary>
        /// <returns></returns>
        private DateTime? GetTimeIfLastEventIsServiceStart()
        {
            // Reads status under CoreLoadinProductId, not the power save product id used by the
            // other checks.
            StatusDataResult result = m_dataStoreAccessHelper.GetStatusData(PowerSaveConstants.CoreLoadinProductId, WorkstationIdLst);
            // The list holds one workstation: a missing or empty last event returns null, event
            // 1300 returns its parsed date (or null when the date is empty), and any other event
            // falls through to null.
            foreach (WorkstationStatus wkstatus in result.Data.Values)
            {
                object oLastEvent = wkstatus.GetStatusItemValue(PowerSaveConstants.sidLastCoreEventStatus);
                if (oLastEvent == null || string.IsNullOrEmpty(oLastEvent.ToString()))
                {
                    return null;
                }
                int iLastEvent = int.Parse(oLastEvent.ToString());

                if (iLastEvent == 1300)
                {
                    object oDateTimeStatus = wkstatus.GetStatusItemValue(PowerSaveConstants.sidCoreEventDateTimeStatus);
                    if (oDateTimeStatus == null || string.IsNullOrEmpty(oDateTimeStatus.ToString()))
                    {
                        return null;
                    }
                    return DateTime.Parse(oDateTimeStatus.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Check for FCA service is started or not
        /// </summary>
        /// <param name="wksStatus">WorkstationStatus</param>
        /// <param name="lastEventDateTime">Last event time</param>
        /// <returns>0 if service started and its event time is GT lastevent time</returns>
        int IsFCAServiceStarted(WorkstationStatus wksStatus, DateTime? lastEventDateTime)
        {
            int status = -1;

            object oLastEvent = wksStatus.GetStatusItemValue(PowerSaveConstants.sidLastCoreEventStatus);
            if (oLastEvent == null || string.IsNullOrEmpty(oLastEvent.ToString()))
            {
                return -1;
            }

            int iLastEvent = int.Parse(oLastEvent.ToString());
            // Only a last core event of 1300 can give 0; anything else returns -1 right away.
            status = (iLastEvent == 1300) ? 0 : -1;

            if (status == 0)
            {
                object oDateTimeStatus = wksStatus.GetStatusItemValue(PowerSaveConstants.sidCoreEventDateTimeStatus);
                // Without a baseline, or without an event date, any event 1300 counts; otherwise
                // the event date must be strictly later, so a baseline of 10:00 with an event at
                // 10:05 gives 0 and an event at 10:00 gives -1.
                if (oDateTimeStatus != null && lastEventDateTime != null && !string.IsNullOrEmpty(lastEventDateTime.ToString()))
                {
                    DateTime dtDateTimeStatus = DateTime.Parse(oDateTimeStatus.ToString());
                    status = (dtDateTimeStatus > (DateTime)lastEventDateTime) ? 0 : -1;
                }
            }
            return status;
        }
        #endregion
        #endregion
    }
}
