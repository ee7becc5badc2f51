/*
 * Defines the task parameters for the power save configuration actions. The set variant carries
 * the configuration XML and an image id; the get variant carries nothing beyond its action id.
 * ConfigPowerSaveActionProcessor tells them apart by exact type.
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
  class SetPowerSaveConfigActionParams : TaskActionParams
  {
    /// <summary>
    /// Null until set. ApplyPowerSaveConfig loads it as XML, so it must be set before the action
    /// runs.
    /// </summary>
    protected string m_PsConfigXml = null;
    /// <summary>
    /// Sent with SetImageData only when the workstation answers SetConfig with code 2.
    /// </summary>
    protected int m_PsImageId = 0;

    public string ConfigXml
    {
      get { return m_PsConfigXml; }
      set { m_PsConfigXml = value; }
    }
    public int ImageId
    {
      get { return m_PsImageId; }
      set { m_PsImageId = value; }
    }

    public SetPowerSaveConfigActionParams() :
      base( PowerSaveConstants.setPowerSaveConfig )
    {
    }
    public SetPowerSaveConfigActionParams( ActionId actionId ) :
      base( actionId )
    {
    }
    /// <summary>
    /// Copies both fields, so Clone yields a parameter set with the same XML and image id.
    /// </summary>
    public SetPowerSaveConfigActionParams( SetPowerSaveConfigActionParams src ) :
      base( src )
    {
      m_PsConfigXml = src.m_PsConfigXml;
      m_PsImageId = src.m_PsImageId;
    }
    public override TaskActionParams Clone()
    {
      return new SetPowerSaveConfigActionParams( this );
    }
  }

  [Serializable]
  class GetPowerSaveConfigActionParams : TaskActionParams
  {
    public GetPowerSaveConfigActionParams() :
      base( PowerSaveConstants.getPowerSaveConfig )
    {
    }
    public GetPowerSaveConfigActionParams( ActionId actionId ) :
      base( actionId )
    {
    }
    public GetPowerSaveConfigActionParams( GetPowerSaveConfigActionParams src ) :
      base( src )
    {
    }
    public override TaskActionParams Clone()
    {
      return new GetPowerSaveConfigActionParams( this );
    }
  }
}
