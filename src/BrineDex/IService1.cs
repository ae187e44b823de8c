/*
 * Declares the contract that Program exposes as a web service. Every list operation takes a string
 * Sid and returns records. Five of them (units, invoices, stock items, payments and deposits) have
 * a Sync…Update partner that takes one string of succeeded items and one of failed items and
 * returns a string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace BrineDex
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        string GetData(int value);

        [OperationContract]
        CompositeType GetDataUsingDataContract(CompositeType composite);

        [OperationContract]
        List<Unit_Customer> GetUnit(string Sid);

        [OperationContract]
        string SyncUnitUpdate(string SuccessUnits, string FailedUnits);

        [OperationContract]
        List<Invoice> GetInvoices(string Sid);

        [OperationContract]
        string SyncInvoicesUpdate(string SuccessInvoices, string FailedInvoices);

        [OperationContract]
        List<StockItem> GetStockItem(string Sid);

        [OperationContract]
        string SyncStockItemUpdate(string SuccessStockItems, string FailedStockItems);

        [OperationContract]
        List<Tax> GetTax(string Sid);

        [OperationContract]
        List<Payment> GetPayments(string Sid);

        [OperationContract]
        string SyncPaymentsUpdate(string SuccessPayments, string FailedPayments);

        /// <summary>
        /// Debit notes reuse the Invoice type and credit notes reuse the Payment type. Neither has
        /// a Sync…Update partner, and neither has GetTax.
        /// </summary>
        [OperationContract]
        List<Invoice> GetDebitNote(string Sid);

        [OperationContract]
        List<Payment> GetCreditNotes(string Sid);

        [OperationContract]
        List<Deposit> GetDeposit(string Sid);

        [OperationContract]
        string SyncDepositsUpdate(string SuccessDeposit, string FailedDeposit);
    }

    /// <summary>
    /// Only the two [DataMember] properties are serialized when this type crosses the wire.
    /// </summary>
    [DataContract]
    public class CompositeType
    {
        [DataMember]
        public bool BoolValue { get; set; }

        [DataMember]
        public string StringValue { get; set; }
    }
}
