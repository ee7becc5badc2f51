/*
 * Exposes read-only product identity, version, status and licence data as WCF operations, each
 * through a getter marked as an operation.
 */
using System;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// Exposes product information as service calls
    /// </summary>
    [ServiceContract(Namespace = "http://www.obvilix.com")]
    public interface IObvilixProduct
    {
        [ObvilixProperty]
        Obvilix.Console.Common.ProductId ProductId { [OperationContract] get; }

        [ObvilixProperty]
        String ProductName { [OperationContract] get; }

        /// <summary>
        /// Only Version, StatusFlags and LicenseExpiryDate set ReportToCore to true.
        /// </summary>
        [ObvilixProperty(ReportToCore=true)]
        String Version { [OperationContract] get; }

        [ObvilixProperty]
        String ProductCode { [OperationContract] get; }

        [ObvilixProperty(ReportToCore=true)]
        Int32 StatusFlags { [OperationContract] get; }

        [ObvilixProperty(ReportToCore = true)]
        DateTime LicenseExpiryDate { [OperationContract] get; }    
    }
}
