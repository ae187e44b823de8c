/*
 * Serves pending society records (units, invoices, debit notes, stock items, payments, credit
 * notes and deposits) plus tax codes as JSON over WCF to an accounting-sync client, and records
 * which of them were posted. Each Get method runs a SQL query with the society id as a parameter.
 * It turns every row into strings on a data contract object, and for invoices and payments it
 * fills a nested list from a second query per header. All Get queries except the tax one keep only
 * rows whose Post2Acc status is 'Pending'. The matching Sync*Update method receives
 * comma-separated id lists and stamps those rows 'Successful' or 'Failed', so later Get calls no
 * longer return them. The data endpoints catch errors from their queries and report failure as one
 * blank placeholder object or the string "Failed".
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.ServiceModel.Web;


namespace BrineDex
{
    /// <summary>
    /// Implements IService1 and holds no fields, so each call is independent and creates, uses and
    /// closes its own SqlConnection from the same configured connection string.
    /// </summary>
    public class Service1 : IService1
    {
        /// <summary>
        /// Echoes the integer in a fixed sentence without touching the database; for value 5 the
        /// result is "You entered: 5".
        /// </summary>
        public string GetData(int value)
        {
            return string.Format("You entered: {0}", value);
        }

        /// <summary>
        /// Returns the argument it received, with StringValue possibly changed: when BoolValue is
        /// true the text "Suffix" is appended, so "abc" becomes "abcSuffix". A null argument throws
        /// ArgumentNullException before anything is touched.
        /// </summary>
        public CompositeType GetDataUsingDataContract(CompositeType composite)
        {
            if (composite == null)
            {
                throw new ArgumentNullException("composite");
            }
            if (composite.BoolValue)
            {
                composite.StringValue += "Suffix";
            }
            return composite;
        }

        /// <summary>
        /// Builds a command whose IN list is one parameter per id, so the ids reach SQL Server as
        /// parameter values rather than as SQL text. strSQL must contain a single {0} placeholder
        /// for the parameter names and no other braces, because it is used as a string.Format
        /// pattern. The command is attached to objConn but not run, so the caller must open the
        /// connection before executing it.
        /// </summary>
        private SqlCommand CreateInListCommand(string strSQL, string IdList, SqlConnection objConn)
        {
            SqlCommand objCmd = new SqlCommand();
            objCmd.Connection = objConn;
            List<string> ParamNames = new List<string>();
            // Split keeps empty pieces, so "5,,6" produces three parameters with the middle one
            // empty, and a string with no comma produces exactly one parameter.
            string[] Ids = IdList.Split(',');
            for (int i = 0; i < Ids.Length; i++)
            {
                // Names follow the piece's position, so for the input "12, '15' ,7" the parameters
                // are @Id0, @Id1 and @Id2.
                string ParamName = "@Id" + i;
                ParamNames.Add(ParamName);
                // Each piece loses surrounding whitespace first and then surrounding single
                // quotes, so " '15' " is sent as 15, while quotes inside a value stay.
                // AddWithValue sends every id as a string, so any conversion to the id column's
                // type happens on the server.
                objCmd.Parameters.AddWithValue(ParamName, Ids[i].Trim().Trim('\''));
            }
            // Continuing the example, "... in ({0})" becomes "... in (@Id0,@Id1,@Id2)", with each
            // name bound to the value added above.
            objCmd.CommandText = string.Format(strSQL, string.Join(",", ParamNames));
            return objCmd;
        }

        /// <summary>
        /// POST /GetUnit returns the units of society Sid whose Unit_Post2Acc is still 'Pending',
        /// together with owner name, mobile and email. With the Wrapped body style the client sends
        /// the argument as a named member, as in {"Sid": ...}, and receives the list wrapped under
        /// GetUnitResult. An empty result and a caught exception both yield a list holding one
        /// Unit_Customer with every field empty.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/GetUnit",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public List<Unit_Customer> GetUnit(string Sid)
        {

            List<Unit_Customer> ReturnUnits = new List<Unit_Customer>();
            string strSQL;
            string Result = "";
            // Open is never called here because SqlDataAdapter.Fill opens a closed connection
            // itself and closes it again when it finishes.
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);

            try
            {
                // The three owner columns come from separate correlated subqueries. Each takes the
                // top 1 active 'Owner' resident of the unit without ORDER BY, so each column's row
                // is picked on its own. The Block.SocietyID filter drops units the left join left
                // without a block. The sort puts numeric Level values first, in numeric order,
                // then the other Level values as text, then block name and unit number. Levels
                // "10", "2" and "G" come out as 2, 10, G.
                strSQL = "SELECT [UnitID] ,[Unit].UnitName,Block.BlockName,Block.SocietyID,isnull(Unit.AccCustCode,'') AccCustCode," +
                    "Unit.Status ,( select top 1 r.Name from Residents r where r.UnitID =Unit.UnitID and Type= 'Owner'  and Status='Active' ) as OwnerName," +
                    "( select top 1 r.MobileNo from Residents r where r.UnitID =Unit.UnitID and Type= 'Owner'  and Status='Active' ) OwnerContact, ( select top 1 r.EmailAddress from Residents r where r.UnitID =Unit.UnitID and Type= 'Owner'  and Status='Active' ) OwnerEmail " +
                    "   FROM [SocietyManagement].[dbo].[Unit] left join Block on Unit.BlockID = Block.Blockid  Where Block.SocietyID =@Sid " +
                    " and Unit_Post2Acc = 'Pending' " +
                    " ORDER BY case when isnumeric([Level]) = 1 then 0 else 1 end,case when isnumeric([Level]) = 1 then cast([Level] as int) else 0 end, [Level],Block.BlockName, [UnitNo]";
                string UnitID = "";
                string UnitName = "";
                string BlockName = "";
                string Status = "";
                string OwnerName = "";
                string OwnerContact = "";
                string OwnerEmail = "";
                string AccCustCode = "";
                SqlCommand objCmd = new SqlCommand(strSQL, objConn);
                // The society id from the request is bound as the @Sid parameter, and the same
                // pattern is used by every Get method below.
                objCmd.Parameters.Add(new SqlParameter("@Sid", Sid));

                SqlDataAdapter objAdapter = new SqlDataAdapter(objCmd);
                DataTable objDS = new DataTable();
                objAdapter.Fill(objDS);
                // Having no pending units is reported exactly like an exception: one placeholder
                // Unit_Customer whose fields are all empty strings.
                if (objDS.Rows.Count == 0)
                {
                    Result = "Failed";
                    ReturnUnits.Add(new Unit_Customer { OwnerContact = "", OwnerEmail = "", Ownername = "", AccCustCode = "", UnitID = "", UnitName = "", BlockName = "", Status = "" });
                }
                else
                {


                    for (int i = 0; i < objDS.Rows.Count; i++)
                    {

                        // ToString on a DBNull cell gives an empty string, which the test below
                        // relies on; AccCustCode is already turned into '' by isnull in the query.
                        AccCustCode = objDS.Rows[i]["AccCustCode"].ToString();
                        UnitID = objDS.Rows[i]["UnitID"].ToString();
                        UnitName = objDS.Rows[i]["UnitName"].ToString();
                        Status = objDS.Rows[i]["Status"].ToString();
                        OwnerName = objDS.Rows[i]["OwnerName"].ToString();
                        OwnerContact = objDS.Rows[i]["OwnerContact"].ToString();
                        OwnerEmail = objDS.Rows[i]["OwnerEmail"].ToString();
                        BlockName = objDS.Rows[i]["BlockName"].ToString();

                        // Units with no name or no accounting customer code are left out; if every
                        // row is left out the returned list is empty and holds no placeholder.
                        if (UnitName != "" && AccCustCode != "")
                        {

                            ReturnUnits.Add(new Unit_Customer { OwnerContact = OwnerContact, OwnerEmail = OwnerEmail, Ownername = OwnerName, AccCustCode = AccCustCode, UnitID = UnitID, UnitName = UnitName, BlockName = BlockName, Status = Status });

                        }

                    }
                }
            }
            catch
            {
                // The bare catch discards the exception, and any units added before the failure
                // stay in the list ahead of this placeholder.
                Result = "Failed";
                ReturnUnits.Add(new Unit_Customer { OwnerContact = "", OwnerEmail = "", Ownername = "", AccCustCode = "", UnitID = "", UnitName = "", BlockName = "", Status = "" });
            }
            finally
            {
                // Code in this block will always be executed, whether an exception was thrown or not
                // Connection will be closed here
                objConn.Close();
            }
            return ReturnUnits;

        }

        /// <summary>
        /// POST /SyncUnitUpdate takes two comma-separated lists of UnitID values and stamps the
        /// units 'Successful' or 'Failed' with the server time from getdate(). Either list may be
        /// an empty string to skip it. The two UPDATEs run as separate statements with no
        /// transaction, so if the second throws, the first stays applied while the method returns
        /// "Failed".
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/SyncUnitUpdate",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public string SyncUnitUpdate(string SuccessUnits, string FailedUnits)
        {
            string Result = "";
            string strSQL;
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);
            try
            {
                // An explicit Open is needed because ExecuteNonQuery, unlike Fill, does not open
                // the connection for itself.
                objConn.Open();
                // Only the empty string skips a list; a null list passes this test, makes Split
                // throw inside CreateInListCommand, and ends in the "Failed" result.
                if (SuccessUnits != "")
                {
                    strSQL = "Update Unit set Unit_Post2Acc = 'Successful', Unit_Post2AccLastSyncDate =getdate() where UnitID in ({0})";
                    SqlCommand objCmd = CreateInListCommand(strSQL, SuccessUnits, objConn);
                    objCmd.ExecuteNonQuery();
                }
                if (FailedUnits != "")
                {
                    strSQL = "Update Unit set Unit_Post2Acc = 'Failed', Unit_Post2AccLastSyncDate =getdate() where UnitID in ({0})";
                    SqlCommand objCmd = CreateInListCommand(strSQL, FailedUnits, objConn);
                    objCmd.ExecuteNonQuery();
                }
                // Set only after both updates ran without throwing; the affected row count is
                // ignored, so ids that match no unit still give "Successful".
                Result = "Successful";
            }
            catch
            {

                Result = "Failed";
            }
            finally
            {
                objConn.Close();
            }
            return Result;
        }

        #region invoice Invoice

        /// <summary>
        /// POST /GetInvoices returns up to 500 published, still pending invoices of society Sid,
        /// oldest InvoiceDate first, each with its item lines. Each invoice costs a second query
        /// for its lines. Lines linked to a booking, deposit or parking rental cost a third query
        /// each to get a display name. No rows, or an exception, gives one blank Invoice in the
        /// list.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/GetInvoices",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public List<Invoice> GetInvoices(string Sid)
        {

            List<Invoice> Invoices = new List<Invoice>();
            List<InvoiceDtl> InvoiceItemList = new List<InvoiceDtl>();
            string strSQL;
            string Result = "";
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);

            try
            {
                // InvoiceCustCode comes through a left join to the unit, so an invoice whose unit
                // row is missing still appears, with an empty code. The 500-row cap with ORDER BY
                // InvoiceDate hands over a backlog oldest first across calls, since
                // SyncInvoicesUpdate takes each synced batch out of the 'Pending' set.
                strSQL = "select top 500 iv.id,iv.InvoiceId, iv.Description , iv.InvoiceDate , iv.DueDate ,u.AccCustCode as InvoiceCustCode,iv.Rounding, iv.Status from\r\n" +
                    "                        Invoice_Unit iv left join unit u on u.UnitID = iv.UnitId \r\n" +
                    "                        where iv.SocietyId =@Sid and isPublish =1 and InvoiceDocType = 'Invoice'\r\n" +
                    "                        and iv.Invoice_Post2Acc = 'Pending' order by InvoiceDate";
                string id = "";
                string InvoiceNo = "";
                string Description = "";
                string InvoiceCustCode = "";
                string InvoiceDate = "";
                string DueDate = "";
                string Rounding = "";
                string IVStatus = "";
                SqlCommand objCmd = new SqlCommand(strSQL, objConn);
                objCmd.Parameters.Add(new SqlParameter("@Sid", Sid));
                // Opened before Fill, unlike GetUnit: Fill then leaves the connection open, and
                // the per-line ExecuteScalar lookups further down need an open connection.
                objConn.Open();
                SqlDataAdapter objAdapter = new SqlDataAdapter(objCmd);
                DataTable objDS = new DataTable();
                objAdapter.Fill(objDS);
                if (objDS.Rows.Count == 0)
                {
                    Result = "Failed";
                    Invoices.Add(new Invoice { Rounding = "", invoiceID = "", InvoiceNo = "", Description = "", InvoiceCustCode = "", InvoiceDate = "", InvoiceDueDate = "", InvoiceStatus="" });
                }
                else
                {

                    for (int i = 0; i < objDS.Rows.Count; i++)
                    {
                        id = objDS.Rows[i]["id"].ToString();
                        InvoiceNo = objDS.Rows[i]["InvoiceId"].ToString();
                        Description = objDS.Rows[i]["Description"].ToString();
                        InvoiceCustCode = objDS.Rows[i]["InvoiceCustCode"].ToString();
                        // Dates are rendered as two-digit day, abbreviated month name and
                        // four-digit year in the server's current culture; a NULL date formats as
                        // an empty string.
                        InvoiceDate = string.Format("{0:dd MMM yyyy}", objDS.Rows[i]["InvoiceDate"]);
                        DueDate = string.Format("{0:dd MMM yyyy}", objDS.Rows[i]["DueDate"]);
                        Rounding = objDS.Rows[i]["Rounding"].ToString();
                        IVStatus = objDS.Rows[i]["Status"].ToString();

                        // Rows with an empty id are skipped. id is Invoice_Unit.id, the key
                        // SyncInvoicesUpdate expects back, while InvoiceNo carries the InvoiceId
                        // document number.
                        if (id != "")
                        {
                            // A fresh list per invoice keeps one invoice's lines from being added
                            // to the next invoice's list.
                            InvoiceItemList = new List<InvoiceDtl>();

                            string servicetable;
                            string serviceid;
                            // The left joins let a line with no catalogue item or no tax item
                            // through, with empty ItemCode, TaxCode and TaxName after ToString.
                            string strSQL2 = " select iut.ItemName, iut.NetAmount , iut.TotalAmount , ivitem .ItemCode ,  ti.TaxCode, ti.TaxName ,iut.TaxUnit,iut.TaxInclusive,iut.TaxAmount ,iut.MiscItemSourceTable ,iut.MiscItemSourceID " +
                                "     from Invoice_UnitItem iut left join Invoice_ItemList ivitem on iut.ItemId = ivitem .id \r\n" +
                                "                                                     left join TaxItem ti on ti.id = iut.TaxItemId \r\n" +
                                "                                                     where InvoiceUnitId = @InvID";
                            SqlCommand objCmd2 = new SqlCommand(strSQL2, objConn);
                            objCmd2.Parameters.AddWithValue("@InvID", id);
                            SqlDataAdapter objAdapter2 = new SqlDataAdapter(objCmd2);
                            DataTable objDS2 = new DataTable();
                            objAdapter2.Fill(objDS2);
                            if (objDS2.Rows.Count > 0)
                            {

                                for (int x = 0; x < objDS2.Rows.Count; x++)
                                {
                                    string dtlName = "";
                                    string dtlItemName = "";
                                    string dtlSubTotal = "";
                                    string dtlTotalAmt = "";
                                    string ItemCode = "";
                                    string ItemTaxCode = "";
                                    string ItemTaxName = "";
                                    string ItemTaxUnit = "";
                                    string ItemTaxInclusive = "";
                                    string ItemTaxAmount = "";
                                    dtlItemName = objDS2.Rows[x]["ItemName"].ToString();
                                    dtlSubTotal = objDS2.Rows[x]["NetAmount"].ToString();
                                    dtlTotalAmt = objDS2.Rows[x]["TotalAmount"].ToString();
                                    ItemCode = objDS2.Rows[x]["ItemCode"].ToString();
                                    ItemTaxCode = objDS2.Rows[x]["TaxCode"].ToString();
                                    ItemTaxName = objDS2.Rows[x]["TaxName"].ToString();
                                    ItemTaxUnit = objDS2.Rows[x]["TaxUnit"].ToString();
                                    ItemTaxInclusive = objDS2.Rows[x]["TaxInclusive"].ToString();
                                    servicetable = objDS2.Rows[x]["MiscItemSourceTable"].ToString();
                                    serviceid = objDS2.Rows[x]["MiscItemSourceID"].ToString();
                                    ItemTaxAmount = objDS2.Rows[x]["TaxAmount"].ToString();
                                    // Lines without an ItemName are dropped before any name lookup
                                    // is tried.
                                    if (dtlItemName != "")
                                    {
                                        // Only the three MiscItemSourceTable values tested below,
                                        // each with a non-empty source id, trigger a lookup; any
                                        // other value keeps the stored ItemName.
                                        if (servicetable != "")
                                        {
                                            string strSQL22 = "";
                                            {
                                                if (servicetable == "Booking" && serviceid != "")
                                                {
                                                    // A booking line is renamed to the name of the
                                                    // facility that was booked.
                                                    strSQL22 = "select f.FacilityName  from booking b inner join Facility f on b.FacilityID = f.FacilityID where b.BookingID =  @ServiceID";
                                                }
                                                else if (servicetable == "Deposit" && serviceid != "")
                                                {
                                                    // A deposit line becomes the facility name followed
                                                    // by "-Deposit Forfeited", reached through deposit,
                                                    // then booking, then facility.
                                                    strSQL22 = "select f.FacilityName + '-Deposit Forfeited'  from Deposit d inner join booking b on d.BookingID = b.BookingID  inner join Facility f on b.FacilityID = f.FacilityID   where DepositID  = @ServiceID";
                                                }
                                                else if (servicetable == "ParkingLotRental" && serviceid != "")
                                                {
                                                    // A parking rental line becomes the lot type name, a
                                                    // hyphen and the lot number.
                                                    strSQL22 = "select  pt.ParkingLotTypeName + '-'+ p.ParkingLotNo   from ParkingLotRental pr inner join ParkingLot p on pr.ParkingLotID = p.ParkingLotID inner join ParkingLotType pt on p.ParkingLotTypeID =pt.ParkingLotTypeID    where ParkingRentalID = @ServiceID";
                                                    // Parking rental lines with no catalogue item code
                                                    // get the fixed code "IVPR". GetDebitNote has no
                                                    // such step, so the same kind of line gets different
                                                    // codes in the two feeds.
                                                    if (ItemCode == ""){ 
                                                        ItemCode = "IVPR"; 
                                                    }
                                                }
                                                // This if governs the whole using statement, so no
                                                // command is built when none of the three cases set
                                                // strSQL22.
                                                if (strSQL22 != "")
                                                using (SqlCommand objCmd22 = new SqlCommand(strSQL22, objConn))
                                                {
                                                    objCmd22.Parameters.AddWithValue("@ServiceID", serviceid);

                                                    // Convert.ToString turns both a missing row (null)
                                                    // and a NULL value (DBNull) into "", and in either
                                                    // case the stored ItemName is kept.
                                                    dtlName = Convert.ToString(objCmd22.ExecuteScalar());
                                                    if (dtlName != "")
                                                    {
                                                        dtlItemName = dtlName;
                                                    }
                                                }
                                            }
                                        }
                                        // TaxUnit, TaxInclusive and TaxAmount come from the line
                                        // itself, while TaxCode and TaxName come from the joined
                                        // TaxItem row.
                                        InvoiceItemList.Add(new InvoiceDtl { ItemCode = ItemCode, ItemName = dtlItemName, SubTotal = dtlSubTotal, TotalAmt = dtlTotalAmt, TaxCode = ItemTaxCode, TaxName = ItemTaxName, TaxUnit = ItemTaxUnit, TaxInclusive = ItemTaxInclusive, TaxAmount = ItemTaxAmount });
                                    }
                                }
                            }
                            // An invoice is added even when none of its lines survived, carrying
                            // an empty invoiceItems list.
                            Invoices.Add(new Invoice { invoiceID = id, InvoiceNo = InvoiceNo, Description = Description, InvoiceCustCode = InvoiceCustCode, InvoiceDate = InvoiceDate, InvoiceDueDate = DueDate, invoiceItems = InvoiceItemList, Rounding = Rounding , InvoiceStatus = IVStatus});

                        }

                    }
                }
            }
            catch
            {
                Result = "Failed";
                // Invoices built before the failure remain in the list ahead of this placeholder.
                Invoices.Add(new Invoice { invoiceID = "", InvoiceNo = "", Description = "", InvoiceCustCode = "", InvoiceDate = "", InvoiceDueDate = "", InvoiceStatus = "" });
            }
            finally
            {
                // Code in this block will always be executed, whether an exception was thrown or not
                // Connection will be closed here
                objConn.Close();
            }
            return Invoices;

        }

        /// <summary>
        /// Follows the SyncUnitUpdate pattern on Invoice_Unit, matching on id, the value returned
        /// as invoiceID. Because GetDebitNote reads from the same table, one call can settle
        /// invoices and debit notes together.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/SyncInvoicesUpdate",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public string SyncInvoicesUpdate(string SuccessInvoices, string FailedInvoices)
        {
            string Result = "";
            string strSQL;
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);
            try
            {
                objConn.Open();
                if (SuccessInvoices != "")
                {
                    strSQL = "Update Invoice_Unit set Invoice_Post2Acc = 'Successful', Invoice_Post2AccLastSyncDate =getdate() where id in ({0})";
                    SqlCommand objCmd = CreateInListCommand(strSQL, SuccessInvoices, objConn);
                    objCmd.ExecuteNonQuery();
                }
                if (FailedInvoices != "")
                {
                    strSQL = "Update Invoice_Unit set Invoice_Post2Acc = 'Failed', Invoice_Post2AccLastSyncDate =getdate() where id in ({0})";
                    SqlCommand objCmd = CreateInListCommand(strSQL, FailedInvoices, objConn);
                    objCmd.ExecuteNonQuery();
                }
                Result = "Successful";
            }
            catch
            {

                Result = "Failed";
            }
            finally
            {
                objConn.Close();
            }
            return Result;
        }

        #endregion invoice Invoice

        #region StockItem

        /// <summary>
        /// POST /GetStockItem returns the catalogue items of society Sid that are pending for the
        /// accounting post, each with a one-letter status. Items without a code or a name are
        /// skipped. No rows, or an exception, yields one blank StockItem.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/GetStockItem",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public List<StockItem> GetStockItem(string Sid)
        {

            List<StockItem> ReturnStockItems = new List<StockItem>();
            string strSQL;
            string Result = "";
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);

            try
            {
                // The CASE gives 'T' only when isActive is '1'. A NULL is first replaced by 'T',
                // which is not '1', so it ends as 'F', as does '0'. The column is named status but
                // read below as "Status"; this works because DataTable column lookup falls back to
                // a case-insensitive match.
                strSQL = "select id,ItemCode,ItemName , Case when isnull(isActive,'T') = '1' then 'T' else 'F' end as status  from Invoice_ItemList where SocietyId =@Sid and itemlist_Post2Acc = 'Pending'";
                string ItemID = "";
                string ItemCode = "";
                string ItemDescription = "";
                string IStatus = "";
                SqlCommand objCmd = new SqlCommand(strSQL, objConn);
                objCmd.Parameters.Add(new SqlParameter("@Sid", Sid));

                SqlDataAdapter objAdapter = new SqlDataAdapter(objCmd);
                DataTable objDS = new DataTable();
                objAdapter.Fill(objDS);
                if (objDS.Rows.Count == 0)
                {
                    Result = "Failed";
                    ReturnStockItems.Add(new StockItem { ItemID = "", ItemCode = "", ItemDescription = "", status = "" });
                }
                else
                {
                    for (int i = 0; i < objDS.Rows.Count; i++)
                    {

                        ItemID = objDS.Rows[i]["id"].ToString();
                        ItemCode = objDS.Rows[i]["ItemCode"].ToString();
                        ItemDescription = objDS.Rows[i]["ItemName"].ToString();
                        IStatus = objDS.Rows[i]["Status"].ToString();

                        // Both the code and the name must be non-empty for an item to be returned.
                        if (ItemDescription != "" && ItemCode != "")
                        {

                            ReturnStockItems.Add(new StockItem { ItemID = ItemID, ItemCode = ItemCode, ItemDescription = ItemDescription,  status = IStatus  });

                        }

                    }
                }
            }
            catch
            {
                Result = "Failed";
                ReturnStockItems.Add(new StockItem { ItemID = "", ItemCode = "", ItemDescription = "", status = "" });
            }
            finally
            {
                // Code in this block will always be executed, whether an exception was thrown or not
                // Connection will be closed here
                objConn.Close();
            }
            return ReturnStockItems;

        }

        /// <summary>
        /// Marks Invoice_ItemList rows by id, the ItemID handed out by GetStockItem, using the same
        /// two-list pattern as SyncUnitUpdate.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/SyncStockItemUpdate",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public string SyncStockItemUpdate(string SuccessStockItems, string FailedStockItems)
        {
            string Result = "";
            string strSQL;
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);
            try
            {
                objConn.Open();
                if (SuccessStockItems != "")
                {
                    strSQL = "Update Invoice_ItemList set Itemlist_Post2Acc = 'Successful', Itemlist_Post2AccLastSyncDate =getdate() where id in ({0})";
                    SqlCommand objCmd = CreateInListCommand(strSQL, SuccessStockItems, objConn);
                    objCmd.ExecuteNonQuery();
                }
                if (FailedStockItems != "")
                {
                    strSQL = "Update Invoice_ItemList set Itemlist_Post2Acc = 'Failed', Itemlist_Post2AccLastSyncDate =getdate() where id in ({0})";
                    SqlCommand objCmd = CreateInListCommand(strSQL, FailedStockItems, objConn);
                    objCmd.ExecuteNonQuery();
                }
                Result = "Successful";
            }
            catch
            {

                Result = "Failed";
            }
            finally
            {
                objConn.Close();
            }
            return Result;
        }

        #endregion StockItem

        #region Tax

        /// <summary>
        /// POST /GetTax returns the tax items whose ManagementId equals the ManagementID that
        /// SocietyProfile records for society Sid, ordered by TaxCode. The query has no Post2Acc
        /// filter and this class has no matching sync method, so every call returns the full set.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/GetTax",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public List<Tax> GetTax(string Sid)
        {

            List<Tax> ReturnTax = new List<Tax>();
            string strSQL;
            string Result = "";
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);

            try
            {
                // The subquery must yield a single ManagementID. No profile row makes the
                // comparison match nothing, which gives the placeholder. More than one row is a
                // SQL Server error, which lands in the catch.
                strSQL = "SELECT [id],[TaxCode],TaxName, TaxUnit , isActive  FROM [TaxItem] WHERE  ( [ManagementId]=(SELECT [ManagementID] FROM [SocietyProfile] WHERE [SocietyID] = @Sid) ) ORDER BY [TaxCode]";
                string TaxID = "";
                string TaxCode = "";
                string TaxName = "";
                string TaxPercent = "";
                string TStatus = "";
                SqlCommand objCmd = new SqlCommand(strSQL, objConn);
                objCmd.Parameters.Add(new SqlParameter("@Sid", Sid));

                SqlDataAdapter objAdapter = new SqlDataAdapter(objCmd);
                DataTable objDS = new DataTable();
                objAdapter.Fill(objDS);
                if (objDS.Rows.Count == 0)
                {
                    Result = "Failed";
                    ReturnTax.Add(new Tax { TaxID = "", TaxCode = "", TaxName = "", TaxPercent = "" , Status = ""});
                }
                else
                {


                    for (int i = 0; i < objDS.Rows.Count; i++)
                    {

                        TaxID = objDS.Rows[i]["id"].ToString();
                        TaxName = objDS.Rows[i]["TaxName"].ToString();
                        TaxCode = objDS.Rows[i]["TaxCode"].ToString();
                        // TaxPercent is filled from the TaxUnit column, and rows missing either a
                        // code or this value are left out.
                        TaxPercent = objDS.Rows[i]["TaxUnit"].ToString();
                        // Status is isActive as plain text, without the T/F mapping that
                        // GetStockItem applies.
                        TStatus = objDS.Rows[i]["isActive"].ToString();

                        if (TaxCode != "" && TaxPercent != "")
                        {

                            ReturnTax.Add(new Tax { TaxID = TaxID, TaxCode = TaxCode, TaxName = TaxName, TaxPercent = TaxPercent , Status = TStatus });

                        }

                    }
                }
            }
            catch
            {
                Result = "Failed";
                ReturnTax.Add(new Tax { TaxID = "", TaxCode = "", TaxName = "", TaxPercent = "", Status = "" });
            }
            finally
            {
                // Code in this block will always be executed, whether an exception was thrown or not
                // Connection will be closed here
                objConn.Close();
            }
            return ReturnTax;

        }

        #endregion Tax

        #region Payments

        /// <summary>
        /// POST /GetPayments returns pending payments of society Sid with paymentStatus 0 or 1 and
        /// doc type 'Payment', oldest first. Each carries a GL code from GetSQLAccLinkGLCode, a
        /// built description and the invoice lines it settles. The PaymentMethod field of each
        /// result holds that GL code, not the raw method name.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/GetPayments",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public List<Payment> GetPayments(string Sid)
        {

            List<Payment> Payments = new List<Payment>();
            List<PaymentDetails> PaymentDetailsList = new List<PaymentDetails>();
            string strSQL;
            string Result = "";
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);

            try
            {

                // Society membership is checked through View_EntireSocietyLink; although it is a
                // left join, the vesl.SocietyID filter drops payments whose unit has no row in the
                // view.
                strSQL = "select mp.paymentMethod,mp.paymentStatus,mp.paymentId ,mp.paymentDate ,mp.paymentAmount , mp.paymentReceiptNo, u.AccCustCode, mp.offline_BankType,\r\n" +
                    "                        mp.offline_PayMethod,mp.offline_BankType ,online_paymgateway,  online_paymentBank, mp.offline_CashTransferRefNo, mp.offline_DetailedMethod , mp.offline_ChequeDate , mp.offline_ChequeNo\r\n" +
                    "                        from  MaintenancePayment mp  inner join unit u on mp.UnitID = u.UnitID   LEFT JOIN [View_EntireSocietyLink] vesl ON mp.[UnitId] = vesl.[UnitID]\r\n" +
                    "                        where mp.Payment_Post2Acc = 'Pending'   AND (mp.paymentStatus = 0 OR mp.paymentStatus = 1) and mp.paymentDocType='Payment' and vesl.SocietyID = @Sid Order by mp.paymentDate";

                string id = "";
                string PaymentStatus = "";
                string offline_PayMethod = "";
                string offline_DetailedMethod = "";
                string offline_BankType = "";
                string offline_ChequeNo = "";
                string offline_ChequeDate = "";
                string ReceiptNo = "";
                string offline_CashTransferRefNo = "";
                string Description = "";
                string PaymentCustCode = "";
                string PaymentDate = "";
                string PMethod = "";
                string AmountPaid = "";
                string online_paymgateway = "";
                string online_paymentBank = "";
                string acccode = "";
                SqlCommand objCmd = new SqlCommand(strSQL, objConn);
                objCmd.Parameters.Add(new SqlParameter("@Sid", Sid));

                // The connection stays closed here, so Fill opens and closes it for this query and
                // again for each detail query, while GetSQLAccLinkGLCode uses connections of its
                // own.
                SqlDataAdapter objAdapter = new SqlDataAdapter(objCmd);
                DataTable objDS = new DataTable();
                objAdapter.Fill(objDS);
                if (objDS.Rows.Count == 0)
                {
                    Result = "Failed";
                    // Besides the empty strings, the placeholder is not given PayDetails, unlike
                    // real payments, which always get a list.
                    Payments.Add(new Payment { PaymentID = "", ReceiptNo = "", PaymentDate = "", Description = "", PaymentCustCode = "", PaymentMethod = "", ChequeNo = "", PaymentAmount = "", PayStatus ="" });
                }
                else
                {


                    for (int i = 0; i < objDS.Rows.Count; i++)
                    {
                        id = objDS.Rows[i]["paymentId"].ToString();
                        ReceiptNo = objDS.Rows[i]["paymentReceiptNo"].ToString();
                        PaymentCustCode = objDS.Rows[i]["AccCustCode"].ToString();
                        PaymentDate = string.Format("{0:dd MMM yyyy}", objDS.Rows[i]["paymentDate"]);

                        PMethod = objDS.Rows[i]["paymentMethod"].ToString();

                        offline_PayMethod = objDS.Rows[i]["offline_PayMethod"].ToString();
                        offline_CashTransferRefNo = objDS.Rows[i]["offline_CashTransferRefNo"].ToString();
                        offline_DetailedMethod = objDS.Rows[i]["offline_DetailedMethod"].ToString();
                        offline_BankType = objDS.Rows[i]["offline_BankType"].ToString();
                        offline_ChequeNo = objDS.Rows[i]["offline_ChequeNo"].ToString();
                        offline_ChequeDate = objDS.Rows[i]["offline_ChequeDate"].ToString();
                        online_paymentBank = objDS.Rows[i]["online_paymentBank"].ToString();

                        AmountPaid = objDS.Rows[i]["paymentAmount"].ToString();
                        online_paymgateway = objDS.Rows[i]["online_paymgateway"].ToString();
                        PaymentStatus = objDS.Rows[i]["paymentStatus"].ToString();
                        // acccode and Description are reset for each row, so an offline method not
                        // named in the switch leaves both empty rather than keeping the previous
                        // payment's values.
                        acccode = "";
                        Description = "";
                        // Only the exact text "offline" takes this branch; any other
                        // paymentMethod, including an empty one, is handled as a gateway payment.
                        if (PMethod == "offline")
                        {
                            switch (offline_PayMethod)
                            {
                                // For bank, cash, card and ewallet the GL code is looked up under
                                // that method name. The description is a label plus the transfer
                                // reference, and ChequeNo is overwritten with that reference. For
                                // example, bank with reference R1 gives "Transfer/Bank In - R1"
                                // and ChequeNo R1.
                                case "bank":
                                    acccode = GetSQLAccLinkGLCode("PaymentMethod", "bank", Sid);
                                    
                                    Description = "Transfer/Bank In - " + offline_CashTransferRefNo;
                                    offline_ChequeNo = offline_CashTransferRefNo;
                                    break;
                                case "cash":
                                    acccode = GetSQLAccLinkGLCode("PaymentMethod", "cash", Sid);
                                    
                                    Description = "Cash - " + offline_CashTransferRefNo;
                                    offline_ChequeNo = offline_CashTransferRefNo;
                                    break;
                                case "card":
                                    acccode = GetSQLAccLinkGLCode("PaymentMethod", "card", Sid);

                                    Description = "Card - " + offline_CashTransferRefNo;
                                    offline_ChequeNo = offline_CashTransferRefNo;
                                    break;
                                case "ewallet":
                                    acccode = GetSQLAccLinkGLCode("PaymentMethod", "ewallet", Sid);

                                    Description = "ewallet - " + offline_CashTransferRefNo;
                                    offline_ChequeNo = offline_CashTransferRefNo;
                                    break;
                                case "cheque":
                                    acccode = GetSQLAccLinkGLCode("PaymentMethod", "cheque", Sid);
                                    
                                    // Cheque payments keep the real cheque number and show the
                                    // cheque date in brackets, as whatever text ToString produced
                                    // for that column.
                                    Description = "Cheque - " + offline_ChequeNo + " (" + offline_ChequeDate + ")";
                                    break;
                            }
                        }
                        else
                        {
                            // Every gateway payment uses the single "PaymentGateway" GL code and
                            // is described as gateway name, " - ", then bank name.
                            acccode = GetSQLAccLinkGLCode("PaymentMethod", "PaymentGateway", Sid);
                            Description = online_paymgateway + " - " + online_paymentBank;
                        }


                        // The GL lookup above has already run by this point, so a row with an
                        // empty paymentId still costs a query but is not returned.
                        if (id != "")
                        {
                            PaymentDetailsList = new List<PaymentDetails>();

                            string PaymentDetailsID;
                            string PaymentsInvoiceNo;
                            string PaymentItemTable;
                            string PaymentItemID;
                            string PaymentDateClaimed;
                            string PaymentDetailAmt;
                            // Details are joined to Invoice_Unit by ItemID, so InvoiceNo and
                            // InvoiceDocType describe the settled invoice or debit note; the join
                            // back to MaintenancePayment supplies no column that is read.
                            string strSQL2 = "SELECT  [PaymentDetailsID],iu.InvoiceId as InvoiceNo ,[ItemTable],[AmtPaid],[DateClaimed],ItemID,iu.InvoiceDocType\r\n" +
                                "                                                      FROM [SocietyManagement].[dbo].[MaintenancePaymentDetails] mpd\r\n" +
                                "                                                      left join MaintenancePayment mp on mpd.PaymentID = mp.paymentId left join Invoice_Unit iu on iu.id = mpd.ItemID where mpd.PaymentID = @PaymentID ";

                            SqlCommand objCmd2 = new SqlCommand(strSQL2, objConn);
                            objCmd2.Parameters.AddWithValue("@PaymentID", id);
                            SqlDataAdapter objAdapter2 = new SqlDataAdapter(objCmd2);
                            DataTable objDS2 = new DataTable();
                            objAdapter2.Fill(objDS2);
                            if (objDS2.Rows.Count > 0)
                            {

                                for (int x = 0; x < objDS2.Rows.Count; x++)
                                {
                                    PaymentDetailsID = objDS2.Rows[x]["PaymentDetailsID"].ToString();
                                    PaymentsInvoiceNo = objDS2.Rows[x]["InvoiceNo"].ToString();
                                    PaymentDetailAmt = objDS2.Rows[x]["AmtPaid"].ToString();
                                    PaymentDateClaimed = objDS2.Rows[x]["DateClaimed"].ToString();
                                    PaymentItemID = objDS2.Rows[x]["ItemID"].ToString();
                                    PaymentItemTable = objDS2.Rows[x]["InvoiceDocType"].ToString();


                                    // Only details that resolve to an invoice number are kept, so
                                    // a detail whose ItemID matches no Invoice_Unit row is
                                    // dropped.
                                    if (PaymentsInvoiceNo != "")
                                    {
                                        // PayDetailType is taken from InvoiceDocType rather than
                                        // from the selected ItemTable column, and KnockOffDocNo is
                                        // the settled invoice's number.
                                        PaymentDetailsList.Add(new PaymentDetails { ItemID = PaymentItemID, AmountPaid = PaymentDetailAmt, DateClaim = PaymentDateClaimed, KnockOffDocNo = PaymentsInvoiceNo, PaymentDetailsID = PaymentDetailsID, PayDetailType = PaymentItemTable});
                                    }

                                }
                            }

                            // ChequeNo here is the cheque number for cheque payments and the
                            // transfer reference for the four other listed offline methods.
                            Payments.Add(new Payment { PaymentID = id, ChequeNo = offline_ChequeNo, Description = Description, PaymentCustCode = PaymentCustCode, PaymentAmount = AmountPaid, PaymentDate = PaymentDate, PaymentMethod = acccode, ReceiptNo = ReceiptNo, PayStatus= PaymentStatus, PayDetails = PaymentDetailsList });
                        }

                    }
                }
            }
            catch
            {
                Result = "Failed";
                Payments.Add(new Payment { PaymentID = "", ReceiptNo = "", PaymentDate = "", Description = "", PaymentCustCode = "",PaymentMethod = "" , ChequeNo = "", PaymentAmount = "", PayStatus = "" });
            }
            finally
            {
                // Code in this block will always be executed, whether an exception was thrown or not
                // Connection will be closed here
                objConn.Close();
            }
            return Payments;

        }

        /// <summary>
        /// Looks up the GL code mapped to a Category, EldatecCode and society in
        /// tbLinkSQLAccGLCode, opening and closing its own connection on each call. It returns ""
        /// when the code is NULL, when no row matches and on any error. With no row, ExecuteScalar
        /// returns null and ToString throws, which the empty catch turns into the empty result. If
        /// several rows match, the first one returned wins.
        /// </summary>
        public string GetSQLAccLinkGLCode(string Category, string EldatecCode, string Sid)
        {

            string SqlAccGLCode = "";
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);

            try
            {
                string strSQL = "Select isnull(SQLAccGLCode,'')  from tbLinkSQLAccGLCode where Category = @Category and ELDATECCode=@ELDATECCode and SocietyID=@SocietyID";


                objConn.Open();
                SqlCommand objCmd = new SqlCommand(strSQL, objConn);
                objCmd.Parameters.AddWithValue("@Category", Category);
                objCmd.Parameters.AddWithValue("@ELDATECCode", EldatecCode);
                objCmd.Parameters.AddWithValue("@SocietyID", Sid);
                {
                    SqlAccGLCode = objCmd.ExecuteScalar().ToString();

                }

            }
            catch
            {

            }
            finally
            {
                objConn.Close();
            }

            return SqlAccGLCode;

        }


        /// <summary>
        /// Marks MaintenancePayment rows by paymentid, the PaymentID returned by both GetPayments
        /// and GetCreditNotes, since credit notes are stored in the same table.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/SyncPaymentsUpdate",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public string SyncPaymentsUpdate(string SuccessPayments, string FailedPayments)
        {
            string Result = "";
            string strSQL;
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);
            try
            {
                objConn.Open();
                if (SuccessPayments != "")
                {
                    strSQL = "Update MaintenancePayment set Payment_Post2Acc = 'Successful', Payment_Post2AccLastSyncDate =getdate() where paymentid in ({0})";
                    SqlCommand objCmd = CreateInListCommand(strSQL, SuccessPayments, objConn);
                    objCmd.ExecuteNonQuery();
                }
                if (FailedPayments != "")
                {
                    strSQL = "Update MaintenancePayment set Payment_Post2Acc = 'Failed', Payment_Post2AccLastSyncDate =getdate() where paymentid in ({0})";
                    SqlCommand objCmd = CreateInListCommand(strSQL, FailedPayments, objConn);
                    objCmd.ExecuteNonQuery();
                }
                Result = "Successful";
            }
            catch
            {

                Result = "Failed";
            }
            finally
            {
                objConn.Close();
            }
            return Result;
        }
        #endregion Payments

        #region debitnotes

        /// <summary>
        /// Works like GetInvoices for InvoiceDocType 'DebitNote', with three differences: there is
        /// no 500-row cap, parking rental lines get no default item code, and the blank placeholder
        /// is not given InvoiceStatus. Its ids live in Invoice_Unit, the table SyncInvoicesUpdate
        /// writes.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/GetDebitNote",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public List<Invoice> GetDebitNote(string Sid)
        {

            List<Invoice> Invoices = new List<Invoice>();
            List<InvoiceDtl> InvoiceItemList = new List<InvoiceDtl>();
            string strSQL;
            string Result = "";
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);

            try
            {
                strSQL = "select iv.id,iv.InvoiceId, iv.Description , iv.InvoiceDate , iv.DueDate ,u.AccCustCode as InvoiceCustCode,iv.Rounding, iv.Status   from\r\n" +
                    "                        Invoice_Unit iv left join unit u on u.UnitID = iv.UnitId \r\n" +
                    "                        where iv.SocietyId =@Sid and isPublish =1 and InvoiceDocType = 'DebitNote'\r\n" +
                    "                        and iv.Invoice_Post2Acc = 'Pending' order by iv.InvoiceDate";
                string id = "";
                string InvoiceNo = "";
                string Description = "";
                string InvoiceCustCode = "";
                string InvoiceDate = "";
                string DueDate = "";
                string Rounding = "";
                string IVStatus = "";
                SqlCommand objCmd = new SqlCommand(strSQL, objConn);
                objCmd.Parameters.Add(new SqlParameter("@Sid", Sid));
                // Opened before Fill so that the per-line name lookups below run on an already
                // open connection.
                objConn.Open();
                SqlDataAdapter objAdapter = new SqlDataAdapter(objCmd);
                DataTable objDS = new DataTable();
                objAdapter.Fill(objDS);
                if (objDS.Rows.Count == 0)
                {
                    Result = "Failed";
                    Invoices.Add(new Invoice { Rounding = "", invoiceID = "", InvoiceNo = "", Description = "", InvoiceCustCode = "", InvoiceDate = "", InvoiceDueDate = "" });
                }
                else
                {

                    for (int i = 0; i < objDS.Rows.Count; i++)
                    {
                        id = objDS.Rows[i]["id"].ToString();
                        InvoiceNo = objDS.Rows[i]["InvoiceId"].ToString();
                        Description = objDS.Rows[i]["Description"].ToString();
                        InvoiceCustCode = objDS.Rows[i]["InvoiceCustCode"].ToString();
                        InvoiceDate = string.Format("{0:dd MMM yyyy}", objDS.Rows[i]["InvoiceDate"]);
                        DueDate = string.Format("{0:dd MMM yyyy}", objDS.Rows[i]["DueDate"]);
                        Rounding = objDS.Rows[i]["Rounding"].ToString();
                        IVStatus = objDS.Rows[i]["Status"].ToString();

                        if (id != "")
                        {
                            InvoiceItemList = new List<InvoiceDtl>();

                            string servicetable;
                            string serviceid;
                            string strSQL2 = " select iut.ItemName, iut.NetAmount , iut.TotalAmount , ivitem .ItemCode ,  ti.TaxCode, ti.TaxName ,iut.TaxUnit,iut.TaxInclusive,iut.TaxAmount ,iut.MiscItemSourceTable ,iut.MiscItemSourceID " +
                                "                    from Invoice_UnitItem iut left join Invoice_ItemList ivitem on iut.ItemId = ivitem .id \r\n" +
                                "                                                     left join TaxItem ti on ti.id = iut.TaxItemId \r\n" +
                                "                                                     where InvoiceUnitId = @InvID";
                            SqlCommand objCmd2 = new SqlCommand(strSQL2, objConn);
                            objCmd2.Parameters.AddWithValue("@InvID", id);
                            SqlDataAdapter objAdapter2 = new SqlDataAdapter(objCmd2);
                            DataTable objDS2 = new DataTable();
                            objAdapter2.Fill(objDS2);
                            if (objDS2.Rows.Count > 0)
                            {

                                for (int x = 0; x < objDS2.Rows.Count; x++)
                                {
                                    string dtlName = "";
                                    string dtlItemName = "";
                                    string dtlSubTotal = "";
                                    string dtlTotalAmt = "";
                                    string ItemCode = "";
                                    string ItemTaxCode = "";
                                    string ItemTaxName = "";
                                    string ItemTaxUnit = "";
                                    string ItemTaxInclusive = "";
                                    string ItemTaxAmount = "";
                                    dtlItemName = objDS2.Rows[x]["ItemName"].ToString();
                                    dtlSubTotal = objDS2.Rows[x]["NetAmount"].ToString();
                                    dtlTotalAmt = objDS2.Rows[x]["TotalAmount"].ToString();
                                    ItemCode = objDS2.Rows[x]["ItemCode"].ToString();
                                    ItemTaxCode = objDS2.Rows[x]["TaxCode"].ToString();
                                    ItemTaxName = objDS2.Rows[x]["TaxName"].ToString();
                                    ItemTaxUnit = objDS2.Rows[x]["TaxUnit"].ToString();
                                    ItemTaxInclusive = objDS2.Rows[x]["TaxInclusive"].ToString();
                                    servicetable = objDS2.Rows[x]["MiscItemSourceTable"].ToString();
                                    serviceid = objDS2.Rows[x]["MiscItemSourceID"].ToString();
                                    ItemTaxAmount = objDS2.Rows[x]["TaxAmount"].ToString();
                                    if (dtlItemName != "")
                                    {
                                        if (servicetable != "")
                                        {
                                            string strSQL22 = "";
                                            {
                                                if (servicetable == "Booking" && serviceid != "")
                                                {
                                                    strSQL22 = "select f.FacilityName  from booking b inner join Facility f on b.FacilityID = f.FacilityID where b.BookingID =  @ServiceID";
                                                }
                                                else if (servicetable == "Deposit" && serviceid != "")
                                                {
                                                    strSQL22 = "select f.FacilityName + '-Deposit Forfeited'  from Deposit d inner join booking b on d.BookingID = b.BookingID  inner join Facility f on b.FacilityID = f.FacilityID   where DepositID  = @ServiceID";
                                                }
                                                else if (servicetable == "ParkingLotRental" && serviceid != "")
                                                {
                                                    strSQL22 = "select  pt.ParkingLotTypeName + '-'+ p.ParkingLotNo   from ParkingLotRental pr inner join ParkingLot p on pr.ParkingLotID = p.ParkingLotID inner join ParkingLotType pt on p.ParkingLotTypeID =pt.ParkingLotTypeID    where ParkingRentalID = @ServiceID";
                                                }
                                                // As in GetInvoices, this if governs the using
                                                // statement, and an empty lookup result keeps the
                                                // stored ItemName.
                                                if (strSQL22 != "")
                                                using (SqlCommand objCmd22 = new SqlCommand(strSQL22, objConn))
                                                {
                                                    objCmd22.Parameters.AddWithValue("@ServiceID", serviceid);

                                                    dtlName = Convert.ToString(objCmd22.ExecuteScalar());
                                                    if (dtlName != "")
                                                    {
                                                        dtlItemName = dtlName;
                                                    }
                                                }
                                            }
                                        }
                                        InvoiceItemList.Add(new InvoiceDtl { ItemCode = ItemCode, ItemName = dtlItemName, SubTotal = dtlSubTotal, TotalAmt = dtlTotalAmt, TaxCode = ItemTaxCode, TaxName = ItemTaxName, TaxUnit = ItemTaxUnit, TaxInclusive = ItemTaxInclusive, TaxAmount = ItemTaxAmount });
                                    }
                                }
                            }
                            Invoices.Add(new Invoice { invoiceID = id, InvoiceNo = InvoiceNo, Description = Description, InvoiceCustCode = InvoiceCustCode, InvoiceDate = InvoiceDate, InvoiceDueDate = DueDate, invoiceItems = InvoiceItemList, Rounding = Rounding , InvoiceStatus = IVStatus});

                        }

                    }
                }
            }
            catch
            {
                Result = "Failed";
                Invoices.Add(new Invoice { invoiceID = "", InvoiceNo = "", Description = "", InvoiceCustCode = "", InvoiceDate = "", InvoiceDueDate = "" });
            }
            finally
            {
                // Code in this block will always be executed, whether an exception was thrown or not
                // Connection will be closed here
                objConn.Close();
            }
            return Invoices;

        }

        #endregion debitnotes

        #region CreditNotes

        /// <summary>
        /// POST /GetCreditNotes returns pending MaintenancePayment rows of doc type 'CreditNote'
        /// for society Sid, shaped as Payment objects. The description comes from CNDescription. No
        /// detail query runs: PayDetails is the list created at the start of the method, which
        /// stays empty and is shared by every returned object.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/GetCreditNotes",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public List<Payment> GetCreditNotes(string Sid)
        {

            List<Payment> Payments = new List<Payment>();
            List<PaymentDetails> PaymentDetailsList = new List<PaymentDetails>();
            string strSQL;
            string Result = "";
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);

            try
            {

                strSQL = "select mp.paymentMethod,mp.paymentStatus,mp.paymentId ,mp.paymentDate ,mp.paymentAmount , mp.paymentReceiptNo, u.AccCustCode, mp.offline_BankType,CNDescription,\r\n" +
                    "                        mp.offline_PayMethod,mp.offline_BankType ,online_paymgateway,  online_paymentBank, mp.offline_CashTransferRefNo, mp.offline_DetailedMethod , mp.offline_ChequeDate , mp.offline_ChequeNo\r\n" +
                    "                        from  MaintenancePayment mp  inner join unit u on mp.UnitID = u.UnitID   LEFT JOIN [View_EntireSocietyLink] vesl ON mp.[UnitId] = vesl.[UnitID]\r\n" +
                    "                        where mp.Payment_Post2Acc = 'Pending'   AND (mp.paymentStatus = 0 OR mp.paymentStatus = 1) and mp.paymentDocType='CreditNote' and vesl.SocietyID = @Sid Order by mp.paymentDate";

                string id = "";
                string PaymentStatus = "";
                string offline_PayMethod = "";
                string offline_DetailedMethod = "";
                string offline_BankType = "";
                string offline_ChequeNo = "";
                string offline_ChequeDate = "";
                string ReceiptNo = "";
                string offline_CashTransferRefNo = "";
                string Description = "";
                string PaymentCustCode = "";
                string PaymentDate = "";
                string PMethod = "";
                string AmountPaid = "";
                string online_paymgateway = "";
                string online_paymentBank = "";
                string acccode = "";
                SqlCommand objCmd = new SqlCommand(strSQL, objConn);
                objCmd.Parameters.Add(new SqlParameter("@Sid", Sid));

                SqlDataAdapter objAdapter = new SqlDataAdapter(objCmd);
                DataTable objDS = new DataTable();
                objAdapter.Fill(objDS);
                if (objDS.Rows.Count == 0)
                {
                    Result = "Failed";
                    Payments.Add(new Payment { PaymentID = "", ReceiptNo = "", PaymentDate = "", Description = "", PaymentCustCode = "", PaymentMethod = "", ChequeNo = "", PaymentAmount = "" , PayStatus = ""});
                }
                else
                {


                    for (int i = 0; i < objDS.Rows.Count; i++)
                    {
                        id = objDS.Rows[i]["paymentId"].ToString();
                        ReceiptNo = objDS.Rows[i]["paymentReceiptNo"].ToString();
                        Description = objDS.Rows[i]["CNDescription"].ToString();
                        PaymentCustCode = objDS.Rows[i]["AccCustCode"].ToString();
                        PaymentDate = string.Format("{0:dd MMM yyyy}", objDS.Rows[i]["paymentDate"]);

                        PMethod = objDS.Rows[i]["paymentMethod"].ToString();

                        offline_PayMethod = objDS.Rows[i]["offline_PayMethod"].ToString();
                        offline_CashTransferRefNo = objDS.Rows[i]["offline_CashTransferRefNo"].ToString();
                        offline_DetailedMethod = objDS.Rows[i]["offline_DetailedMethod"].ToString();
                        offline_BankType = objDS.Rows[i]["offline_BankType"].ToString();
                        offline_ChequeNo = objDS.Rows[i]["offline_ChequeNo"].ToString();
                        offline_ChequeDate = objDS.Rows[i]["offline_ChequeDate"].ToString();
                        online_paymentBank = objDS.Rows[i]["online_paymentBank"].ToString();

                        AmountPaid = objDS.Rows[i]["paymentAmount"].ToString();
                        online_paymgateway = objDS.Rows[i]["online_paymgateway"].ToString();
                        PaymentStatus = objDS.Rows[i]["paymentStatus"].ToString();
                        if (id != "")
                        {
                            // Every credit note gets the GL code stored under category "CN" and
                            // code "CNItemCode". The lookup runs once per row, opening a new
                            // connection each time, and gives the same value for every row of a
                            // call.
                            acccode = GetSQLAccLinkGLCode("CN", "CNItemCode", Sid);
 
                            Payments.Add(new Payment { PaymentID = id, ChequeNo = offline_ChequeNo, Description = Description, PaymentCustCode = PaymentCustCode, PaymentAmount = AmountPaid, PaymentDate = PaymentDate, PaymentMethod = acccode, ReceiptNo = ReceiptNo, PayStatus = PaymentStatus, PayDetails = PaymentDetailsList });
                        }

                    }
                }
            }
            catch
            {
                Result = "Failed";
                Payments.Add(new Payment { PaymentID = "", ReceiptNo = "", PaymentDate = "", Description = "",  PaymentCustCode = "", PaymentMethod = "", ChequeNo = "", PaymentAmount = "", PayStatus = "" });
            }
            finally
            {
                // Code in this block will always be executed, whether an exception was thrown or not
                // Connection will be closed here
                objConn.Close();
            }
            return Payments;

        }

        #endregion CreditNotes

        #region Deposit

        /// <summary>
        /// POST /GetDeposit returns pending deposits on facility bookings of units in society Sid.
        /// Each carries the three GL codes to post it against and an Action derived from its paid
        /// and returned flags. No rows, or an exception, gives one blank Deposit.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/GetDeposit",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public List<Deposit> GetDeposit(string Sid)
        {

            List<Deposit> Deposits = new List<Deposit>();
 
            string strSQL;
            string Result = "";
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);

            try
            {

                // Each GL code column applies isnull twice. The inner one covers a mapping row
                // whose SqlAccGLCode is NULL, the outer one covers no mapping row at all, and both
                // fall back to the same literal shown. Each subquery must return at most one row
                // per society and code; otherwise SQL Server raises an error that lands in the
                // catch.
                strSQL = "SELECT  d.[DepositID], b.UnitID ,f.FacilityName ,d.[DepositAmt],d.[DepositPaid],d.[DepositReturn],d.[ReceivedDate], vesl.AccCustCode\r\n" +
                    " ,d.[ForFeitReason],d.[PayDate],[PayReceivedBy],d.[DepositNo],d.[isPaid],d.[Deposit_Post2Acc],d.[Deposit_Post2AccResult],d.[Deposit_Post2AccLastSyncDate]" +
                    ",isnull((select isnull(SqlAccGLCode,'PREPAYCUST') SqlAccGLCode from [tbLinkSQLAccGLCode] tbGL where tbgl.SocietyID =@Sid " +
                    " and ELDATECCode ='deposit'),'PREPAYCUST') DpAccCode," +
                    "isnull((select isnull(SqlAccGLCode,'320-000') SqlAccGLCode from [tbLinkSQLAccGLCode] tbGL where tbgl.SocietyID =@Sid  and ELDATECCode ='depositToAcc'),'320-000') Dp2AccCode" +
                    ",isnull((select isnull(SqlAccGLCode,'532-000') SqlAccGLCode from [tbLinkSQLAccGLCode] tbGL where tbgl.SocietyID =@Sid  and ELDATECCode ='depositForfeitAcc'),'532-000') DpForfeitAccCode\r\n" +
                    "  FROM [SocietyManagement].[dbo].[Deposit] d inner join Booking b on d.BookingID = b.BookingID inner join Facility f on f.FacilityID = b.FacilityID   " +
                    "\r\n  left join View_EntireSocietyLink vesl on vesl.UnitID = b.UnitID where vesl.SocietyId =@Sid and isnull(Deposit_Post2Acc,'') ='Pending'  ";

                string id = "";
                string DepositNo = "";
                string Description = "";
                string DepositCustomerCode = "";
                string PaymentDate = "";
                string PMethod = "";
                string DepositAmt = "";
                string Action = "";
                string DepositForfeitAccCode = "";
                string DepositAccCode = "";
                string Deposit2AccCode = "";
                string Paid = "";
                string Return = "";
                SqlCommand objCmd = new SqlCommand(strSQL, objConn);
                objCmd.Parameters.Add(new SqlParameter("@Sid", Sid));

                SqlDataAdapter objAdapter = new SqlDataAdapter(objCmd);
                DataTable objDS = new DataTable();
                objAdapter.Fill(objDS);
                if (objDS.Rows.Count == 0)
                {
                    Result = "Failed";
                    Deposits.Add(new Deposit { DepositID = "", DepositNo = "", DocumentDate = "", Description = "" , DepositCustomerCode = "", DocAmt = "", TaxDate = "" , PaymentMethod = "", Action = "" });
                }
                else
                {


                    for (int i = 0; i < objDS.Rows.Count; i++)
                    {
                        id = objDS.Rows[i]["DepositID"].ToString();
                        DepositNo = objDS.Rows[i]["DepositNo"].ToString();
                        Description = objDS.Rows[i]["FacilityName"].ToString();
                        DepositCustomerCode = objDS.Rows[i]["AccCustCode"].ToString();
                        PaymentDate = string.Format("{0:dd MMM yyyy}", objDS.Rows[i]["PayDate"]);

                        // PMethod is never filled, so every deposit is sent with an empty
                        // PaymentMethod, and TaxDate is always empty too.
                        PMethod = "";
                        DepositAmt = objDS.Rows[i]["DepositAmt"].ToString();
                        // These fallbacks repeat the SQL defaults and change the value only when a
                        // mapping stores an empty string as the code.
                        DepositAccCode = objDS.Rows[i]["DpAccCode"].ToString() == "" ? "PREPAYCUST" : objDS.Rows[i]["DpAccCode"].ToString();
                        Deposit2AccCode = objDS.Rows[i]["Dp2AccCode"].ToString() == "" ? "320-000" : objDS.Rows[i]["Dp2AccCode"].ToString();
                        DepositForfeitAccCode = objDS.Rows[i]["DpForfeitAccCode"].ToString() == "" ? "532-000" : objDS.Rows[i]["DpForfeitAccCode"].ToString();

                        Return = objDS.Rows[i]["DepositReturn"].ToString();
                        Paid = objDS.Rows[i]["DepositPaid"].ToString();

                        Action = "";
                        // Action comes from the exact text of DepositPaid and DepositReturn: 0/0
                        // gives NotPaid, 1/0 Paid, 1/1 Return and 1/-1 Forfeit. Paid "1" with
                        // Return "-1" fails the first three tests and matches the fourth. Any
                        // other pair, such as 0/1, or text written differently from these digits
                        // leaves Action empty.
                        if (Paid == "0" && Return == "0")
                        {
                            Action = "NotPaid";
                        }
                        else if (Paid == "1" && Return == "0")
                        {
                            Action = "Paid";
                        }
                        else if (Paid == "1" && Return == "1")
                        {
                            Action = "Return";
                        }
                        else if (Paid == "1" && Return == "-1")
                        {
                            Action = "Forfeit";
                        }

 
                        // DocumentDate is PayDate in the same day, month and year format as the
                        // invoice dates, and DocAmt is DepositAmt whatever the Action.
                        Deposits.Add(new Deposit { DepositAcc  = DepositAccCode , Deposit2Acc = Deposit2AccCode  , DepositForfeitAcc = DepositForfeitAccCode , 
                            DepositID= id,  DepositNo = DepositNo, DocumentDate = PaymentDate , Description = Description , DepositCustomerCode = DepositCustomerCode, DocAmt = DepositAmt, TaxDate = "" , PaymentMethod = PMethod , Action = Action});

          

                    }
                }
            }
            catch
            {
                Result = "Failed";
                Deposits.Add(new Deposit { DepositID = "", DepositNo = "", DocumentDate = "", Description = "", DepositCustomerCode = "", DocAmt = "", TaxDate = "", PaymentMethod = "", Action = "" });
            }
            finally
            {
                // Code in this block will always be executed, whether an exception was thrown or not
                // Connection will be closed here
                objConn.Close();
            }
            return Deposits;

        }

        /// <summary>
        /// Marks Deposit rows by DepositID using the SyncUnitUpdate two-list pattern. GetDeposit
        /// compares isnull(Deposit_Post2Acc,'') with 'Pending', so rows marked here are not offered
        /// again.
        /// </summary>
        [WebInvoke(Method = "POST",
        UriTemplate = "/SyncDepositsUpdate",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped)]


        public string SyncDepositsUpdate(string SuccessDeposit, string FailedDeposit)
        {
            string Result = "";
            string strSQL;
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString_NewSociety_Client"].ConnectionString);
            try
            {
                objConn.Open();
                if (SuccessDeposit != "")
                {
                    strSQL = "Update Deposit set Deposit_Post2Acc = 'Successful', Deposit_Post2AccLastSyncDate =getdate() where DepositID in ({0})";
                    SqlCommand objCmd = CreateInListCommand(strSQL, SuccessDeposit, objConn);
                    objCmd.ExecuteNonQuery();
                }
                if (FailedDeposit != "")
                {
                    strSQL = "Update Deposit set Deposit_Post2Acc = 'Failed', Deposit_Post2AccLastSyncDate =getdate() where DepositID in ({0})";
                    SqlCommand objCmd = CreateInListCommand(strSQL, FailedDeposit, objConn);
                    objCmd.ExecuteNonQuery();
                }
                Result = "Successful";
            }
            catch
            {

                Result = "Failed";
            }
            finally
            {
                objConn.Close();
            }
            return Result;
        }

        #endregion Deposit


    }
}
