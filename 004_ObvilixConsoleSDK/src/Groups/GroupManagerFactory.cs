/*
 * Abstract factory for the group model. Subclasses create typed clauses, rules, public rules and
 * filters, while this class builds GroupInfo objects whose ids come from the product and group
 * name. The protected CreateGroup is how subclasses and the public helpers reach the internal
 * GroupInfo constructor.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    [Serializable]
    public abstract class GroupManagerFactory
    {
        #region Abstract Methods

        public abstract Clause CreateBoolClause(StatusItemId statusItem, EClauseOperations operation, bool comparisonValue);
        public abstract Clause CreateStringClause(StatusItemId statusItem, EClauseOperations operation, string comparisonValue, EStringCompareOptions options);
        public abstract Clause CreateRegExpClause(StatusItemId statusItem, EClauseOperations operation, string comparisonValue, EStringCompareOptions options);
        public abstract Clause CreateDateTimeClause(StatusItemId statusItem, EClauseOperations operation, DateTime comparisonValue);
        public abstract Clause CreateDateTimeRelativeClause(StatusItemId statusItem, EClauseOperations operation, TimeSpan relativeRange);
        public abstract Clause CreateIntClause(StatusItemId statusItem, EClauseOperations operation, Int64 comparisonValue);
        public abstract Clause CreateDecimalClause(StatusItemId statusItem, EClauseOperations operation, Double comparisonValue);
        public abstract Clause CreateVersionClause(StatusItemId statusItem, EClauseOperations operation, VersionNumber comparisonValue);
        public abstract Clause CreateProductClause(ProductId product, EClauseOperations operation);
        public abstract Clause CreateActionClause(ActionId action, TimeSpan timeRange, EWksState workstationState);
        public abstract Clause CreateActionClause(ActionId action, TimeSpan timeRange);
        public abstract Clause CreateTaskClause(TaskId task, EWksState workstationState);
        public abstract Clause CreateTaskClause(TaskId task);
        public abstract Clause CreateLogEventClause(List<ProductEventId> logEvents, TimeSpan timeRange);
        public abstract Clause CreateNotClause(Clause clause);
        public abstract Rule CreateRule();
        public abstract PublicRule CreatePublicRule();
        public abstract WorkstationFilter CreateFilter();

        protected GroupInfo CreateGroup(GroupId id, GroupId parent, String name, WorkstationFilter filter)
        {
            return new GroupInfo(id, parent, name, filter);
        }
        #endregion

        public GroupInfo CreateProductGroup(ProductId productId, String groupName, WorkstationFilter filter)
        { 
            // The id is a string GroupId made of the product text plus the name, which GroupId
            // trims and lowercases, so "Servers" and "servers" under one product give equal ids.
            // The parent is a GUID GroupId taken from the product.
            GroupId groupId = new GroupId(productId.ToString() + groupName, false);
            return CreateGroup(groupId, new GroupId(productId.Guid), groupName, filter);
        }

        public GroupInfo CreateGroup(ProductId productId, String groupName, WorkstationFilter filter)
        {
            // A null parent makes this a top-level group.
            return CreateSubGroup(null, productId, groupName, filter);
        }

        public GroupInfo CreateSubGroup(GroupId parent, ProductId productId, String groupName, WorkstationFilter filter)
        {
            // Uses the same id rule as CreateProductGroup, so a sub-group and a product group with
            // the same product and name get equal ids and differ only in parent. A null productId
            // throws NullReferenceException on ToString.
            GroupId groupId = new GroupId(productId.ToString() + groupName, false);
            return CreateGroup(groupId, parent, groupName, filter);
        }
    }
}
