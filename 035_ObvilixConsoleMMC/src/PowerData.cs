/*
 * Holds wattage figures for a monitor and a computer when on and in standby, plus an electricity
 * price per kWh, and converts them to and from a colon-separated string of five numbers.
 * GetPowerDataAsString writes that string with the invariant culture, while the string constructor
 * parses with whatever culture the caller passes, so both sides must agree. The default
 * constructor sets fixed wattages and picks a price from the current culture's region. Equals
 * compares every figure exactly.
 */
using System;
using System.Globalization;

namespace Obvilix.Console.MMC
{
    [Serializable]
    public class PowerData : Obvilix.Console.Common.XmlSerializerComparable
    {
        private float m_MonitorOnPowerW;
        private float m_MonitorStandbyPowerW;
        private float m_ComputerOnPowerW;
        private float m_ComputerStandbyPowerW;
        private float m_ElectrictyPriceMoneyUnitsPerKWh;

        public float MonitorOnPowerW
        {
            get { return m_MonitorOnPowerW; }
            set { m_MonitorOnPowerW = value; }
        }

        public float MonitorStandbyPowerW
        {
            get { return m_MonitorStandbyPowerW; }
            set { m_MonitorStandbyPowerW = value; }
        }

        public float ComputerOnPowerW
        {
            get { return m_ComputerOnPowerW; }
            set { m_ComputerOnPowerW = value; }
        }

        public float ComputerStandbyPowerW
        {
            get { return m_ComputerStandbyPowerW; }
            set { m_ComputerStandbyPowerW = value; }
        }

        /// <summary>
        /// Hibernate and off power are always reported as zero and have no field or setter.
        /// </summary>
        public float ComputerHibernatePowerW
        {
            get { return 0; }
        }

        public float ComputerOffPowerW
        {
            get { return 0; }
        }

        public float ElectrictyPriceMoneyUnitsPerKWh
        {
            get { return m_ElectrictyPriceMoneyUnitsPerKWh; }
            set { m_ElectrictyPriceMoneyUnitsPerKWh = value; }
        }

        public PowerData()
        {
            this.m_MonitorOnPowerW = 60;
            this.m_MonitorStandbyPowerW = 15;
            this.m_ComputerOnPowerW = 150;
            this.m_ComputerStandbyPowerW = 10;
            // The price depends on the culture that is current at construction, so default objects
            // built under different cultures can differ and compare unequal.
            this.m_ElectrictyPriceMoneyUnitsPerKWh = GetDefaultElectricityCostUnitsPerKWh();
        }

        /// <summary>
        /// Expects exactly five fields in the order that ToString and GetPowerDataAsString write
        /// them: monitor on, monitor standby, computer on, computer standby, price. For example,
        /// "60:15:150:10:0.09" parsed with the invariant culture gives a price of 0.09.
        /// </summary>
        public PowerData(string xmlData, CultureInfo culture)                
        {
            string[] dataList = xmlData.Split(":".ToCharArray());
            // Any other field count throws FormatException, including an empty string, which
            // splits into one field. A field that is not a number makes Convert.ToSingle throw
            // instead.
            if (dataList.Length == 5)
            {
                this.MonitorOnPowerW = Convert.ToSingle(dataList[0], culture);
                this.MonitorStandbyPowerW = Convert.ToSingle(dataList[1], culture);
                this.ComputerOnPowerW = Convert.ToSingle(dataList[2], culture);
                this.ComputerStandbyPowerW = Convert.ToSingle(dataList[3], culture);
                this.ElectrictyPriceMoneyUnitsPerKWh = Convert.ToSingle(dataList[4], culture);
            }
            else
            {
                throw new FormatException("Invalid format for PowerData: " + xmlData);
            }
        }

        /// <summary>
        /// Uses exact float equality on each figure; the off-power term is zero on both sides, so
        /// it never decides the result.
        /// </summary>
        public override bool Equals(Object obj)
        {
            PowerData power = obj as PowerData;
            if (power == null)
            {
                return false;
            }

            return  (power.MonitorOnPowerW == MonitorOnPowerW) &&
                    (power.MonitorStandbyPowerW == MonitorStandbyPowerW) &&
                    (power.ComputerOnPowerW == ComputerOnPowerW) &&
                    (power.ComputerOffPowerW == ComputerOffPowerW) &&
                    (power.ComputerStandbyPowerW == ComputerStandbyPowerW) &&
                    (power.ElectrictyPriceMoneyUnitsPerKWh == ElectrictyPriceMoneyUnitsPerKWh);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Joins the values with the current culture, so under a culture with a comma decimal
        /// separator 0.09 prints as "0,09". GetPowerDataAsString is the culture-independent form.
        /// </summary>
        public override string ToString()
        {
            return (MonitorOnPowerW + ":" + MonitorStandbyPowerW + ":" + ComputerOnPowerW + ":" + ComputerStandbyPowerW + ":" + ElectrictyPriceMoneyUnitsPerKWh);
        }

        public string GetPowerDataAsString()
        {
            return (Convert.ToString(MonitorOnPowerW, CultureInfo.InvariantCulture) + ":" +
                    Convert.ToString(MonitorStandbyPowerW, CultureInfo.InvariantCulture) + ":" +
                    Convert.ToString(ComputerOnPowerW, CultureInfo.InvariantCulture) + ":" +
                    Convert.ToString(ComputerStandbyPowerW, CultureInfo.InvariantCulture) + ":" +
                    Convert.ToString(ElectrictyPriceMoneyUnitsPerKWh, CultureInfo.InvariantCulture)
            );
        }

        /// <summary>
        /// The culture name must split on "-" into exactly two parts. "en-US" gives 0.09, while a
        /// neutral name like "en" or a three-part name like "zh-Hans-CN" falls through to 0.
        /// </summary>
        private static float GetDefaultElectricityCostUnitsPerKWh()
        {
            float daefaultCost = 0.0f;
            string strCultureRegionCode = PowerSaveResourceMgr.CurrCulture.Name;
            string[] strRegionCode = strCultureRegionCode.Split("-".ToCharArray());
            if (strRegionCode.GetLength(0) == 2)
            {
                switch (strRegionCode[1])
                {
                    case "CA": // Canada
                        daefaultCost = 0.06f;
                        break;

                    case "US": // US
                        daefaultCost = 0.09f;
                        break;

                    // Region codes are matched case-sensitively, so only the uppercase forms hit
                    // these cases.
                    case "UK":
                    case "GB": // United Kingdom
                        daefaultCost = 0.11f;
                        break;

                    case "FR": // France
                        daefaultCost = 0.1f;
                        break;

                    case "ES": // Spain
                        daefaultCost = 0.11f;
                        break;

                    case "DE": // Germany
                        daefaultCost = 0.18f;
                        break;

                    case "JP": // Japan
                        daefaultCost = 20;
                        break;

                    case "CN": //China
                    case "SG":// Singapore
                        daefaultCost = 0.9f;
                        break;
                    // Any region that is not listed, such as "en-AU", also gets 0.
                    default:
                        daefaultCost = 0.0f;
                        break;
                }
            }
            return daefaultCost;
        }
    }
}
