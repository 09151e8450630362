/*
 * Ids of general configuration parameters. Each member is identified by its explicit number, not
 * its declaration order; Undefined is zero.
 */
namespace Infrastructure.Core.SharedDomain.ConfigurationParameters
{
    public enum GenParameterId : int
    {
        Undefined = 0,
        SignatureRegistrationParameter=246,
        ActivSendSMSWorkshop = 82,
        StorageDocumentPath = 248,
        KitsWithTaxes = 260
    }
}
