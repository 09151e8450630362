/*
 * Named outcomes for numeric provider response codes. Zero is success and -1 is the unknown code.
 * Each value from 1 through 30 names one specific error. The numbers are explicit, so a received
 * integer can be cast straight to a member, and reordering the members changes no value.
 */
namespace Infrastructure.Core.SharedDomain.ProviderMappingResponse
{
    public enum ProviderResponseReturnCodes
    {
        /// <summary>
        /// Casting an integer outside -1 to 30 still yields that raw value, not this member; only
        /// an explicit check maps such a value here.
        /// </summary>
        UnknownResponseCode = -1,
        Ok = 0,
        InvalidFunctionForThisOrderStatus = 1,
        OverflowInCommissionNumberCalculation = 2,
        DuplicateCommissionNumber = 3,
        InvalidSalesCategory = 4,
        InvalidCustomer = 5,
        InvalidSalesman = 6,
        NoRecordFound = 7,
        InvalidDealer = 8,
        CommissionNumberCouldNotBeCalculatedOrOrderNumberDuplicated = 9,
        InvalidRequestFunction = 10,
        InvalidBrand = 11,
        DealerHasNoPermissionForThisRequest = 12,
        NadinDatabaseNotAccessibleOrSqlError = 13,
        CommunicationCallToIfaFailed = 14,
        LessRecordsReturnedThanRequested = 15,
        InvalidRequestForThisStatus = 16,
        InvalidStatusRequested = 17,
        NumberOfRecordsNotNumeric = 18,
        InvalidDirection = 19,
        FavasCallNotExecuted = 20,
        InvalidRecordTypeRequested = 21,
        CommunicationFailed = 22,
        InvalidDateLength = 23,
        NewOrderNumberCouldNotBerDetermined = 24,
        CustomerNumberAssignedToOrder = 25,
        DuplicateCustomerNumber = 26,
        InvalidCustomerNumber = 27,
        InvalidAgent = 28,
        InvalidSalesmanDealer = 29,
        OrderReservedByOtherDealer = 30
    }
}
