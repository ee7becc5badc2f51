/*
 * Turns a workstation's stream of power events into half-hour savings and consumption summary
 * rows. ProcessEvent filters each event against the workstation's last event id and time. It may
 * also expand the previous event's extra XML into timed native events, then hands each resulting
 * event to UpdateWksSavingsAndConsumption. That method cuts the span since the last event at each
 * midnight and at each power cost slot boundary. Each piece is charged to the current rows by the
 * previous power action state on the shared WorkstationDetails, with rows closed and opened on
 * 30-minute boundaries; LastEventTime, LastEventId and LastExtraDataXmlDoc then advance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// Holds one workstation's details and its two summary lists, and mutates all three as events
	/// are processed; the last element of each list is the row currently being filled.
	/// </summary>
	internal class WksSavingsAndConsumptionSummaries
	{
		#region private members

		private const int SUMMARY_INTERVAL_IN_MINUTES = 30; // summaries are kept in half hour slots
		/// <summary>
		/// Divisor turning watt-hours into kilowatt-hours, so every energy figure below is hours ×
		/// watts / 1000.
		/// </summary>
		private const double WATT_TO_KW_DIV_FACTOR = 1000.0;

		/// <summary>
		/// Shared state read and written by every update: last event id, time and extra XML,
		/// previous power actions, power data and cost slots.
		/// </summary>
		private WorkstationDetails _WorkstationDetails;
		/// <summary>
		/// Savings rows in time order; the trailing rows that share a SummaryDate and StartMinutes
		/// form the open half-hour slot, one row per power save mode.
		/// </summary>
		private List<PowerSavingsSummary> _PowerSavingsSummaries;
		/// <summary>
		/// Consumption rows in time order with a single open row, the last one.
		/// </summary>
		private List<PowerConsumptionSummary> _PowerConsumptionSummaries;
		private bool _EventsProcessed = false;// set to true, if one or more events are processed and LastEventid and LastEventTime is updated
		Common.Tracing m_tracer = new Common.Tracing("Power Save", "Power Save Loadin"); // Tracing variable

		#endregion

		#region public constructors

		/// <summary>
		/// The lists are stored by reference, not copied, so rows added or changed here show up in
		/// the caller's lists.
		/// </summary>
		public WksSavingsAndConsumptionSummaries(WorkstationDetails workstationDetails, List<PowerSavingsSummary> powerSavingsSummaries,
			List<PowerConsumptionSummary> powerConsumptionSummaries)
		{
			_WorkstationDetails = workstationDetails;
			_PowerSavingsSummaries = powerSavingsSummaries;
			_PowerConsumptionSummaries = powerConsumptionSummaries;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Processes one batch in list order; each event either is skipped or advances
		/// LastEventTime, so later events are measured from the last accepted one.
		/// </summary>
		public void ProcessEvent(List<SDK.ProductEvent> wksProductEvents, PowerData defaultECPPowerData)
		{
			// Reset per batch so EventsProcessed reports only this call.
			_EventsProcessed = false;
			// For the number of events that has been gathered in this batch, Iterates thru and updates the savings and consumption event by event
			foreach (SDK.ProductEvent productEvent in wksProductEvents) // workstaion states
			{
				//Ignore these events if this wks is not powersave installed yet or the last event was 1022
				if (!_WorkstationDetails.IsPowerSaveInstalled || _WorkstationDetails.LastEventId == 1022)
				{
					// A skipped event leaves LastEventId and LastEventTime unchanged, so the next
					// event is still measured from the earlier accepted one.
					if (productEvent.EventId.EventCode == 1206)
						continue;	//continue foreach
					else if (productEvent.EventId.EventCode == 1212)
						continue;	//continue foreach
				}

				// These filters drop repeat events after states with the same effect; skipping
				// them keeps the time since the earlier event charged to its state instead of
				// starting a new span.
				if (_WorkstationDetails.IsPowerSaveInstalled)
				{
					//Ignore duplicate events that dont have to give any savings and consumption.
					if (productEvent.EventId.EventCode == 1212 &&
						(_WorkstationDetails.LastEventId == 1016 ||
						 _WorkstationDetails.LastEventId == 1206))
						continue;	//continue foreach
					else if (productEvent.EventId.EventCode == 1206 &&
						_WorkstationDetails.LastEventId == 1016)
						continue;	//continue foreach
					else if (productEvent.EventId.EventCode == 1206 &&
						(_WorkstationDetails.LastEventId == 1033 ||
						 _WorkstationDetails.LastEventId == 1034))
						continue;	//continue foreach
					else if (productEvent.EventId.EventCode == 1035 &&
						(_WorkstationDetails.LastEventId == 1212 ||
						 _WorkstationDetails.LastEventId == 1206 ||
						 _WorkstationDetails.LastEventId == 1016))
						continue;	//continue foreach

					//Restart event carries its actual time in the xml data as a UTC file time
					if (productEvent.EventId.EventCode == 1035)
					{
						// Any failure reading the EventTime attribute, such as a missing document
						// or a non-numeric value, drops the whole event; if the attribute is
						// simply absent, LogTime is left as it was.
						try
						{
							XmlDocument xmlData = productEvent.XmlData;
							foreach (XmlAttribute att in xmlData.DocumentElement.Attributes)
							{
								if (att.Name == "EventTime")
								{
									// FromFileTimeUtc reads the value as 100-nanosecond ticks
									// since the start of 1601 UTC.
									productEvent.LogTime = DateTime.FromFileTimeUtc(long.Parse(att.Value));
								}
							}
						}
						catch (Exception)
						{
							continue;
						}
					}

					//if the Event has time less than the lastevent time in db(some earlier event has been missed or time mismatch) then ignore
					if (_WorkstationDetails.LastEventTime > productEvent.LogTime)
						continue; // foreach
				}

				//if Workstation Data is not available yet, initialize with default ECP data
				if (_WorkstationDetails.PowerData == null)
				{
					// Gives the watt figures used by the kWh calculations a value before any span
					// is charged.
					_WorkstationDetails.PowerData = defaultECPPowerData;
				}

				//Parse the Extra field if last power action was FULL, so that native events can be saved
				//If no native events are present then save the event itself
				if (_WorkstationDetails.PrevPowerActionMode == EPowerSaveMode.full)
				{
					if (_WorkstationDetails.LastExtraDataXmlDoc != null)
					{
						// Returns the native events that occurred between the last event and this
						// one, plus the last event and this event, already in time order; an empty
						// list means no expansion and the event is processed alone below.
						List<ProductEvent> nativeAuditEvents = ParseLastEventExtraDataXml(productEvent);
						if (nativeAuditEvents != null && nativeAuditEvents.Count > 0)
						{
							foreach (ProductEvent nativeAuditEvent in nativeAuditEvents)
							{
								// Each replayed event advances LastEventTime and LastEventId, so
								// the native events split the span into pieces charged one after
								// another.
								UpdateWksSavingsAndConsumption(nativeAuditEvent.EventId.EventCode, nativeAuditEvent.LogTime, nativeAuditEvent.XmlData);
								_EventsProcessed = true;
							}
							// The current event is the last entry of the expanded list, so it must
							// not be processed again.
							continue; // foreach
						}
					}
				}

				// Plain path: charge the whole span since the last event, then make this event the
				// new last event.
				UpdateWksSavingsAndConsumption(productEvent.EventId.EventCode, productEvent.LogTime, productEvent.XmlData);
				_EventsProcessed = true;
			}
		}

		// Convert the native event times in the extra xml of the last event (seconds from the last event time) in form of
		// productEvent objects and return them, followed by the current product event
		private List<ProductEvent> ParseLastEventExtraDataXml(ProductEvent productEvent)
		{
			// Filled in time order; if anything inside the try throws, whatever was added so far
			// is returned.
			List<ProductEvent> productEvents = new List<ProductEvent>();	//return value

			try
			{
				XmlDocument extraDataXml = _WorkstationDetails.LastExtraDataXmlDoc;
				// Keyed by seconds after the last event, so iteration runs in ascending time; a
				// repeated key keeps the later assignment.
				SortedDictionary<int, EPowerSaveEvent> nativeEvents = new SortedDictionary<int, EPowerSaveEvent>();
				int psAudit = 0;

				if (extraDataXml != null && extraDataXml.DocumentElement != null && extraDataXml.DocumentElement.Attributes != null)
				{
					int nativeEvent1, nativeEvent2, nativeEvent3;
					nativeEvent1 = nativeEvent2 = nativeEvent3 = 0;
					// A missing attribute makes Value throw, which the catch turns into an empty
					// result so the caller processes the event alone. A non-numeric value leaves
					// 0, which is treated as an event at the last event time.
					Int32.TryParse(extraDataXml.DocumentElement.Attributes["M"].Value, out nativeEvent1);
					Int32.TryParse(extraDataXml.DocumentElement.Attributes["S"].Value, out nativeEvent2);
					Int32.TryParse(extraDataXml.DocumentElement.Attributes["H"].Value, out nativeEvent3);
					Int32.TryParse(extraDataXml.DocumentElement.Attributes["O"].Value, out psAudit);
					// Ties overwrite in M, S, H order: with M = S = 120, only the standby entry
					// remains at 120 seconds.
					nativeEvents.Add(nativeEvent1, EPowerSaveEvent.Native_MonitorOff);
					nativeEvents[nativeEvent2] = EPowerSaveEvent.Native_Standby;
					nativeEvents[nativeEvent3] = EPowerSaveEvent.Native_Hibernate;
				}

				//change ticks to seconds. Native events are just seconds from last event
				double numSecondsFromLastEvent = (productEvent.LogTime - _WorkstationDetails.LastEventTime).TotalSeconds;
				// Becomes true once the last product event has been placed in the list, or once a
				// native event at second 0 has replaced it.
				bool hasSwitched = false;

				if (nativeEvents != null && nativeEvents.Count > 0)
				{
					// Negative offsets mean the native event did not occur. Offsets at or past the
					// current event end the loop because later keys are larger. Example: current
					// event 300 s after the last one with M = 60, S = -1, H = 400 gives monitor
					// off at 60 s, and hibernate is dropped.
					foreach (KeyValuePair<int, EPowerSaveEvent> item in nativeEvents)
					{
						//ignore the negative native events i.e native event did not occur
						if (item.Key < 0)
							continue;

						//ignore native events at or after the current product event time
						if (item.Key >= numSecondsFromLastEvent)
							break;

						int currNativeEvent = (int)item.Value;
						EPowerSaveEvent eNativeEventToAdd = EPowerSaveEvent.Unknown;
						// With the O attribute equal to 1, a native event at least as strong as
						// the last power save event is replaced by its native counterpart from
						// IsNativeEventGreaterOrEqual; otherwise the native event code is kept as
						// read.
						bool hasNativeEventSwitched = (psAudit == 1 && IsNativeEventGreaterOrEqual(_WorkstationDetails.LastEventId, currNativeEvent, out eNativeEventToAdd));

						if (hasNativeEventSwitched)
						{
							currNativeEvent = (int)eNativeEventToAdd;
						}

						// A native event at second 0 is stamped at the last event time, ahead of
						// any copy of the last event.
						if (item.Key == 0) // first simulation at '0'
						{
							ProductEvent currEvent = new ProductEvent();
							currEvent.EventId = new ProductEventId(productEvent.EventId.ProductId, currNativeEvent);
							// Carries no XmlData, so if this event is later the last event, the
							// next ProcessEvent finds no extra XML and does not expand again.
							currEvent.LogTime = _WorkstationDetails.LastEventTime;
							productEvents.Add(currEvent);

							if (!hasSwitched)
							{
								if (hasNativeEventSwitched)
									hasSwitched = true;
							}
						}
						else 
						{
							//no switch happened so far, then add the last Product event to db
							if (!hasSwitched)	
							{
								ProductEvent prevEvent = new ProductEvent();
								// Re-emits the last product event, with its own extra XML, at its
								// original time, so the span up to the first native event is
								// charged to it.
								prevEvent.EventId = new ProductEventId(productEvent.EventId.ProductId, _WorkstationDetails.LastEventId);
								prevEvent.LogTime = _WorkstationDetails.LastEventTime;
								prevEvent.XmlData = _WorkstationDetails.LastExtraDataXmlDoc;
								productEvents.Add(prevEvent);
								hasSwitched = true;
							}
							ProductEvent newEvent = new ProductEvent();
							newEvent.EventId = new ProductEventId(productEvent.EventId.ProductId, currNativeEvent);
							// Example: last event at 10:00:00 and key 90 gives a native event at
							// 10:01:30.
							newEvent.LogTime = _WorkstationDetails.LastEventTime + new TimeSpan(0, 0, item.Key); // true native event time
							productEvents.Add(newEvent);
						}
					}
				}

				//no switch happened but native events were added, so add the last product event again
				if (!hasSwitched && productEvents.Count > 0)
				{
					ProductEvent prevEvent = new ProductEvent();
					prevEvent.EventId = new ProductEventId(productEvent.EventId.ProductId, _WorkstationDetails.LastEventId);
					prevEvent.LogTime = _WorkstationDetails.LastEventTime;
					prevEvent.XmlData = _WorkstationDetails.LastExtraDataXmlDoc;
					productEvents.Add(prevEvent);
				}

				// The current event closes the list, so the span after the last native event is
				// charged and this event becomes the last event.
				productEvents.Add(productEvent);
			}
			catch (Exception)
			{
			}

			return productEvents;
		}

		//returns true if the native event is equal or superior to the power save event and gives the native event to add
		private bool IsNativeEventGreaterOrEqual(int psEvent, int nativeEvent, out EPowerSaveEvent eNativeEventToAdd)
		{
			bool greaterOrEqual = false;
			eNativeEventToAdd = EPowerSaveEvent.Unknown;
			try
			{
				EPowerSaveEvent ePSEvent = (EPowerSaveEvent)psEvent;
				EPowerSaveEvent eNativeEvent = (EPowerSaveEvent)nativeEvent;

				//native Monitor off, Standby and Hibernate are superior to MonitorOff
				if ((ePSEvent == EPowerSaveEvent.MonitorOff) &&
					(eNativeEvent == EPowerSaveEvent.Native_MonitorOff || eNativeEvent == EPowerSaveEvent.Native_Standby || eNativeEvent == EPowerSaveEvent.Native_Hibernate))
				{
					eNativeEventToAdd = EPowerSaveEvent.Native_MonitorOff;
					greaterOrEqual = true;
				}
				else if ((ePSEvent == EPowerSaveEvent.AboutToStandby) && //native Standby and Hibernate are superior to AboutToStandby
					(eNativeEvent == EPowerSaveEvent.Native_Standby || eNativeEvent == EPowerSaveEvent.Native_Hibernate))
				{
					eNativeEventToAdd = EPowerSaveEvent.Native_Standby;
					greaterOrEqual = true;
				}
				else if ((ePSEvent == EPowerSaveEvent.AboutToHibernate || ePSEvent == EPowerSaveEvent.AboutToShutdown) && //native Hibernate is superior to AboutToHibernate and AboutToShutdown
					(eNativeEvent == EPowerSaveEvent.Native_Hibernate))
				{
					eNativeEventToAdd = EPowerSaveEvent.Native_Hibernate;
					greaterOrEqual = true;
				}
				else
				{
					eNativeEventToAdd = EPowerSaveEvent.Unknown;
				}
			}
			catch (Exception)
			{
			}
			return greaterOrEqual;
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Used only when the first summaries are created, to pick the cost id in force at the
		/// event time.
		/// </summary>
		private int GetPowerCostIdForCurrentEvent(DateTime currEventTime)
		{
			int RetPowerCostId = 1; // Default
			if (null == _WorkstationDetails.DaysCostTimeSlots)
				return RetPowerCostId;

			DateTime evtday = new DateTime(currEventTime.Year, currEventTime.Month, currEventTime.Day, 0, 0, 0);
			double eventMinutes = (currEventTime - evtday).TotalMinutes;
			// Turns DayOfWeek into a single-bit flag: Sunday (0) gives 1, Monday gives 2, Saturday
			// gives 64.
			DaysOfTheWeek eventDayOfWeek = (DaysOfTheWeek)(short)Math.Pow(2, (int)currEventTime.DayOfWeek);
			if (!_WorkstationDetails.DaysCostTimeSlots.Data.ContainsKey(eventDayOfWeek))
				return RetPowerCostId;
			DayCostTimeSlots daysCostTimeSlots = _WorkstationDetails.DaysCostTimeSlots.Data[eventDayOfWeek];
			// Takes the first slot whose end is at or after the event minute, which relies on
			// slots being listed in time order. Example: 14:30 is 870 minutes; with slots ending
			// at 480, 1080 and 1440, the slot ending at 1080 supplies the id.
			foreach(CostTimeSlot slot in daysCostTimeSlots.CostTimeSlots)
			{
				if (slot.EndTimeInMinutes >= eventMinutes)
				{
					RetPowerCostId = slot.PowerCostId;
					break;
				}		
			}
			return RetPowerCostId;
		}
		
		/// <summary>
		/// Cuts the span from lastEventTime to currEventTime into pieces that each end inside one
		/// cost slot of lastEventTime's weekday, returning each piece's end time and cost. Returns
		/// an empty list when there are no slots for that day, and then nothing is charged for the
		/// span.
		/// </summary>
		private List<CostTimeSplit> SplitCostEventTime(DateTime currEventTime, DateTime lastEventTime)
		{
			List<CostTimeSplit> evtRetListList = new List<CostTimeSplit>();

			DateTime evtday = new DateTime(lastEventTime.Year, lastEventTime.Month, lastEventTime.Day, 0, 0, 0);
			//minutes since 12am
			double lastEventMinutes = (lastEventTime - evtday).TotalMinutes;
			// Measured from midnight of the last event's day, so a per-day part ending at the next
			// midnight gives 1440.
			double currEventMinutes = (currEventTime - evtday).TotalMinutes;

			DaysOfTheWeek eventDayOfWeek = (DaysOfTheWeek)(short)Math.Pow(2, (int)evtday.DayOfWeek);
			if (null == _WorkstationDetails.DaysCostTimeSlots || null == _WorkstationDetails.DaysCostTimeSlots.Data ||
                !(_WorkstationDetails.DaysCostTimeSlots.Data.ContainsKey(eventDayOfWeek)))
			{
				return evtRetListList;
			}
			DayCostTimeSlots daysCostTimeSlots = _WorkstationDetails.DaysCostTimeSlots.Data[eventDayOfWeek];
			bool bSplitDone = false;
			foreach(CostTimeSlot slot in daysCostTimeSlots.CostTimeSlots)
			{
				// Selects slots that overlap the span, boundaries included. Example: last 07:50
				// (470), current 09:10 (550), slots 0–480 and 480–1440 give a piece ending at
				// 08:00 with the first slot's cost and a piece ending at 09:10 with the second's.
				if (slot.EndTimeInMinutes >= lastEventMinutes && slot.StartTimeInMinutes <= currEventMinutes)
				{
					CostTimeSplit evtSplit = new CostTimeSplit();
					if (!bSplitDone)
					{
						// The first overlapping slot ends its piece at the slot end or the current
						// time, whichever is earlier.
						double RetTimeInMinutes = (slot.EndTimeInMinutes > currEventMinutes)?(currEventMinutes):slot.EndTimeInMinutes;
						evtSplit.EventTime = evtday.AddMinutes(RetTimeInMinutes);
						evtSplit.PowerCostId = slot.PowerCostId;
						evtSplit.PowerCost = slot.PowerCost;
						evtRetListList.Add(evtSplit);
						bSplitDone = true;
					}
					else
					{
						if (slot.EndTimeInMinutes <= currEventMinutes)
						{
							evtSplit.EventTime = evtday.AddMinutes(slot.EndTimeInMinutes);
							evtSplit.PowerCostId = slot.PowerCostId;
							evtSplit.PowerCost = slot.PowerCost;
							evtRetListList.Add(evtSplit);
						}
						else if (slot.EndTimeInMinutes > currEventMinutes)
						{
							evtSplit.EventTime = evtday.AddMinutes(currEventMinutes);
							evtSplit.PowerCostId = slot.PowerCostId;
							evtSplit.PowerCost = slot.PowerCost;
							evtRetListList.Add(evtSplit);
							break;
						}
					}
				}
			}
			return evtRetListList;
		}
		
		/// <summary>
		/// Charges the span from LastEventTime to eventTime to the summaries under the previous
		/// state, then records this event as the last event. Called by ProcessEvent for each
		/// accepted or replayed event.
		/// </summary>
		public void UpdateWksSavingsAndConsumption(int eventId, DateTime eventTime, XmlDocument extraDataXmlDoc)
		{
			// Summaries exist only after a first event; until then the else branch below opens
			// them and charges nothing.
			if (_PowerSavingsSummaries.Count > 0 && _PowerConsumptionSummaries.Count > 0)
			{
				List<DateTime> currEventTimeParts; //Time parts between last event and current event, each part is < 24hrs
				SplitCurrentEventIntoPerDayEvents(_WorkstationDetails.LastEventTime, eventTime, out currEventTimeParts);

				for (int index = 0; index < currEventTimeParts.Count; index++)
				{
					DateTime currRetEventTime = currEventTimeParts[index];
					// Uses the LastEventTime advanced by the previous piece, so each day part
					// starts where the earlier one ended.
					List<CostTimeSplit> currEventCostSplit = SplitCostEventTime(currRetEventTime, _WorkstationDetails.LastEventTime);
					foreach(CostTimeSplit currSplit in currEventCostSplit)
					{
						// Each piece is charged at its own slot's cost id, which the update
						// methods copy onto the rows they touch.
						_WorkstationDetails.PowerCostId = currSplit.PowerCostId;
						currRetEventTime = currSplit.EventTime;
						// Every part but the last ends at midnight, so the summaries treat the split
						// ending there as minute 1440 instead of 0.
						bool bSplitPartOfCurrEvent = (index != currEventTimeParts.Count - 1) && currSplit.EventTime == currEventTimeParts[index];
						UpdateWorkstationSavings(currRetEventTime, bSplitPartOfCurrEvent);
						UpdateWorkstationConsumption(currRetEventTime, bSplitPartOfCurrEvent);
						// Advancing here makes the next piece's duration run from this piece's end
						// rather than from the original last event.
						_WorkstationDetails.LastEventTime = currRetEventTime;
					}
					
				}

				// Set even when no cost pieces were produced, so the next event is still measured
				// from this one.
				_WorkstationDetails.LastEventTime = eventTime;
				_WorkstationDetails.LastEventId = eventId;
				_WorkstationDetails.LastExtraDataXmlDoc = extraDataXmlDoc;
			}
			else	//no earlier summaries are present for this workstation, so create new summaries
			{
				// Opens the first rows at the half-hour slot containing the event; PowerSaveMode
				// starts as disable, which the savings update later replaces with the previous
				// power action mode.
				_WorkstationDetails.PowerCostId = GetPowerCostIdForCurrentEvent(eventTime);
                _WorkstationDetails.LastEventTime = eventTime;
				_WorkstationDetails.LastEventId = eventId;
				_WorkstationDetails.LastExtraDataXmlDoc = extraDataXmlDoc;

				{
					int startTimeInMinutes = GetStartTimeInMinutes(eventTime);
					{
						PowerSavingsSummary wksPowerSavingsSummary = new PowerSavingsSummary();
						wksPowerSavingsSummary.WorkstationIdCode = _WorkstationDetails.Id;
						wksPowerSavingsSummary.SummaryDate = eventTime.Date;
						wksPowerSavingsSummary.StartMinutes = Convert.ToInt16(startTimeInMinutes);
						wksPowerSavingsSummary.PowerSaveMode = EPowerSaveMode.disable;
                        wksPowerSavingsSummary.PowerCostId = _WorkstationDetails.PowerCostId;
						_PowerSavingsSummaries.Add(wksPowerSavingsSummary);

						PowerConsumptionSummary wksPowerConsumptionSummary = new PowerConsumptionSummary();
						wksPowerConsumptionSummary.WorkstationIdCode = _WorkstationDetails.Id;
						wksPowerConsumptionSummary.SummaryDate = eventTime.Date;
						wksPowerConsumptionSummary.StartMinutes = Convert.ToInt16(startTimeInMinutes);
						wksPowerConsumptionSummary.PowerCostId = _WorkstationDetails.PowerCostId;
						_PowerConsumptionSummaries.Add(wksPowerConsumptionSummary);

						// Marks the workstation as installed, which turns on the duplicate and
						// out-of-order filters in ProcessEvent.
						_WorkstationDetails.IsPowerSaveInstalled = true;
					}
				}
			}
		}

		//supposig the last event time and current event time is 17-06-2009-23:59:59:999 and is till
		//19-06-2009-02-00:00:00:000, this time diff is not valid for one pm duration, there is another day involved
		// so the current event time has to be split the number of days + 1 (current) part
		private void SplitCurrentEventIntoPerDayEvents(DateTime lastEventTime, DateTime currEventTime, out List<DateTime> currEventTimeParts)
		{
			// Starts from midnight of the last event's day and adds each following midnight up to
			// the current event's date, then the event time itself. Example: last event 23:00 on
			// day D and current event 02:00 on day D+2 gives D+1 00:00, D+2 00:00, D+2 02:00. If
			// both fall on the same date, only the event time is returned.
			DateTime lastTime = lastEventTime.Date;
			currEventTimeParts = new List<DateTime>();
			// first do the split
			while (lastTime < currEventTime.Date)
			{
				lastTime = lastTime.AddDays(1);
				currEventTimeParts.Add(lastTime);
			}
			currEventTimeParts.Add(currEventTime);
		}

		/// <summary>
		/// Requires a non-empty savings list. Charges the time since LastEventTime to the open
		/// slot's rows, or closes them at the last 30-minute boundary and opens a new row when the
		/// event is 30 or more minutes past the slot start.
		/// </summary>
		private void UpdateWorkstationSavings(DateTime currentEventTime, bool bSplitPartOfCurrEvent)
		{
			List<PowerSavingsSummary> currAndPrevPowerSavingsSummary = new List<PowerSavingsSummary>();
			int count;
			// Collects the open slot's rows from the end backwards, so index 0 is the newest row
			// and index 1, if present, the row before it in the same slot.
			for (count = _PowerSavingsSummaries.Count - 1; count >= 0; count--)
			{
				if (currAndPrevPowerSavingsSummary.Count != 0)
				{
					if (currAndPrevPowerSavingsSummary[0].SummaryDate != _PowerSavingsSummaries[count].SummaryDate
							||
						currAndPrevPowerSavingsSummary[0].StartMinutes != _PowerSavingsSummaries[count].StartMinutes)
						break;
				}
				currAndPrevPowerSavingsSummary.Add(_PowerSavingsSummaries[count]);
			}

			if (currAndPrevPowerSavingsSummary.Count == 1)
			{
				PowerSavingsSummary powerSavingsSummary = currAndPrevPowerSavingsSummary[0];
				// Only a single-row slot whose row already has a real mode different from the
				// previous power action mode gets a second row, so each mode in a half hour has
				// its own row.
				if (_WorkstationDetails.PrevPowerActionMode != EPowerSaveMode.disable ||
					(_WorkstationDetails.PrevNativePowerAction != PowerAction.notPowerSaving && (int)powerSavingsSummary.PowerSaveMode == 0))
				{
					if(powerSavingsSummary.PowerSaveMode != EPowerSaveMode.disable && 
						powerSavingsSummary.PowerSaveMode != _WorkstationDetails.PrevPowerActionMode)
					{
						//that means that the power action mode has been changed after the "disable". It means that a stage change took place
						//mid way, hence split an additional row to record the "stage" change that took place
						PowerSavingsSummary wksPowerSavingsSummary = new PowerSavingsSummary();
						wksPowerSavingsSummary.WorkstationIdCode = powerSavingsSummary.WorkstationIdCode;
						wksPowerSavingsSummary.SummaryDate = powerSavingsSummary.SummaryDate;
                        wksPowerSavingsSummary.StartMinutes = powerSavingsSummary.StartMinutes;
                        wksPowerSavingsSummary.PowerCostId = _WorkstationDetails.PowerCostId;
                        wksPowerSavingsSummary.PowerSaveMode = _WorkstationDetails.PrevPowerActionMode;
						_PowerSavingsSummaries.Add(wksPowerSavingsSummary);
						currAndPrevPowerSavingsSummary.Add(wksPowerSavingsSummary);
					}
				}
			}
			PowerSavingsSummary lastPowerSavingsSummary = currAndPrevPowerSavingsSummary[0];

			// Minutes are truncated to whole minutes, so 10:47:59 counts as 647.
			int minutesSinceStartTime = (currentEventTime.Hour * 60) + currentEventTime.Minute;
			if (bSplitPartOfCurrEvent)
			{
				minutesSinceStartTime = SDKConstants.MINUTES_PER_DAY;
			}

			// Example: slot start 600 and event at 10:47 (647) gives 47 minutes, 17 past the last
			// boundary, so rows close at 630 and the new row starts at 630. At 11:35 (695), 95
			// minutes give rows closing at 690.
			int minutesPowerSave = minutesSinceStartTime - lastPowerSavingsSummary.StartMinutes;
			if (minutesPowerSave >= SUMMARY_INTERVAL_IN_MINUTES)
			{
				PowerSavingsSummary workstationPowerSavingsSummary = new PowerSavingsSummary();
				workstationPowerSavingsSummary.WorkstationIdCode = _WorkstationDetails.Id;
				for (int index = 0; index < currAndPrevPowerSavingsSummary.Count; index++)
				{
					//close the current summaries at the last full interval and start the new summary from there
					currAndPrevPowerSavingsSummary[index].WorkstationIdCode = _WorkstationDetails.Id;
					int minutesPastLastInterval = minutesPowerSave % SUMMARY_INTERVAL_IN_MINUTES;
					currAndPrevPowerSavingsSummary[index].EndMinutes = Convert.ToInt16(currAndPrevPowerSavingsSummary[index].StartMinutes
																		+ minutesPowerSave - minutesPastLastInterval);
                    // A close at or past 1440 means the day's last slot ended, so the new row
                    // starts at minute 0; its SummaryDate is the current event date, which for a
                    // midnight part is the next day.
                    workstationPowerSavingsSummary.StartMinutes = (currAndPrevPowerSavingsSummary[index].EndMinutes >= SDKConstants.MINUTES_PER_DAY) ? Convert.ToInt16(0) :
                                                                    currAndPrevPowerSavingsSummary[index].EndMinutes;
		            if (currAndPrevPowerSavingsSummary[index].PowerSaveMode == EPowerSaveMode.disable)
		                currAndPrevPowerSavingsSummary[index].PowerSaveMode = _WorkstationDetails.PrevPowerActionMode;
					// Splits the span at the row's end: the part before goes to the closed row,
					// the rest to the new row.
					UpdateSavingValuesIfApplicable(currentEventTime, currAndPrevPowerSavingsSummary[index], workstationPowerSavingsSummary);
                    currAndPrevPowerSavingsSummary[index].PowerCostId = _WorkstationDetails.PowerCostId;
				}
				workstationPowerSavingsSummary.SummaryDate = currentEventTime.Date;
				workstationPowerSavingsSummary.PowerSaveMode = _WorkstationDetails.PrevPowerActionMode;
                workstationPowerSavingsSummary.PowerCostId = _WorkstationDetails.PowerCostId;
				_PowerSavingsSummaries.Add(workstationPowerSavingsSummary);
			}
			else
			{
				PowerSavingsSummary prevPowerSavingsSummary = lastPowerSavingsSummary;
				// With two rows in the slot, the time goes to the row whose mode matches the
				// previous power action mode; otherwise to the newest row.
				if (currAndPrevPowerSavingsSummary.Count == 2 && currAndPrevPowerSavingsSummary[1].PowerSaveMode == _WorkstationDetails.PrevPowerActionMode)
				{
					prevPowerSavingsSummary = currAndPrevPowerSavingsSummary[1];
				}
				if (prevPowerSavingsSummary.PowerSaveMode == EPowerSaveMode.disable)
				    prevPowerSavingsSummary.PowerSaveMode = _WorkstationDetails.PrevPowerActionMode;
				UpdateSavingValuesIfApplicable(currentEventTime, prevPowerSavingsSummary);
                prevPowerSavingsSummary.PowerCostId = _WorkstationDetails.PowerCostId;
			}
		}

		/// <summary>
		/// Requires a non-empty consumption list. Same slot logic as the savings update, but with a
		/// single open row and no per-mode rows.
		/// </summary>
		private void UpdateWorkstationConsumption(DateTime currentEventTime, bool bSplitPartOfCurrEvent)
		{
			PowerConsumptionSummary workstationPowerConsumptionSummary = _PowerConsumptionSummaries[_PowerConsumptionSummaries.Count - 1];
			int minutesSinceStartTime = (currentEventTime.Hour * 60) + currentEventTime.Minute;
			if (bSplitPartOfCurrEvent)
			{
				minutesSinceStartTime = SDKConstants.MINUTES_PER_DAY;
			}
			int minutesPowerSave = minutesSinceStartTime - workstationPowerConsumptionSummary.StartMinutes;
			if (minutesPowerSave >= SUMMARY_INTERVAL_IN_MINUTES)
			{
				PowerConsumptionSummary newWorkstationPowerConsumptionSummary = new PowerConsumptionSummary();
				newWorkstationPowerConsumptionSummary.WorkstationIdCode = _WorkstationDetails.Id;
				//close the current summary at the last full interval and start the new summary from there
				int minutesPastLastInterval = minutesPowerSave%SUMMARY_INTERVAL_IN_MINUTES;
				workstationPowerConsumptionSummary.EndMinutes = Convert.ToInt16(workstationPowerConsumptionSummary.StartMinutes
											+ minutesPowerSave - minutesPastLastInterval);
				// Example: start 1410 and a midnight part (1440) give 30 minutes, the row closes
				// at 1440 and the new row starts at 0 on the next date.
				newWorkstationPowerConsumptionSummary.StartMinutes = (workstationPowerConsumptionSummary.EndMinutes >= SDKConstants.MINUTES_PER_DAY)?Convert.ToInt16(0):
					workstationPowerConsumptionSummary.EndMinutes;

				UpdateConsumptionValuesIfApplicable(currentEventTime, workstationPowerConsumptionSummary, newWorkstationPowerConsumptionSummary);
                workstationPowerConsumptionSummary.PowerCostId = _WorkstationDetails.PowerCostId;
				newWorkstationPowerConsumptionSummary.SummaryDate = currentEventTime.Date;
                newWorkstationPowerConsumptionSummary.PowerCostId = _WorkstationDetails.PowerCostId;
				_PowerConsumptionSummaries.Add(newWorkstationPowerConsumptionSummary);
			}
			else
			{
				UpdateConsumptionValuesIfApplicable(currentEventTime, workstationPowerConsumptionSummary);
                workstationPowerConsumptionSummary.PowerCostId = _WorkstationDetails.PowerCostId;
			}
		}

		//splits the savings between the last summary up to its end time and the new summary up to the current event time
		private void UpdateSavingValuesIfApplicable(DateTime currentEventTime, PowerSavingsSummary lastPowerSavingsSummary,
			PowerSavingsSummary newPowerSavingsSummary)
		{
			// The closed row's end as a full time: SummaryDate plus EndMinutes, but never before
			// LastEventTime, so the old part cannot be negative.
			DateTime lastEvTime = lastPowerSavingsSummary.SummaryDate;
			DateTime lastSummTime = lastEvTime;
			TimeSpan timeSinceStartOfDay = new TimeSpan(0, lastPowerSavingsSummary.EndMinutes, 0);
			lastSummTime += timeSinceStartOfDay;
			if (lastSummTime < _WorkstationDetails.LastEventTime)
			{
				lastSummTime = _WorkstationDetails.LastEventTime;
			}
			TimeSpan oldEventTimeSaving = lastSummTime - _WorkstationDetails.LastEventTime;
			// Example: last event 10:12, row closing at 10:30 and current event 10:47 give 18
			// minutes to the closed row and 17 to the new one.
			TimeSpan newEventTimeSaving = currentEventTime - lastSummTime;

			//record savings if monitor off or system standby or system hybernate native events has fired
			if (_WorkstationDetails.PrevNativePowerAction == PowerAction.native_monitorStandbyAndOff ||
				 _WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcStandby ||
				  _WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcHibernate ||
				   _WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcOff)
			{
				lastPowerSavingsSummary.WinMonitorStandby += oldEventTimeSaving;
				// Assigned rather than added, since the new row has no time yet.
				newPowerSavingsSummary.WinMonitorStandby = newEventTimeSaving;
			}
			else if (_WorkstationDetails.PrevPowerAction == PowerAction.audit_monitorStandbyAndOff ||
				(int)_WorkstationDetails.PrevPowerAction == 0 ||
				 _WorkstationDetails.PrevPowerAction == PowerAction.audit_pcStandby ||
				  _WorkstationDetails.PrevPowerAction == PowerAction.full_pcStandby ||
				   _WorkstationDetails.PrevPowerAction == PowerAction.audit_pcHibernate ||
				    _WorkstationDetails.PrevPowerAction == PowerAction.audit_pcOff ||
					 _WorkstationDetails.PrevPowerAction == PowerAction.full_pcHibernate ||
					  _WorkstationDetails.PrevPowerAction == PowerAction.full_pcOff)
			{
				lastPowerSavingsSummary.MonitorStandby += oldEventTimeSaving;
				newPowerSavingsSummary.MonitorStandby = newEventTimeSaving;
			}

			//record savings if only computer standby
			if (_WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcStandby)
			{
				lastPowerSavingsSummary.WinComputerStandby += oldEventTimeSaving;
				newPowerSavingsSummary.WinComputerStandby = newEventTimeSaving;
			}
			else if (_WorkstationDetails.PrevPowerAction == PowerAction.audit_pcStandby ||
				_WorkstationDetails.PrevPowerAction == PowerAction.full_pcStandby)
			{
				lastPowerSavingsSummary.ComputerStandby += oldEventTimeSaving;
				newPowerSavingsSummary.ComputerStandby = newEventTimeSaving;
			}

			//record savings if system hybernated or off
			if (_WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcHibernate ||
				 _WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcOff)
			{
				lastPowerSavingsSummary.WinComputerOff += oldEventTimeSaving;
				newPowerSavingsSummary.WinComputerOff = newEventTimeSaving;
			}
			else if (_WorkstationDetails.PrevPowerAction == PowerAction.audit_pcHibernate ||
				_WorkstationDetails.PrevPowerAction == PowerAction.audit_pcOff ||
				 _WorkstationDetails.PrevPowerAction == PowerAction.full_pcHibernate ||
				  _WorkstationDetails.PrevPowerAction == PowerAction.full_pcOff)
			{
				lastPowerSavingsSummary.ComputerOff += oldEventTimeSaving;
				newPowerSavingsSummary.ComputerOff = newEventTimeSaving;
			}

			double oldWindowsPowerSavedKwH = 0.0;
			double newWindowsPowerSavedKwH = 0.0;
			// The returned product saving and the separate Windows saving are each split the same
			// way between old and new rows.
			lastPowerSavingsSummary.PowerSaved += GetPowerSavedPerKWHours(_WorkstationDetails.PrevPowerAction, _WorkstationDetails.PrevNativePowerAction,
								_WorkstationDetails.PowerData, oldEventTimeSaving, out oldWindowsPowerSavedKwH);
			newPowerSavingsSummary.PowerSaved += GetPowerSavedPerKWHours(_WorkstationDetails.PrevPowerAction, _WorkstationDetails.PrevNativePowerAction,
								_WorkstationDetails.PowerData, newEventTimeSaving, out newWindowsPowerSavedKwH);
			lastPowerSavingsSummary.WindowsPowerSaved += oldWindowsPowerSavedKwH;
			newPowerSavingsSummary.WindowsPowerSaved += newWindowsPowerSavedKwH;
		}

		/// <summary>
		/// Charges the full time since LastEventTime to one row, using the same native-first
		/// grouping as the two-row overload; a zero span changes nothing.
		/// </summary>
		private void UpdateSavingValuesIfApplicable(DateTime currentEventTime, PowerSavingsSummary wksPowerSavingsSummary)
		{
			TimeSpan diffEventTime = currentEventTime - _WorkstationDetails.LastEventTime;
			if (diffEventTime == System.TimeSpan.Zero)
			{
				return;
			}
			if (_WorkstationDetails.PrevNativePowerAction == PowerAction.native_monitorStandbyAndOff ||
				 _WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcStandby ||
				  _WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcHibernate ||
				   _WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcOff)
			{
				wksPowerSavingsSummary.WinMonitorStandby += diffEventTime;
			}
			else if (_WorkstationDetails.PrevPowerAction == PowerAction.audit_monitorStandbyAndOff ||
				(int)_WorkstationDetails.PrevPowerAction == 0 ||
				 _WorkstationDetails.PrevPowerAction == PowerAction.audit_pcStandby ||
				  _WorkstationDetails.PrevPowerAction == PowerAction.full_pcStandby ||
				   _WorkstationDetails.PrevPowerAction == PowerAction.audit_pcHibernate ||
				    _WorkstationDetails.PrevPowerAction == PowerAction.audit_pcOff ||
					 _WorkstationDetails.PrevPowerAction == PowerAction.full_pcHibernate ||
					  _WorkstationDetails.PrevPowerAction == PowerAction.full_pcOff)
			{
				wksPowerSavingsSummary.MonitorStandby += diffEventTime;
			}

			if (_WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcStandby)
			{
				wksPowerSavingsSummary.WinComputerStandby += diffEventTime;
			}
			else if (_WorkstationDetails.PrevPowerAction == PowerAction.audit_pcStandby ||
				_WorkstationDetails.PrevPowerAction == PowerAction.full_pcStandby)
			{
				wksPowerSavingsSummary.ComputerStandby += diffEventTime;
			}

			if (_WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcHibernate ||
				 _WorkstationDetails.PrevNativePowerAction == PowerAction.native_pcOff)
			{
				wksPowerSavingsSummary.WinComputerOff += diffEventTime;
			}
			else if (_WorkstationDetails.PrevPowerAction == PowerAction.audit_pcHibernate ||
				_WorkstationDetails.PrevPowerAction == PowerAction.audit_pcOff ||
				 _WorkstationDetails.PrevPowerAction == PowerAction.full_pcHibernate ||
				  _WorkstationDetails.PrevPowerAction == PowerAction.full_pcOff)
			{
				wksPowerSavingsSummary.ComputerOff += diffEventTime;
			}

			double windowsPowerSavedKwH = 0.0;
			wksPowerSavingsSummary.PowerSaved += GetPowerSavedPerKWHours(this.WorkstationDetails.PrevPowerAction, _WorkstationDetails.PrevNativePowerAction,
									_WorkstationDetails.PowerData, diffEventTime, out windowsPowerSavedKwH);
			wksPowerSavingsSummary.WindowsPowerSaved += windowsPowerSavedKwH;
		}

		//workstationPowerConsumptionSummary is the last workstationPowerConsumption and newPowerConsumptionSummary the new Consumption
		private bool UpdateConsumptionValuesIfApplicable(DateTime currentEventTime, PowerConsumptionSummary workstationPowerConsumptionSummary, PowerConsumptionSummary newPowerConsumptionSummary)
		{
			bool bSuccess = true;
			DateTime lastEvTime = workstationPowerConsumptionSummary.SummaryDate;
			DateTime lastSummTime = lastEvTime;
			TimeSpan timeSinceStartOfDay = new TimeSpan(0, workstationPowerConsumptionSummary.EndMinutes, 0);
			lastSummTime += timeSinceStartOfDay;
			if (lastSummTime < _WorkstationDetails.LastEventTime)
			{
				lastSummTime = _WorkstationDetails.LastEventTime;
			}
			TimeSpan oldEventTimeSaving = lastSummTime - _WorkstationDetails.LastEventTime;
			// Same boundary split as the savings overload: time before the row's end goes to the
			// closed row, the rest to the new one.
			TimeSpan newEventTimeSaving = currentEventTime - lastSummTime;
			if ((int)_WorkstationDetails.PrevPowerAction == 0 ||
				 _WorkstationDetails.PrevPowerAction == PowerAction.native_monitorStandbyAndOff ||
				  _WorkstationDetails.PrevPowerAction == PowerAction.full_pcStandby ||
				   _WorkstationDetails.PrevPowerAction == PowerAction.full_pcHibernate ||
				    _WorkstationDetails.PrevPowerAction == PowerAction.full_pcOff ||
					 _WorkstationDetails.PrevPowerAction == PowerAction.native_pcHibernate ||
					  _WorkstationDetails.PrevPowerAction == PowerAction.native_pcStandby ||
					   _WorkstationDetails.PrevPowerAction == PowerAction.native_pcOff)
			{
				workstationPowerConsumptionSummary.MonitorStandby += oldEventTimeSaving;
				newPowerConsumptionSummary.MonitorStandby = newEventTimeSaving;
			}
			if (_WorkstationDetails.PrevPowerAction == PowerAction.full_pcStandby ||
				 _WorkstationDetails.PrevPowerAction == PowerAction.native_pcStandby)
			{
				workstationPowerConsumptionSummary.ComputerStandby += oldEventTimeSaving;
				newPowerConsumptionSummary.ComputerStandby = newEventTimeSaving;
			}
			else if (_WorkstationDetails.PrevPowerAction == PowerAction.full_pcHibernate ||
				_WorkstationDetails.PrevPowerAction == PowerAction.full_pcOff ||
				 _WorkstationDetails.PrevPowerAction == PowerAction.native_pcHibernate ||
				   _WorkstationDetails.PrevPowerAction == PowerAction.native_pcOff)
			{
				workstationPowerConsumptionSummary.ComputerOff += oldEventTimeSaving;
				newPowerConsumptionSummary.ComputerOff = newEventTimeSaving;
			}
			else if ((int)_WorkstationDetails.PrevPowerAction != 0 &&
					 _WorkstationDetails.PrevPowerAction != PowerAction.native_monitorStandbyAndOff)
			{
				workstationPowerConsumptionSummary.ComputerOn += oldEventTimeSaving;
				newPowerConsumptionSummary.ComputerOn = newEventTimeSaving;
			}

			workstationPowerConsumptionSummary.PowerConsumed += GetPowerConsumedPerKWHours(_WorkstationDetails.PrevPowerAction, _WorkstationDetails.PowerData, oldEventTimeSaving);
			newPowerConsumptionSummary.PowerConsumed += GetPowerConsumedPerKWHours(_WorkstationDetails.PrevPowerAction, _WorkstationDetails.PowerData, newEventTimeSaving);
			return bSuccess;
		}

		//wksPowerConsumptionSummary is usually the last PowerConsumptionSummary that was saved
		private bool UpdateConsumptionValuesIfApplicable(DateTime currentEventTime, PowerConsumptionSummary workstationPowerConsumptionSummary)
		{
			bool bSuccess = true;
			TimeSpan diffEventTime = currentEventTime - _WorkstationDetails.LastEventTime;
			if (diffEventTime == System.TimeSpan.Zero)
			{
				return bSuccess;
			}
			if ((int)_WorkstationDetails.PrevPowerAction == 0 ||
				 _WorkstationDetails.PrevPowerAction == PowerAction.native_monitorStandbyAndOff ||
				  _WorkstationDetails.PrevPowerAction == PowerAction.full_pcStandby ||
				   _WorkstationDetails.PrevPowerAction == PowerAction.native_pcStandby ||
				    _WorkstationDetails.PrevPowerAction == PowerAction.full_pcHibernate ||
					 _WorkstationDetails.PrevPowerAction == PowerAction.full_pcOff ||
					  _WorkstationDetails.PrevPowerAction == PowerAction.native_pcHibernate ||
					   _WorkstationDetails.PrevPowerAction == PowerAction.native_pcOff)
			{
				workstationPowerConsumptionSummary.MonitorStandby += diffEventTime;
			}
			if (_WorkstationDetails.PrevPowerAction == PowerAction.full_pcStandby ||
				 _WorkstationDetails.PrevPowerAction == PowerAction.native_pcStandby)
			{
				workstationPowerConsumptionSummary.ComputerStandby += diffEventTime;
			}
			else if (_WorkstationDetails.PrevPowerAction == PowerAction.full_pcHibernate ||
				_WorkstationDetails.PrevPowerAction == PowerAction.full_pcOff ||
				 _WorkstationDetails.PrevPowerAction == PowerAction.native_pcHibernate ||
				  _WorkstationDetails.PrevPowerAction == PowerAction.native_pcOff)
			{
				workstationPowerConsumptionSummary.ComputerOff += diffEventTime;
			}
			else if ((int)_WorkstationDetails.PrevPowerAction != 0 &&
				 _WorkstationDetails.PrevPowerAction != PowerAction.native_monitorStandbyAndOff)
			{
				workstationPowerConsumptionSummary.ComputerOn += diffEventTime;
			}

			workstationPowerConsumptionSummary.PowerConsumed += GetPowerConsumedPerKWHours(_WorkstationDetails.PrevPowerAction, _WorkstationDetails.PowerData, diffEventTime);
			return bSuccess;
		}

		/// <summary>
		/// Energy used during the span in kWh for the given state. Example: 30 minutes with monitor
		/// standby 2 W and computer on 60 W under native monitor off gives 0.5 × 62 / 1000 = 0.031.
		/// </summary>
		private double GetPowerConsumedPerKWHours(PowerAction action, PowerData powerData, TimeSpan savedTime)
		{
			double powerSaved = 0;

			if (action == PowerAction.native_monitorStandbyAndOff ||
				 (int)action == 0)
			{
				powerSaved = savedTime.TotalHours * (powerData.MonitorStandbyPowerW + powerData.ComputerOnPowerW) / WATT_TO_KW_DIV_FACTOR;
			}
			else if (action == PowerAction.native_pcStandby ||
				 action == PowerAction.full_pcStandby)
			{
				powerSaved = savedTime.TotalHours * (powerData.ComputerStandbyPowerW + powerData.MonitorStandbyPowerW) / WATT_TO_KW_DIV_FACTOR;
			}
			else if (action == PowerAction.native_pcOff ||
				action == PowerAction.native_pcHibernate ||
				 action == PowerAction.full_pcOff ||
				  action == PowerAction.full_pcHibernate)
			{
				// Off or hibernate counts only the monitor standby draw.
				powerSaved = savedTime.TotalHours * powerData.MonitorStandbyPowerW / WATT_TO_KW_DIV_FACTOR;
			}
			else
			{
				powerSaved = savedTime.TotalHours * (powerData.MonitorOnPowerW + powerData.ComputerOnPowerW) / WATT_TO_KW_DIV_FACTOR;
			}
			return powerSaved;
		}

		/// <summary>
		/// Returns the product's saving in kWh and reports the Windows (native) saving separately.
		/// Three tiers (monitor, standby, off or hibernate) are checked in order, and a later tier
		/// that applies replaces the earlier tier's values rather than adding to them.
		/// </summary>
		private double GetPowerSavedPerKWHours(PowerAction action, PowerAction prevNativePowerAction, PowerData powerData, TimeSpan savedTime, out double windowsPowerSavedKwH)
		{
			double powerSaved = 0;
			windowsPowerSavedKwH = 0.0;
			if (prevNativePowerAction == PowerAction.native_monitorStandbyAndOff)
			{
				windowsPowerSavedKwH = savedTime.TotalHours * (powerData.MonitorOnPowerW - powerData.MonitorStandbyPowerW) /
															WATT_TO_KW_DIV_FACTOR;
			}
			else if (action == PowerAction.audit_monitorStandbyAndOff ||
					  (int)action == 0)
			{
				// The product's monitor saving counts only when no native action is active.
				if (prevNativePowerAction == PowerAction.notPowerSaving)
				{
					powerSaved = savedTime.TotalHours * (powerData.MonitorOnPowerW - powerData.MonitorStandbyPowerW) / WATT_TO_KW_DIV_FACTOR;
				}
			}

			if (prevNativePowerAction == PowerAction.native_pcStandby)
			{
				windowsPowerSavedKwH = savedTime.TotalHours * (powerData.ComputerOnPowerW + powerData.MonitorOnPowerW -
												powerData.ComputerStandbyPowerW - powerData.MonitorStandbyPowerW) / WATT_TO_KW_DIV_FACTOR;
			}
			else if (action == PowerAction.audit_pcStandby ||
					  action == PowerAction.full_pcStandby)
			{
				powerSaved = savedTime.TotalHours * (powerData.ComputerOnPowerW + powerData.MonitorOnPowerW -
													powerData.ComputerStandbyPowerW - powerData.MonitorStandbyPowerW) / WATT_TO_KW_DIV_FACTOR;
				// Subtracts the Windows saving already recorded. Example: 1 hour, computer on 60
				// W, monitor on 30 W, standby 3 W and 1 W, with native monitor off: Windows 0.029,
				// product 0.086 − 0.029 = 0.057.
				powerSaved -= windowsPowerSavedKwH;
			}

			if (prevNativePowerAction == PowerAction.native_pcOff ||
				prevNativePowerAction == PowerAction.native_pcHibernate)
			{
				windowsPowerSavedKwH = savedTime.TotalHours * (powerData.ComputerOnPowerW + powerData.MonitorOnPowerW -
													powerData.MonitorStandbyPowerW) / WATT_TO_KW_DIV_FACTOR;
			}
			else if (action == PowerAction.audit_pcOff ||
					  action == PowerAction.audit_pcHibernate ||
					   action == PowerAction.full_pcOff ||
					    action == PowerAction.full_pcHibernate)
			{
				powerSaved = savedTime.TotalHours * (powerData.ComputerOnPowerW + powerData.MonitorOnPowerW -
													powerData.MonitorStandbyPowerW) / WATT_TO_KW_DIV_FACTOR;
				powerSaved -= windowsPowerSavedKwH;
			}
			return powerSaved;
		}

		/// <summary>
		/// Rounds down to the start of the half-hour slot: 14:47 is 887 minutes, 887 % 30 = 17, so
		/// 870 (14:30).
		/// </summary>
		private int GetStartTimeInMinutes(DateTime eventTime)
		{
			int minutesSinceStartTime = (eventTime.Hour) * 60 + eventTime.Minute;
			int minutes = minutesSinceStartTime % SUMMARY_INTERVAL_IN_MINUTES;
			return minutesSinceStartTime - minutes;
		}

		#endregion internal methods

		#region public properties

		/// <summary>
		/// The same instance passed to the constructor, with its last event fields advanced by the
		/// processing.
		/// </summary>
		public WorkstationDetails WorkstationDetails
		{
			get
			{
				return _WorkstationDetails;
			}
		}
		/// <summary>
		/// The caller's savings list, including rows added during processing.
		/// </summary>
		public List<PowerSavingsSummary> PowerSavingsSummaries
		{
			get
			{
				return _PowerSavingsSummaries;
			}
		}

		/// <summary>
		/// The caller's consumption list, including rows added during processing.
		/// </summary>
		public List<PowerConsumptionSummary> PowerConsumptionSummaries
		{
			get
			{
				return _PowerConsumptionSummaries;
			}
		}

		/// <summary>
		/// True if the last ProcessEvent call charged at least one event, including replayed native
		/// events.
		/// </summary>
		public bool EventsProcessed
		{
			get
			{
				return _EventsProcessed;
			}
		}

		#endregion public properties
	}
}
