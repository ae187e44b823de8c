/*
 * Declares plain data classes with only public fields and no behavior, covering unit and owner
 * records, invoices with their line items, stock items, taxes, payments with their detail lines,
 * and deposits. Every scalar value, including dates and amounts, is held as a string, so any
 * parsing, formatting and validation is left to the code that fills or reads these objects.
 * Invoice and Payment each hold a list of child records.
 */
using System;
using System.Collections.Generic;

namespace BrineDex
{
    public class myclass
    {
    }

    /// <summary>
    /// Holds the unit's details and its owner's contact details together in one flat record.
    /// </summary>
    public class Unit_Customer
    {

        public string AccCustCode;
        public string UnitID;
        public string UnitName;
        public string Status;
        public string BlockName;
        public string Result;
        public string Ownername;
        public string OwnerContact;
        public string OwnerEmail;
    }

    public class Invoice
    {

        public string invoiceID;
        public string InvoiceNo;
        public string Description;
        public string InvoiceDate;
        public string InvoiceDueDate;
        public string InvoiceCustCode;
        public string InvoiceStatus;
        public string Rounding;

        /// <summary>
        /// The list starts out null because no initializer is given, so a caller must assign a list
        /// before adding items.
        /// </summary>
        public List<InvoiceDtl> invoiceItems;

    }

    public class InvoiceDtl
    {

        public string ItemCode;
        public string ItemName;
        public string TaxCode;
        public string TaxName;
        public string TaxUnit;
        public string TaxInclusive;
        /// <summary>
        /// Amounts are strings, so nothing here checks that tax and subtotal add up to TotalAmt.
        /// </summary>
        public string TaxAmount;
        public string SubTotal;
        public string TotalAmt;

    }

    public class StockItem
    {
        public string ItemID;
        public string ItemCode;
        public string ItemDescription;
        public string status;
    }

    public class Tax
    {
        public string TaxID;
        public string TaxCode;
        public string TaxName;
        public string TaxPercent;
        public string Status;
    }

    public class Payment
    {
        public string PaymentID;
        public string ReceiptNo;
        public string PaymentDate;
        public string PaymentCustCode;
        public string Description;
        public string PaymentMethod;
        public string ChequeNo;
        public string PayStatus;
        public string PaymentAmount;
        /// <summary>
        /// Starts out null like invoiceItems, and nothing here ties PaymentAmount to the sum of the
        /// detail lines' AmountPaid.
        /// </summary>
        public List<PaymentDetails> PayDetails;
    }

    public class PaymentDetails
    {
        public string PaymentDetailsID;
        public string ItemID;
        public string DateClaim;
        public string AmountPaid;
        public string KnockOffDocNo;
        public string PayDetailType;
    }

    public class Deposit
    {

        public string DepositID;
        public string DepositNo;
        public string DepositCustomerCode;
        public string DocumentDate;
        public string TaxDate;
        public string DepositAcc;
        public string Deposit2Acc;
        public string DepositForfeitAcc;
        public string PaymentMethod;
        public string Description;
        public string ChequeNumber;
        public string DocAmt;
        public string Cancelled;
        public string Action;


    }
}
