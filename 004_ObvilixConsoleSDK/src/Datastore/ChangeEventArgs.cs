/*
 * Carries the payload for a datastore change notification: an event type plus, depending on the
 * constructor, a copied list of deleted workstations or a new workstation id with the old ids it
 * replaces. Fields that the chosen constructor does not set stay null, so handlers should read
 * DeletedWks or the old/new id pair only for the matching kind of event.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Licensing;

namespace Obvilix.Console.SDK.Datastore
{
  [Serializable]
  public class ChangeEventArgs : EventArgs
  {
    private EnterpiseNotification eventName;
    private List<WorkstationId> deletedWks;
    private List<WorkstationId> m_oldWorkstationIds;
    private WorkstationId m_newWorkstationId;

    public ChangeEventArgs( EnterpiseNotification eventType )
    {
      EventType = eventType;
    }

    public ChangeEventArgs( EnterpiseNotification eventType, List<WorkstationId> deletedWorkstations )
    {
      EventType = eventType;
      SetDeletedWks( deletedWorkstations );
    }

    public ChangeEventArgs( WorkstationId newWorkstationId, List<WorkstationId> oldWorkstationIds )
    {
      EventType = EnterpiseNotification.WorkstationIdChanged;
      // The old-id list is kept by reference, unlike the deleted list, which SetDeletedWks copies.
      m_oldWorkstationIds = oldWorkstationIds;
      m_newWorkstationId = newWorkstationId;
    }

    public EnterpiseNotification EventType
    {
      get
      {
        return eventName;
      }
      set
      {
        eventName = value;
      }
    }


    public List<WorkstationId> DeletedWks
    {
      get
      {
        return deletedWks;
      }
    }

    public WorkstationId NewWorkstationId
    {
      get
      {
        return m_newWorkstationId;
      }
    }

    public List<WorkstationId> OldWorkstationIds
    {
      get
      {
        return m_oldWorkstationIds;
      }
    }

    public void SetDeletedWks( List<WorkstationId> deleted )
    {
      // Copies the list so that later edits to the caller's list do not show up in the event; a
      // null argument makes the List constructor throw ArgumentNullException.
      deletedWks = new List<WorkstationId>( deleted );
    }
  }
}
