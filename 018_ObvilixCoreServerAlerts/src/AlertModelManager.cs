/*
 * Keeps alert model records in a primary store and a reporting store in step with the models that
 * installed loadins supply, and performs add, update and delete requests on those models while
 * notifying subscribers through AlertsManager. Initialize must run first: it reconciles both
 * stores against the loadin models and only then sets the state to Ready, so until then the other
 * public methods return early with a default value. Each operation runs under the single monitor
 * m_lockObj. Update and delete also need a LockId from Lock that covers the model's id. Whether
 * the primary store reports success decides whether events fire, while the reporting store is
 * written alongside it.
 */
using System.Collections.Generic;
using System.Linq;

using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Common.Loadins;

namespace Obvilix.Core.Server.Alerts
{
	/// <summary>
	/// Implements ILockable over lists of model ids by delegating Lock, IsAnyPartLocked and Unlock
	/// to a LockManager held for the object's lifetime.
	/// </summary>
	internal class AlertModelManager : ILockable<List<AlertModelId>>
	{
		/// <summary>
		/// Only wires dependencies and leaves the object NotReady; no store or loadin is read until
		/// Initialize is called.
		/// </summary>
		public AlertModelManager(LoadinManagerServer loadinManager, AlertsManager alertsManager, AlertsDataStoreAccess alertDataStoreAccess, AlertsReportingDataStoreaAccess alertDataStoreAccessForRDB)
		{
			g_tracer.Assert((null != loadinManager), "Must not construct AlertModelManager with null LoadinManagerServer.");
			g_tracer.Assert((null != alertsManager), "Must not construct AlertModelManager with null AlertsManager.");
			g_tracer.Assert((null != alertDataStoreAccess), "Must not construct AlertModelManager with null AlertsDataStoreAccess.");

			m_lockObj = new object();
			m_loadinManager = loadinManager;
			m_alertDataStoreAccess = alertDataStoreAccess;
			m_alertDataStoreAccessForRDB = alertDataStoreAccessForRDB;
			m_alertsManager = alertsManager;
			// The lock manager is given the list collision and subset strategies from LockManager
			// itself, which IsAnyPartLocked and IsEveryPartLocked later rely on when comparing id
			// lists.
			m_lockManager = new LockManager<List<AlertModelId>>(LockManager<List<AlertModelId>>.ListCollisionDetectorStrategy<AlertModelId>, LockManager<List<AlertModelId>>.ListSubsetDetectorStrategy<AlertModelId>);
			m_state = EState.NotReady;
		}

		/// <summary>
		/// A second call after Ready only traces. If UpdateAndPruneModels throws, m_state is never
		/// set, so the object stays NotReady and Initialize can be called again.
		/// </summary>
		public void Initialize()
		{
			lock(m_lockObj)
			{
				if(EState.Ready == m_state)
				{
					g_tracer.Trace("AlertModelManager: Initialize called in wrong state.");
					return;
				}

				UpdateAndPruneModels();

				m_state = EState.Ready;
			}
		}

		/// <summary>
		/// Rewrites ShortName and LongDescription in place with text from the loadin that owns the
		/// model's product id. A null string from the loadin leaves the stored text as it was. The
		/// nested lock is reentrant, so calling this from GetAlertModelById while holding m_lockObj
		/// does not block.
		/// </summary>
		private void LocalizeAlertModelDisplayStrings(AlertModel model)
		{
			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: LocalizeAlertModelDisplayStrings called in wrong state.");
					return;
				}

				// GetAlertModelById passes whatever the store returned, so a missing model arrives
				// here as null and is skipped.
				if(null == model)
				{
					g_tracer.Warning("AlertModelManager: LocalizeAlertModelDisplayStrings called with null parameters.");
					return;
				}

				Loadin loadin = m_loadinManager.FindLoadin(model.AlertModelId.ProductId);

				if(null != loadin)
				{
					string displayString;

					displayString = loadin.GetAlertModelShortNameDisplayString(model.AlertModelId);
					if(null != displayString)
					{
						model.ShortName = displayString;
					}

					displayString = loadin.GetAlertModelDescriptionDisplayString(model.AlertModelId);
					if(null != displayString)
					{
						model.LongDescription = displayString;
					}

				}
				else
				{
					g_tracer.Trace("LocalizeAlertModelDisplayStrings could not get product info for product " + model.AlertModelId.ProductId + ".  Product may be uninstalled?" );
				}
			}
		}

		/// <summary>
		/// Needs no LockId, unlike update and delete. Subscribers see ModelAdded only when the
		/// primary store's add returns true.
		/// </summary>
		public void AddAlertModel(AlertModel alertModel)
		{
			g_tracer.Trace("AddAlertModel entered.");

			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: AddAlertModel called in wrong state.");
					return;
				}

				if((null == alertModel) || (null == alertModel.AlertModelId))
				{
					g_tracer.Warning("AlertModelManager: AddAlertModel called with null parameters.");
					return;
				}

				if(m_alertDataStoreAccess.AddAlertModel(alertModel))
				{
					AlertModelEvent alertModelEvent = new AlertModelEvent(AlertModelEvent.EAlertModelEventType.ModelAdded, alertModel.AlertModelId, null, alertModel);
					m_alertsManager.NotifyAlertModelSubscribers(alertModelEvent);
				}

				// The reporting store is written even when the primary add returned false, and its
				// result is ignored.
				m_alertDataStoreAccessForRDB.AddAlertModel(alertModel);
			}
		}

		/// <summary>
		/// Returns false on wrong state, null arguments, a key that does not cover the id, or a
		/// model absent from the primary store. Otherwise it returns true, even when the primary
		/// delete itself returned false.
		/// </summary>
		public bool DeleteAlertModel(LockId key, AlertModelId id)
		{
			g_tracer.Trace("DeleteAlertModel entered.");

			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: DeleteAlertModel called in wrong state.");
					return false;
				}

				if((null == key) || (null == id))
				{
					g_tracer.Warning("AlertModelManager: DeleteAlertModel called with null parameters.");
					return false;
				}

				if(!IsEveryPartLocked(key, new List<AlertModelId> { id }))
				{
					g_tracer.Error(string.Format("Cannot remove alert model {0} because the key {1} is invalid.", id, key));
					return false;
				}

				AlertModel oldAlertModel = null;
				AlertModel oldAlertModelForRDB = null;

				// Both reads share one try, so if the primary read throws, the reporting read is
				// skipped, oldAlertModel stays null and the call ends as "does not exist". If only
				// the reporting read throws, the primary delete still proceeds and the reporting
				// record is left alone.
				try
				{
					oldAlertModel = m_alertDataStoreAccess.GetAlertModelById(id);
					oldAlertModelForRDB = m_alertDataStoreAccessForRDB.GetAlertModelById(id);
				}
				catch(DataStoreException e)
				{
					g_tracer.Error("DataStoreException while getting alert model by id: " + id.ToString(true) + ".", e);
				}

				// The old model is read before deleting so the ModelRemoved event can carry it as
				// the previous value.
				if(null != oldAlertModel)
				{
					if(m_alertDataStoreAccess.DeleteAlertModel(id))
					{
						AlertModelEvent alertModelEvent = new AlertModelEvent(AlertModelEvent.EAlertModelEventType.ModelRemoved, id, oldAlertModel, null);
						m_alertsManager.NotifyAlertModelSubscribers(alertModelEvent);
					}
				}
				else
				{
					g_tracer.Trace("AlertModelManager: DeleteAlertModel called for model that does not exist.");
					return false;
				}

				// The reporting delete runs only if that store had a record, whatever the primary
				// delete returned.
				if(null != oldAlertModelForRDB)
				{
					m_alertDataStoreAccessForRDB.DeleteAlertModel(id);
				}
			}

			return true;
		}

		/// <summary>
		/// Uses the same gates as DeleteAlertModel. After a successful primary update it sends one
		/// AlertUpdated event for every alert using the model, then a ModelUpdated event.
		/// </summary>
		public bool UpdateAlertModel(LockId key, AlertModel alertModel)
		{
			g_tracer.Trace("UpdateAlertModel entered.");

			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: UpdateAlertModel called in wrong state.");
					return false;
				}

				if((null == key) || (null == alertModel) || (null == alertModel.AlertModelId))
				{
					g_tracer.Warning("AlertModelManager: UpdateAlertModel called with null parameters.");
					return false;
				}

				if(!IsEveryPartLocked(key, new List<AlertModelId> { alertModel.AlertModelId }))
				{
					g_tracer.Error(string.Format("Cannot remove alert model {0} because the key {1} is invalid.", alertModel.AlertModelId, key));
					return false;
				}
				
				AlertModel oldAlertModel = null;
				AlertModel oldAlertModelForRDB = null;
				
				try
				{
					oldAlertModel = m_alertDataStoreAccess.GetAlertModelById(alertModel.AlertModelId);
					oldAlertModelForRDB = m_alertDataStoreAccessForRDB.GetAlertModelById(alertModel.AlertModelId);
				}
				catch(DataStoreException e)
				{
					g_tracer.Error("DataStoreException while getting alert model by id: " + alertModel.AlertModelId.ToString(true) + ".", e);
				}
				
				if(null != oldAlertModel)
				{
					if(m_alertDataStoreAccess.UpdateAlertModel(alertModel))
					{
						//We need to notify everyone of any alerts that were affected.

						List<Alert> alertsUsingModel = null;
						try
						{
							alertsUsingModel = m_alertDataStoreAccess.GetAlertsByModel(alertModel.AlertModelId);
						}
						catch(DataStoreException e)
						{
							g_tracer.Error("DataStoreException while getting alerts by model: " + alertModel.AlertModelId.ToString(true) + ".", e);
						}
						
						// Null here when GetAlertsByModel threw or returned null; the per-alert
						// event is then skipped but ModelUpdated is still sent. An empty list
						// still produces an AlertUpdated event with no ids.
						if(null != alertsUsingModel)
						{
							// For example, alerts with ids A1 and A2 give one event listing [A1,
							// A2], together with both the old and the new model.
							List<AlertId> listOfAffectedAlertIds = alertsUsingModel.Select(alert => alert.Id).ToList();
							
							AlertEvent alertEvent = new AlertEvent(AlertEvent.EAlertEventType.AlertUpdated, listOfAffectedAlertIds, oldAlertModel, alertModel);  //pass in models as parameters since we don't want to re-query the same model over and over
							m_alertsManager.NotifyAlertSubscribers(alertEvent);
						}
						
						AlertModelEvent alertModelEvent = new AlertModelEvent(AlertModelEvent.EAlertModelEventType.ModelUpdated, alertModel.AlertModelId, oldAlertModel, alertModel);
						m_alertsManager.NotifyAlertModelSubscribers(alertModelEvent);
					}
				}
				else
				{
					g_tracer.Trace("AlertModelManager: UpdateAlertModel called for model that does not exist.");
					return false;
				}
				
				// The reporting update is applied whenever that store had a record, even if the
				// primary update returned false.
				if(null != oldAlertModelForRDB)
				{
					m_alertDataStoreAccessForRDB.UpdateAlertModel(alertModel);
				}
			}

			return true;
		}

		/// <summary>
		/// Same flow as UpdateAlertModel, but it passes the action type and destination description
		/// to both stores and sends only ModelUpdated, with no per-alert event.
		/// </summary>
		public bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription)
		{
			g_tracer.Trace("UpdateAlertModelDestinations entered.");

			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: UpdateAlertModelDestinations called in wrong state.");
					return false;
				}

				if((null == key) || (null == alertModel) || (null == alertModel.AlertModelId))
				{
					g_tracer.Warning("AlertModelManager: UpdateAlertModelDestinations called with null parameters.");
					return false;
				}

				if(!IsEveryPartLocked(key, new List<AlertModelId> { alertModel.AlertModelId }))
				{
					g_tracer.Error(string.Format("Cannot update alert model {0} because the key {1} is invalid.", alertModel.AlertModelId, key));
					return false;
				}

				AlertModel oldAlertModel = null;
				AlertModel oldAlertModelForRDB = null;

				try
				{
					oldAlertModel = m_alertDataStoreAccess.GetAlertModelById(alertModel.AlertModelId);
					oldAlertModelForRDB = m_alertDataStoreAccessForRDB.GetAlertModelById(alertModel.AlertModelId);
				}
				catch(DataStoreException e)
				{
					g_tracer.Error("DataStoreException while getting alert model by id: " + alertModel.AlertModelId.ToString(true) + ".", e);
				}

				if(null != oldAlertModel)
				{
					if(m_alertDataStoreAccess.UpdateAlertModelDestinations(alertModel, alertActionTypeId, actionDestinationDescription))
					{
						AlertModelEvent alertModelEvent = new AlertModelEvent(AlertModelEvent.EAlertModelEventType.ModelUpdated, alertModel.AlertModelId, oldAlertModel, alertModel);
						m_alertsManager.NotifyAlertModelSubscribers(alertModelEvent);
					}
				}
				else
				{
					g_tracer.Trace("AlertModelManager: UpdateAlertModelDestinations called for model that does not exist.");
					return false;
				}

				if(null != oldAlertModelForRDB)
				{
					m_alertDataStoreAccessForRDB.UpdateAlertModelDestinations(alertModel, alertActionTypeId, actionDestinationDescription);
				}
			}

			return true;
		}

		/// <summary>
		/// Returns null on wrong state, null id, a DataStoreException, or a model the store lacks.
		/// A found model is localized before it is returned.
		/// </summary>
		public AlertModel GetAlertModelById(AlertModelId id)
		{
			g_tracer.Trace("GetAlertModelById entered.");

			AlertModel returnedAlertModel = null;
			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: GetAlertModelById called in wrong state.");
					return returnedAlertModel;
				}

				if(null == id)
				{
					g_tracer.Warning("AlertModelManager: GetAlertModelById called with null parameters.");
					return returnedAlertModel;
				}

				try
				{
					returnedAlertModel = m_alertDataStoreAccess.GetAlertModelById(id);
					LocalizeAlertModelDisplayStrings(returnedAlertModel);
				}
				catch(DataStoreException e)
				{
					g_tracer.Error("DataStoreException while getting alert model: by id " + id.ToString(true) + ".", e);
				}

				if(null == returnedAlertModel)
				{
					g_tracer.Trace("AlertsModelManager: GetAlertModelById called for a model that cannot be found: " + id.ToString(true));
				}
			}

			return returnedAlertModel;
		}

		/// <summary>
		/// Returns a new empty list when not ready or when the store read throws; otherwise it
		/// returns the store's list with each model localized in place.
		/// </summary>
		public List<AlertModel> GetAlertModels()
		{
			g_tracer.Trace("GetAlertModels entered.");

			List<AlertModel> returnedAlertModels = new List<AlertModel>();
			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Trace("AlertModelManager: GetAlertModels called in wrong state.");
					return returnedAlertModels;
				}

				try
				{
					returnedAlertModels = m_alertDataStoreAccess.GetAlertModels();
					foreach(AlertModel returnedAlertModel in returnedAlertModels)
					{
						LocalizeAlertModelDisplayStrings(returnedAlertModel);
					}
				}
				catch(DataStoreException e)
				{
					g_tracer.Error("DataStoreException while getting alert models.", e);
				}
			}

			return returnedAlertModels;
		}

		/// <summary>
		/// Yields string.Empty rather than null on wrong state, null id, or a product id that
		/// FindLoadinInfo cannot resolve.
		/// </summary>
		public string GetAlertModelProductDisplayName(AlertModelId id)
		{
			lock(m_lockObj)
			{
				string loadinDisplayName = string.Empty;

				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: GetAlertModelProductDisplayName called in wrong state.");
					return loadinDisplayName;
				}

				if(null == id)
				{
					g_tracer.Warning("AlertModelManager: GetAlertModelProductDisplayName called with null parameters.");
					return loadinDisplayName;
				}

				LoadinInfo loadinInfo = m_loadinManager.FindLoadinInfo(id.ProductId);

				if(null != loadinInfo)
				{
					loadinDisplayName = loadinInfo.DisplayName;
				}
				else
				{
					g_tracer.Trace("GetAlertModelProductDisplayName could not get product info for product " + id.ProductId + ".  Product may be uninstalled?" );
				}

				return loadinDisplayName;
			}
		}

		/// <summary>
		/// Returns null when not ready; otherwise the LockId from the lock manager is the key later
		/// passed to the update, delete and Unlock calls.
		/// </summary>
		public LockId Lock(List<AlertModelId> ids)
		{
			g_tracer.Trace("AlertModelManager.Lock entered.");

			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: Lock called in wrong state.");
					return null;
				}

				return ModelLockManager.Lock(ids);
			}
		}

		/// <summary>
		/// Reports true before Initialize, so callers treat every model as locked until the object
		/// is Ready.
		/// </summary>
		public bool IsAnyPartLocked(List<AlertModelId> ids)
		{
			g_tracer.Trace("AlertModelManager.IsAnyPartLocked entered.");

			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: IsAnyPartLocked called in wrong state.");
					return true;
				}

				return ModelLockManager.IsAnyPartLocked(ids);
			}
		}

		/// <summary>
		/// Reports true before Initialize without touching the lock manager.
		/// </summary>
		public bool Unlock(LockId key, List<AlertModelId> ids)
		{
			g_tracer.Trace("AlertModelManager.Unlock entered.");

			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: Unlock called in wrong state.");
					return true;
				}

				return ModelLockManager.Unlock(key, ids);
			}
		}

		#region private

		/// <summary>
		/// Reconciles one store with the loadin models. For each stored model also offered by a
		/// loadin, it keeps the model and drops it from the working copy. A stored model that no
		/// loadin offers is deleted only when its alert query returns an empty list. Whatever
		/// remains in the copy is then added to the store. Example: loadins {A,B} and store {B,C},
		/// where C has no alerts: B is kept, C is deleted and A is added.
		/// </summary>
		private void UpdateAndPruneAlertModels(List<AlertModel> i_loadinModels, List<AlertModel> alertModels, bool isODB)
		{
			// Works on a copy because UpdateAndPruneModels passes the same loadin list for both
			// stores; removing from the original would leave nothing to match in the second pass.
			List<AlertModel> loadinModels = new List<AlertModel>();
			loadinModels.AddRange(i_loadinModels);
			foreach(AlertModel curModel in alertModels)
			{
				// Remove matches with AlertModel's equality and takes out one occurrence, so a
				// model offered twice by loadins but stored once is added a second time below.
				if(loadinModels.Remove(curModel))//if it was in both places then don't touch it
				{
					g_tracer.Trace("Keeping model found in both loadins and db: " + curModel.ToString());
					continue;
				}
				//if it was in the DB but not a loadin we have to determine what to do with it
				List<Alert> alertsUsingCurModel = null;
				// Exceptions from these queries and from the deletes and adds below are not caught
				// here and propagate to Initialize.
				if(isODB)
				{
					alertsUsingCurModel = m_alertDataStoreAccess.GetAlertsByModel(curModel.AlertModelId);
				}
				else
				{
					alertsUsingCurModel = m_alertDataStoreAccessForRDB.GetAlertsByModel(curModel.AlertModelId);
				}
				// A null result counts as in use, so the model is kept.
				if(alertsUsingCurModel != null && alertsUsingCurModel.Count == 0)
				{
					if(isODB)
					{
						if(m_alertDataStoreAccess.DeleteAlertModel(curModel.AlertModelId))//nobody was using it - clobber it
						{
							g_tracer.Trace("Deleting model found in db but not in loadins and not referenced by any alerts: " + curModel.ToString());
						}
					}
					else
					{
						if(m_alertDataStoreAccessForRDB.DeleteAlertModel(curModel.AlertModelId))//nobody was using it - clobber it
						{
							g_tracer.Trace("Deleting model found in db but not in loadins and not referenced by any alerts: " + curModel.ToString());
						}
					}
				}
				else//an alert is using it - don't delete it
				{
					g_tracer.Trace("Keeping model found in db but not in loadins and currently referenced by existing alerts: " + curModel.ToString());
				}
			}

			//anything left = we need to add these
			foreach(AlertModel notInDBModel in loadinModels)
			{
				g_tracer.Trace("Keeping model found in loadins but not in db: " + notInDBModel.ToString());
				if(isODB)
				{
					m_alertDataStoreAccess.AddAlertModel(notInDBModel);
				}
				else
				{
					m_alertDataStoreAccessForRDB.AddAlertModel(notInDBModel);
				}
			}
		}

		/// <summary>
		/// Collects every model from all loadins, skipping loadins whose AlertModels is null, reads
		/// both stores, and reconciles the primary store before the reporting store.
		/// </summary>
		private void UpdateAndPruneModels()
		{
			//gather all AlertModels from all loadins
			List<AlertModel> loadinModels = new List<AlertModel>();
			List<AlertModel> modelsFromOdb = new List<AlertModel>();
			List<AlertModel> modelsFromRdb = new List<AlertModel>();

			foreach(Loadin curLoadin in m_loadinManager.Loadins)
			{
				IList<AlertModel> modelsAvailable = curLoadin.AlertModels;
				if(null != modelsAvailable)
				{
					loadinModels.AddRange(modelsAvailable);
				}
			}

			//read the db
			modelsFromOdb = m_alertDataStoreAccess.GetAlertModels();
			modelsFromRdb = m_alertDataStoreAccessForRDB.GetAlertModels();

			UpdateAndPruneAlertModels(loadinModels, modelsFromOdb, true);
			UpdateAndPruneAlertModels(loadinModels, modelsFromRdb, false);
		}

		/// <summary>
		/// Every caller checks m_state first, so the true returned here for NotReady is not reached
		/// from them; otherwise the lock manager decides whether the key covers all the ids.
		/// </summary>
		private bool IsEveryPartLocked(LockId key, List<AlertModelId> ids)
		{
			g_tracer.Trace("AlertModelManager.IsEveryPartLocked entered.");

			lock(m_lockObj)
			{
				if(EState.NotReady == m_state)
				{
					g_tracer.Warning("AlertModelManager: IsEveryPartLocked called in wrong state.");
					return true;
				}

				return ModelLockManager.IsEveryPartLocked(key, ids);
			}
		}

		/// <summary>
		/// Cannot construct a AlertModelManager without specifying a LoadinManager.
		/// </summary>
		public AlertModelManager()
		{
			// The assert fires, and the fields are left null with m_state at its default of
			// NotReady.
			g_tracer.Assert(false, "AlertModelManager: Must not use default constructor.");
		}

		/// <summary>
		/// NotReady is 0, so an unassigned m_state already reads as NotReady.
		/// </summary>
		private enum EState
		{
			NotReady = 0,
			Ready
		}

		/// <summary>
		/// The public lock methods and IsEveryPartLocked all go through this property rather than
		/// the field.
		/// </summary>
		internal LockManager<List<AlertModelId>> ModelLockManager { get { return m_lockManager; } }

        #endregion

        #region private member variables

        /// <summary>
        /// Guards the state and every store call; because Monitor locks are reentrant, the nested
        /// locks in LocalizeAlertModelDisplayStrings and IsEveryPartLocked are taken again without
        /// blocking.
        /// </summary>
        private object m_lockObj;
		private LoadinManagerServer m_loadinManager;
		private AlertsDataStoreAccess m_alertDataStoreAccess;
		private AlertsReportingDataStoreaAccess m_alertDataStoreAccessForRDB;
		private AlertsManager m_alertsManager;
		private LockManager<List<AlertModelId>> m_lockManager;
		private EState m_state;

		#endregion

		#region private static member variables

		/// <summary>
		/// Static, so every instance traces through the same Tracing object.
		/// </summary>
		private static Tracing g_tracer = new Tracing("CoreServer", "AlertsManager");

		#endregion
	}
}
