/*
 * Extends the workstation power record with a single extra double value, PowerConsumed, kept
 * alongside the inherited fields.
 */
using System;

namespace Obvilix.Console.MMC
{
    public class PowerConsumptionSummary : WorkstationPowerRecord
    {
        private double _PowerConsumed;

        public double PowerConsumed
        {
            get { return _PowerConsumed; }
            set { _PowerConsumed = value; }
        }
    }
}
