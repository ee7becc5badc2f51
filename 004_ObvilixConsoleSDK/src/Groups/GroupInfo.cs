/*
 * Describes a workstation group: its id, optional parent, display name, filter, visible status
 * items, icon tags and refresh period. Only code inside this assembly can create one, such as
 * GroupManagerFactory. A new instance starts with Persistent and Visible true and
 * ContentRefreshPeriod at TimeSpan.MinValue.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    [Serializable]
    public sealed class GroupInfo
    {
        #region Implementation

        /// <summary>
        /// Holds the privilege as the text "product.name" rather than as a Privilege object;
        /// DragAndDropPrivilege converts in both directions.
        /// </summary>
        private string m_DndPrivilege;
        private List<StatusItemId> m_VisibleStatusItems;
        private Dictionary<FilterMatchReason, string> m_FilterMatchIcons;

        /// <summary>
        /// Stored inverted, so a field left at its default of false reads as Visible.
        /// </summary>
        private bool m_Hidden;

        public String Name { get; set; }
        public GroupId Id { get; private set; }
        public GroupId Parent { get; set; }
        public WorkstationFilter Filter { get; set; }
        /// <summary>
        /// Creates the list on first read, so the getter never returns null, even after null has
        /// been assigned through the setter.
        /// </summary>
        public List<StatusItemId> VisibleStatusItems
        {
            get
            {
                if (m_VisibleStatusItems == null)
                {
                    m_VisibleStatusItems = new List<StatusItemId>();
                }
                return m_VisibleStatusItems;
            }
            set
            {
                m_VisibleStatusItems = value;
            }
        }
        public String GroupIconTag { get; set; }
        public String WorkstationIconTag { get; set; }
        [Obsolete]
        public Dictionary<FilterMatchReason, String> FilterMatchIcons
        {
            get
            {
                if (m_FilterMatchIcons == null)
                {
                    m_FilterMatchIcons = new Dictionary<FilterMatchReason, string>();
                }
                return m_FilterMatchIcons;
            }
            set
            {
                m_FilterMatchIcons = value;
            }
        }
        public Boolean Persistent { get; set; }
        public Boolean Visible
        {
            get
            {
                return !m_Hidden;
            }
            set
            {
                m_Hidden = !value;
            }
        }
        public TimeSpan ContentRefreshPeriod { get; set; }


        public Privilege DragAndDropPrivilege
        {
            get
            {
                if (m_DndPrivilege == null)
                {
                    return null;
                }

                // The round trip holds only when neither the product id text nor the name contains
                // '.', because the getter uses just the first two pieces; a name "a.b" comes back
                // as "a".
                String[] parts = m_DndPrivilege.Split('.');

                Obvilix.Console.Common.ProductId productId = new Obvilix.Console.Common.ProductId(parts[0]);
                String name = parts[1];
                // Builds a new Privilege on every read, so two reads never return the same object.
                return new Privilege(productId, name, String.Empty);
            }
            set
            {
                if (value == null)
                {
                    m_DndPrivilege = null;
                    return;
                }
                String[] str = { value.ProductId.ToString(), value.Name };
                m_DndPrivilege = String.Join(".", str);
            }
        }

        #endregion

        #region Constructors

        internal GroupInfo(GroupId groupId, String name, WorkstationFilter filter)
        {
            Name = name;
            Filter = filter;
            Id = groupId;
            Persistent = true;
            Visible = true;
            ContentRefreshPeriod = TimeSpan.MinValue;
        }

        internal GroupInfo(GroupId groupId, GroupId parent, String name, WorkstationFilter filter)
            : this(groupId, name, filter)
        {
            Parent = parent;
        }

        #endregion
    }
}
