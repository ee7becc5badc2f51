/*
 * Decides whether a product counts as installed on a workstation, giving the equals result when it
 * is and the notEquals result when it is not. Evaluate reads the product's StatusFlags item. When
 * that item is absent, it looks for any non-null status item of the product; otherwise it tests a
 * bit in the flags. Both steps are virtual, so CoreProductClause and PowerSaveProductClause can
 * each change one.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class ProductClause : Clause
    {
        #region Constructor

        /// <summary>
        /// The status item itself is passed as the base compare value; the installed test never
        /// reads it.
        /// </summary>
        internal ProductClause(StatusItemId statusItem, EClauseOperations operation)

            : base(statusItem, operation, statusItem)
        {
            Tracer.Assert((PerformOperation(EClauseOperations.equals) || PerformOperation(EClauseOperations.notEquals)), "Product clauses only support equals and notEquals operations");
        }

        #endregion

        #region Overrides

        public override bool Evaluate(WorkstationStatus status)
        {
            object statusFlags = GetValue(status);

            // if we do not have status flag evaluate based on product status items
            if (statusFlags == null)
            {
                return EvaluateProductStatusItems(status);
            }

            // The flags value must be a boxed int; any other boxed type makes the cast throw
            // InvalidCastException.
            int flags = (int)statusFlags;
            return EvaluateStatusFlags(status, flags);
        }

        #endregion

        #region Virtuals

        protected virtual bool EvaluateProductStatusItems(WorkstationStatus status)
        {
            Dictionary<ProductId, List<StatusItem>> statusItems = status.GetStatusItemsByProduct();

            if (statusItems.ContainsKey(StatusItem.ProductId))
            {
                // One status item holding a value is enough to count the product as present; an
                // empty list or all-null items count as absent.
                foreach (var item in statusItems[StatusItem.ProductId])
                {
                    if (!item.IsNull())
                    {
                        return PerformOperation(EClauseOperations.equals);
                    }
                }
            }

            // otherwise, the product isn't present.
            return PerformOperation(EClauseOperations.notEquals);
        }

        // a common way to check for the installation status of products.
        protected virtual bool EvaluateStatusFlags(WorkstationStatus status, int flags)
        {
            //any product which uses the common core is installed
            if ((flags & 64) != 64)
            {
                // A flags value without bit value 64 set counts as absent, e.g. 64 or 65 counts as
                // present, while 0 or 32 counts as absent.
                return PerformOperation(EClauseOperations.notEquals);
            }

            return PerformOperation(EClauseOperations.equals);
        }

        #endregion
    }
	
	[Serializable]
    internal class CoreProductClause : ProductClause
    {
        #region Constructor

        internal CoreProductClause(StatusItemId statusItem, EClauseOperations operation)
            : base (statusItem, operation)
        {
        }

        #endregion

        /// <summary>
        /// With no flags item, the core product counts as absent whatever its other status items
        /// hold.
        /// </summary>
        protected override bool EvaluateProductStatusItems(WorkstationStatus status)
        {
            return PerformOperation(EClauseOperations.notEquals);
        }
    }
	
	[Serializable]
    internal class PowerSaveProductClause : ProductClause
    {
        private StatusItemId VersionItem
        {
            get
            {
                // Holds the product's Version item id, which the constructor below puts into
                // CompareValue.
                return (StatusItemId)CompareValue;
            }
        }

        internal PowerSaveProductClause(StatusItemId statusItem, EClauseOperations operation)
            : base (statusItem, operation)
        {
            CompareValue = new StatusItemId(StatusItem.ProductId, "Version");
        }

        #region Overrides

        protected override bool EvaluateStatusFlags (WorkstationStatus status, int flags)
        {
            // A zero flags value falls back to the product's Version item. No version means
            // absent, and a version below VersionCutoff means present. Otherwise control drops to
            // the bit test, which treats zero as absent.
            if (flags == 0)
            {
                //These is legacy PowerSave state
                object version = GetValue(status, VersionItem);
                if (version == null)
                {
                    return PerformOperation(EClauseOperations.notEquals);
                }

                // The Version item's value is cast to string before it is parsed.
                if( new VersionNumber((string)version) < VersionCutoff )
                {
                    return PerformOperation(EClauseOperations.equals);
                }
            }

            return base.EvaluateStatusFlags(status, flags);
        }

        private object GetValue(WorkstationStatus status, StatusItemId id)
        {
            StatusItem statusItem = status[id];
            if (statusItem == null)
            {
                return null;
            }

            return statusItem.Value;
        }

        #endregion

        private static VersionNumber VersionCutoff = new VersionNumber(4, 2, 0, 0, 0);
    }
}
