/*
 * Serializable parameters for the power save client uninstall action, always created under the
 * uninstallPowerSaveClient action id. The product code constructor selects byProductCode and
 * leaves the name null. The name constructor selects byName and leaves the product code at its
 * default value. The copy constructor copies all three fields after the base copy, and Clone
 * returns such a copy. The three properties only expose the fields, so the values are fixed once
 * constructed.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    [Serializable]
    class UninstallPowerSaveActionParams : TaskActionParams
    {
        #region Private Member Variables
        System.Guid m_msiProductCodeForAgent;
        string m_msiProductName;
        EPowerSaveUninstallMethod m_uninstallMethod;
        #endregion Private Member Variables

        #region Constructors
        /// <summary>
        /// Private parameterless constructor that sets only the action id, so the three fields keep
        /// their type defaults.
        /// </summary>
        UninstallPowerSaveActionParams() : base(PowerSaveConstants.uninstallPowerSaveClient)
        {
        }

        public UninstallPowerSaveActionParams(System.Guid msiProductCode) : base(PowerSaveConstants.uninstallPowerSaveClient)
        {
            m_uninstallMethod = EPowerSaveUninstallMethod.byProductCode;
            m_msiProductCodeForAgent = msiProductCode;
            m_msiProductName = null;
        }

        public UninstallPowerSaveActionParams(string msiProductName) : base(PowerSaveConstants.uninstallPowerSaveClient)
        {
            m_uninstallMethod = EPowerSaveUninstallMethod.byName;
            m_msiProductCodeForAgent = new Guid();
            m_msiProductName = msiProductName;
        }

        public UninstallPowerSaveActionParams(UninstallPowerSaveActionParams src):base(src)
        {
            this.m_uninstallMethod = src.m_uninstallMethod;
            this.m_msiProductCodeForAgent = src.m_msiProductCodeForAgent;
            this.m_msiProductName = src.m_msiProductName;
        }
        #endregion Constructors

        #region Overrides
        public override TaskActionParams Clone()
        {
            return new UninstallPowerSaveActionParams(this);
        }
        #endregion Constructors

        #region Property Accessor Methods
        public EPowerSaveUninstallMethod EPowerSaveUninstallMethod
        {
            get { return m_uninstallMethod; }
        }

        public Guid MsiProductCodeForAgent
        {
            get { return m_msiProductCodeForAgent; }
        }

        public String MsiProductName
        {
            get { return m_msiProductName; }
        }
        #endregion properties
    }
}
