/*
 * Pairs an expected status value with the comparison operator that TaskSynchronisationHelper
 * applies to a workstation's current value of one status item.
 */
using System;

namespace Obvilix.Console.MMC
{
    class StatusItemParam
    {
        #region Properties
        public object wksStatusItem { get; set; }

        public OperationEnum Operator { get; set; }
        #endregion

        #region Constructors
        public StatusItemParam(object i_wksStatusItem, OperationEnum i_Operator)
        {
            wksStatusItem = i_wksStatusItem;
            Operator = i_Operator;
        }
        #endregion
    }
}
