/*
 * Identifies console tree nodes and pages. Invalid is 0 and DefaultNode is set to 1, so each later
 * name takes the previous value plus one, ending with btnTasks_TaskScheduler at 37.
 */
using System;

namespace Obvilix.Console.SDK
{
    public enum ConsoleNode
    {
       Invalid                    ,
       DefaultNode       =1      ,
       ConsoleRootScopeNode       ,
       WorkstationsScopeNode      ,
       UserGroupsScopeNode        ,
       SelectedWorkstationResultNode  ,
       SelectedWorkstationsResultNodes,
       TasksScopeNode          ,
       ScheduledScopeNode      ,
       ActiveScopeNode         ,
       HistoryScopeNode        ,
       HistorySortScopeNode    ,
       ProductTaskScopeNode    ,
       ProductTaskDetailsScopeNode,
       ProductTaskResultNode   ,
       ReportsScopeNode,
       ProductReportScopeNode,
       NetNeighbourhoodScopeNode,
       LdapConnectionsScopeNode,
       ManagedWorkstationsScopeNode,
       DiscoveredWorkstationsScopeNode,
       /// <summary>
       /// Inserting a name anywhere above this point renumbers every node after it, which changes
       /// any value already saved or compared as a number.
       /// </summary>
       EditScheduledTask,
       CoreServerNode,
       ProductSpecificScopeNode,
       CertificateLearnMore,
       CoreSetup,
       ManageUsersAndRoles,
       AlertsScopeNode,
       AlertsByAgeScopeNode,
       AlertsByProductScopeNode,
       AlertsByStatusScopeNode,
       AlertsBySeverityScopeNode,
       SelectedAlertResultNode,
       SelectedAlertsResultNodes,
       RemoteLaunchLearnMore,
       UpdateWindowsLearnMore,
       HelpCoreAdvanceSettingsDialog,
       btnTasks_TaskScheduler,

       // Other names callers give the nodes above.
       ConsoleLevel               = DefaultNode,
       /// <summary>
       /// These aliases reuse values assigned above and add no new numbers: IL_NODETYPE_GROUP and
       /// Group are both 4, and Workstation is 5.
       /// </summary>
       IL_NODETYPE_CORE_SERVER    = CoreServerNode,
       IL_NODETYPE_GROUP          = UserGroupsScopeNode,
       Group                      = UserGroupsScopeNode,
       Workstation                = SelectedWorkstationResultNode,
       Product                    = ProductSpecificScopeNode,
       Reports                    = ReportsScopeNode
    }

}
