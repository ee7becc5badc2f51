/*
 * Groups privileges under an identifier built from a namespace and a tag, with a display name.
 * Each group owns its own List, filled from a caller's list or from another group, while the
 * Privilege objects in it are shared rather than copied.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public class PrivilegeGroup
    {
        private string                          m_tagNameSpace;
        private string                          m_groupTag;
        private string                          m_displayName;
        private List<Privilege>                 m_privileges;

        public string Identifier
        {
            get
            {
                // Joins namespace and tag with a colon, e.g. namespace "core" and tag "admin" give
                // "core:admin"; a null part becomes empty text.
                return m_tagNameSpace + ":" + m_groupTag;
            }
        }

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
        }

        public List<Privilege> Privileges
        {
            get
            {
                // Recreates the list if the field is null; the live list is returned, so adding to
                // it changes the group.
                if (null == m_privileges)
                {
                    m_privileges = new List<Privilege>();
                }
                return m_privileges;
            }
        }

        public PrivilegeGroup(string tag, string tagNameSpace, string displayName)
        {
            m_groupTag               = tag;
            m_tagNameSpace           = tagNameSpace;
            m_displayName            = displayName;
            m_privileges             = new List<Privilege>();
        }

        public PrivilegeGroup(string tag, string tagNameSpace, string displayName, List<Privilege> privilegesInGroup)
            : this (tag, tagNameSpace, displayName)
        {
            // A null or empty list leaves the group with no privileges.
            if (   null != privilegesInGroup
                && privilegesInGroup.Count > 0)
            {
                m_privileges.AddRange(privilegesInGroup);
            }
        }

        public PrivilegeGroup(PrivilegeGroup src)
        {
            m_groupTag               = src.m_groupTag;
            m_tagNameSpace           = src.m_tagNameSpace;
            m_displayName            = src.m_displayName;
            m_privileges             = new List<Privilege>();
            // Copies the source's entries into a new list, so later additions or removals on
            // either group stay separate.
            m_privileges.AddRange(src.m_privileges);
        }
    } // public class PrivilegeGroup
} // namespace Obvilix.Console.SDK
