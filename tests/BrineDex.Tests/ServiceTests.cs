/*
 * Every test shares one fixture instance, so the service and database start once per class, and
 * rows changed by the Sync tests stay changed for the rest of the run. Most tests reduce a result
 * array to one string field per element with Values and compare the values in order, which checks
 * both row selection and sorting. Each Sync test posts comma-separated ID lists, then re-reads
 * society 3 to see which rows are still pending. The theory checks the placeholder shape every Get
 * returns when nothing matches.
 */
using System.Linq;
using System.Net;
using System.Text.Json;
using Xunit;

namespace BrineDex.Tests
{
    // Each call is a client's: a wrapped JSON body POSTed to the running service, on SampleData.sql.
    // Society 1 holds what the Get* tests read; the Sync* tests use rows of their own in society 3.
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private ServiceFixture objService;

        public ServiceTests(ServiceFixture Service)
        {
            objService = Service;
        }

        /// <summary>
        /// GetString throws unless the property is a JSON string or null, so these comparisons also
        /// check that the service sends IDs and amounts as strings; a missing property makes
        /// GetProperty throw.
        /// </summary>
        private static string[] Values(JsonElement List, string Name)
        {
            return List.EnumerateArray().Select(Item => Item.GetProperty(Name).GetString()).ToArray();
        }

        [Fact]
        public void GetUnitListsPendingUnitsWithActiveOwnersByNumericLevel()
        {
            JsonElement Units = objService.Call("GetUnit", "{\"Sid\":\"1\"}");

            // The order 1, 2, 4, 3 is not ID order, so this checks the service's sort rather than
            // the order the rows were inserted.
            Assert.Equal(new[] { "1", "2", "4", "3" }, Values(Units, "UnitID"));
            JsonElement Unit = Units[0];
            Assert.Equal("A-01-01", Unit.GetProperty("UnitName").GetString());
            Assert.Equal("A", Unit.GetProperty("BlockName").GetString());
            Assert.Equal("C001", Unit.GetProperty("AccCustCode").GetString());
            Assert.Equal("Occupied", Unit.GetProperty("Status").GetString());
            Assert.Equal("Alice Tan", Unit.GetProperty("Ownername").GetString());
            Assert.Equal("0121111111", Unit.GetProperty("OwnerContact").GetString());
            Assert.Equal("alice@example.com", Unit.GetProperty("OwnerEmail").GetString());
            // Units without an owner are still listed, and their owner fields come back as empty
            // strings, not JSON nulls, which would yield null and fail this comparison.
            Assert.Equal(new[] { "Alice Tan", "Bob Lim", "", "" }, Values(Units, "Ownername"));
        }

        [Fact]
        public void SyncUnitUpdateWithNoFailedUnitsMarksTheSuccessfulOnes()
        {
            // An empty FailedUnits list must still succeed; the answer is the plain string
            // "Successful".
            Assert.Equal("Successful", objService.Call("SyncUnitUpdate", "{\"SuccessUnits\":\"31\",\"FailedUnits\":\"\"}").GetString());

            // Only 32 is still pending afterwards, so 31 left the pending set and the untouched
            // unit stayed in it.
            Assert.Equal(new[] { "32" }, Values(objService.Call("GetUnit", "{\"Sid\":\"3\"}"), "UnitID"));
        }

        [Fact]
        public void GetInvoicesGivesPublishedPendingInvoicesWithTheirItems()
        {
            JsonElement Invoices = objService.Call("GetInvoices", "{\"Sid\":\"1\"}");

            Assert.Equal(new[] { "INV-0001" }, Values(Invoices, "InvoiceNo"));
            JsonElement Invoice = Invoices[0];
            Assert.Equal("1", Invoice.GetProperty("invoiceID").GetString());
            Assert.Equal("C001", Invoice.GetProperty("InvoiceCustCode").GetString());
            // Dates come formatted as two-digit day, abbreviated month name and four-digit year.
            Assert.Equal("05 Jan 2026", Invoice.GetProperty("InvoiceDate").GetString());
            Assert.Equal("04 Feb 2026", Invoice.GetProperty("InvoiceDueDate").GetString());
            Assert.Equal("Unpaid", Invoice.GetProperty("InvoiceStatus").GetString());
            JsonElement Items = Invoice.GetProperty("invoiceItems");
            JsonElement Item = Items[0];
            Assert.Equal("MF", Item.GetProperty("ItemCode").GetString());
            Assert.Equal("Maintenance Fee", Item.GetProperty("ItemName").GetString());
            // Amounts are whole-number strings: the subtotal of 100 plus the tax amount of 6 gives
            // the total of 106.
            Assert.Equal("100", Item.GetProperty("SubTotal").GetString());
            Assert.Equal("106", Item.GetProperty("TotalAmt").GetString());
            Assert.Equal("SST6", Item.GetProperty("TaxCode").GetString());
            Assert.Equal("Service Tax 6%", Item.GetProperty("TaxName").GetString());
            Assert.Equal("6", Item.GetProperty("TaxAmount").GetString());
            // Booking, Deposit and ParkingLotRental items are named after their source; others, or a source gone, keep their own name
            Assert.Equal(new[] { "Maintenance Fee", "BBQ Pit", "Function Hall-Deposit Forfeited", "Covered-P12", "Key Card", "Cancelled Booking" }, Values(Items, "ItemName"));
            // The fourth item is renamed after its source but keeps its own item code.
            Assert.Equal("IVPR", Items[3].GetProperty("ItemCode").GetString());
        }

        [Fact]
        public void SyncInvoicesUpdateMarksInvoicesAndDebitNotes()
        {
            Assert.Equal("Successful", objService.Call("SyncInvoicesUpdate", "{\"SuccessInvoices\":\"31\",\"FailedInvoices\":\"32\"}").GetString());

            // Both the successful ID 31 and the failed ID 32 leave the pending set, and the single
            // invoice update also clears the debit notes.
            Assert.Equal(new[] { "" }, Values(objService.Call("GetInvoices", "{\"Sid\":\"3\"}"), "invoiceID"));
            Assert.Equal(new[] { "" }, Values(objService.Call("GetDebitNote", "{\"Sid\":\"3\"}"), "invoiceID"));
        }

        [Fact]
        public void GetStockItemGivesPendingItemsWithTheirStatus()
        {
            JsonElement Items = objService.Call("GetStockItem", "{\"Sid\":\"1\"}");

            Assert.Equal(new[] { "1", "2" }, Values(Items, "ItemID"));
            Assert.Equal(new[] { "MF", "BK" }, Values(Items, "ItemCode"));
            Assert.Equal(new[] { "Maintenance Fee", "Facility Booking" }, Values(Items, "ItemDescription"));
            // Status is sent as the letters T or F.
            Assert.Equal(new[] { "T", "F" }, Values(Items, "status"));
        }

        [Fact]
        public void SyncStockItemUpdateWithNoSuccessfulItemsMarksTheFailedOnes()
        {
            // The failed list contains a space after its comma, so the service must accept padded
            // IDs, and an empty success list must not cause a failure.
            Assert.Equal("Successful", objService.Call("SyncStockItemUpdate", "{\"SuccessStockItems\":\"\",\"FailedStockItems\":\"31, 32\"}").GetString());

            Assert.Equal(new[] { "" }, Values(objService.Call("GetStockItem", "{\"Sid\":\"3\"}"), "ItemID"));
        }

        [Fact]
        public void GetTaxGivesTheManagementCompanysTaxItemsByCode()
        {
            JsonElement Taxes = objService.Call("GetTax", "{\"Sid\":\"1\"}");

            // Rows are sorted by tax code, not by ID, and the tax with status 0 is still listed.
            Assert.Equal(new[] { "OLD", "SST6", "ZR" }, Values(Taxes, "TaxCode"));
            Assert.Equal(new[] { "3", "1", "2" }, Values(Taxes, "TaxID"));
            Assert.Equal(new[] { "6", "6", "0" }, Values(Taxes, "TaxPercent"));
            Assert.Equal(new[] { "0", "1", "1" }, Values(Taxes, "Status"));
            Assert.Equal("Service Tax 6%", Taxes[1].GetProperty("TaxName").GetString());
        }

        [Fact]
        public void GetPaymentsGivesEachMethodsAccountAndDescriptionWithKnockOffs()
        {
            JsonElement Payments = objService.Call("GetPayments", "{\"Sid\":\"1\"}");

            // ID 8 appears in GetCreditNotes instead, so credit notes are kept out of this list.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "9" }, Values(Payments, "PaymentID"));
            // an offline method with no case gets no account and no description of its own, nor the row's before it
            Assert.Equal(new[] { "310-100", "310-200", "310-300", "310-400", "310-500", "310-600", "" }, Values(Payments, "PaymentMethod"));
            string[] Descriptions = Values(Payments, "Description");
            // Each description is the method name, a dash, and the payment's reference.
            Assert.Equal(new[] { "Transfer/Bank In - TRX-1", "Cash - CASH-2", "Card - CARD-3", "ewallet - EW-4" }, Descriptions.Take(4));
            // Only the prefix and the year are checked, so the rest of the cheque's parenthesised
            // text may vary.
            Assert.StartsWith("Cheque - CHQ-5 (", Descriptions[4]);
            Assert.Contains("2026", Descriptions[4]);
            Assert.Equal(new[] { "iPay88 - Maybank", "" }, Descriptions.Skip(5));
            // ChequeNo carries the reference for every method, not only for cheques.
            Assert.Equal(new[] { "TRX-1", "CASH-2", "CARD-3", "EW-4", "CHQ-5", "", "" }, Values(Payments, "ChequeNo"));
            JsonElement Payment = Payments[0];
            Assert.Equal("OR-0001", Payment.GetProperty("ReceiptNo").GetString());
            Assert.Equal("10 Jan 2026", Payment.GetProperty("PaymentDate").GetString());
            Assert.Equal("C001", Payment.GetProperty("PaymentCustCode").GetString());
            Assert.Equal("106", Payment.GetProperty("PaymentAmount").GetString());
            Assert.Equal("1", Payment.GetProperty("PayStatus").GetString());
            JsonElement Detail = Assert.Single(Payment.GetProperty("PayDetails").EnumerateArray());
            Assert.Equal("INV-0001", Detail.GetProperty("KnockOffDocNo").GetString());
            Assert.Equal("1", Detail.GetProperty("ItemID").GetString());
            // The knock-off pays the full 106 total of the invoice checked in GetInvoices.
            Assert.Equal("106", Detail.GetProperty("AmountPaid").GetString());
            Assert.Equal("Invoice", Detail.GetProperty("PayDetailType").GetString());
        }

        [Fact]
        public void SyncPaymentsUpdateMarksPaymentsAndCreditNotes()
        {
            Assert.Equal("Successful", objService.Call("SyncPaymentsUpdate", "{\"SuccessPayments\":\"31\",\"FailedPayments\":\"32\"}").GetString());

            // As with invoices and debit notes, one payments update clears both the payments and
            // the credit notes for IDs 31 and 32.
            Assert.Equal(new[] { "" }, Values(objService.Call("GetPayments", "{\"Sid\":\"3\"}"), "PaymentID"));
            Assert.Equal(new[] { "" }, Values(objService.Call("GetCreditNotes", "{\"Sid\":\"3\"}"), "PaymentID"));
        }

        [Fact]
        public void GetDebitNoteGivesPendingDebitNotesWithTheirItems()
        {
            JsonElement Notes = objService.Call("GetDebitNote", "{\"Sid\":\"1\"}");

            Assert.Equal(new[] { "DN-0001" }, Values(Notes, "InvoiceNo"));
            Assert.Equal("08 Jan 2026", Notes[0].GetProperty("InvoiceDate").GetString());
            Assert.Equal("C002", Notes[0].GetProperty("InvoiceCustCode").GetString());
            Assert.Equal(new[] { "Late Payment Charge", "Admin Fee", "Removed Deposit" }, Values(Notes[0].GetProperty("invoiceItems"), "ItemName"));
        }

        [Fact]
        public void GetCreditNotesGivesTheirDescriptionAndAccount()
        {
            JsonElement Notes = objService.Call("GetCreditNotes", "{\"Sid\":\"1\"}");

            Assert.Equal(new[] { "8" }, Values(Notes, "PaymentID"));
            Assert.Equal("CN-0001", Notes[0].GetProperty("ReceiptNo").GetString());
            Assert.Equal("Overcharge refund", Notes[0].GetProperty("Description").GetString());
            // Credit notes also carry an account code in PaymentMethod.
            Assert.Equal("500-100", Notes[0].GetProperty("PaymentMethod").GetString());
            Assert.Equal("15", Notes[0].GetProperty("PaymentAmount").GetString());
        }

        [Fact]
        public void GetDepositGivesEachActionAndTheDefaultAccounts()
        {
            JsonElement Deposits = objService.Call("GetDeposit", "{\"Sid\":\"1\"}");

            Assert.Equal(new[] { "DP-0001", "DP-0002", "DP-0003", "DP-0004", "DP-0006" }, Values(Deposits, "DepositNo"));
            // The last deposit has no action yet is still listed, with an empty Action.
            Assert.Equal(new[] { "NotPaid", "Paid", "Return", "Forfeit", "" }, Values(Deposits, "Action"));
            // Distinct collapsing to one value shows every listed deposit carries the same
            // account.
            Assert.Equal(new[] { "240-100" }, Values(Deposits, "DepositAcc").Distinct());
            Assert.Equal(new[] { "320-000" }, Values(Deposits, "Deposit2Acc").Distinct());
            Assert.Equal(new[] { "532-000" }, Values(Deposits, "DepositForfeitAcc").Distinct());
            // Index 2 is the deposit whose action is Return.
            JsonElement Deposit = Deposits[2];
            Assert.Equal("Function Hall", Deposit.GetProperty("Description").GetString());
            Assert.Equal("C002", Deposit.GetProperty("DepositCustomerCode").GetString());
            Assert.Equal("300", Deposit.GetProperty("DocAmt").GetString());
            Assert.Equal("04 Jan 2026", Deposit.GetProperty("DocumentDate").GetString());
        }

        [Fact]
        public void SyncDepositsUpdateMarksTheSuccessfulDeposits()
        {
            Assert.Equal("Successful", objService.Call("SyncDepositsUpdate", "{\"SuccessDeposit\":\"31\",\"FailedDeposit\":\"\"}").GetString());

            JsonElement Deposits = objService.Call("GetDeposit", "{\"Sid\":\"3\"}");
            Assert.Equal(new[] { "DP-3002" }, Values(Deposits, "DepositNo"));
            // Society 3's deposit account differs from society 1's, so the service does not use
            // one fixed account for every society.
            Assert.Equal("PREPAYCUST", Deposits[0].GetProperty("DepositAcc").GetString());
        }

        [Theory]
        [InlineData("GetUnit", "UnitID")]
        [InlineData("GetInvoices", "invoiceID")]
        [InlineData("GetStockItem", "ItemID")]
        [InlineData("GetTax", "TaxID")]
        [InlineData("GetPayments", "PaymentID")]
        [InlineData("GetDebitNote", "invoiceID")]
        [InlineData("GetCreditNotes", "PaymentID")]
        [InlineData("GetDeposit", "DepositID")]
        public void GetWithNothingPendingAnswersOneEmptyItem(string Operation, string IdName)
        {
            // Society 99 has no rows, and each Get then answers a one-element array whose ID is
            // the empty string rather than an empty array.
            Assert.Equal(new[] { "" }, Values(objService.Call(Operation, "{\"Sid\":\"99\"}"), IdName));
        }

        [Fact]
        public void GetDataEchoesTheValue()
        {
            // The value is posted as a JSON number but comes back embedded in a string.
            Assert.Equal("You entered: 5", objService.Call("GetData", "{\"value\":5}").GetString());
        }

        [Fact]
        public void GetDataUsingDataContractSuffixesOnlyWhenBoolValueIsSet()
        {
            // The argument must be wrapped in a "composite" property.
            JsonElement Composite = objService.Call("GetDataUsingDataContract", "{\"composite\":{\"BoolValue\":true,\"StringValue\":\"a\"}}");
            Assert.Equal("aSuffix", Composite.GetProperty("StringValue").GetString());

            Composite = objService.Call("GetDataUsingDataContract", "{\"composite\":{\"BoolValue\":false,\"StringValue\":\"a\"}}");
            Assert.Equal("a", Composite.GetProperty("StringValue").GetString());
        }

        [Fact]
        public void GetDataUsingDataContractWithoutCompositeAnswers400AndTheServiceStaysUp()
        {
            // Post is used because Call would throw on the 400; the GetData call that follows
            // shows the rejected request left the service running.
            Assert.Equal(HttpStatusCode.BadRequest, objService.Post("GetDataUsingDataContract", "{}").StatusCode);

            Assert.Equal("You entered: 7", objService.Call("GetData", "{\"value\":7}").GetString());
        }
    }
}
