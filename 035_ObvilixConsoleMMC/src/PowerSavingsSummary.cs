/*
 * A power record extended with two saved-power totals and a power save mode, where the mode can be
 * set directly or from an integer id.
 */
using System;
using Obvilix.Core;

namespace Obvilix.Console.MMC
{
    /// <summary>
    ///    Grouping power records giving more detail Power Save Mode Type
    /// </summary>
    public class PowerSavingsSummary : WorkstationPowerRecord
    {        
        /// <summary>
        /// Both saved-power totals start at zero until a caller assigns them.
        /// </summary>
        private double _PowerSaved = 0.0;
        private double _WindowsPowerSaved = 0.0;
        /// <summary>
        /// Until assigned, this holds the enum's default zero value.
        /// </summary>
        private EPowerSaveMode _PowerSaveMode;

        public EPowerSaveMode PowerSaveMode
        {
            get { return _PowerSaveMode; }
            set { _PowerSaveMode = value; }
        }

        public double PowerSaved
        {
            get { return _PowerSaved; }
            set { _PowerSaved = value; }
        }
        public double WindowsPowerSaved
        {
            get { return _WindowsPowerSaved; }
            set { _WindowsPowerSaved = value; }
        }

        /// <summary>
        /// Maps id 0 to audit, 1 to full and 2 to disable; any other id, such as 3 or -1, throws a
        /// general Exception and leaves PowerSaveMode unchanged.
        /// </summary>
        public void SetPowerSaveModeFromId(int powerSaveModeId)
        {
            switch (powerSaveModeId)
            {
                case 0:
                    PowerSaveMode = EPowerSaveMode.audit;
                    break;
                case 1:
                    PowerSaveMode = EPowerSaveMode.full;
                    break;
                case 2:
                    PowerSaveMode = EPowerSaveMode.disable;
                    break;
                default:
                    throw(new Exception("in SetPowerSaveModeFromId"));
            }
        }

    }
}
