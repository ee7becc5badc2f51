/*
 * Delegate type for notices that the loadin configuration of a product changed, given by its
 * ProductId.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Security;

using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK;
using Obvilix.Common.Services;
using Obvilix.Common.Loadins;

namespace Obvilix.Console.MMC
{
    public delegate void LoadinConfigurationChangedHandler(Obvilix.Console.Common.ProductId product);
}
