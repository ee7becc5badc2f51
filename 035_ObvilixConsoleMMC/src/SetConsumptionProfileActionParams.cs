/*
 * Carries the energy consumption profile XML for the apply-profile action, whose action id the
 * parameterless constructor supplies. The copy constructor and Clone pass both the base action
 * data and the XML to the copy.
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
   class SetConsumptionProfileActionParams : TaskActionParams
   { 
      /// <summary>
      /// Null until a caller sets it; the copy constructor copies the reference.
      /// </summary>
      protected string m_PsConsumptionProfileXml = null;
      public string ConsumptionProfileXml
      {
         get { return m_PsConsumptionProfileXml; }
         set { m_PsConsumptionProfileXml = value; }
      }

      public SetConsumptionProfileActionParams() :
         base(PowerSaveConstants.applyEnergyConsumptionProfile)
      {
      }

      public SetConsumptionProfileActionParams(SetConsumptionProfileActionParams src) :
         base(src)
      {
         m_PsConsumptionProfileXml = src.m_PsConsumptionProfileXml;
      }

      public override TaskActionParams Clone()
      {
         return new SetConsumptionProfileActionParams(this);
      }

   }
}
