/*
 * Declares two WCF service contracts, one for consumption-profile operations and one for policy
 * operations, plus serializable enums used with them. The policy contract carries
 * XmlSerializerFormat, so its operations serialize through XmlSerializer instead of the default
 * DataContractSerializer.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Obvilix.Console.MMC
{
    // Define a service contract.
    [ServiceContract]
    internal interface IRDBObjectServiceContract
    {
        [OperationContract]
        ConsumptionProfile InsertOrUpdateConsumptionProfile(ConsumptionProfile consumptionProfile);

        [OperationContract]
        void DeleteConsumptionProfile(int ecpId);

        [OperationContract]
        Dictionary<int, ConsumptionProfile> GetAllConsumptionProfile(bool bAddMacECP);

        [OperationContract]
        string GetConsumptionProfileName(int ecpId);
    }

    [ServiceContract]
    [XmlSerializerFormat]
    interface IPowerSaveRDBServiceContract
    {                
        /// <summary>
        /// ServiceKnownType registers the three event types with the serializer for this operation,
        /// so instances of them can appear in its data where a more general declared type is used.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(DynamicPowerEvent))]
        [ServiceKnownType(typeof(ShutdownPowerEvent))]
        [ServiceKnownType(typeof(AdvancePowerEvent))]
        int InsertOrUpdatePolicy(Policy policy);

        [OperationContract]
        bool RenamePolicy(int policyId, string newName);

        [OperationContract]
        bool DeletePolicy(Policy policyId);

        [OperationContract]
        Policy CopyPolicy(string sourcePolicyName, string destinationPolicyName);

        [OperationContract]
        Policy GetPolicy(int policyId);        
    }

    /// <summary>
    /// XmlEnumAttribute writes each member as its number string, so the XML form stays "0", "1" or
    /// "2" even if a member is renamed.
    /// </summary>
    [Serializable]
    public enum PowerEventType
    {
        [XmlEnumAttribute("0")]
        Event_Shutdown = 0,
        [XmlEnumAttribute("1")]
        Event_Dynamic = 1,
        [XmlEnumAttribute("2")]
        Event_Advanced = 2,
    }

    [Serializable]
    public enum ComputerState
    {
        [XmlEnumAttribute("0")]
        State_StandBy = 0,
        [XmlEnumAttribute("1")]
        State_Hibernet = 1,
        [XmlEnumAttribute("2")]
        State_Off = 2,
    }

    [Serializable]
    public enum ConfigChangeItemType
    {
        PowerPlan = 0,
        PowerPolicy = 1,
        ConsumptionProfile = 2,
    }

    [Serializable]
    public enum ConfigChangeItemAction
    {
        Add = 0,
        Edit = 1,
        Delete = 2,
    }
}
