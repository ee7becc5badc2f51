/*
 * Shared constants for the core product: its code and product id, the email-failure alert model
 * id, report action ids, menu and help names, and the table of defined capability names with their
 * value types. Static fields initialize in order of appearance, so the product id is built from
 * the GUID string before the alert model and action ids that use it.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A listing of all of the important or commonly used constants in FC.
    /// </summary>
    public static class ObvilixCoreConstants
    {
        public const string CoreProductCode = "FCC";
        public const string CoreLoadinProductIdGuid = "{B6267655-C0DE-4057-B801-F9FF8612A9C9}";

        public static ProductId CoreLoadinProductId = new ProductId(new Guid(CoreLoadinProductIdGuid));

        #region Alert Model ids.
        public const int CoreAlertTypeId_AlertEmailFails = 1002;
        public static AlertModelId CoreAlertModelId_AlertEmailFails = new AlertModelId(CoreLoadinProductId, CoreAlertTypeId_AlertEmailFails);
        #endregion

        #region Action ids
        public static ActionId printReportActionId = new ActionId(CoreLoadinProductId, "printReport");
        public static ActionId emailReportActionId = new ActionId(CoreLoadinProductId, "emailReport");
        public static readonly String standardExportReportActionName = "exportReport";
        #endregion

        public const string CoreActionsSubMenuPath = "Obvilix Core";
        public const string CoreHelpName = "Obvilix Core";

        public static int ActionBehaviour_MinMinutes = 3;

        public const int AnyActionEventId = -1;  // should be -1.

        /// <summary>
        /// Capability constructors check their names against this table, so it has to be
        /// initialized before g_CoreCapabilities below; declaring it first gives that order.
        /// </summary>
        public static Dictionary<String, Type> g_DefinedCoreCapabilities = new Dictionary<string, Type>()
        {
            { "test", null },
            {"IMPLEMENTS_LOCK_KEYBOARD_AND_MOUSE", typeof(bool)}
        };

        public static Capability[] g_CoreCapabilities = new Capability []
        {
            new Capability("IMPLEMENTS_LOCK_KEYBOARD_AND_MOUSE",  false),  
        };

        public static ProductId AnyProductId = new ProductId("{00000000-0000-0000-0000-000000000000}");
        public static WorkstationId AnyWorkstationId = new WorkstationId("00000000-0000-0000-0000-000000000000");
    }
}
