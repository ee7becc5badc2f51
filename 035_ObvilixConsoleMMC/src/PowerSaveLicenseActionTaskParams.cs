/*
 * Defines the task parameters for the power save license actions. The set variant carries a
 * license key, which ConfigPSLicenseInfoActionProcessor sends to the workstation and then waits
 * on; the get variant carries only its action id. Both clone through copy constructors.
 */
using System;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Software.Library.Library;
using Obvilix.Console.Software.Library.Library.Common;

using System.Xml.Serialization;
using Obvilix.Console.Common;
using System.Drawing.Imaging;

namespace Obvilix.Console.MMC
{
  [Serializable]
  class SetPSLicenseInfoActionParams : TaskActionParams
  {
    /// <summary>
    /// Null until set. ApplyPowerSaveLicenseInfo sends this value as the LicenseInfoXml argument
    /// and passes it to WaitForSetLicense.
    /// </summary>
    protected string m_PsLicenseKey = null;

    public string LicenseKey
    {
      get { return m_PsLicenseKey; }
      set { m_PsLicenseKey = value; }
    }

    public SetPSLicenseInfoActionParams() :
      base( PowerSaveConstants.setPowerSaveLicenseInfo )
    {
    }
    public SetPSLicenseInfoActionParams( SetPSLicenseInfoActionParams src ) :
      base( src )
    {
      m_PsLicenseKey = src.m_PsLicenseKey;
    }
    public override TaskActionParams Clone()
    {
      return new SetPSLicenseInfoActionParams( this );
    }
  }

  [Serializable]
  class GetPSLicenseInfoActionParams : TaskActionParams
  {
    public GetPSLicenseInfoActionParams() :
      base( PowerSaveConstants.getPowerSaveLicenseInfo )
    {
    }
    public GetPSLicenseInfoActionParams( GetPSLicenseInfoActionParams src ) :
      base( src )
    {
    }
    public override TaskActionParams Clone()
    {
      return new GetPSLicenseInfoActionParams( this );
    }
  }
}
