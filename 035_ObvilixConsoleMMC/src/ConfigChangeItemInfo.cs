/*
 * Describes one configuration change item by its name, type and action. It can be built empty and
 * filled through the setters, or filled at once through the three-argument constructor.
 */
using System;
using Microsoft.Win32;
using System.Management;

namespace Obvilix.Console.MMC
{
    [Serializable]
    public class ConfigChangeItemInfo : Obvilix.Console.Common.XmlSerializerComparable
    {
        string m_ItemName;
        ConfigChangeItemType m_ItemType;
        ConfigChangeItemAction m_ItemAction;

        /// <summary>
        /// Leaves the name null and the type and action at their type defaults until the setters
        /// run.
        /// </summary>
        public ConfigChangeItemInfo()
        { 
        
        }

        public ConfigChangeItemInfo(string itemName ,ConfigChangeItemType itemType,ConfigChangeItemAction itemAction)
        {
            m_ItemName = itemName;
            m_ItemType = itemType;
            m_ItemAction = itemAction;
        }

        public string ItemName 
        {
            get { return m_ItemName; }
            set { m_ItemName = value; }
        }

        public ConfigChangeItemType ItemType
        {
            get { return m_ItemType ; }
            set { m_ItemType = value; }
        }

        public ConfigChangeItemAction ItemAction
        {
            get { return m_ItemAction; }
            set { m_ItemAction = value; }
        }
    }
}
