/*
 * Serializable parameters for the savings update action that carry only the action id; Clone
 * returns a copy made through the copy constructor.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    [Serializable]
    class UpdateSavingsActionParams : TaskActionParams
    {
    
        #region Constructors
        public UpdateSavingsActionParams(ActionId actionId):base(actionId)
        {
        }

        public UpdateSavingsActionParams(UpdateSavingsActionParams src) : base(src)
        {
        }

        public override TaskActionParams Clone()
        {
            return new UpdateSavingsActionParams(this);
        }
        #endregion Constructors

    }
}
