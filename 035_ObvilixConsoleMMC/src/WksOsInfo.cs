/*
 * Bundles a workstation's operating system type, bitness and product type; the three-argument
 * constructor is internal to the assembly.
 */
using System;

namespace Obvilix.Console.MMC
{
    public struct WksOsInfo
    {
        public OsType OsType;
        public OsProductType OsProductType;
        public OsBit OsBit;
        internal WksOsInfo(OsType i_OsType, OsBit i_OsBit, OsProductType i_OsProductType)
        {
            OsType = i_OsType;
            OsBit = i_OsBit;
            OsProductType = i_OsProductType;
        }
    }
}
