/*
 * Wraps one workstation event or one workstation status so that both can travel through the same
 * queue and batch lists. A message holds either an event with its workstation ID, or a status
 * whose own WorkstationId is copied. Setting one kind clears the other, so IsEventMessage and
 * IsStatusMessage are never both true.
 */
using System;
using System.Xml.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.EventReceiverWebService
{
    /// <summary>
    /// Encapsulates a single event or a status XML wksMessage for a common transport mechanism.
    /// </summary>
    [Serializable()]
    public class WorkstationMessage
    {
        private WorkstationId _workstationId;
        private Obvilix.Console.SDK.WorkstationStatus _statusMessage;
        private Obvilix.Console.SDK.ProductEvent _eventMessage;

        public Obvilix.Console.SDK.WorkstationStatus StatusMessage
        {
            get { return _statusMessage; }
        }
        public Obvilix.Console.SDK.ProductEvent EventMessage
        {
            get { return _eventMessage; }
        }
        public WorkstationId WorkstationId
        {
            get { return _workstationId; }
        }

        public WorkstationMessage(WorkstationId wksId, Obvilix.Console.SDK.ProductEvent evt)
        {
            SetEvent(wksId, evt);
        }

        public WorkstationMessage(Obvilix.Console.SDK.WorkstationStatus status)
        {
            SetStatus(status);
        }

        public void SetStatus(Obvilix.Console.SDK.WorkstationStatus status)
        {
            // Reads status.WorkstationId first, so a null status throws a NullReferenceException.
            _workstationId = status.WorkstationId;
            _statusMessage = status;
            _eventMessage = null;
        }

        public void SetEvent(WorkstationId wksId, Obvilix.Console.SDK.ProductEvent wksEvent)
        {
            _workstationId = wksId;
            _eventMessage = wksEvent;
            // Clearing the status keeps the two kinds exclusive; a null event leaves a message of
            // neither kind.
            _statusMessage = null;
        }

        public bool IsEventMessage()
        {
            bool retVal = (_eventMessage != null);
            return retVal;
        }
        public bool IsStatusMessage()
        {
            bool retVal = (_statusMessage != null);
            return retVal;
        }
    }
}
