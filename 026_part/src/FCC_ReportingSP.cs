using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Stored procedures hosted in SQL Server through CLR integration. Every method opens the context
/// connection and sends its results straight to the caller through SqlContext.Pipe.
/// </summary>
public class FCC_ReportingSP
{
    // Timeout value in seconds
    public static readonly int CommandTimeoutSeconds = 60;

    /// <summary>
    /// This procedure is used to update the Loadin or Schema Version 
    /// in the database for an specific Product id
    /// </summary>
    /// <param name="ProductGuid"></param>
    /// <param name="ProductCode"></param>
    /// <param name="ProductName"></param>
    /// <param name="LoadinVersion"></param>
    /// <param name="SchemaVersion"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void AddOrUpdateProductData(SqlString ProductGuid, SqlString ProductCode, SqlString ProductName, SqlString LoadinVersion, SqlString SchemaVersion)
    {

        // Update product table
        string Sql = string.Empty;
        // Create a query based on the provided parameters.
        if (!LoadinVersion.IsNull && SchemaVersion.IsNull)
        {
            // Only one version is given here, so only that column changes and the other stored
            // version is kept. When both are NULL, the last branch sets both columns to NULL.
            Sql = "UPDATE tbl_Products SET LoadinVersion=@LoadinVersion WHERE ProductGuid=@ProductGuid";
        }
        else if (LoadinVersion.IsNull && !SchemaVersion.IsNull)
        {
            Sql = "UPDATE tbl_Products SET SchemaVersion=@SchemaVersion WHERE ProductGuid=@ProductGuid";
        }
        else
        {
            Sql = "UPDATE tbl_Products SET LoadinVersion=@LoadinVersion, SchemaVersion=@SchemaVersion WHERE ProductGuid=@ProductGuid";
        }

        // "context connection=true" reuses the caller's own session and transaction inside SQL
        // Server, so no login or connection string is needed.
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            int rowsAffected = 0;
            SqlCommand cmd = null;
            try
            {
                conn.Open();
                if (!string.IsNullOrEmpty(Sql))
                {
                    using (cmd = new SqlCommand(Sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
                        // Create a query based on the provided parameters.
                        if (!LoadinVersion.IsNull && SchemaVersion.IsNull)
                        {
                            cmd.Parameters.AddWithValue("@LoadinVersion", LoadinVersion);
                        }
                        else if (LoadinVersion.IsNull && !SchemaVersion.IsNull)
                        {
                            cmd.Parameters.AddWithValue("@SchemaVersion", SchemaVersion);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@LoadinVersion", LoadinVersion);
                            cmd.Parameters.AddWithValue("@SchemaVersion", SchemaVersion);
                        }
                        rowsAffected = cmd.ExecuteNonQuery();
                    }
                }
                // if there are no rows updated, then we should insert a new row
                // If the product does not exists in the system, create a new row
                if (rowsAffected == 0)
                {
                    // SchemaDeploymentDate is set from the server clock once, at insert time.
                    // Later version updates leave it as it is.
                    string insertSql = "Declare @SchemaDeploymentDate DATETIME Set @SchemaDeploymentDate=CURRENT_TIMESTAMP" +
                " INSERT INTO tbl_Products " +
                                   "(ProductGuid,ProductCode,ProductName,LoadinVersion,SchemaVersion,SchemaDeploymentDate) " +
                                   "VALUES(@ProductGuid,@ProductCode,@ProductName,@LoadinVersion,@SchemaVersion,@SchemaDeploymentDate)";

                    cmd = new SqlCommand(insertSql, conn);
                    cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
                    cmd.Parameters.AddWithValue("@ProductCode", ProductCode);
                    cmd.Parameters.AddWithValue("@ProductName", ProductName);
                    cmd.Parameters.AddWithValue("@LoadinVersion", LoadinVersion);
                    cmd.Parameters.AddWithValue("@SchemaVersion", SchemaVersion);
                    cmd.CommandTimeout = CommandTimeoutSeconds;
                    // The insert's result goes to the caller through the pipe, while the update
                    // above uses ExecuteNonQuery and sends nothing back.
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }

            }
            finally
            {
                // The explicit close mirrors the using block, which would also close the
                // connection on dispose.
                if((conn != null) && (conn.State == ConnectionState.Open))
                    conn.Close();
            }
        }
    }

    /// <summary>
    /// This procedure is used to Insert in the database for an specific Product 
    /// The main features are :
    ///         - Add an product to the TM database.
    /// </summary>
    /// <param name="ProductGuid"></param>
    /// <param name="ProductCode"></param>
    /// <param name="ProductName"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void InsertProductData(SqlString ProductGuid,SqlString ProductCode,SqlString ProductName)
    {
        // An insert happens only when no row has that GUID, so sending the same GUID again adds
        // nothing. Unlike AddOrUpdateProductData, the versions are left unset here.
        string SQl = @"if not exists ( select  [ProductGuid] from    [dbo].[tbl_Products] where   [ProductGuid] = @ProductGuid{0} )" 
        + " insert   into [dbo].[tbl_Products] ( [ProductGuid] ,[ProductCode] ,[ProductName] ,[SchemaDeploymentDate] )" 
        + "  values  ( @ProductGuid{0} ,@ProductCode{0} ,@ProductName{0} ,CURRENT_TIMESTAMP );";

        SqlCommand cmd = null;
        SqlConnection conn = null;
        try
        {
            //Separate out the above values into arrays and then construct the query
            string[] ProductGuids = ProductGuid.ToString().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            string[] catetegories = ProductCode.ToString().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            string[] machinedata = ProductName.ToString().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            string strFinalSql = String.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Each GUID gets its own statement and its own numbered parameters. For example, three
            // GUIDs produce @ProductGuid0 to @ProductGuid2 and three guarded inserts joined into
            // one batch.
            for (int count = 0; count <= ProductGuids.GetUpperBound(0); count++)
            {
                string productGuidValue = ProductGuids[count];
                string productCodeValue = catetegories[count];
                string productNameValue = machinedata[count];
                // The {0} placeholders in the template become the loop index. The template's
                // trailing ';' plus the one added here gives ";;" between statements, which T-SQL
                // accepts.
                strFinalSql = strFinalSql + string.Format(SQl, count) + ";";
                parameters.Add(new SqlParameter("@ProductGuid" + count.ToString(), productGuidValue));
                parameters.Add(new SqlParameter("@ProductCode" + count.ToString(), productCodeValue));
                parameters.Add(new SqlParameter("@ProductName" + count.ToString(), productNameValue));
            }
            conn = new SqlConnection("context connection=true");
            cmd = new SqlCommand(strFinalSql, conn);
            cmd.CommandText = strFinalSql;
            cmd.Parameters.AddRange(parameters.ToArray());
            cmd.CommandTimeout = CommandTimeoutSeconds;
            conn.Open();
            // If no GUIDs are given, the batch text is empty and the command runs with nothing to
            // do.
            SqlContext.Pipe.ExecuteAndSend(cmd);
          
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if ((conn != null) )
            {
                conn.Close();
                conn.Dispose();
                conn = null;

            }
            if ((cmd != null) )
            {
                cmd.Dispose();
                cmd = null;
            }
          
        }
    }


    /// <summary>
    /// Check if the RDB Table exists or not
    /// </summary>
    /// <param name="TableName">TableName whose existnace is to be checked</param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DoesRDBTableExist(SqlString TableName)
    {
        // The query switches to the named database before reading sys.tables, so the check does
        // not depend on the caller's current database. The caller receives one row per match, or
        // no rows.
        string Sql = "USE [ObvilixCoreReporting];SELECT name FROM sys.tables WHERE name = @TableName";
                using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(Sql, conn);
            cmd.CommandTimeout = CommandTimeoutSeconds;
            cmd.Parameters.AddWithValue("@TableName", TableName);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to insert or update in the database for an specific CoreServer Id
    /// </summary>
    /// <param name="ServerId"></param>
    /// <param name="ServerName"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void FCC_AddOrUpdateCoreServer(SqlString ServerId, SqlString ServerName)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            int rowsAffected = 0;
            SqlCommand cmd = null;
            try
            {
                conn.Open();
                // Update CoreServer table
                string Sql = "UPDATE tbl_CoreServers SET ServerName=@ServerName WHERE ServerId=@ServerId";
                using (cmd = new SqlCommand(Sql, conn))
                {
                    // Create a query based on the provided parameters.
                    cmd.Parameters.AddWithValue("@ServerId", ServerId);
                    cmd.Parameters.AddWithValue("@ServerName", ServerName);
                    cmd.CommandTimeout = CommandTimeoutSeconds;
                    rowsAffected = cmd.ExecuteNonQuery();
                }
                // if there are no rows updated, then we should insert a new row
                // If the server does not exists in the system, create a new row
                if (rowsAffected == 0)
                {
                    string insertSql = "INSERT INTO tbl_CoreServers (ServerId,ServerName) VALUES(@ServerId,@ServerName)";
                    using (cmd = new SqlCommand(insertSql, conn))
                    {
                        cmd.CommandText = insertSql;
                        cmd.Parameters.AddWithValue("@ServerId", ServerId);
                        cmd.Parameters.AddWithValue("@ServerName", ServerName);
                        cmd.CommandTimeout = CommandTimeoutSeconds;
                        SqlContext.Pipe.ExecuteAndSend(cmd);
                    }
                }
            }
            finally
            {
                if((conn != null) && (conn.State == ConnectionState.Open))
                    conn.Close();
            }
        }
    }

    /// <summary>
    /// This procedure is used to insert or update in the database for an specific workstation
    /// </summary>
    /// <param name="WorkstationGuid"></param>
    /// <param name="WorkstationName"></param>
    /// <param name="ServerId"></param>
    /// <param name="OsInfo"></param>
    /// <param name="OsName"></param>
    /// <param name="DomainDns"></param>
    /// <param name="IpAdapter"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void FCC_AddOrUpdateWorkstationData(SqlString WorkstationGuid, SqlString WorkstationName, SqlString ServerId, SqlString OsInfo, SqlString OsName, SqlString DomainDns, SqlString IpAdapter)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            int rowsAffected = 0;
            SqlCommand cmd = null;
            SqlTransaction transaction = null;
            try
            {
                conn.Open();
                // Update Workstations
                // Local Machines wont be having ServerId and DomainDns,In that case the values will be Null
                StringBuilder sqlQuery = new StringBuilder();
                sqlQuery.AppendLine("UPDATE tbl_Workstations SET");
                // Each CASE keeps the stored value when its parameter is NULL. This lets a caller,
                // such as AddAlertMachines, pass NULL for everything except the GUID without
                // wiping the existing data.
                sqlQuery.AppendLine("WorkstationName = (CASE WHEN @WorkstationName IS NULL THEN WorkstationName ELSE @WorkstationName END),");
                sqlQuery.AppendLine("ServerId = (CASE WHEN @ServerId IS NULL THEN ServerId ELSE @ServerId END),");
                sqlQuery.AppendLine("OsInfo = (CASE WHEN @OsInfo IS NULL THEN OsInfo ELSE @OsInfo END),");
                sqlQuery.AppendLine("OsName = (CASE WHEN @OsName IS NULL THEN OsName ELSE @OsName END),");
                sqlQuery.AppendLine("DomainDns = (CASE WHEN @DomainDns IS NULL THEN DomainDns ELSE @DomainDns END)");
                sqlQuery.Append("WHERE WorkstationGuid=@WorkstationGuid");
                string Sql = sqlQuery.ToString();
                using (cmd = new SqlCommand(Sql, conn))
                {
                    cmd.Parameters.AddWithValue("@WorkstationName", WorkstationName);
                    cmd.Parameters.AddWithValue("@ServerId", ServerId);
                    cmd.Parameters.AddWithValue("@OsInfo", OsInfo);
                    cmd.Parameters.AddWithValue("@OsName", OsName);
                    cmd.Parameters.AddWithValue("@DomainDns", DomainDns);
                    cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);
                    rowsAffected = cmd.ExecuteNonQuery();
                }

                // get the ip adapter's
                List<string> ipAdapterList = new List<string>();
                if (!IpAdapter.IsNull)
                {
                    string ipAdapterStr = IpAdapter.Value;
                    if (!string.IsNullOrEmpty(ipAdapterStr))
                    {
                        // The split keeps empty entries. An input such as "a/b/c," yields a
                        // trailing empty string, which fails the three-part check below and
                        // throws.
                        string[] ipAddresses = ipAdapterStr.Split(',');
                        ipAdapterList.AddRange(ipAddresses);
                    }
                }

                StringBuilder sqlStr = new StringBuilder();
                bool deleteIpAdapters = false;

                // we need to check if IP adapters are already configured,if there is a change then delete existing entries 
                // and add new entries
                if (rowsAffected > 0)
                {
                    // check if IP adapters needs to be modified
                    if (ipAdapterList.Count > 0)
                    {
                        StringBuilder workstationIpAdapterSql = new StringBuilder();
                        workstationIpAdapterSql.AppendLine("DECLARE @WorkstationId INT");
                        workstationIpAdapterSql.AppendLine("SELECT @WorkstationId = WorkstationId FROM tbl_Workstations WHERE WorkstationGuid=@WorkstationGuid");
                        workstationIpAdapterSql.Append("SELECT tbl_MacAddresses.MacAddress + '/' + tbl_IpAdapters.IpAddress + '/' + tbl_IpAdapters.SubnetMask ");
                        workstationIpAdapterSql.Append("FROM tbl_MacAddresses INNER JOIN tbl_IpAdapters ");
                        workstationIpAdapterSql.Append("ON tbl_MacAddresses.MacAddressId = tbl_IpAdapters.MacAddressId ");
                        workstationIpAdapterSql.Append("WHERE tbl_MacAddresses.WorkstationId = @WorkstationId");

                        // get the ip adapters 
                        DataTable dtWksIpadapter = new DataTable("RDBWksIpadapter");
                        using (cmd = new SqlCommand(workstationIpAdapterSql.ToString(), conn))
                        {
                            cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);
                            cmd.CommandTimeout = CommandTimeoutSeconds;
                            cmd.CommandType = CommandType.Text;
                            SqlDataAdapter da = new SqlDataAdapter();
                            da.SelectCommand = cmd;
                            // fill the datatable with IP adapters (MacAddress/IpAddress/SubnetMask)
                            da.Fill(dtWksIpadapter);
                        }

                        // If the workstation has no stored adapters, the method falls through to
                        // delete and insert, so the supplied list is written as new.
                        if (dtWksIpadapter != null && dtWksIpadapter.Rows.Count > 0)
                        {
                            // there is a change in IP adapter
                            if (dtWksIpadapter.Rows.Count != ipAdapterList.Count)
                            {
                                deleteIpAdapters = true;
                            }
                            else
                            {
                                // if number of IP Adapters is same, then check if new IP adapter is configured in the product
                                // then first delete old one and add a new one
                                foreach (DataRow dr in dtWksIpadapter.Rows)
                                {
                                    // the IP adapter format is same as we got from the SI API (MacAddress/IpAddress/SubnetMask). For ex : 01-23-56-67-9B-F0/192.168.10.103/255.255.240.0
                                    string ipAdapterStr = dr[0] as string;
                                    // If the Ip Adapter is not available in the list of IP adapters from the product, then there is a change
                                    // so modify the entry
                                    if (ipAdapterStr != null && !ipAdapterList.Contains(ipAdapterStr))
                                    {
                                        deleteIpAdapters = true;
                                        break;
                                    }
                                }
                                // if there is no change in IP adapters, then dont go ahead
                                if (!deleteIpAdapters)
                                {
                                    return;
                                }
                            }
                        }

                        sqlStr.AppendLine("DECLARE @WorkstationId INT");
                        sqlStr.AppendLine("SELECT @WorkstationId = WorkstationId FROM tbl_Workstations WHERE WorkstationGuid=@WorkstationGuid");
                        // when there is a change in IP adapters, first delete the old one and then insert a new one as per the list
                        sqlStr.AppendLine("DELETE FROM tbl_MacAddresses WHERE WorkstationId=@WorkstationId");
                    }
                    else
                    {
                        // no IP adapters were provided, so there is nothing more to update
                        return;
                    }
                }
                else
                {
                    sqlStr.AppendLine("INSERT INTO tbl_Workstations (WorkstationGuid,WorkstationName,ServerId,OsInfo,OsName,DomainDns) VALUES(@WorkstationGuid,@WorkstationName,@ServerId,@OsInfo,@OsName,@DomainDns)");
                    sqlStr.AppendLine("DECLARE @WorkstationId INT");
                    // SCOPE_IDENTITY() right after the insert gives the new WorkstationId within
                    // this batch, and the adapter inserts below use it.
                    sqlStr.AppendLine("SELECT @WorkstationId = SCOPE_IDENTITY()");
                }

                // prepare parameters
                List<SqlParameter> parameters = new List<SqlParameter>();
                // if there are IP adapters add or update them
                if (ipAdapterList.Count > 0)
                {
                    sqlStr.AppendLine("DECLARE @MacAddressId INT");
                    int count = 0;
                    foreach (string ipAdapterStr in ipAdapterList)
                    {
                        // the IP adapter format is same as we got from the SI API (MacAddress/IpAddress/SubnetMask). For ex : 01-23-56-67-9B-F0/192.168.10.103/255.255.240.0
                        string[] ipAdapterArr = ipAdapterStr.Split('/');
                        // There should be MacAddress/IpAddress/SubnetMask
                        if (ipAdapterArr.Length == 3)
                        {
                            // The parameter suffix counts only valid entries, so the names follow
                            // the pattern @MacAddress0, @MacAddress1 and so on, with no gaps.
                            string macParam = "@MacAddress" + (count).ToString();
                            string ipParam = "@IpAddress" + (count).ToString();
                            string subnetParam = "@SubnetMask" + (count).ToString();
                            parameters.Add(new SqlParameter(macParam, ipAdapterArr[0]));
                            parameters.Add(new SqlParameter(ipParam, ipAdapterArr[1]));
                            parameters.Add(new SqlParameter(subnetParam, ipAdapterArr[2]));
                            sqlStr.AppendFormat("\n INSERT INTO tbl_MacAddresses (WorkstationId,MacAddress) VALUES(@WorkstationId, {0})", macParam);
                            // SCOPE_IDENTITY() here returns the key of the MAC row just inserted.
                            // Each IP adapter row is therefore tied to its own MAC row.
                            sqlStr.AppendLine("SELECT @MacAddressId = SCOPE_IDENTITY()");
                            sqlStr.AppendFormat("\n INSERT INTO tbl_IpAdapters (MacAddressId,IpAddress,SubnetMask) VALUES(@MacAddressId, {0}, {1})", ipParam, subnetParam);
                            count++;
                        }
                        else
                        {
                            // The message includes the full raw IpAdapter input and the GUID, so
                            // the offending entry can be found.
                            throw new Exception("Invalid IpAdapter for Workstation having WorkstationGuid = " + WorkstationGuid.Value + " And IpAdapter = " + IpAdapter.Value);
                        }
                    }
                }

                // On the update path this batch begins by looking up @WorkstationId again and
                // deleting every MAC row for the workstation. On the insert path it takes
                // @WorkstationId from SCOPE_IDENTITY(). Either way, the adapter inserts that
                // follow depend on that variable, so the order of the appended statements must
                // stay as it is.
                cmd = new SqlCommand(sqlStr.ToString(), conn);

                // for update, the fields has to be null, as we are setting the new columns or else retaining the existing columns
                if (rowsAffected > 0)
                {
                    cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);
                }
                else
                {
                    // for insert, values has to be provided
                    cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);
                    cmd.Parameters.AddWithValue("@WorkstationName", WorkstationName);
                    cmd.Parameters.AddWithValue("@ServerId", ServerId);
                    cmd.Parameters.AddWithValue("@OsInfo", OsInfo);
                    cmd.Parameters.AddWithValue("@OsName", OsName);
                    cmd.Parameters.AddWithValue("@DomainDns", DomainDns);
                }

                if (parameters.Count > 0)
                {
                    cmd.Parameters.AddRange(parameters.ToArray());
                }

                cmd.CommandTimeout = CommandTimeoutSeconds;
                // The transaction is started only here, after the update and the read of the
                // current adapters. Only the final batch, meaning the delete or insert plus the
                // adapter inserts, runs under serializable isolation and commits or rolls back as
                // one unit.
                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                cmd.Transaction = transaction;
                SqlContext.Pipe.ExecuteAndSend(cmd);
                transaction.Commit();
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }

                if (ex is SqlException)
                {
                    // Dont throw an exception for duplicate key
                    SqlException sqlException = ex as SqlException;
                    // Error 2601 is SQL Server's duplicate key error on a unique index. Only that
                    // error is swallowed, so a second caller that inserts the same workstation
                    // first leaves this call ending without an error; any other failure is
                    // rethrown after the rollback.
                    if (sqlException.Number != 2601)
                    {
                        throw ex;
                    }
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                if ((conn != null) && (conn.State == ConnectionState.Open))
                    conn.Close();
            }
        }
    }
    
    /// <summary>
    /// This procedure is used to retrieve ProductId
    /// The main features are :
    ///         - Retrives a ProductId .
    /// </summary>
    /// <param name="ProductGuid"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetProductId(SqlString ProductGuid)
    {

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SELECT ProductId FROM tbl_Products WHERE ProductGuid = @ProductGuid");
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather alert definition model settings
    /// The main features are :
    ///         - Retrives the alert actions and their destinations for a given product and product alert id.
    /// </summary>
    /// <param name="ProductId"></param>
    /// <param name="ProductAlertId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertModelBehaviour(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("SELECT tbl_fcc_AlertDefinitionsActions.*, tbl_fcc_AlertDefinitionsActionsDestination.ActionDestinationDescription ");
        sb.Append("FROM tbl_fcc_AlertDefinitionsActions INNER JOIN tbl_fcc_AlertDefinitionsActionsDestination ON ");
        sb.Append("tbl_fcc_AlertDefinitionsActionsDestination.ActionDestinationId = tbl_fcc_AlertDefinitionsActions.ActionDestinationId ");
        sb.Append("where ProductId = @ProductId and ProductAlertId=@ProductAlertId ");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@ProductId", ProductId);
            cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather all alert models
    /// The main features are :
    ///         - Retrives all alert models designs.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertModels()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SELECT * FROM tbl_fcc_AlertDefinitions as a inner join tbl_Products as b on a.ProductId = b.ProductId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather alert definition model settings
    /// The main features are :
    ///         - Retrives the alert model for a given product and product alert id.
    /// </summary>
    /// <param name="ProductId"></param>
    /// <param name="ProductAlertId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertModelById(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SELECT * FROM tbl_fcc_AlertDefinitions as a inner join tbl_Products as b on a.ProductId = b.ProductId where a.ProductId = @ProductId and a.ProductAlertId=@ProductAlertId");
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@ProductId", ProductId);
            cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to check if an alert model alreadys exist
    /// </summary>
    /// <param name="ProductId"></param>
    /// <param name="ProductAlertId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void CheckAlertModelExist(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SELECT * FROM tbl_fcc_AlertDefinitions WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@ProductId", ProductId);
            cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather all the machines for a specific alert id 
    /// The main features are :
    ///         - Retrives the workstations on which the alert was raised.
    /// </summary>
    /// <param name="AlertId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetMachinesByAlertId(SqlInt32 AlertId)
    {
        StringBuilder sb = new StringBuilder();
        // Returns one row per machine linked to the alert. An unknown AlertId returns no rows.
        sb.AppendLine("SELECT c.WorkstationGuid, c.WorkstationName FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertMachines as b on a.AlertId = b.AlertId inner join tbl_Workstations as c on b.WorkstationId = c.WorkstationId Where a.AlertId = @AlertId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@AlertId", AlertId);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to retrieve an alert history Id by the provided alert id's
    /// The main features are :
    ///         - Retrives the alert definition ids for a specfic product id and product alert id.
    /// </summary>
    /// <param name="ProductId"></param>
    /// <param name="ProductAlertId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertDefinitionId(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                // History can hold several rows per product alert, one per change, so this may
                // return more than one AlertDefinitionId.
                cmd.CommandText = "SELECT AlertDefinitionId FROM tbl_fcc_AlertDefinitionsHistory where ProductId = @ProductId and ProductAlertId=@ProductAlertId";
                // Create a query based on the provided parameters.
                cmd.Parameters.AddWithValue("@ProductId", ProductId);
                cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
                cmd.Connection = conn;

                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// This procedure is used to gather all alerts
    /// The main features are :
    ///         - Retrives all time history alerts.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAllAlerts()
    {
        StringBuilder sb = new StringBuilder();
        // Alerts are joined to the history table, not to the live definitions. An alert whose
        // history row is gone is left out.
        sb.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather the alert for a specific alert id 
    /// The main features are :
    ///         - Retrives the alert with the given alert id.
    /// </summary>
    /// <param name="AlertId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsById(SqlInt32 AlertId)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.AlertId = @AlertId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@AlertId", AlertId);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather all the alerts for a specific criteria 
    /// The main features are :
    ///         - Retrives all alerts logged between the start date and the end date.
    /// </summary>
    /// <param name="dtStartDate"></param>
    /// <param name="dtEndDate"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByDateRange(SqlDateTime dtStartDate, SqlDateTime dtEndDate)
    {
        StringBuilder sb = new StringBuilder();
        // BETWEEN includes both ends, so alerts at exactly dtStartDate or dtEndDate are returned.
        sb.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime BETWEEN @dtStartDate AND @dtEndDate");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@dtStartDate", dtStartDate);
            cmd.Parameters.AddWithValue("@dtEndDate", dtEndDate);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather all the alerts for a specific criteria 
    /// The main features are :
    ///         - Retrives all alerts logged before the given date.
    /// </summary>
    /// <param name="dtDate"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByNewerThanDate(SqlDateTime dtDate)
    {
        StringBuilder sb = new StringBuilder();
        // Only alerts logged strictly before dtDate match, despite the method's name.
        sb.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime < @dtDate");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@dtDate", dtDate);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather all the alerts for a specific criteria 
    /// The main features are :
    ///         - Retrives all alerts having the given status.
    /// </summary>
    /// <param name="AlertStatus"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByStatus(SqlInt32 AlertStatus)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.AlertStatusId = @AlertStatus");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@AlertStatus", AlertStatus);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather all the alerts for a specific criteria 
    /// The main features are :
    ///         - Retrives all alerts of the given product.
    /// </summary>
    /// <param name="ProductId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByProduct(SqlInt32 ProductId)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as b on a.AlertDefinitionId = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.ProductId = @ProductId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@ProductId", ProductId);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather all the alerts for a specific criteria 
    /// The main features are :
    ///         - Retrives all alerts having the given severity.
    /// </summary>
    /// <param name="AlertSeverityId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsBySeverity(SqlInt32 AlertSeverityId)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as b on a.AlertDefinitionId  = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.AlertSeverityId = @AlertSeverityId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    ///  This procedure is used to gather all the alerts for a specific criteria 
    ///  The main features are :
    ///         - Retrives all alerts whose definition belongs to the given owner.
    /// </summary>
    /// <param name="OwnerName"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByOwner(SqlString OwnerName)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as b on a.AlertDefinitionId = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.UserName = @OwnerName");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@OwnerName", OwnerName);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather all the alerts for a specific criteria 
    /// The main features are :
    ///         - Retrives the ids of the alerts raised on the workstations listed in the temporary table.
    /// </summary>
    /// <param name="tempTableName"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByWorkstations(SqlString tempTableName)
    {
        // The caller passes the temp table name without the leading '#'. The name is wrapped as
        // [#name], and any ']' is doubled so that it stays inside the bracketed identifier. For
        // example, "ab]c" becomes "[#ab]]c]".
        tempTableName = "[#" + tempTableName.ToString().Replace("]", "]]") + "]";
        StringBuilder sb = new StringBuilder(255);
        // The temporary table must have a MachineId column that is compared with WorkstationGuid.
        // It is dropped by this same batch, so it cannot be used again after this call.
        sb.AppendFormat("SELECT DISTINCT a.AlertId FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertMachines as b on a.AlertId = b.AlertId WHERE EXISTS (SELECT c.WorkstationGuid from tbl_Workstations as c inner join {0} as d on c.WorkstationGuid = d.MachineId where b.WorkstationId = c.WorkstationId); DROP TABLE {0}", tempTableName.ToString());

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to gather all the alerts for a specific criteria 
    /// The main features are :
    ///         - Retrives all alert definitions where they match the parameters passed.
    /// </summary>
    /// <param name="ProductId"></param>
    /// <param name="ProductAlertId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByModel(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId where c.ProductId = @ProductId and c.ProductAlertId= @ProductAlertId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@ProductId", ProductId);
            cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to get the Alert History based on the input paramters 
    /// The main features are :
    ///         - Retrives the alerts matching the given filters
    /// </summary>
    /// <param name="dtStartDate">the start date to use</param>
    /// <param name="dtEndDate">the end date to use</param>
    /// <param name="Status">comma separated list of alert status ids</param>
    /// <param name="Severities">comma separated list of alert severity ids</param>
    /// <param name="ProductID">optional parameter: the product id to search for</param>
    /// <param name="AlertTypeID">optional parameter: the alert type to search for</param>
    /// <param name="tempTableName">optional parameter: a temporary table that contains the workstations to search for</param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsHistory(SqlDateTime dtStartDate, SqlDateTime dtEndDate, SqlString Status, SqlString Severities, SqlInt32 ProductID, SqlInt32 AlertTypeID, SqlString tempTableName)
    {
        StringBuilder sb = new StringBuilder(512);
        // A non-empty table name switches the result to distinct AlertIds only, and brings in the
        // AlertMachines join, so that the workstation filter below can refer to alias b. Without a
        // table name, the full joined rows are returned.
        if ((SqlBoolean)(tempTableName != String.Empty))
        {
            sb.AppendLine("SELECT DISTINCT a.AlertId FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertMachines as b on a.AlertId = b.AlertId inner join  tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime BETWEEN @dtStartDate AND @dtEndDate");
        }
        else
        {
            sb.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join  tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime BETWEEN @dtStartDate AND @dtEndDate");
        }

        // Filter by the alert statuses if there are any, which are expected as a CSV string list
        if ((SqlString)Status != String.Empty)
        {
            string[] alertsStatus = Status.ToString().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (alertsStatus.Length > 0)
            {
                sb.AppendLine(" and a.AlertStatusId in (");
                for (int i = 0; i < alertsStatus.Length; i++)
                {
                    // The last element closes the IN list with ')', and the others end with ','.
                    // This depends on RemoveEmptyEntries, because an empty trailing entry would
                    // leave the list open.
                    if (i == (alertsStatus.Length - 1))
                    {
                        sb.AppendFormat("{0} )", Convert.ToInt32(alertsStatus[i]));
                    }
                    else
                    {
                        sb.AppendFormat("{0} ,", Convert.ToInt32(alertsStatus[i]));
                    }
                }
            }
        }

        // Filter by the alert severities if there are any, which are expected as a CSV string list
        if ((SqlString)Severities != String.Empty)
        {
            string[] alertsSeverities = Severities.ToString().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (alertsSeverities.Length > 0)
            {
                sb.AppendLine(" and c.AlertSeverityId in (");
                for (int i = 0; i < alertsSeverities.Length; i++)
                {
                    if (i == (alertsSeverities.Length - 1))
                    {
                        sb.AppendFormat("{0} )", Convert.ToInt32(alertsSeverities[i]));
                    }
                    else
                    {
                        sb.AppendFormat("{0} ,", Convert.ToInt32(alertsSeverities[i]));
                    }
                }
            }
        }

        // Filter by the product
        if ((ProductID > 0) && (AlertTypeID > 0))
        {
            sb.AppendLine(" and c.ProductId = @ProductID and c.ProductAlertId = @AlertTypeID");
        }

        // This must come after every other filter, because it ends the SELECT with ';' and appends
        // DROP TABLE. Any clause added after it would land after the DROP.
        if ((SqlBoolean)(tempTableName != String.Empty))
        {
            tempTableName = "[#" + tempTableName.ToString().Replace("]", "]]") + "]";
            sb.AppendFormat(" and EXISTS (SELECT e.WorkstationGuid from tbl_Workstations as e inner join {0} as f on e.WorkstationGuid = f.MachineId where b.WorkstationId = e.WorkstationId); DROP TABLE {0}", tempTableName.ToString());
        }

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            cmd.Parameters.AddWithValue("@dtStartDate", dtStartDate);
            cmd.Parameters.AddWithValue("@dtEndDate", dtEndDate);
            cmd.Parameters.AddWithValue("@ProductID", ProductID);
            cmd.Parameters.AddWithValue("@AlertTypeID", AlertTypeID);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to add alert models.
    /// The main features are :
    ///         - Adds an alert model into the system.
    /// </summary>
    /// <param name="ProductId"></param>
    /// <param name="ProductAlertId"></param>
    /// <param name="OwnerTypeId"></param>
    /// <param name="ServerId"></param>
    /// <param name="UserName"></param>
    /// <param name="AlertSeverityId"></param>
    /// <param name="AlertDefinitionShortName"></param>
    /// <param name="AlertDefinitionDescription"></param>
    /// <param name="AlertActionTypeId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void AddAlertModel(SqlInt32 ProductId, SqlInt32 ProductAlertId, SqlInt32 OwnerTypeId, SqlGuid ServerId, SqlString UserName, SqlInt32 AlertSeverityId, SqlString AlertDefinitionShortName, SqlString AlertDefinitionDescription, SqlString AlertActionTypeId)
    {
        SqlConnection conn = null;
        SqlTransaction transaction = null;
        using (conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                string alertDefInsertSql = " INSERT INTO tbl_fcc_AlertDefinitions (ProductId,ProductAlertId,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";
                // The action list uses ';' between actions. Each entry is either "type" or
                // "type:destination". For example, "1;2:ops" adds action 1 with no destination,
                // then stores destination "ops" and adds action 2 pointing at it.
                string[] actionDestinations = (AlertActionTypeId.IsNull ? string.Empty : AlertActionTypeId.Value).Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
                string alertActionInsertSql = " DECLARE @actionDestinationId INT ";
                if (actionDestinations.Length > 0)
                {
                    for (int i = 0; i < actionDestinations.Length; i++)
                    {
                        string actionType = actionDestinations[i];
                        if (actionDestinations[i].Contains(":"))
                        {
                            string[] actionTypeDestination = actionType.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                            // An entry with a ':' that does not split into exactly two non-empty
                            // parts, such as "2:" or "2:a:b", is skipped silently and adds no
                            // action.
                            if (actionTypeDestination != null && actionTypeDestination.Length == 2)
                            {
                                actionType = actionTypeDestination[0];
                                string destinationDescription = actionTypeDestination[1];
                                string destinationParam = "@ActionDestinationDescription" + i.ToString();
                                cmd.Parameters.AddWithValue(destinationParam, destinationDescription);
                                alertActionInsertSql = alertActionInsertSql + " INSERT INTO tbl_fcc_AlertDefinitionsActionsDestination (ActionDestinationDescription) VALUES(" + destinationParam + ")";
                                // SCOPE_IDENTITY() picks up the destination row just inserted.
                                // @actionDestinationId is declared once and overwritten for each
                                // destination action in turn.
                                alertActionInsertSql += " BEGIN SET @actionDestinationId = SCOPE_IDENTITY();END ";
                                // The action type is checked with Convert.ToInt32 and written as a
                                // literal. A non-numeric type throws before the batch runs.
                                alertActionInsertSql = alertActionInsertSql + " INSERT INTO tbl_fcc_AlertDefinitionsActions (ProductId, ProductAlertId, AlertActionTypeId, ActionDestinationId) VALUES(@ProductId,@ProductAlertId," + Convert.ToInt32(actionType).ToString() + ", @actionDestinationId)";
                            }

                        }
                        else
                        {
                            alertActionInsertSql = alertActionInsertSql + " INSERT INTO tbl_fcc_AlertDefinitionsActions (ProductId, ProductAlertId, AlertActionTypeId) VALUES(@ProductId,@ProductAlertId," + Convert.ToInt32(actionDestinations[i]).ToString() + ")";
                        }
                    }
                }
                // Adding a definition always writes a matching history row in the same
                // transaction. The alert queries join on that history table.
                string alertHistoryInsertSql = " INSERT INTO tbl_fcc_AlertDefinitionsHistory (ProductId,ProductAlertId,DateModified,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@DateModified,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";
                
                // the query to execute to add the alert model
                cmd.CommandText = alertDefInsertSql + alertActionInsertSql + alertHistoryInsertSql;
                // create the parameters to execute the command
                cmd.Parameters.AddWithValue("@ProductId", ProductId);
                cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
                // DateModified comes from the local clock of the server process. It is not a value
                // supplied by the caller.
                cmd.Parameters.AddWithValue("@DateModified", DateTime.Now);
                cmd.Parameters.AddWithValue("@OwnerTypeId", OwnerTypeId);
                cmd.Parameters.AddWithValue("@ServerId", ServerId);
                cmd.Parameters.AddWithValue("@UserName", UserName);
                cmd.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
                cmd.Parameters.AddWithValue("@AlertDefinitionShortName", AlertDefinitionShortName);
                cmd.Parameters.AddWithValue("@AlertDefinitionDescription", AlertDefinitionDescription);
                // @AlertActionTypeId is bound but not referenced in the batch, because the action
                // types are written inline.
                cmd.Parameters.AddWithValue("@AlertActionTypeId", AlertActionTypeId);
                // execute the insert statement
                cmd.Connection = conn;
                conn.Open();
                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                cmd.Transaction = transaction;
                SqlContext.Pipe.ExecuteAndSend(cmd);
                transaction.Commit();
                conn.Close();
                conn = null;

            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw ex;
            }
            finally
            {
                if ((conn != null) && (conn.State == ConnectionState.Open))
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// This procedure is used to delete alert models.
    /// The main features are :
    ///         - Deletes an alert model, its history and its actions from the system for the product alert id and product id.
    /// </summary>
    /// <param name="ProductId"></param>
    /// <param name="ProductAlertId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteAlertModel(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        SqlConnection conn = null;
        SqlTransaction transaction = null;
        using (conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                string deleteAlertTable = "DELETE FROM tbl_fcc_AlertDefinitions where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";
                string deleteAlertHistoryTable = "DELETE FROM tbl_fcc_AlertDefinitionsHistory where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";
                string deleteAlertActionsDestinationTable = "DELETE FROM tbl_fcc_AlertDefinitionsActionsDestination WHERE ActionDestinationId In (SELECT ActionDestinationId FROM tbl_fcc_AlertDefinitionsActions WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId);";
                string deleteAlertActionsTable = "DELETE FROM tbl_fcc_AlertDefinitionsActions where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";


                // Destinations are deleted by a subquery on the actions table, so they must be
                // removed before the actions that point to them. Once the actions are gone, those
                // destination ids cannot be found.
                cmd.CommandText = deleteAlertHistoryTable + deleteAlertActionsDestinationTable + deleteAlertActionsTable + deleteAlertTable;
                cmd.Parameters.AddWithValue("@ProductId", ProductId);
                cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
                cmd.Connection = conn;
                conn.Open();
                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                cmd.Transaction = transaction;
                SqlContext.Pipe.ExecuteAndSend(cmd);
                transaction.Commit();
                conn.Close();
                conn = null;

            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw ex;
            }
            finally
            {
                if ((conn != null) && (conn.State == ConnectionState.Open))
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// This procedure is used to update alert models.
    /// The main features are :
    ///         - Updates an alert model in the system.
    /// </summary>
    /// <param name="ProductId"></param>
    /// <param name="ProductAlertId"></param>
    /// <param name="OwnerTypeId"></param>
    /// <param name="ServerId"></param>
    /// <param name="UserName"></param>
    /// <param name="AlertSeverityId"></param>
    /// <param name="AlertDefinitionShortName"></param>
    /// <param name="AlertDefinitionDescription"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpdateAlertModel(SqlInt32 ProductId, SqlInt32 ProductAlertId, SqlInt32 OwnerTypeId, SqlGuid ServerId, SqlString UserName, SqlInt32 AlertSeverityId, SqlString AlertDefinitionShortName, SqlString AlertDefinitionDescription)
    {
        SqlConnection conn = null;
        SqlTransaction transaction = null;
        using (conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                string historyInsert = "INSERT INTO tbl_fcc_AlertDefinitionsHistory (ProductId,ProductAlertId,DateModified,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@DateModified,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";
                string alertUpdate = "UPDATE tbl_fcc_AlertDefinitions set OwnerTypeId = @OwnerTypeId, ServerId=@ServerId, UserName=@UserName, AlertSeverityId=@AlertSeverityId, AlertDefinitionShortName=@AlertDefinitionShortName, AlertDefinitionDescription=@AlertDefinitionDescription WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId;";

                // The update runs before the new history row is inserted. Each change therefore
                // adds one history row even if no definition row matched.
                cmd.CommandText = alertUpdate + historyInsert;
                cmd.Parameters.AddWithValue("@ProductId", ProductId);
                cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
                cmd.Parameters.AddWithValue("@DateModified", DateTime.Now);
                cmd.Parameters.AddWithValue("@OwnerTypeId", OwnerTypeId);
                cmd.Parameters.AddWithValue("@ServerId", ServerId);
                cmd.Parameters.AddWithValue("@UserName", UserName);
                cmd.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
                cmd.Parameters.AddWithValue("@AlertDefinitionShortName", AlertDefinitionShortName);
                cmd.Parameters.AddWithValue("@AlertDefinitionDescription", AlertDefinitionDescription);
                cmd.Connection = conn;
                conn.Open();
                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                cmd.Transaction = transaction;
                SqlContext.Pipe.ExecuteAndSend(cmd);
                transaction.Commit();
                conn.Close();
                conn = null;
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw ex;
            }
            finally
            {
                if ((conn != null) && (conn.State == ConnectionState.Open))
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// This procedure is used to update alert model destinations.
    /// The main features are :
    ///         - Updates the destination of an alert model action in the system.
    /// </summary>
    /// <param name="ProductId"></param>
    /// <param name="ProductAlertId"></param>
    /// <param name="AlertActionTypeId"></param>
    /// <param name="ActionDestinationDescription"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpdateAlertModelDestinations(SqlInt32 ProductId, SqlInt32 ProductAlertId, SqlInt32 AlertActionTypeId, SqlString ActionDestinationDescription)
    {
        SqlConnection conn = null;
        SqlTransaction transaction = null;
        using (conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                // The subquery must return at most one action. Two actions with the same product,
                // alert and type make the update fail with a subquery error. No match updates
                // nothing.
                string alertDisctinationUpdate = "UPDATE tbl_fcc_AlertDefinitionsActionsDestination SET ActionDestinationDescription = @ActionDestinationDescription WHERE ActionDestinationId = (SELECT ActionDestinationId FROM tbl_fcc_AlertDefinitionsActions WHERE ProductId=@ProductId AND ProductAlertId=@ProductAlertId AND AlertActionTypeId=@AlertActionTypeId)";
                cmd.CommandText = alertDisctinationUpdate;
                cmd.Parameters.AddWithValue("@ProductId", ProductId);
                cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
                cmd.Parameters.AddWithValue("@AlertActionTypeId", AlertActionTypeId);
                cmd.Parameters.AddWithValue("@ActionDestinationDescription", ActionDestinationDescription);
                cmd.Connection = conn;
                conn.Open();
                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                cmd.Transaction = transaction;
                SqlContext.Pipe.ExecuteAndSend(cmd);
                transaction.Commit();
                conn.Close();
                conn = null;
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw ex;
            }
            finally
            {
                if ((conn != null) && (conn.State == ConnectionState.Open))
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// This procedure is used to add alerts.
    /// The main features are :
    ///         - Adds an alert into the system.
    /// </summary>
    /// <param name="AlertDefinitionId"></param>
    /// <param name="AlertStatusId"></param>
    /// <param name="LogTime"></param>
    /// <param name="AlertDescription"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void AddAlert(SqlInt32 AlertDefinitionId, SqlInt32 AlertStatusId, SqlDateTime LogTime, SqlString AlertDescription)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                // SQL statment that can be executed
                string sqlstatement = " INSERT INTO tbl_fcc_Alerts (AlertDefinitionId,AlertStatusId,LogTime,AlertDescription) VALUES(@AlertDefinitionId,@AlertStatusId,@LogTime,@AlertDescription);";
                // SCOPE_IDENTITY returns the identity value generated by the insert in this batch.
                // The caller receives it as the result set, and it is the AlertId that
                // AddAlertMachines expects.
                sqlstatement += " SELECT SCOPE_IDENTITY()";
                cmd.CommandText = sqlstatement;
                cmd.Parameters.AddWithValue("@AlertDefinitionId", AlertDefinitionId);
                cmd.Parameters.AddWithValue("@AlertStatusId", AlertStatusId);
                cmd.Parameters.AddWithValue("@LogTime", LogTime);
                cmd.Parameters.AddWithValue("@AlertDescription", AlertDescription);
                cmd.Connection = conn;
                // Open a connection, and execute the sql.
                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);

            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// This procedure is used to add alerts macines.
    /// The main features are :
    ///         - Adds an alert of a machines into the system.
    /// </summary>
    /// <param name="AlertId"></param>
    /// <param name="WorkstationGuid"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void AddAlertMachines(SqlInt32 AlertId, SqlGuid WorkstationGuid)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("DECLARE @WorkstationId INT");
                sb.AppendLine("SELECT @WorkstationId = WorkstationId FROM tbl_Workstations WHERE WorkstationGuid = @WorkstationGuid;");
                // An unknown workstation GUID is first registered through the workstation
                // procedure with only its GUID set. Its id is then read again, so the alert link
                // always has a WorkstationId.
                sb.AppendLine("IF @WorkstationId IS NULL");
                sb.AppendLine("BEGIN");
                // This calls the procedure registered under that name. NULL fields leave an
                // existing row unchanged and insert NULLs on a new one.
                sb.AppendLine("EXEC [dbo].[FCC_AddOrUpdateWorkstationData] @WorkstationGuid = @WorkstationGuid,");
                sb.AppendLine("@WorkstationName = NULL, @ServerId = NULL,");
                sb.AppendLine("@OsInfo = NULL, @OsName = NULL,");
                sb.AppendLine("@DomainDns = NULL, @IpAdapter = NULL;");
                sb.AppendLine("SELECT @WorkstationId = WorkstationId FROM tbl_Workstations WHERE WorkstationGuid = @WorkstationGuid;");
                sb.AppendLine("END");
                sb.AppendLine("INSERT INTO tbl_fcc_AlertMachines (AlertId, WorkstationId) VALUES(@AlertId, @WorkstationId)");

                cmd.CommandText = sb.ToString();
                cmd.Parameters.AddWithValue("@AlertId", AlertId);
                cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);

                cmd.Connection = conn;
                // Open a connection, and execute the sql.
                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);

            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// This procedure is used to delete alerts.
    /// </summary>
    /// <param name="alertIdTableName">a temporary table that contains a list of alert id's to remove</param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteAlerts(SqlString alertIdTableName)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            // The table name is bracketed as [#name] with ']' doubled. OUTPUT returns each deleted
            // AlertId to the caller, and the temporary table is dropped afterwards.
            cmd.CommandText = string.Format(@"DELETE FROM tbl_fcc_Alerts
                  OUTPUT deleted.AlertId
                  WHERE AlertId IN
                     (SELECT AlertId FROM [#{0}]); DROP TABLE [#{0}]", alertIdTableName.ToString().Replace("]", "]]"));
            cmd.Connection = conn;
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
        }
    }

    /// <summary>
    /// This procedure is used to delete alerts.
    /// The main features are :
    ///         - Deletes the alerts from the system that were logged before the LogTime argument.
    /// </summary>
    /// <param name="LogTime"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteAlertsOlderThanDate(SqlDateTime LogTime)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                // The comparison is strict, so alerts logged exactly at LogTime are kept.
                cmd.CommandText = "DELETE FROM tbl_fcc_Alerts WHERE LogTime < @LogTime";
                cmd.Parameters.AddWithValue("@LogTime", LogTime);
                cmd.Connection = conn;

                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// This procedure is used to update the status of alerts.
    /// </summary>
    /// <param name="alertIdTableName">a temporary table that contains a list of alert id's to update</param>
    /// <param name="alertStatusId"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpdateAlertStatus(SqlString alertIdTableName, SqlInt32 alertStatusId)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                // OUTPUT inserted.AlertId returns the ids that were actually updated. Ids in the
                // temp table with no matching alert are left out of the result.
                string sqlstatement = string.Format(@"UPDATE tbl_fcc_Alerts 
                  SET AlertStatusId = @alertStatusId 
                  OUTPUT inserted.AlertId 
                  WHERE AlertId IN 
                     (SELECT AlertId from [#{0}]); DROP TABLE [#{0}]", alertIdTableName.ToString().Replace("]", "]]"));
                cmd.CommandText = sqlstatement;
                cmd.Parameters.AddWithValue("@alertStatusId", alertStatusId);
                cmd.Connection = conn;

                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
            finally
            {
                conn.Close();
            }
        }
    }
    
    /// <summary>
    /// This procedure is used to retrieve WorkstationGuid's
    /// The main features are :
    ///         - Retrives all WorkstationGuid's.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAllRDBWorkstationsGuid()
    {
        string Sql = "SELECT WorkstationGuid FROM tbl_Workstations";
        SqlConnection conn = null;
        try
        {
            using (conn = new SqlConnection("context connection=true"))
            {
                SqlCommand cmd = new SqlCommand(Sql, conn);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);
                conn.Close();
            }
        }
        finally
        {
            if ((conn != null) && (conn.State == ConnectionState.Open))
                conn.Close();
        }
    }

    /// <summary>
    /// This procedure is used to retrieve ProductId from ProductGuid
    /// </summary>
    /// <param name="ProductGuid"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetProductIdFromProductGuid(SqlString ProductGuid)
    {
        string Sql = "SELECT ProductId FROM tbl_Products WHERE ProductGuid = @ProductGuid";
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(Sql, conn);
            cmd.CommandTimeout = CommandTimeoutSeconds;
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }
    /// <summary>
    /// This procedure is used to retrieve ProductSchemaVersion
    /// The main features are :
    ///       - Retrieves the ProductSchemaVersion in the database for an specific Product.
    /// </summary>
    /// <param name="ProductGuid"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetProductSchemaVersion(SqlString ProductGuid)
    {
        string Sql = "SELECT SchemaVersion FROM tbl_Products WHERE ProductGuid = @ProductGuid";
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(Sql, conn);
            cmd.CommandTimeout = CommandTimeoutSeconds;
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }
    /// <summary>
    /// This procedure is used to retrieve id from workstation guid
    /// The main features are :
    ///       - Retrieves the Id in the database for an specific Workstation.
    /// </summary>
    /// <param name="WorkstationGuid"></param>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetWorkstationIdFromWksGuid(SqlString WorkstationGuid)
    {
        string Sql = "SELECT WorkstationId FROM tbl_Workstations WHERE WorkstationGuid = @WorkstationGuid";
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand(Sql, conn);
            cmd.CommandTimeout = CommandTimeoutSeconds;
            // Create a query based on the provided parameters.
            cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }
};
