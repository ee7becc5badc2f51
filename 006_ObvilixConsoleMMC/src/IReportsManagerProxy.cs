/*
 * Delegate type for callbacks that receive the result of a web console installation.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Security;

using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;

namespace Obvilix.Console.MMC
{
    public delegate void WebWolInitializationResultHandler(WebConsoleInstallResult result);

}
