using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// The class holds no per-call state: its only field is a read-only timeout, and every helper
/// returns a new command, so no connection or command is shared between calls. The public methods
/// marked SqlProcedure are the entry points. The private helpers build commands with the common
/// timeout, bracket-quote identifiers, or prepare the commands that LogProductEvent runs in
/// sequence.
/// </summary>
public class StoredProcedures
{
    /// <summary>
    /// Both CreateCommand overloads apply this value, so commands built through them wait up to 60
    /// seconds before timing out. Commands created directly with new SqlCommand keep SqlCommand's
    /// own default timeout.
    /// </summary>
    private static readonly int CommandTimeoutSeconds = 60;

    /// <summary>
    /// Returns the machine-name column for each machine attached to one alert. The column name is
    /// the core table name plus "_MachineName", so core table W gives column W_MachineName. The
    /// table and column names go into the SQL text, and the alert id goes in as a parameter. Rows
    /// follow alert → tbl_AlertMachines → core table on MachineId. A linked machine that has no row
    /// in the core table drops out of the inner join.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertMachineNames(SqlInt64 alertId, SqlString coreTableName)
    {
        string columnName = coreTableName.ToString() + "_MachineName";
        var queryStr = new StringBuilder();
        // The builder mixes AppendFormat, AppendLine and Append. The trailing spaces and the
        // newline that AppendLine adds are what keep "MachineName", "FROM", "INNER JOIN" and
        // "WHERE" apart in the final text, so any edit has to keep a separator at each joint.
        queryStr.AppendFormat("SELECT c.{0} as MachineName ", columnName);
        queryStr.AppendLine("FROM tbl_Alerts a INNER JOIN tbl_AlertMachines b ON a.AlertId = b.AlertId");
        // The core table name is placed into the text as given; only the alert id is
        // parameterized, below.
        queryStr.AppendFormat("INNER JOIN {0} c ON b.MachineId = c.MachineId ", coreTableName);
        queryStr.Append("WHERE a.AlertId = @alertId");

        SqlConnection conn = null;
        try
        {
            using (conn = new SqlConnection("context connection=true"))
            {
                SqlCommand command = CreateCommand(queryStr.ToString(), conn);
                command.Parameters.AddWithValue("@alertId", alertId);

                conn.Open();
                // ExecuteAndSend runs the command and streams its result set directly to whoever
                // called the procedure. Nothing is buffered in this method, and the same pattern
                // recurs in most procedures below.
                SqlContext.Pipe.ExecuteAndSend(command);
                conn.Close();
            }
        }
        finally
        {
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Looks up the numeric ProductId for a product GUID string. An unknown GUID returns an empty
    /// result set, not an error. GetExistingOrNewProductId is the variant that inserts the product
    /// when it is missing.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetProductId(SqlString ProductGuid)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT ProductId FROM tbl_Products WHERE ProductGuid = @ProductGuid");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@ProductGuid", ProductGuid);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }


    /// <summary>
    /// Returns every action row of one alert definition, identified by ProductId and
    /// ProductAlertId, each row with its destination description. Because the join is inner,
    /// actions whose ActionDestinationId has no destination row are left out. That includes actions
    /// AddAlertModel stores for list entries without a colon, which it inserts without a
    /// destination id.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertModelBehaviour(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        var queryStr = new StringBuilder();
        queryStr.Append("SELECT tbl_AlertDefinitionsActions.*, tbl_AlertDefinitionsActionsDestination.ActionDestinationDescription ");
        queryStr.Append("FROM tbl_AlertDefinitionsActions INNER JOIN tbl_AlertDefinitionsActionsDestination ON ");
        queryStr.Append("tbl_AlertDefinitionsActionsDestination.ActionDestinationId = tbl_AlertDefinitionsActions.ActionDestinationId ");
        queryStr.Append("where ProductId = @ProductId and ProductAlertId=@ProductAlertId ");


        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@ProductId", ProductId);
            command.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Lists all alert definitions with their product row joined in. SELECT * returns the columns
    /// of both tables, so ProductId appears twice in each row.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertModels()
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_AlertDefinitions as a inner join tbl_Products as b on a.ProductId = b.ProductId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Uses the same join as GetAlertModels, narrowed to one definition by the (ProductId,
    /// ProductAlertId) pair that this class uses to identify a definition everywhere.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertModelById(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_AlertDefinitions as a inner join tbl_Products as b on a.ProductId = b.ProductId where a.ProductId = @ProductId and a.ProductAlertId=@ProductAlertId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@ProductId", ProductId);
            command.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }


    /// <summary>
    /// Works as an existence test: the caller receives the matching definition rows, and an empty
    /// result set means no definition has that ProductId and ProductAlertId. The builder starts
    /// with a capacity of 128 and grows if the text is longer.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void CheckAlertModelExist(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        StringBuilder sb = new StringBuilder(128);
        sb.AppendLine("SELECT * FROM tbl_AlertDefinitions WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId");

        using(SqlConnection connection = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(sb.ToString(), connection);
            command.Parameters.AddWithValue("@ProductId", ProductId);
            command.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);

            connection.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            connection.Close();
        }
    }


    /// <summary>
    /// Returns alert rows joined with their machine links, one row per linked machine. An alert
    /// with no machines returns no rows at all, because the join is inner, rather than a row with
    /// null machine columns.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetMachinesByAlertId(SqlInt32 AlertId)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertMachines as b on a.AlertId = b.AlertId Where a.AlertId = @AlertId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@AlertId", AlertId);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }


    /// <summary>
    /// Reads the history table, not tbl_AlertDefinitions, so the caller gets one id row per history
    /// entry of the definition. AddAlertModel and UpdateAlertModel each add a history row, so a
    /// definition that was created and then updated twice returns three rows.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertDefinitionId(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {

            // The command is built without a connection, and the connection is attached below,
            // before Open. The finally closes the connection even when the query throws, and the
            // using then disposes it.
            SqlCommand command = CreateCommand();
            try
            {
                command.CommandText = "SELECT AlertDefinitionId FROM tbl_AlertDefinitionsHistory where ProductId = @ProductId and ProductAlertId=@ProductAlertId";
                command.Parameters.AddWithValue("@ProductId", ProductId);
                command.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
                command.Connection = conn;

                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(command);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Alerts are linked to the history table through AlertDefinitionId, the id AddAlert stores on
    /// each alert, and from there to the product row. An alert whose history or product row is
    /// missing drops out of the inner joins.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAllAlerts()
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {

            SqlCommand command = CreateCommand(queryStr.ToString(), conn);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Uses the same three-table join as GetAllAlerts, limited to one AlertId. Zero rows are
    /// returned when the id is unknown or its joined rows are missing.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsById(SqlInt32 AlertId)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.AlertId = @AlertId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {

            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@AlertId", AlertId);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// BETWEEN is inclusive at both ends, so a range from 10:00 to 11:00 also returns an alert
    /// logged at exactly 11:00:00. A start later than the end matches nothing, and no error is
    /// raised.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByDateRange(SqlDateTime dtStartDate, SqlDateTime dtEndDate)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime BETWEEN @dtStartDate AND @dtEndDate");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);

            command.Parameters.AddWithValue("@dtStartDate", dtStartDate);
            command.Parameters.AddWithValue("@dtEndDate", dtEndDate);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// The comparison is strictly greater than, so an alert logged exactly at dtDate is excluded,
    /// unlike the inclusive range in GetAlertsByDateRange.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByNewerThanDate(SqlDateTime dtDate)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime > @dtDate");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);

            command.Parameters.AddWithValue("@dtDate", dtDate);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Filters the alert join on the alert's own status id.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByStatus(SqlInt32 AlertStatus)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.AlertStatusId = @AlertStatus");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@AlertStatus", AlertStatus);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Filters on the history row's ProductId. The aliases differ from GetAllAlerts (b is the
    /// history table, c the product table), but the rows joined are the same.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByProduct(SqlInt32 ProductId)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as b on a.AlertDefinitionId = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.ProductId = @ProductId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);

            command.Parameters.AddWithValue("@ProductId", ProductId);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Severity is read from the history row the alert points to, not from tbl_Alerts.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsBySeverity(SqlInt32 AlertSeverityId)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as b on a.AlertDefinitionId  = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.AlertSeverityId = @AlertSeverityId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// The owner is matched against the history row's UserName column, as an exact match and not a
    /// pattern.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByOwner(SqlString OwnerName)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as b on a.AlertDefinitionId = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.UserName = @OwnerName");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@OwnerName", OwnerName);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Returns the distinct ids of alerts linked to any machine listed in a caller-created local
    /// temp table. The argument is the table name without the leading "#", which is added here. The
    /// batch drops the temp table after the SELECT, so a second call with the same name fails
    /// unless the caller recreates and refills the table.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByWorkstations(SqlString tempTableName)
    {
        // Reassigning the SqlString parameter from a string uses the implicit conversion. The "#"
        // prefix makes the name refer to a session temp table, which the context connection can
        // see because it runs in the caller's session.
        tempTableName = "#" + tempTableName.ToString();

        StringBuilder queryStr = new StringBuilder(255);
        // DISTINCT collapses alerts linked to several listed machines: alert 5 linked to both M1
        // and M2, with both in the temp table, is returned once.
        queryStr.AppendFormat("SELECT DISTINCT a.AlertId FROM tbl_Alerts as a inner join tbl_AlertMachines as b on a.AlertId = b.AlertId WHERE EXISTS (SELECT c.MachineId from {0} as c where b.MachineId = c.MachineId); DROP TABLE {0}", tempTableName.ToString());

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Uses the same alert join, narrowed to one definition by the pair stored on its history rows.
    /// Every alert of every history entry of that definition is returned.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsByModel(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        var queryStr = new StringBuilder();
        queryStr.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId where c.ProductId = @ProductId and c.ProductAlertId= @ProductAlertId");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {

            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@ProductId", ProductId);
            command.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Builds a filtered alert query. The date range always applies. The status and severity lists
    /// become IN clauses only when they are non-empty, and the product/alert-type pair is added
    /// only when both values are positive. Entries in the lists are parsed with Convert.ToInt32 and
    /// written into the SQL text as numbers, so a non-numeric entry throws FormatException before
    /// anything runs, while whitespace around a number is accepted.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAlertsHistory(SqlDateTime dtStartDate, SqlDateTime dtEndDate, SqlString Status, SqlString Severities, SqlInt32 ProductID, SqlInt32 AlertTypeID)
    {
        string queryString = "SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime BETWEEN @dtStartDate AND @dtEndDate";

        if (Status.ToString() != string.Empty)
        {
            // RemoveEmptyEntries drops gaps, so "1,,3" gives 1 and 3. A string made only of commas
            // leaves no entries, so the Length check skips the clause altogether.
            var alertStatus = Status.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (alertStatus.Length > 0)
            {
                queryString = queryString + " and a.AlertStatusId in (";
                // Trace for Status "1,3": after the prefix, i=0 is not last and appends "1" then "
                // ,", and i=1 is last and appends "3)". The result is " and a.AlertStatusId in (1
                // ,3)". A single entry "2" takes the last-item branch at once and gives "in (2)".
                for (int i = 0; i < alertStatus.Length; i++)
                {
                    if (i == alertStatus.Length - 1)
                        queryString = queryString + Convert.ToInt32(alertStatus[i]) + ")";
                    else
                    {
                        queryString = queryString + Convert.ToInt32(alertStatus[i]);
                        queryString = queryString + " ,";
                    }
                }
            }
        }

        if (Severities.ToString() != string.Empty)
        {
            var severityStatus = Severities.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (severityStatus.Length > 0)
            {
                // Built the same way as the status list but against the history row's severity, so
                // "4" adds " and c.AlertSeverityId in (4)".
                queryString = queryString + " and c.AlertSeverityId in (";
                for (int i = 0; i < severityStatus.Length; i++)
                {
                    if (i == severityStatus.Length - 1)
                        queryString = queryString + Convert.ToInt32(severityStatus[i]) + ")";
                    else
                    {
                        queryString = queryString + Convert.ToInt32(severityStatus[i]);
                        queryString = queryString + " ,";
                    }
                }
            }
        }

        // Both values must be positive. A zero or negative value in either leaves the product/type
        // filter off, so 0 returns alerts of all products. For a null SqlInt32 the comparison
        // yields SqlBoolean.Null, which the if treats as not true, so null also skips the filter.
        if (ProductID > 0 && AlertTypeID > 0)
        {
            queryString = queryString + " and c.ProductId = @ProductID" +
                " and c.ProductAlertId = @AlertTypeID";
        }

        StringBuilder queryStr = new StringBuilder(512);
        queryStr.Append(queryString);

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            // All four parameters are added even when the text does not reference @ProductID and
            // @AlertTypeID. SQL Server accepts parameters that the batch does not use.
            command.Parameters.AddWithValue("@dtStartDate", dtStartDate);
            command.Parameters.AddWithValue("@dtEndDate", dtEndDate);
            command.Parameters.AddWithValue("@ProductID", ProductID);
            command.Parameters.AddWithValue("@AlertTypeID", AlertTypeID);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Creates an alert definition, its actions with optional destinations, and a first history
    /// row, all in one batch under one serializable transaction, so either every row is written or
    /// none is. AlertActionTypeId is a ';'-separated list in which each entry is an action type
    /// number or "number:destination text". A null list yields no action rows.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void AddAlertModel(SqlInt32 ProductId, SqlInt32 ProductAlertId, SqlInt32 OwnerTypeId, SqlGuid ServerId, SqlString UserName, SqlInt32 AlertSeverityId, SqlString AlertDefinitionShortName, SqlString AlertDefinitionDescription, SqlString AlertActionTypeId)
    {

        SqlConnection conn = null;
        SqlTransaction tr = null;
        using (conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand();

            try
            {
                string queryStr = " INSERT INTO tbl_AlertDefinitions (ProductId,ProductAlertId,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";

                //INSERT actions
                var actions = (AlertActionTypeId.IsNull ? string.Empty : AlertActionTypeId.Value).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // The batch declares @actionDestinationId once and reuses it for every
                // destination. Each destination insert is followed by setting the variable from
                // SCOPE_IDENTITY() and then by the action insert that reads it. That three-step
                // order inside each entry must stay as it is, or an action would pick up the
                // previous entry's destination id.
                string strActions = " DECLARE @actionDestinationId INT ";
                if (actions.Length > 0)
                {
                    // Trace for "3;5:ops": entry 0 has no colon, so one action row with type 3 and
                    // no destination is added. Entry 1 splits into "5" and "ops", and
                    // @destination1 carries "ops". A destination row is inserted, and a type 5
                    // action row points at the new destination's identity. The loop index names
                    // the parameter, which keeps names unique within the call.
                    for (var i = 0; i < actions.Length; i++)
                    {
                        string actionID = actions[i];
                        if (actions[i].Contains(":"))
                        {
                            string[] actionDest = actionID.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            // Only entries with exactly two parts are handled. "5:a:b" gives three
                            // parts, and "5:" gives one once empty entries are removed. Either
                            // entry is skipped without an action row and without an error.
                            if (actionDest != null && actionDest.Length == 2)
                            {
                                actionID = actionDest[0];
                                string destinationString = actionDest[1];
                                string destinationParameter = "@destination" + i;
                                command.Parameters.AddWithValue(destinationParameter, destinationString);
                                strActions = strActions + " INSERT INTO tbl_AlertDefinitionsActionsDestination (ActionDestinationDescription) VALUES(" + destinationParameter + ")";
                                strActions = strActions + " BEGIN SET @actionDestinationId = SCOPE_IDENTITY();END ";
                                // The action type is parsed with Convert.ToInt32 and written into
                                // the text, so a non-numeric type throws before the batch runs.
                                // The destination text travels only as a parameter.
                                strActions = strActions + " INSERT INTO tbl_AlertDefinitionsActions (ProductId, ProductAlertId, AlertActionTypeId, ActionDestinationId) VALUES(@ProductId,@ProductAlertId," + Convert.ToInt32(actionID) + ", @actionDestinationId)";
                            }
                        }
                        else
                        {
                            strActions = strActions + " INSERT INTO tbl_AlertDefinitionsActions (ProductId, ProductAlertId, AlertActionTypeId) VALUES(@ProductId,@ProductAlertId," + Convert.ToInt32(actions[i]) + ")";
                        }
                    }
                }

                // The history row repeats the definition's fields and adds @DateModified. That
                // value is set below from DateTime.Now, the local clock of the machine running the
                // procedure, not a value supplied by the caller.
                string historyStr = " INSERT INTO tbl_AlertDefinitionsHistory (ProductId,ProductAlertId,DateModified,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@DateModified,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";

                // The concatenation fixes the execution order: the definition row first, then the
                // actions, then the history row, all in one round trip.
                command.CommandText = queryStr + strActions + historyStr;

                command.Parameters.AddWithValue("@ProductId", ProductId);
                command.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
                command.Parameters.AddWithValue("@DateModified", System.DateTime.Now);
                command.Parameters.AddWithValue("@OwnerTypeId", OwnerTypeId);
                command.Parameters.AddWithValue("@ServerId", ServerId);
                command.Parameters.AddWithValue("@UserName", UserName);
                command.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
                command.Parameters.AddWithValue("@AlertDefinitionShortName", AlertDefinitionShortName);
                command.Parameters.AddWithValue("@AlertDefinitionDescription", AlertDefinitionDescription);
                command.Parameters.AddWithValue("@AlertActionTypeId", AlertActionTypeId);
                command.Connection = conn;

                conn.Open();

                // Serializable keeps range locks on what the batch reads until commit. The
                // transaction must be assigned to the command before execution, because SqlClient
                // rejects a command on a connection that has a pending local transaction when the
                // command's Transaction is not set.
                tr = conn.BeginTransaction(IsolationLevel.Serializable);
                command.Transaction = tr;

                SqlContext.Pipe.ExecuteAndSend(command);
                tr.Commit();
                conn.Close();
                // Nulling conn after a normal close lets the finally tell success from failure: it
                // closes only a connection that an exception left open.
                conn = null;
            }
            catch (Exception ex)
            {
                // tr is still null when the failure happens before BeginTransaction, for example
                // when an action number fails to parse, so there is nothing to roll back in that
                // case.
                if (tr != null)
                {
                    tr.Rollback();
                }
                throw ex;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// Removes one alert definition in a single serializable transaction: its history rows, the
    /// destinations of its actions, the actions themselves, and finally the definition row. Rows in
    /// tbl_Alerts are not part of this batch.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteAlertModel(SqlInt32 ProductId, SqlInt32 ProductAlertId)
    {
        SqlConnection conn = null;
        SqlTransaction tr = null;
        using (conn = new SqlConnection("context connection=true"))
        {

            SqlCommand command = CreateCommand();

            try
            {
                string queryStr = "DELETE FROM tbl_AlertDefinitions where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";


                string queryStrhistory = "DELETE FROM tbl_AlertDefinitionsHistory where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";
                // Destinations are found through the action rows, so this DELETE must run before
                // queryStrActions. With the order reversed, the subquery would find no action rows
                // and the destinations would stay.
                string queryStrDestinations = "DELETE FROM tbl_AlertDefinitionsActionsDestination WHERE ActionDestinationId In (SELECT ActionDestinationId FROM tbl_AlertDefinitionsActions WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId);";
                string queryStrActions = "DELETE FROM tbl_AlertDefinitionsActions where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";

                // This concatenation, not the order of the declarations above, sets the execution
                // order. Each piece already ends with ";".
                command.CommandText = queryStrhistory + queryStrDestinations + queryStrActions + queryStr;

                command.Parameters.AddWithValue("@ProductId", ProductId);
                command.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);

                command.Connection = conn;

                conn.Open();

                tr = conn.BeginTransaction(IsolationLevel.Serializable);
                command.Transaction = tr;

                SqlContext.Pipe.ExecuteAndSend(command);
                tr.Commit();
                conn.Close();
                conn = null;
            }
            catch (Exception ex)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }
                throw ex;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// Overwrites the descriptive fields of one definition and appends a history row holding the
    /// new values with the current time, both in one serializable transaction. ProductId and
    /// ProductAlertId only select the row and are not changed. If no definition matches, the UPDATE
    /// changes nothing, but the history row is still inserted.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpdateAlertModel(SqlInt32 ProductId, SqlInt32 ProductAlertId, SqlInt32 OwnerTypeId, SqlGuid ServerId, SqlString UserName, SqlInt32 AlertSeverityId, SqlString AlertDefinitionShortName, SqlString AlertDefinitionDescription)
    {
        SqlConnection conn = null;
        SqlTransaction tr = null;
        using (conn = new SqlConnection("context connection=true"))
        {

            SqlCommand command = CreateCommand();

            try
            {


                string queryStrhistory = "INSERT INTO tbl_AlertDefinitionsHistory (ProductId,ProductAlertId,DateModified,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@DateModified,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";

                string queryStr = "UPDATE tbl_AlertDefinitions set OwnerTypeId = @OwnerTypeId, ServerId=@ServerId, UserName=@UserName, AlertSeverityId=@AlertSeverityId, AlertDefinitionShortName=@AlertDefinitionShortName, AlertDefinitionDescription=@AlertDefinitionDescription WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId;";

                // The UPDATE runs before the history insert, even though queryStrhistory is
                // declared first, because this concatenation decides the order.
                command.CommandText = queryStr + queryStrhistory;

                command.Parameters.AddWithValue("@ProductId", ProductId);
                command.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
                command.Parameters.AddWithValue("@DateModified", System.DateTime.Now);
                command.Parameters.AddWithValue("@OwnerTypeId", OwnerTypeId);
                command.Parameters.AddWithValue("@ServerId", ServerId);
                command.Parameters.AddWithValue("@UserName", UserName);
                command.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
                command.Parameters.AddWithValue("@AlertDefinitionShortName", AlertDefinitionShortName);
                command.Parameters.AddWithValue("@AlertDefinitionDescription", AlertDefinitionDescription);
                command.Connection = conn;

                conn.Open();

                tr = conn.BeginTransaction(IsolationLevel.Serializable);
                command.Transaction = tr;

                SqlContext.Pipe.ExecuteAndSend(command);
                tr.Commit();
                conn.Close();
                conn = null;
            }
            catch (Exception ex)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }
                throw ex;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// Rewrites the destination text of the action identified by product, alert and action type.
    /// The subquery has to produce at most one ActionDestinationId: if that action type occurs
    /// twice for the definition, SQL Server raises a subquery error, and the catch rolls the
    /// transaction back and rethrows. If no action matches, the subquery is NULL and no row is
    /// updated.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpdateAlertModelDestinations(SqlInt32 ProductId, SqlInt32 ProductAlertId, SqlInt32 AlertActionTypeId, SqlString ActionDestinationDescription)
    {
        SqlConnection conn = null;
        SqlTransaction tr = null;
        using (conn = new SqlConnection("context connection=true"))
        {

            SqlCommand command = CreateCommand();

            try
            {

                string queryStr = "UPDATE tbl_AlertDefinitionsActionsDestination SET ActionDestinationDescription = @ActionDestinationDescription WHERE ActionDestinationId = (SELECT ActionDestinationId FROM tbl_AlertDefinitionsActions WHERE ProductId=@ProductId AND ProductAlertId=@ProductAlertId AND AlertActionTypeId=@AlertActionTypeId)";
                command.CommandText = queryStr;

                command.Parameters.AddWithValue("@ProductId", ProductId);
                command.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
                command.Parameters.AddWithValue("@AlertActionTypeId", AlertActionTypeId);
                command.Parameters.AddWithValue("@ActionDestinationDescription", ActionDestinationDescription);

                command.Connection = conn;

                conn.Open();

                tr = conn.BeginTransaction(IsolationLevel.Serializable);
                command.Transaction = tr;

                SqlContext.Pipe.ExecuteAndSend(command);
                tr.Commit();
                conn.Close();
                conn = null;
            }
            catch (Exception ex)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }
                throw ex;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// Inserts one alert for a definition id. The batch then returns the new AlertId as a one-row,
    /// one-column result from SELECT SCOPE_IDENTITY(), which is the id AddAlertMachines expects.
    /// SCOPE_IDENTITY() returns a numeric value, so the caller reads a decimal rather than an int.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void AddAlert(SqlInt32 AlertDefinitionId, SqlInt32 AlertStatusId, SqlDateTime LogTime, SqlString AlertDescription)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {

            SqlCommand command = CreateCommand();

            try
            {
                string queryStr = " INSERT INTO tbl_Alerts (AlertDefinitionId,AlertStatusId,LogTime,AlertDescription) VALUES(@AlertDefinitionId,@AlertStatusId,@LogTime,@AlertDescription);";
                queryStr = queryStr + " SELECT SCOPE_IDENTITY()";

                command.CommandText = queryStr;

                command.Parameters.AddWithValue("@AlertDefinitionId", AlertDefinitionId);
                command.Parameters.AddWithValue("@AlertStatusId", AlertStatusId);
                command.Parameters.AddWithValue("@LogTime", LogTime);
                command.Parameters.AddWithValue("@AlertDescription", AlertDescription);
                
                command.Connection = conn;

                conn.Open();

                SqlContext.Pipe.ExecuteAndSend(command);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Links one machine GUID to an alert, so it is called once per machine after AddAlert has
    /// returned the alert id. Adding the same pair twice inserts two rows unless a key on the table
    /// rejects the second.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void AddAlertMachines(SqlInt32 AlertId, SqlGuid MachineId)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {

            SqlCommand command = CreateCommand();

            try
            {
                string queryStr = " INSERT INTO tbl_AlertMachines (AlertId,MachineId) VALUES(@AlertId,@MachineId)";

                command.CommandText = queryStr;

                command.Parameters.AddWithValue("@AlertId", AlertId);
                command.Parameters.AddWithValue("@MachineId", MachineId);

                command.Connection = conn;

                conn.Open();

                SqlContext.Pipe.ExecuteAndSend(command);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Deletes the alerts whose ids are in a caller-created temp table named by alertIdTableName
    /// (given without "#"), returns each deleted AlertId through OUTPUT as the result set, and then
    /// drops the temp table.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteAlerts(SqlString alertIdTableName)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            // There is no try/finally here: if the batch throws, the using disposes the
            // connection, which also closes it.
            SqlCommand cmd = CreateCommand();
            cmd.CommandText = string.Format(@"DELETE FROM tbl_Alerts
                  OUTPUT deleted.AlertId
                  WHERE AlertId IN
                     (SELECT AlertId FROM #{0}); DROP TABLE #{0}", alertIdTableName);

            cmd.Connection = conn;
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
        }
    }

    /// <summary>
    /// Deletes alerts logged strictly before LogTime as a single statement without an explicit
    /// transaction. An alert at exactly LogTime stays.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteAlertsOlderThanDate(SqlDateTime LogTime)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {

            SqlCommand command = CreateCommand();

            try
            {
                command.CommandText = "DELETE FROM tbl_Alerts WHERE LogTime < @LogTime";
                command.Parameters.AddWithValue("@LogTime", LogTime);

                command.Connection = conn;

                conn.Open();

                SqlContext.Pipe.ExecuteAndSend(command);

            }
            finally
            {
                conn.Close();
            }
        }
    }


    /// <summary>
    /// Sets one status on every alert listed in a caller-created temp table, then drops that table.
    /// OUTPUT inserted.AlertId lists only the ids that were actually updated, so listed ids that
    /// have no alert are missing from the result.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpdateAlertStatus(SqlString alertIdTableName, SqlInt32 alertStatusId)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = CreateCommand();
            string queryStr = string.Format(@"UPDATE tbl_Alerts 
               SET AlertStatusId = @alertStatusId 
               OUTPUT inserted.AlertId 
               WHERE AlertId IN 
                  (SELECT AlertId from #{0}); DROP TABLE #{0}", alertIdTableName);

            cmd.CommandText = queryStr;
            cmd.Parameters.AddWithValue("@alertStatusId", alertStatusId);
            cmd.Connection = conn;

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
        }
    }


    /// <summary>
    /// Creates tbl_WksTransitionLog and its NewId index once. The information_schema probe returns
    /// the first column name when the table exists, and ExecuteScalar returns null when there is no
    /// row; only the null case runs the CREATE, so repeat calls do nothing. The timestamp column is
    /// the clustered key, which orders rows by change sequence; GetRecentSwitchesId depends on that
    /// when it reads rows at or above a saved stamp.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void CreateLogTransitionTable()
    {
        var query = new StringBuilder(128);
        query.Append("CREATE TABLE tbl_WksTransitionLog (");
        query.Append("[TmpStmp] [timestamp] NOT NULL, ");
        query.Append("[ActivityType] [nvarchar](1) NOT NULL, ");
        query.Append("[OldId] [nvarchar](38) NULL, ");
        query.Append("[NewId] [nvarchar](128) NOT NULL, ");
        query.Append("[LogTime] [datetime] NOT NULL, ");
        query.Append("CONSTRAINT [PKTransLog_TmpStmp] PRIMARY KEY CLUSTERED ([TmpStmp] ASC) WITH (");
        query.Append("PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ");
        query.Append("ON [PRIMARY]) ON [PRIMARY]; ");
        query.Append("CREATE INDEX IX_tbl_WksTransitionLog_NewId ON tbl_WksTransitionLog (NewId);");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            try
            {
                SqlCommand cmd = CreateCommand("SELECT COLUMN_NAME FROM information_schema.columns WHERE TABLE_NAME='tbl_WksTransitionLog'", conn);
                conn.Open();

                // Casting null to string is allowed, so a missing table reaches the comparison as
                // null instead of throwing.
                if ((string)(cmd.ExecuteScalar()) == null)
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = query.ToString();
                    // The probe command is reused for the CREATE: its text is replaced, and the
                    // probe carried no parameters that could carry over.
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                conn.Close();
            }
        }
    }

    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void CreateProductTable(SqlChars sqlCreate, SqlString productId, SqlString productVersion, SqlString tableName)
    {
        using (SqlConnection conn = new SqlConnection("context connection = true"))
        {
            // SqlChars carries a char buffer. Copying Value into a string gives the whole text, so
            // statements of any length arrive intact.
            string queryString = new String(sqlCreate.Value, 0, sqlCreate.Value.Length);
            SqlTransaction tr = null;
            SqlCommand command = CreateCommand(queryString, conn);
            command.Parameters.AddWithValue("@productTableName", tableName);
            conn.Open();
            try
            {
                tr = conn.BeginTransaction(IsolationLevel.Serializable);
                command.Transaction = tr;
                command.ExecuteNonQuery();

                SqlCommand rc = CreateCommand();
                rc.Connection = conn;
                rc.Transaction = tr;
                // RegisterProduct is invoked by name as a stored procedure. The three parameter
                // names below must match the parameters of the RegisterProduct procedure defined
                // in this class.
                rc.CommandText = "RegisterProduct";
                rc.Parameters.AddWithValue("@productId", productId);
                rc.Parameters.AddWithValue("@productVersion", productVersion);
                rc.Parameters.AddWithValue("@productTableName", tableName);
                rc.CommandType = CommandType.StoredProcedure;
                rc.ExecuteNonQuery();
                tr.Commit();
            }
            catch (Exception ex)
            {
                tr.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Purges the log events queued in tbl_EventsToBeDeleted. Their ids are first copied into a
    /// session temp table, and then extra data, queue rows and the events themselves are deleted by
    /// that fixed set of ids, all in one serializable transaction.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteLogEventsFromEventsToDelete()
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlTransaction myTrans = null;
            try
            {
                var queryStrB = new StringBuilder(255);
                // Dropping any table of the same name left over in the session lets the batch
                // start cleanly, and the same check closes the batch.
                queryStrB.AppendLine("IF EXISTS (SELECT * FROM tempdb..sysobjects WHERE id=OBJECT_ID('tempdb..#tempLogEventsIdTable')) DROP TABLE #tempLogEventsIdTable;");
                queryStrB.AppendLine("CREATE TABLE #tempLogEventsIdTable (LogEventId bigint);");
                queryStrB.AppendLine("INSERT into #tempLogEventsIdTable(LogEventId) SELECT LogEventId FROM tbl_EventsToBeDeleted;");
                // Extra data and queue rows are deleted before tbl_LogEvents. The deletes use the
                // temp copy rather than the queue, so the final DELETE still knows which events to
                // remove after the queue rows are gone.
                queryStrB.AppendLine("DELETE FROM tbl_LogExtraData WHERE EXISTS (SELECT LogEventId FROM #tempLogEventsIdTable WHERE tbl_LogExtraData.LogEventId=#tempLogEventsIdTable.LogEventId);");
                queryStrB.AppendLine("DELETE FROM tbl_EventsToBeDeleted WHERE EXISTS (SELECT LogEventId FROM #tempLogEventsIdTable WHERE tbl_EventsToBeDeleted.LogEventId=#tempLogEventsIdTable.LogEventId);");
                queryStrB.AppendLine("DELETE FROM tbl_LogEvents WHERE EXISTS (SELECT LogEventId FROM #tempLogEventsIdTable WHERE tbl_LogEvents.LogEventId=#tempLogEventsIdTable.LogEventId);");
                queryStrB.AppendLine("IF EXISTS (SELECT * FROM tempdb..sysobjects WHERE id=OBJECT_ID('tempdb..#tempLogEventsIdTable')) DROP TABLE #tempLogEventsIdTable;");

                SqlCommand cmd = CreateCommand();
                cmd.Connection = conn;
                cmd.CommandText = queryStrB.ToString();
                conn.Open();
                myTrans = conn.BeginTransaction(IsolationLevel.Serializable);
                cmd.Transaction = myTrans;
                SqlContext.Pipe.ExecuteAndSend(cmd);
                myTrans.Commit();
            }
            catch (Exception ex)
            {
                if (myTrans != null)
                {
                    myTrans.Rollback();
                }
                throw ex;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Deletes log events whose LogTime is at or before the cutoff, together with their
    /// matched-filter rows and extra data, in one serializable transaction.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteOldHistory(SqlDateTime deleteToIncl)
    {
        string deleteMatchedEvents = "DELETE FROM tbl_MatchedEvents " +
            "WHERE EXISTS " +
            " (SELECT * FROM tbl_LogEvents AS O " +
            " WHERE O.LogEventId = tbl_MatchedEvents.LogEventId " +
            " AND O.LogTime <= @dtToIncl); ";

        string deleteLogExtraData = "DELETE FROM tbl_LogExtraData " +
            "WHERE EXISTS " +
            " (SELECT * FROM tbl_LogEvents AS O " +
            " WHERE O.LogEventId = tbl_LogExtraData.LogEventId " +
            " AND O.LogTime <= @dtToIncl); ";

        string deleteLogEvents = "DELETE FROM tbl_LogEvents WHERE LogTime <= @dtToIncl;";

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlTransaction tr = null;
            try
            {
                SqlCommand command = CreateCommand();
                command.Connection = conn;
                conn.Open();
                
                tr = conn.BeginTransaction(IsolationLevel.Serializable);
                command.Transaction = tr;

                command.Parameters.AddWithValue("@dtToIncl", deleteToIncl);

                // The two child deletes find their rows through tbl_LogEvents, so they must come
                // before deleteLogEvents. If the events were deleted first, the EXISTS subqueries
                // would find nothing and those rows would remain.
                command.CommandText = deleteMatchedEvents + deleteLogExtraData + deleteLogEvents;
    
                SqlContext.Pipe.ExecuteAndSend(command);
                tr.Commit();
            }
            catch (Exception ex)
            {
                tr.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Deletes transition rows whose LogTime is at or before the cutoff. It is a single statement
    /// without an explicit transaction.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteOldWorkstationTransitions(SqlDateTime cutoff)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmdDeleteOldTransitions = CreateCommand();
            try
            {
                cmdDeleteOldTransitions.CommandText = "DELETE FROM tbl_WksTransitionLog WHERE LogTime <= @dtToIncl;";
                cmdDeleteOldTransitions.Parameters.AddWithValue("@dtToIncl", cutoff);
                cmdDeleteOldTransitions.Connection = conn;

                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmdDeleteOldTransitions);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Drops a product table and removes its tbl_Owners registration in one serializable
    /// transaction. The DROP uses the bracket-quoted name, while the DELETE compares the raw name
    /// through a parameter. So "a]b" appears as "[a]]b]" in the DROP and as "a]b" in the DELETE.
    /// The tbl_Products row that RegisterProduct added is not touched.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteProductTable(SqlString tableName)
    {
        string queryString = "DROP TABLE " + QuoteIdentifier(tableName.ToString());
        string rcCommandString = "DELETE FROM tbl_Owners WHERE ProductTableName=@tableName";

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlTransaction tr = null;
            SqlCommand sqlComm = CreateCommand();
            SqlCommand command = CreateCommand();
            command.Connection = conn;
            command.CommandText = queryString;

            conn.Open();
            try
            {
                tr = conn.BeginTransaction(IsolationLevel.Serializable);
                command.Transaction = tr;
                command.ExecuteNonQuery();

                sqlComm.Transaction = tr;
                sqlComm.Connection = conn;
                sqlComm.CommandText = rcCommandString;
                sqlComm.Parameters.AddWithValue("@tableName", tableName.ToString());
                sqlComm.ExecuteNonQuery();

                tr.Commit();
            }
            catch (Exception ex)
            {
                tr.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Deletes log events, and their extra data, for the machines listed in a caller-created temp
    /// table, limited to LogTime between the two bounds inclusive. The temp table is then dropped,
    /// all in one serializable transaction.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteWorkstationHistory(SqlString tmpTableName, SqlDateTime dtFromIncl, SqlDateTime dtToIncl)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlTransaction tr = null;
            try
            {
                SqlCommand command = CreateCommand();
                command.Connection = conn;

                // The caller passes the temp table name without "#", and the prefix is added once
                // here so both statements below refer to the same session temp table.
                tmpTableName = "#" + tmpTableName.ToString();

                command.Parameters.AddWithValue("@dtFromIncl", dtFromIncl);
                command.Parameters.AddWithValue("@dtToIncl", dtToIncl);

                StringBuilder queryStr = new StringBuilder(255);
                // The first DELETE uses the DELETE … FROM join form: an extra-data row goes when
                // its event belongs to a listed machine and falls within the range. It must run
                // before the events DELETE, which would otherwise remove the rows this join needs.
                queryStr.AppendFormat("SET NOCOUNT ON;" +
                    "DELETE FROM tbl_LogExtraData " +
                    "FROM tbl_LogEvents a INNER JOIN {0} b ON (a.LogTime BETWEEN @dtFromIncl AND @dtToIncl) AND (a.MachineId=b.MachineId) WHERE " +
                    "tbl_LogExtraData.LogEventId=a.LogEventId;", tmpTableName.ToString());
                queryStr.AppendFormat("DELETE FROM tbl_LogEvents WHERE " +
                    "EXISTS (SELECT MachineId FROM {0} WHERE tbl_LogEvents.MachineId={0}.MachineId) AND " +
                    "(LogTime BETWEEN @dtFromIncl AND @dtToIncl); " +
                    "DROP TABLE {0};", tmpTableName.ToString());
                command.CommandText = queryStr.ToString();

                conn.Open();
                tr = conn.BeginTransaction(IsolationLevel.Serializable);
                command.Transaction = tr;
                SqlContext.Pipe.ExecuteAndSend(command);
                tr.Commit();
            }
            catch (Exception ex)
            {
                tr.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Empties all three filter tables in one transaction at the default isolation level, child
    /// tables first: workstation links, then clauses, then filters. tbl_MatchedEvents is not
    /// cleared here; DeleteAllMatches does that.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void ClearFilterTables()
    {
        string queryStr = "DELETE FROM tbl_FilterClauseWorkstations; " +
                          "DELETE FROM tbl_FilterClauses; " + 
                          "DELETE FROM tbl_Filters;";
        SqlTransaction tr = null;
        SqlConnection conn = null;
        using (conn = new SqlConnection("context connection=true"))
        {
            try
            {
                SqlCommand command = CreateCommand(queryStr, conn);
                conn.Open();
                tr = conn.BeginTransaction();
                command.Transaction = tr;
                command.ExecuteNonQuery();
                tr.Commit();
                conn.Close();
                conn = null;
            }
            catch (Exception)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }
                // A bare throw rethrows the original exception, with its stack trace, after the
                // rollback.
                throw;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// Deletes one filter, its clauses, and the workstation links of those clauses, in one
    /// transaction. The batch first switches database with USE, so the unqualified table names
    /// resolve in that database. The workstation links are found through tbl_FilterClauses and must
    /// be deleted before the clauses they reference.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void RemoveFilter(SqlInt32 FilterId)
    {
        string queryStr =
        "USE ObvilixCore;\r\n                    \r\n                     " +
        "DELETE FROM tbl_FilterClauseWorkstations\r\n                     WHERE EXISTS\r\n                     " +
        "(SELECT FilterClauseId FROM tbl_FilterClauses \r\n                      WHERE tbl_FilterClauses.FilterId = @FilterId AND " +
        "tbl_FilterClauses.FilterClauseId=tbl_FilterClauseWorkstations.FilterClauseId);\r\n\r\n                     " +
        "DELETE FROM tbl_FilterClauses WHERE FilterId = @FilterId;\r\n\r\n                     " +
        "DELETE FROM tbl_Filters WHERE FilterId = @FilterId";

	    SqlConnection conn = null;
        SqlTransaction tr = null;
	    using(conn = new SqlConnection("context connection=true"))
	    {
            try
            {
                SqlCommand command = CreateCommand(queryStr, conn);
                command.Parameters.AddWithValue("@FilterId", FilterId);

                conn.Open();
                tr = conn.BeginTransaction();
                command.Transaction = tr;
                command.ExecuteNonQuery();
                tr.Commit();
                conn.Close();
                conn = null;
            }
		    catch(Exception)
		    {
		        if (tr != null)
		        {
		            tr.Rollback();
		        }
		        throw;
		    }
		    finally 
		    {
                if (conn != null && conn.State == ConnectionState.Open)
		        {
		            conn.Close();
		            conn = null;
		        }
		    }
        }
    }

    /// <summary>
    /// TRUNCATE empties tbl_MatchedEvents without deleting row by row and without an explicit
    /// transaction. DeleteMatches is the per-filter variant. This command is built with new
    /// SqlCommand, so it keeps the default timeout, not the shared one.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteAllMatches()
    {
        SqlConnection conn = null;
        using (conn = new SqlConnection("context connection=true"))
        {
            try
            {
                var command = new SqlCommand("TRUNCATE TABLE tbl_MatchedEvents;", conn);
                command.CommandType = CommandType.Text;
                conn.Open();
                command.ExecuteNonQuery();
                conn.Close();
                conn = null;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// Deletes the matches of one filter only; the filter and its clauses stay.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteMatches(SqlInt32 filterId)
    {
        SqlConnection conn = null;
        using (conn = new SqlConnection("context connection=true"))
        {
            try
            {
                var command = CreateCommand("DELETE FROM tbl_MatchedEvents WHERE FilterId=@filterId;", conn);
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@filterId", filterId);
                conn.Open();
                command.ExecuteNonQuery();
                conn.Close();
                conn = null;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// Records which filters match one incoming log event. A filter qualifies when it has a clause
    /// with the event's product number and either the event's action id or -1, and that clause has
    /// a workstation link for this machine or for the GUID literal in the query. It then gets one
    /// tbl_MatchedEvents row stamped with the current time. DISTINCT keeps that to one row per
    /// filter, so a filter with two matching clauses still gets a single row. LogProductEvent calls
    /// this procedure by name once the event id is known.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void FilterIncomingEvent(SqlGuid machineGuid, SqlInt32 actionEventId, SqlInt64 logEventId, SqlInt32 productNumberId)
    {
        string queryStr = "INSERT tbl_MatchedEvents (FilterId, LogEventId, MatchedDateTime) " +
	                      "SELECT DISTINCT FilterId, @LogEventId, CURRENT_TIMESTAMP FROM tbl_FilterClauses clause " +
	                      "JOIN tbl_FilterClauseWorkstations wks ON wks.FilterClauseId=clause.FilterClauseId " +
	                      "WHERE " +
	                      "(clause.ActionEventId = @ActionEventId OR clause.ActionEventId = -1 ) AND " +
	                      "clause.ProductNumberId = @ProductNumberId AND " +
	                      "(wks.MachineId = @MachineGuid OR wks.MachineId = '00000000-0000-0000-0000-000000000000' );";

        SqlConnection conn = null;
        using (conn = new SqlConnection("context connection=true"))
        {
            try
            {
                SqlCommand command = CreateCommand(queryStr, conn);
                command.Parameters.AddWithValue("@LogEventId", logEventId);
                command.Parameters.AddWithValue("@MachineGuid", machineGuid);
                command.Parameters.AddWithValue("@ActionEventId", actionEventId);
                command.Parameters.AddWithValue("@ProductNumberId", productNumberId);

                conn.Open();
                command.ExecuteNonQuery();
                conn.Close();
                conn = null;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }

    /// <summary>
    /// Takes the pending matches and removes them. It snapshots the match rows whose filter still
    /// exists into a table variable, deletes from tbl_MatchedEvents every row of those filters, and
    /// returns the snapshot joined to the event, its extra data and its product GUID, ordered by
    /// ServerLogTime. Matches of filters that no longer exist are neither returned nor deleted. The
    /// three statements run as one batch without an explicit transaction.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void PopRecentEventFilterMatches()
    {
        // The left outer joins keep events that have no extra data or no product row; those
        // columns come back null. The inner join to tbl_LogEvents drops snapshot rows whose event
        // no longer exists.
        string queryStr = "DECLARE @MatchedProductFilters TABLE (FilterId int NOT NULL, LogEventId bigint NOT NULL" +
	           " ) INSERT INTO @MatchedProductFilters SELECT matches.FilterId, matches.LogEventId FROM tbl_MatchedEvents matches JOIN tbl_Filters filters ON" +
	           " filters.FilterId=matches.FilterId ORDER BY matches.LogEventId ASC; DELETE tbl_MatchedEvents WHERE FilterId" +
	           " IN (SELECT FilterId FROM @MatchedProductFilters); SELECT matches.FilterId, matches.LogEventId, tbl_LogEvents.MachineId," +
               "tbl_LogEvents.ActionEventId, tbl_Products.ProductGuid, tbl_LogEvents.LogTime WksLogTime, tbl_LogEvents.ServerLogTime, tbl_LogExtraData.XMLData FROM @MatchedProductFilters matches JOIN tbl_LogEvents ON" +
	           " tbl_LogEvents.LogEventId=matches.LogEventId LEFT OUTER JOIN tbl_LogExtraData ON" +
	           " tbl_LogExtraData.LogEventId=tbl_LogEvents.LogEventId LEFT OUTER JOIN tbl_Products ON tbl_LogEvents.ProductNumberId = tbl_Products.ProductId ORDER BY tbl_LogEvents.ServerLogTime;";
       
        SqlConnection conn = null;
        using (conn = new SqlConnection("context connection=true"))
        {
            try
            {
                SqlCommand command = CreateCommand(queryStr, conn);
                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(command);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                    conn = null;
                }
            }
        }
    }
    
    /// <summary>
    /// Lists every MachineId in the table named by coreTableName, with the name placed into the SQL
    /// text as given.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAllWorkstations(SqlString coreTableName)
    {
        string queryStr = "SELECT MachineId FROM " + coreTableName.ToString();
        using(SqlConnection cnn = new SqlConnection("context connection=true"))
		{
            SqlCommand command = CreateCommand(queryStr, cnn);
            cnn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            cnn.Close();
        }
    }

    /// <summary>
    /// Returns each MachineId once from the named events table, however many events a machine has.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAllWorkstationsWithEvents(SqlString eventsTableName)
    {
        string queryStr = "SELECT DISTINCT MachineId FROM " + eventsTableName.ToString();
        using (SqlConnection cnn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr, cnn);
            cnn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            cnn.Close();
        }
    }

    /// <summary>
    /// Returns MachineId and the name column for every row of the core table, using the same naming
    /// rule as GetAlertMachineNames: core table W gives column W_MachineName.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAllWksNames(SqlString coreTableName)
    {
        string columnName = coreTableName.ToString() + "_MachineName";
        string queryStr = "SELECT MachineId, " + columnName + " FROM " + coreTableName.ToString();
        using(SqlConnection cnn = new SqlConnection("context connection=true"))
		{
            SqlCommand command = CreateCommand(queryStr, cnn);
            cnn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            cnn.Close();
        }
    }

    /// <summary>
    /// workstationId is appended to the text without quotes, so the caller has to pass it already
    /// written as a SQL literal, for example a GUID string wrapped in single quotes.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetWorkstationName(SqlString coreTableName, SqlString workstationId)
    {
        string columnName = coreTableName.ToString() + "_MachineName";
        string queryStr = "SELECT " + columnName + " FROM " + coreTableName.ToString() + " WHERE MachineId = " + workstationId.ToString();
        using(SqlConnection cnn = new SqlConnection("context connection=true"))
		{
            SqlCommand command = CreateCommand(queryStr, cnn);
            cnn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            cnn.Close();
        }
    }

    /// <summary>
    /// Returns selected columns of one table for a list of machine ids. The ids are loaded into a
    /// fresh session temp table with one parameterized INSERT each, and the final SELECT
    /// inner-joins the table to it on MachineId. The table and column names are bracket-quoted.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetData(SqlString tblName, SqlString columns, SqlString machineIDs)
    {
        using (SqlConnection cnn = new SqlConnection("context connection=true"))
        {
            // Create temp table for names of machines
            string tmptblName = Guid.NewGuid().ToString();
            // A GUID string contains dashes, which are not allowed in an unbracketed identifier,
            // so they become underscores. The random name gives each call its own temp table.
            tmptblName = tmptblName.Replace("-", "_");

            StringBuilder createTemp = new StringBuilder(128);
            // MachineId is the primary key of the temp table, so an id repeated in the list makes
            // its INSERT fail with a key violation, and the procedure throws.
            createTemp.AppendFormat("CREATE TABLE #{0} (MachineId nvarchar(38) PRIMARY KEY)", tmptblName);
            SqlCommand command = CreateCommand(createTemp.ToString(), cnn);
            cnn.Open();
            command.ExecuteNonQuery();
            // Add machine ids to temp table
            string machineNames = machineIDs.ToString();
            // All spaces are removed before splitting, so "a, b" gives "a" and "b". An empty list
            // still yields one empty-string entry, which is inserted and matches no machine.
            machineNames = machineNames.Replace(" ", "");
            foreach (string str in machineNames.Split(','))
            {
                SqlCommand insertCommand = CreateCommand();
                insertCommand.Connection = cnn;
                insertCommand.CommandText = String.Format("INSERT INTO #{0} (MachineId) VALUES (@machineId)", tmptblName);
                insertCommand.Parameters.AddWithValue("@machineId", str);
                insertCommand.ExecuteNonQuery();
            }
            // Get result
            SqlCommand queryCommand = CreateCommand(string.Format(
                "SELECT a.MachineId, {0} FROM {1} a INNER JOIN #{2} b ON a.MachineId=b.MachineId; ",
                QuoteIdentifierList(columns.ToString()),
                QuoteIdentifier(tblName.ToString()), tmptblName).ToString(), cnn);
            // Example: columns "Name, Ip" and table T give "SELECT a.MachineId, [Name],[Ip] FROM
            // [T] a INNER JOIN #<random> b ON a.MachineId=b.MachineId". Ids with no row in T are
            // simply absent from the result.
            SqlContext.Pipe.ExecuteAndSend(queryCommand);
            cnn.Close();
        }
    }

    /// <summary>
    /// Returns, as an 8-byte output, the highest TmpStmp recorded for one server across the
    /// event-item and status-item watch tables. UNION ALL suffices because only the maximum is
    /// needed. With no rows, MAX yields NULL, which arrives as DBNull and is replaced by eight zero
    /// bytes, so a successful call never outputs null. GetStatusData calls this by name with an
    /// 8-byte binary output parameter.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetLKSTimestamp(SqlString serverId, out SqlBinary maxTmpStmp)
    {
        string query = "select MAX(t.TmpStmp) from ( " +
             " select TmpStmp from tbl_LKSWatchEventItems where ServerId=@serverId " +
             " union all " +
             " select TmpStmp from tbl_LKSWatchStatusItems where ServerId=@serverId )t;";

        SqlCommand cmd = null;
        SqlConnection conn = null;
        
        try
        {
            conn = new SqlConnection("context connection=true");
            cmd = new SqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@serverId", serverId);
            conn.Open();

            object tmpStmp = cmd.ExecuteScalar();

            if (tmpStmp is DBNull)
                maxTmpStmp = new byte[8]; // empty buffer
            else
                maxTmpStmp = (Byte[])tmpStmp;

            conn.Close();
      
        }
        catch (Exception)
        {

            throw;
        }
        finally
        {
            // The finally disposes the command and closes and disposes the connection whether or
            // not the query succeeded.
            if (cmd != null)
                cmd.Dispose();
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
        }    
    }

    /// <summary>
    /// Returns the product GUID of the log event with the highest TmpStmp, that is, the event row
    /// written or changed last. No row comes back when tbl_LogEvents is empty or when that event's
    /// product number has no tbl_Products row.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetLogEventsLastProductId()
    {
        var queryStr = "SELECT p.ProductGuid FROM tbl_LogEvents LE INNER JOIN tbl_Products p on p.ProductId=LE.ProductNumberId WHERE LE.TmpStmp = (SELECT MAX(TmpStmp) FROM tbl_LogEvents )";

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }


    /// <summary>
    /// Returns the full event history for the machines in a caller-created temp table: product GUID
    /// aliased as ProductId, optional XML data, ordered by machine and then time. The temp table is
    /// dropped in the same batch. SET NOCOUNT ON suppresses row-count messages, so the result set
    /// is the only output.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetLogHistory(SqlString tmpTableName)
    {
        string tableName = tmpTableName.ToString();
        StringBuilder queryStr = new StringBuilder(512);

        queryStr.Append("SET NOCOUNT ON;");
        // The inner join to tbl_Products drops events whose product number has no product row. The
        // left join keeps events that have no extra data, with XMLData null.
        queryStr.AppendFormat("SELECT MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId, b.XMLData FROM tbl_LogEvents a " +
            "LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
            "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
            "WHERE " +
            "EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) " +
            "ORDER BY a.MachineId ASC, a.LogTime ASC;",
            tableName);

        queryStr.AppendFormat("DROP TABLE #{0}", tmpTableName.ToString());

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Same columns, order and temp-table handling as GetLogHistory, limited to LogTime between the
    /// bounds inclusive. The date bounds are passed as parameters, and only the table name is
    /// formatted into the text.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetLogHistoryRange(SqlString tmpTableName, SqlDateTime dtFromIncl, SqlDateTime dtToIncl)
    {
        string queryStrTemp = String.Format(" SELECT MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId, b.XMLData FROM tbl_LogEvents a " +
            "LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
            "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
            "WHERE " +
            "EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) AND" +
            "(LogTime BETWEEN @dtFromIncl AND @dtToIncl) " +
            "ORDER BY a.MachineId ASC, a.LogTime ASC;",
            tmpTableName.ToString());

        StringBuilder queryStr = new StringBuilder(512);
        queryStr.Append("SET NOCOUNT ON;");
        queryStr.Append(queryStrTemp);
        queryStr.AppendFormat(" DROP TABLE #{0};", tmpTableName.ToString());

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@dtFromIncl", dtFromIncl);
            command.Parameters.AddWithValue("@dtToIncl", dtToIncl);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }


    /// <summary>
    /// Pages backwards through one machine's history: events strictly before dtEndExcl, newest
    /// first, limited by TOP … WITH TIES. All rows tied on the last LogTime are included, so
    /// maxItems 2 over events at 10:00, 09:00 and 09:00 returns three rows. The next page can then
    /// use the oldest LogTime returned as dtEndExcl without skipping or repeating an event.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetOlderLogHistory(SqlGuid machineId, SqlDateTime dtEndExcl, SqlInt32 maxItems)
    {
        StringBuilder queryStr = new StringBuilder(512);
        queryStr.Append("SET NOCOUNT ON;");
        queryStr.AppendFormat(" SELECT TOP {0} WITH TIES MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId, b.XMLData FROM tbl_LogEvents a " +
            "LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
            "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
            "WHERE MachineId=@machineId AND LogTime<@dtEndExcl ORDER BY LogTime DESC;",
            maxItems); 

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@machineId", machineId);
            command.Parameters.AddWithValue("@dtEndExcl", dtEndExcl);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Same shape as GetLogHistory, limited to events whose product GUID equals productId. The temp
    /// table is dropped at the end of the batch.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetLogHistoryByProductId(SqlString tmpTableName, SqlGuid productId)
    {
        StringBuilder queryStr = new StringBuilder(512);
        string tableName = tmpTableName.ToString();
        queryStr.Append("SET NOCOUNT ON;");
        queryStr.AppendFormat(" SELECT  MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId, b.XMLData FROM tbl_LogEvents a " +
            "LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
            "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
            "WHERE EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) " +
            "AND (p.ProductGuid = @productId) ORDER BY a.MachineId ASC, a.LogTime ASC;",
            tableName);

        queryStr.AppendFormat(" DROP TABLE #{0};", tmpTableName.ToString());

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@productId", productId);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Adds an action-event filter to the product filter. Casting the SqlInt32 to int throws if
    /// actionEventId is null, before the connection opens.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetLogHistoryByProductIdAndEventId(SqlString tmpTableName, SqlString productId, SqlInt32 actionEventId)
    {
        StringBuilder queryStr = new StringBuilder(512);
        string tableName = tmpTableName.ToString();
        queryStr.Append("SET NOCOUNT ON;");
        queryStr.AppendFormat(" SELECT  MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId, b.XMLData FROM tbl_LogEvents a " +
            "LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
            "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
            "WHERE EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) " +
            "AND (p.ProductGuid = @productId) AND (ActionEventId = @actionEventId) ORDER BY a.MachineId ASC, a.LogTime ASC;",
            tableName);

        queryStr.AppendFormat(" DROP TABLE #{0};", tmpTableName.ToString());

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@productId", productId);
            command.Parameters.AddWithValue("@actionEventId", (int)actionEventId);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Uses two caller-created temp tables: one lists machines, the other lists pairs of product
    /// GUID (column ProductId) and ActionEventId. An event is returned when its machine is listed
    /// and its product GUID and action id appear together in one row of the second table. Both
    /// tables are dropped at the end.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetLogHistoryByProductEventId(SqlString tmpWksTableName, SqlString tmpProductEventsTableName)
    {
        StringBuilder queryStr = new StringBuilder(512);
        queryStr.Append("SET NOCOUNT ON;");
        string queryStrTemp = " SELECT  MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId,b.XMLData FROM tbl_LogEvents a " +
            "LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
            "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
            "WHERE EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) " +
            "AND EXISTS (SELECT TOP 1 * FROM #{1} WHERE p.ProductGuid=#{1}.ProductId AND a.ActionEventId=#{1}.ActionEventId) " +
            "ORDER BY a.MachineId ASC, a.LogTime ASC;";
        
        // The template holds both #{0} and #{1}, so one AppendFormat call fills in both temp table
        // names.
        queryStr.AppendFormat(queryStrTemp, tmpWksTableName.ToString(), tmpProductEventsTableName.ToString());

        queryStr.AppendFormat(" DROP TABLE #{0}; DROP TABLE #{1};", tmpWksTableName.ToString(), tmpProductEventsTableName.ToString());
        
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Same matching as GetLogHistoryByProductEventId, limited to LogTime between the bounds
    /// inclusive. Both temp tables are dropped afterwards.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetLogHistoryRangeByProductEventId(SqlString tmpWksTableName, SqlString tmpProductEventsTableName, SqlDateTime dtFromIncl, SqlDateTime dtToIncl)
    {
        StringBuilder queryStr = new StringBuilder(512);
        queryStr.Append("SET NOCOUNT ON;");
        string queryStrTemp = " SELECT  MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId,b.XMLData FROM tbl_LogEvents a " +
            "LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
            "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
            "WHERE EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) " +
            "AND EXISTS (SELECT TOP 1 * FROM #{1} WHERE p.ProductGuid=#{1}.ProductId AND a.ActionEventId=#{1}.ActionEventId) " +
            "AND (LogTime BETWEEN @dtFromIncl AND @dtToIncl) " +
            "ORDER BY a.MachineId ASC, a.LogTime ASC;";

        queryStr.AppendFormat(queryStrTemp, tmpWksTableName.ToString(), tmpProductEventsTableName.ToString());

        queryStr.AppendFormat(" DROP TABLE #{0}; DROP TABLE #{1};", tmpWksTableName.ToString(), tmpProductEventsTableName.ToString());

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@dtFromIncl", dtFromIncl);
            command.Parameters.AddWithValue("@dtToIncl", dtToIncl);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Runs the caller's query text unchanged and streams its results.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAllManagedWorkstations(SqlString queryStr)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            using (SqlCommand command = CreateCommand(queryStr.ToString(), conn))
            {
                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(command);
                conn.Close();
            }
        }
    }

    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetManagedWorkstationsAccordingList(SqlString columnCoreMachineId, SqlString allWks, SqlString wksList)
    {
        if (!wksList.IsNull && !columnCoreMachineId.IsNull && !allWks.IsNull)
        {
            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                using (SqlCommand command = CreateCommand())
                {
                    string queryStr1 = allWks.ToString();
                    queryStr1 = queryStr1.Remove(queryStr1.Length - 1, 1);
                    // Example: wksList "'a', 'b'" splits into "'a'" and " 'b'". Trim removes
                    // spaces and single quotes from both ends, giving @wks0='a' and @wks1='b'.
                    // Each id travels as its own parameter.
                    string[] wksIds = wksList.ToString().Split(',');
                    StringBuilder inList = new StringBuilder(wksIds.Length * 8);
                    for (int i = 0; i < wksIds.Length; i++)
                    {
                        if (i > 0)
                            inList.Append(",");
                        string wksParameter = "@wks" + i;
                        inList.Append(wksParameter);
                        command.Parameters.AddWithValue(wksParameter, wksIds[i].Trim(' ', '\''));
                    }
                    string queryStr2 = " AND (" + columnCoreMachineId.ToString() + " IN (" + inList.ToString() + "));";
                    command.Connection = conn;
                    command.CommandText = queryStr1 + queryStr2;
                    conn.Open();
                    SqlContext.Pipe.ExecuteAndSend(command);
                    conn.Close();
                }
            }
        }
    }

    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetManagedWorkstationsAccordingName(SqlString columnCoreMachineName, SqlString allwks, SqlString wksName)
    {
        if (!columnCoreMachineName.IsNull && !allwks.IsNull && !wksName.IsNull)
        {
            // Semicolons in the base query become spaces, so the appended "AND <column> LIKE …"
            // continues the same statement. No separator is added, so the base text must end in a
            // space or ';'. The match is a substring match: "LAB" finds "LAB-01" and "XLAB", and
            // '%' or '_' inside wksName act as LIKE wildcards.
            string queryStr1 = allwks.ToString().Replace(";", " ");
            string queryStr2 = String.Format("AND {0} LIKE '%' + @wksName + '%';", columnCoreMachineName);
            string queryStr = queryStr1 + queryStr2;
            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                using (SqlCommand command = CreateCommand(queryStr.ToString(), conn))
                {
                    command.Parameters.AddWithValue("@wksName", wksName);
                    conn.Open();
                    SqlContext.Pipe.ExecuteAndSend(command);
                    conn.Close();
                }
            }
        }
    }

    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetManagedWorkstationsAccordingIPRange(SqlString columnCoreIPAddresses, SqlString allwks, SqlString ipFrom, SqlString ipTo)
    {
        if (!columnCoreIPAddresses.IsNull && !allwks.IsNull && !ipFrom.IsNull && !ipTo.IsNull)
        {
            string[] ipPartsFrom = ipFrom.ToString().Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);

            string queryStr1 = allwks.ToString().Replace(";", " ");
            string queryStr2 = String.Format("AND dbo.IsInRange({2},@ipFrom,@ipTo)=1;", columnCoreIPAddresses, ipPartsFrom[0] + "." + ipPartsFrom[1], columnCoreIPAddresses, ipFrom, ipTo);
            string queryStr = queryStr1 + queryStr2;
            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                using (SqlCommand command = CreateCommand(queryStr.ToString(), conn))
                {
                    command.Parameters.AddWithValue("@ipFrom", ipFrom);
                    command.Parameters.AddWithValue("@ipTo", ipTo);
                    conn.Open();
                    SqlContext.Pipe.ExecuteAndSend(command);
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Works like the name search: the base query's semicolons become spaces, and the MAC column is
    /// matched as a substring of the stored value with LIKE.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetManagedWorkstationsAccordingMACAddress(SqlString columnCoreMACAddress, SqlString allwks, SqlString macAddress)
    {
        if (!columnCoreMACAddress.IsNull && !allwks.IsNull && !macAddress.IsNull)
        {
            string queryStr1 = allwks.ToString().Replace(";", " ");
            string queryStr2 = String.Format("AND {0} LIKE '%' + @macAddress + '%';", columnCoreMACAddress);
            string queryStr = queryStr1 + queryStr2;
            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                using (SqlCommand command = CreateCommand(queryStr.ToString(), conn))
                {
                    command.Parameters.AddWithValue("@macAddress", macAddress);
                    conn.Open();
                    SqlContext.Pipe.ExecuteAndSend(command);
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Sets a note text and the current time on the status rows of the machines listed in a
    /// caller-created temp table, which is not dropped here. It then records the two changed
    /// columns through UpsertLKSWatchStatusItems, so the change shows up in
    /// tbl_LKSWatchStatusItems, which GetStatusDataRecentAll reads.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void MakeNotes(SqlString machinesTableName, SqlString note, SqlString serverId)
    {
        // Update status table
        string queryStr = new StringBuilder(310)
            .Append("set nocount on;")
            .Append("update [dbo].[tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status] ")
            .Append("set    [tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_DateNoteCreated] = CURRENT_TIMESTAMP, ")
            .Append("       [tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_Note] = @note ")
            .Append("where  [tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status].[MachineId] in")
            .AppendFormat(" (SELECT * from #{0})", machinesTableName).ToString();

        // Both commands share the one connection opened for the UPDATE. The watch-item call runs
        // only after the UPDATE succeeded, and the two are not wrapped in a transaction.
        try
        {
            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                using (SqlCommand command = new SqlCommand(queryStr, conn))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@note", note);
                    conn.Open();
                    command.ExecuteNonQuery();
                }

                // Call UpsertLKSWatchStatusItems
                using (SqlCommand command = CreateCommand("UpsertLKSWatchStatusItems", conn))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // The item list names exactly the two columns that the UPDATE above sets, so
                    // it has to change whenever the UPDATE's column list does.
                    command.Parameters.AddWithValue("@items", "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_DateNoteCreated,tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_Note");
                    command.Parameters.AddWithValue("@statusChangeTime", DateTime.Now);
                    command.Parameters.AddWithValue("@serverId", serverId);
                    command.ExecuteNonQuery();
                }
            }
        }
        catch(Exception)
        {
            throw;
        }
    }
    
    /// <summary>
    /// Runs caller-supplied update text, then records the changed columns (a comma-separated list)
    /// through UpsertLKSWatchStatusItems. It returns 0 on success. If a SqlException contains error
    /// 1205, that exception is swallowed and 1205 is returned; any other error is rethrown.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static int UpdateStatusForWorkstationList(SqlString sqlUpdate, SqlString columns, SqlString serverId)
    {
        int result = 0;
        SqlCommand cmd = null;
        SqlConnection conn = null;
        try
        {
            conn = new SqlConnection("context connection=true");
            cmd = new SqlCommand(sqlUpdate.ToString(), conn);
            cmd.CommandType = CommandType.Text;
            conn.Open();
            cmd.ExecuteNonQuery();

            // Call UpsertLKSWatchStatusItems
            SqlCommand command = CreateCommand("UpsertLKSWatchStatusItems", conn);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@items", columns.ToString());
            command.Parameters.AddWithValue("@statusChangeTime", DateTime.Now);
            command.Parameters.AddWithValue("@serverId", serverId);
            command.ExecuteNonQuery();

            // Returning from inside the try still runs the finally, which closes and disposes the
            // connection and the first command.
            return result;
        }
        catch (SqlException ex)
        {
            // Every error in the collection is checked, not only the first, so error 1205 reported
            // as a secondary error also returns 1205.
            if (ex != null && ex.Errors != null)
            {
                for (int i = 0; i < ex.Errors.Count; i++)
                {
                    int errorId = ex.Errors[i].Number;
                    if (errorId == 1205) //transactionDeadlockConditionError
                    {
                        result = errorId;
                        return result;
                    }
                }
            }
            throw;
        }
        finally
        {
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }

            if (cmd != null)
            {
                cmd.Dispose();
                cmd = null;
            }
        }
    }


    /// <summary>
    /// Returns one row per product and map pairing. tbl_Map.ProductId is matched against the
    /// product GUID, not the numeric ProductId, and each row carries the mapped LogEvents column
    /// name and the alias.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetODBCache()
    {
        string queryStr = @"SELECT p.[ProductGuid], p.[ProductId], m.[LogEventsColumnName], m.[ProductAlias] FROM [tbl_Products] p JOIN [tbl_Map] m ON p.[ProductGuid]=m.[ProductId];";
        SqlConnection conn = null;
        SqlCommand cmd = null;
        try
        {
            conn = new SqlConnection("context connection=true");
            cmd = new SqlCommand(queryStr, conn);
            cmd.CommandType = CommandType.Text;
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            if (cmd != null)
            {
                cmd.Dispose();
                cmd = null;
            }
        }
    }

    /// <summary>
    /// Lists the table name of every registered product from tbl_Owners.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetProductTablesNames()
    {
        string queryStr = "SELECT ProductTableName FROM tbl_Owners;";
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Returns the table name registered for one product id; an unknown id gives an empty result.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetProductTableName(SqlString productId)
    {
        string queryStr = "SELECT ProductTableName FROM tbl_Owners WHERE ProductId=@productId;";
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@productId", productId.ToString());
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }
    
    /// <summary>
    /// Returns the registered version of one product. UpdateProductVersionNumber changes the same
    /// column.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetProductVersion(SqlString productId)
    {
        string queryStr = "SELECT ProductVersion FROM tbl_Owners WHERE ProductId=@productId;";
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@productId", productId.ToString());
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Reads transition rows with ActivityType 'S' incrementally. bumper comes in as the last stamp
    /// the caller saw and goes out as the current highest TmpStmp, or eight zero bytes for an empty
    /// table. The rows returned are those at or above the incoming value. Because the test is
    /// &gt;=, the row at the old stamp repeats: with rows at stamps 5 and 7 and an incoming 5, both
    /// rows are returned and bumper becomes 7, so the row at 7 comes back again on the next call.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetRecentSwitchesId(ref SqlBinary bumper)
    {
        // The incoming value is saved before bumper is overwritten, and the select must use this
        // saved copy, not the new maximum.
        SqlBinary tempStmp = bumper;
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = CreateCommand("SELECT MAX(TmpStmp) FROM tbl_WksTransitionLog", conn);

            conn.Open();
            object maxTmpStmp = cmd.ExecuteScalar();

            // The maximum is read before the select, so a row written between the two statements
            // is returned now and again on the next call, but never missed.
            if (maxTmpStmp is DBNull)
                bumper = new byte[8]; // empty buffer
            else
                bumper = (Byte[])maxTmpStmp;

            SqlCommand cmdSelect = CreateCommand("SELECT OldId, NewId FROM tbl_WksTransitionLog WHERE TmpStmp>=@tmpStmp AND ActivityType='S';", conn);
            cmdSelect.Parameters.AddWithValue("@tmpStmp", tempStmp);
            SqlContext.Pipe.ExecuteAndSend(cmdSelect);
            conn.Close();
        }
    }

    [Microsoft.SqlServer.Server.SqlProcedure]
    public static int GetStatusData(SqlChars query, SqlString serverId, ref SqlBinary tmpStmp)
    {
        // result returns 0 when successfull otherwise returns one of the following 
        // 1205 - SQL Deadlock transactionDeadlockConditionError
        int result = 0;

        SqlBinary springboardStamp = tmpStmp;
        
        SqlConnection conn = null;

        try
        {
            using (conn = new SqlConnection("context connection=true"))
            {
                string queryStr = new String(query.Value, 0, query.Value.Length);
                
                SqlCommand cmdGetMaxTmpStmp = CreateCommand("GetLKSTimestamp", conn);
                cmdGetMaxTmpStmp.Parameters.AddWithValue("@serverId", serverId);
                // The output is declared Binary(8) to receive the eight-byte value that
                // GetLKSTimestamp sets. Its name must match that procedure's out parameter.
                cmdGetMaxTmpStmp.Parameters.Add("@maxTmpStmp", SqlDbType.Binary, 8);
                cmdGetMaxTmpStmp.Parameters["@maxTmpStmp"].Direction = ParameterDirection.Output;

                cmdGetMaxTmpStmp.CommandType = CommandType.StoredProcedure;
                conn.Open();
                cmdGetMaxTmpStmp.ExecuteNonQuery();

                // The output Value is a byte array, and the implicit conversion turns it into the
                // SqlBinary returned through the ref argument.
                tmpStmp = (Byte[])cmdGetMaxTmpStmp.Parameters["@maxTmpStmp"].Value;

                SqlCommand cmdSelect = CreateCommand(queryStr, conn);
                cmdSelect.Parameters.AddWithValue("@tmpStmp", springboardStamp);
                SqlContext.Pipe.ExecuteAndSend(cmdSelect);
            }
        }
        catch (Exception ex)
        {
            var sqlexp = ex as System.Data.SqlClient.SqlException;

            // Only the exception's own Number is compared here, whereas
            // UpdateStatusForWorkstationList scans every error in the collection.
            if (sqlexp != null && sqlexp.Number == 1205) //transactionDeadlockConditionError
                result = 1205;
            else
                throw ex;
        }
        finally
        {
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn = null;
            }
        }

        return result;
    }
    
    /// <summary>
    /// Returns, in one result set, status columns for every machine changed after the incoming
    /// stamp, across the core table and each product status table that has changed items. Watch
    /// items newer than the stamp for this server are gathered first; their StatusItemIds are
    /// column names and decide which columns and tables are read. The ref stamp is then advanced to
    /// the highest item stamp seen. Returns 0, or 1205 when the failure is a SqlException with that
    /// number.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static int GetStatusDataRecentAll(SqlString coreTableName, SqlString serverId, ref SqlBinary tmpStmp)
    {
        // result returns 0 when successfull otherwise returns one of the following 
        // 1205 - SQL Deadlock transactionDeadlockConditionError
        int result = 0;

        SqlBinary springboardStamp = tmpStmp;
        
        // The item rows go into a session temp table, so the later MAX query reuses exactly the
        // same set after the DataTable is filled. The trailing SELECT in this batch is what fills
        // tableItemIds.
        string getTableItemStampQuery = "select t.StatusItemId, t.TmpStmp into #tempStatusItemsTable from ( "
            + "select StatusItemId, TmpStmp from tbl_LKSWatchEventItems "
            + "where ServerId=@serverId and TmpStmp > @springboardStamp "
            + "union all "
            + "select StatusItemId, TmpStmp from tbl_LKSWatchStatusItems "
            + "where ServerId=@serverId and TmpStmp > @springboardStamp "
            + ")t;"
            + "SELECT StatusItemId, TmpStmp "
            + "FROM #tempStatusItemsTable;";

        DataTable tableItemIds = new DataTable("StatusItemIds");

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            try
            {
                conn.Open();

                using (SqlCommand command = CreateCommand(getTableItemStampQuery, conn))
                {
                    command.Parameters.AddWithValue("@serverId", serverId);
                    command.Parameters.AddWithValue("@springboardStamp", springboardStamp);
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(tableItemIds);
                }

                // Four core-table columns are always selected, named by suffixing the core table
                // name: core table W gives W_ServerId, W_IsDiscovered, W_LastCoreEvent and
                // W_Version. Each distinct changed item id is appended after them, and Contains
                // prevents duplicates.
                var uniqueColumns = new List<string>(15);

                // add default columns
                uniqueColumns.Add(coreTableName.ToString() + "_ServerId");
                uniqueColumns.Add(coreTableName.ToString() + "_IsDiscovered");
                uniqueColumns.Add(coreTableName.ToString() + "_LastCoreEvent");
                uniqueColumns.Add(coreTableName.ToString() + "_Version");

                foreach (DataRow row in tableItemIds.Rows)
                {
                    string colName = row[0] as string;
                   
                    if (!uniqueColumns.Contains(colName))
                        uniqueColumns.Add(colName);                    
                }

                if (uniqueColumns.Count > 0)
                {
                    var uniqueTables = new List<string>(15);
                    uniqueTables.Add(coreTableName.ToString());

                    foreach (DataRow row in tableItemIds.Rows)
                    {
                        string colName = row[0] as string;

                        // Product status tables are named "tbl" + the 36-character GUID +
                        // "_Status", which is 3 + 36 + 7 = 46 characters, the names
                        // LogToProductTables builds, and their columns are that name plus a
                        // suffix. An item id of 47 or more characters therefore names its table in
                        // its first 46 characters. Shorter ids add a column but no table.
                        if (colName.Length >= 47)
                        {
                            string tblName = colName.Remove(46);
                            if (!uniqueTables.Contains(tblName))
                                uniqueTables.Add(tblName);
                        }
                    }
                    uniqueColumns.TrimExcess();
                    uniqueTables.TrimExcess();


                    string tableColumns = string.Join(",", uniqueColumns.ToArray());

                    // The CTE gathers every MachineId whose stamp in any involved table is above
                    // the incoming one. UNION removes duplicates, so a machine changed in both W
                    // and P appears once.
                    StringBuilder query = new StringBuilder("With Workstations as (SELECT MachineId from " + uniqueTables[0] + " WHERE TmpStmp>@springboardStamp ");
                    for (int i = 1; i < uniqueTables.Count; i++)
                    {
                        query.Append("UNION SELECT MachineId from " + uniqueTables[i] + " WHERE TmpStmp>@springboardStamp ");
                    }
                    query.Append(") ");

                    // Example with core table W and one product table P: "SELECT
                    // W.MachineId,W_ServerId,…,P_Note FROM Workstations LEFT OUTER JOIN W ON
                    // W.MachineId = Workstations.MachineId LEFT OUTER JOIN P ON P.MachineId =
                    // Workstations.MachineId;". The left joins keep a machine that has no row in
                    // some table, and that table's columns come back null.
                    StringBuilder queryStr = new StringBuilder(query + "SELECT", 1024);
                    queryStr.AppendFormat(" {0}.MachineId,{1} FROM {2}",
                        coreTableName, tableColumns, "Workstations");

                    for (int i = 0; i < uniqueTables.Count; i++)
                    {
                        queryStr.Append(" LEFT OUTER JOIN ");
                        queryStr.Append(uniqueTables[i]);
                        queryStr.AppendFormat(" ON {0}.MachineId = Workstations.MachineId", uniqueTables[i]);
                    }

                    queryStr.Append(";");

                    using (SqlCommand cmdSelect = CreateCommand(queryStr.ToString(), conn))
                    {
                        cmdSelect.Parameters.AddWithValue("@springboardStamp", springboardStamp);
                        SqlContext.Pipe.ExecuteAndSend(cmdSelect);
                    }

                    // The stamp is advanced only when MAX returns eight bytes with at least one
                    // non-zero byte. With no newer items, MAX is NULL, the as-cast gives null, and
                    // the caller's stamp stays unchanged.
                    byte[] maxTmpStmp = CreateCommand("SELECT MAX(TmpStmp) FROM #tempStatusItemsTable", conn).ExecuteScalar() as Byte[];
                    if (maxTmpStmp != null && maxTmpStmp.Length == 8)
                    {
                        for(int index=0; index < 8; index++)
                        {
                            if(maxTmpStmp[index] > 0)
                            {
                                tmpStmp = maxTmpStmp;
                                break;
                            }
                        }
                    }
                    // The temp table is dropped on the success path only; on an error it stays in
                    // the session until the session ends or a later batch drops it.
                    CreateCommand("DROP TABLE #tempStatusItemsTable", conn).ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                var sqlexp = ex as System.Data.SqlClient.SqlException;

                if (sqlexp != null && sqlexp.Number == 1205) //transactionDeadlockConditionError
                    result = 1205;
                else
                    throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Returns all columns of a product table for a comma-separated list of machine ids; spaces are
    /// removed first, so "a, b" splits into "a" and "b". A single id uses a parameterized WHERE.
    /// Two or more ids are loaded into a randomly named temp table and joined, so a repeated id
    /// makes its INSERT fail on the primary key.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetProductStatusData(SqlString productTableName, SqlString wksGuids)
    {
        string queryStr = string.Empty;
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            #region Get Workstations Ids

            string arguments = wksGuids.ToString();

            //Remove any whitespaces
            arguments = arguments.Replace(" ", "");

            string[] guids = arguments.Split(',');

            // An empty list also counts as a single workstation: Split returns one empty string,
            // which matches no MachineId.
            bool isSingleWorkstation = (guids.Length == 1);

            conn.Open();

            if (isSingleWorkstation)
            {
                queryStr = string.Format("SELECT * FROM {0} WHERE MachineId=@machineId;", productTableName);
            }
            else
            {
                string tmptblName = Guid.NewGuid().ToString();
                tmptblName = tmptblName.Replace("-", "_");
                tmptblName = "GetProductStatusData_" + tmptblName;

                StringBuilder createTemp = new StringBuilder(128);
                // char(36) holds a GUID string written without braces, which is 36 characters
                // long.
                createTemp.AppendFormat("CREATE TABLE #{0} (MachineId char(36) PRIMARY KEY)", tmptblName);
                SqlCommand createTempTableCommand = CreateCommand(createTemp.ToString(), conn);
                createTempTableCommand.ExecuteNonQuery();
                // Add machine ids to temp table
                foreach (string id in guids)
                {
                    SqlCommand insertCommand = CreateCommand();
                    insertCommand.Connection = conn;
                    insertCommand.CommandText = string.Format("INSERT INTO #{0} (MachineId) VALUES (@machineId)", tmptblName);
                    insertCommand.Parameters.AddWithValue("@machineId", id);
                    insertCommand.ExecuteNonQuery();
                }

                queryStr = string.Format("SELECT * FROM {0} a INNER JOIN #{1} b ON a.MachineId=b.MachineId;", productTableName, tmptblName);
            }

            #endregion

            SqlCommand command = CreateCommand(queryStr, conn);
            if (isSingleWorkstation)
            {
                command.Parameters.AddWithValue("@machineId", guids[0]);
            }
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Runs caller-supplied query text and streams its results. Any failure, SQL or not, is caught
    /// and turned into a text message sent to the caller, so the procedure itself does not raise an
    /// error, and callers have to watch for that message instead.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetProductsStatusData(SqlString qryStatusData)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            try
            {
                using (SqlCommand command = CreateCommand())
                {
                    conn.Open();
                    command.Connection = conn;
                    command.CommandText = qryStatusData.ToString();
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
            catch (System.Data.SqlClient.SqlException)
            {
                SqlContext.Pipe.Send("Stored procedure GetProductsStatusData failed.");
                return;
            }
            catch (Exception)
            {
                SqlContext.Pipe.Send("Stored procedure GetProductsStatusData failed.");
                return;
            }
            finally
            {
                conn.Close();
            }
        }
    }


  
    /// <summary>
    /// Returns rows whose StatusFlags column contains every bit of flag. With flag 6 (binary 110),
    /// a value of 7 matches because 7 &amp; 6 = 6, while 4 does not because 4 &amp; 6 = 4. Flag 0
    /// matches every row, and a null flag matches none.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetWksAccordingFlag(SqlString tableName, SqlInt32 flag)
    {
        string coreFlags = tableName.ToString() + "_StatusFlags";
        string queryStr = string.Format("SELECT * FROM {0} WHERE (({1}&@flag)=@flag)", tableName.ToString(), coreFlags);

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(queryStr.ToString(), conn);
            command.Parameters.AddWithValue("@flag", flag);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Returns a command with no text and no connection; callers set both before executing. The
    /// shared timeout is already applied.
    /// </summary>
    private static SqlCommand CreateCommand()
    {
        return new SqlCommand { CommandTimeout = CommandTimeoutSeconds };
    }

    /// <summary>
    /// Returns a command with its text and connection set, plus the shared timeout. Parameters and
    /// CommandType are left to the caller.
    /// </summary>
    private static SqlCommand CreateCommand(string command, SqlConnection connection)
    {
        return new SqlCommand(command, connection) { CommandTimeout = CommandTimeoutSeconds };
    }

    /// <summary>
    /// Wraps a name in brackets and doubles any ']' so it stays part of the name: "a]b" becomes
    /// "[a]]b]". A dotted name such as "dbo.T" becomes the single identifier "[dbo.T]", not a
    /// schema-qualified name.
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
        return "[" + name.Replace("]", "]]") + "]";
    }

    // Quotes each name of a comma-separated column list.
    private static string QuoteIdentifierList(string names)
    {
        // Entries are trimmed before quoting, so "Name, Ip" gives "[Name],[Ip]".
        return string.Join(",", Array.ConvertAll(names.Split(','), c => QuoteIdentifier(c.Trim())));
    }

   
    /// <summary>
    /// Returns the product's row id from tbl_Owners; an empty result means the product is not
    /// registered.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void IsProductRegistered(SqlString productId)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {

            SqlCommand command = CreateCommand();
            command.Connection = conn;
            command.CommandText = "SELECT productId FROM tbl_Owners WHERE ProductId=@productId;";
            command.Parameters.AddWithValue("@productId", productId);

            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(command);
            conn.Close();
        }
    }

    /// <summary>
    /// Sends one row with a single NVarChar(128) column named items that holds every alias mapped
    /// to the product GUID, joined by commas: aliases A and B give "A,B", and no aliases give an
    /// empty string. The rows are read into a DataTable and the connection is closed before the
    /// record is sent.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetMappedProductItems(SqlString productGuid)
    {
        var mappedProductItems = string.Empty;
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            using (SqlCommand command = new SqlCommand("SELECT ProductAlias FROM tbl_Map WHERE ProductId=@productGuid;", conn))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                command.Parameters.AddWithValue("@productGuid", productGuid);
                SqlDataAdapter da = new SqlDataAdapter(command);
                DataTable dt = new DataTable("SIDs");
                da.Fill(dt);
                conn.Close();

                foreach (var row in dt.Rows)
                {
                    // The ?. operator guards only against a null reference. A database NULL
                    // arrives as DBNull, whose ToString is empty, so it adds an empty entry
                    // between commas.
                    mappedProductItems = mappedProductItems + ((DataRow)row)["ProductAlias"]?.ToString() + ",";
                }

                // TrimEnd removes the trailing comma left by the loop, together with any further
                // trailing commas that come from empty aliases.
                mappedProductItems = mappedProductItems.TrimEnd(',');

                var record = new SqlDataRecord(new SqlMetaData("items", SqlDbType.NVarChar, 128));
                record.SetSqlString(0, (SqlString)mappedProductItems);
                SqlContext.Pipe.Send(record);

            }
        }
    }



    /// <summary>
    /// Prepares a call to the LogToProductTables procedure by name. actionEventId is converted with
    /// ToSqlInt32 here, so a non-numeric string throws while LogProductEvent is still building its
    /// commands, before the transaction starts.
    /// </summary>
    private static SqlCommand GetLogToProductTablesCommand(SqlConnection conn, SqlGuid machineId, SqlString productId,
         SqlString actionEventId, SqlDateTime coreAgentLogTime, SqlString mappedLogTime, SqlString mappedActionEventId)
    {
        SqlCommand command = CreateCommand("LogToProductTables", conn);
        command.CommandType = CommandType.StoredProcedure;
        command.Parameters.AddWithValue("@machineId", machineId);
        command.Parameters.AddWithValue("@productGuidString", productId);
        command.Parameters.AddWithValue("@actionEventId", actionEventId.ToSqlInt32());
        command.Parameters.AddWithValue("@coreAgentLogTime", coreAgentLogTime);
        command.Parameters.AddWithValue("@mappedLogTime", mappedLogTime);
        command.Parameters.AddWithValue("@mappedActionEventId", mappedActionEventId);
       
       return command;
    }

    /// <summary>
    /// Prepares the UpsertLKSWatchEventItems call. mappedColumns is the comma-separated list of
    /// status item ids that the procedure splits into one upsert per item.
    /// </summary>
    private static SqlCommand GetUpsertLKSCommand(SqlConnection conn, string mappedColumns,
        SqlDateTime coreAgentLogTime, SqlString serverId)
    {
        SqlCommand command = CreateCommand("UpsertLKSWatchEventItems", conn);
        command.CommandType = CommandType.StoredProcedure;
        command.Parameters.AddWithValue("@items", mappedColumns);
        command.Parameters.AddWithValue("@coreAgentLogTime", coreAgentLogTime);
        command.Parameters.AddWithValue("@serverId", serverId);
        
        return command;
    }

    private static SqlCommand GetFilterIncomingEventCommand(SqlConnection conn, SqlGuid machineId,
         SqlString actionEventId, SqlInt32 productNumberId)
    {
        SqlCommand command = CreateCommand("FilterIncomingEvent", conn);
        command.CommandType = CommandType.StoredProcedure;
        command.Parameters.AddWithValue("@machineGuid", machineId);
        command.Parameters.AddWithValue("@actionEventId", actionEventId.ToSqlInt32());
        command.Parameters.AddWithValue("@productNumberId", productNumberId);
        return command;
    }

    private static SqlCommand GetLogEventCommand(SqlConnection conn, SqlGuid machineId, SqlString actionEventId,
          SqlInt32 productNumberId, SqlString productSequenceNumber, SqlDateTime coreAgentLogTime)
    {
        SqlCommand command = CreateCommand(
            "SET NOCOUNT ON; Declare @serverLogTime DATETIME Set @serverLogTime=CURRENT_TIMESTAMP" +
            " INSERT INTO tbl_LogEvents(MachineId, ActionEventId, ProductNumberId, LogTime, ProductSequenceNumber, ServerLogTime) VALUES (@machineId, @actionEventId, @productNumberId, @coreAgentLogTime, @productSequenceNumber, @serverLogTime);" +
            "SET @errorNumber = @@ERROR;" +
            " IF @errorNumber = 0 BEGIN SET @thisLogEventId = SCOPE_IDENTITY();END ", conn);

        command.Parameters.AddWithValue("@machineId", machineId);
        command.Parameters.AddWithValue("@actioneventId", actionEventId);
        command.Parameters.AddWithValue("@productNumberId", productNumberId);
        command.Parameters.AddWithValue("@coreAgentLogTime", coreAgentLogTime);
        command.Parameters.AddWithValue("@productSequenceNumber", productSequenceNumber);
        // The id output is BigInt, so the caller reads @thisLogEventId as an Int64.
        command.Parameters.Add("@thisLogEventId", SqlDbType.BigInt);
        command.Parameters["@thisLogEventId"].Direction = ParameterDirection.Output;
        command.Parameters.Add("@errorNumber", SqlDbType.Int);
        command.Parameters["@errorNumber"].Direction = ParameterDirection.Output;

        return command;
    }
    
    /// <summary>
    /// Upserts one machine's row in the status table derived from the product GUID:
    /// "{aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee}" becomes
    /// tblaaaaaaaa_bbbb_cccc_dddd_eeeeeeeeeeee_Status. The mapped names say which columns receive
    /// the agent log time and the action event id. When both are empty, nothing runs; otherwise an
    /// existing row is updated, or a new row with MachineId and the mapped columns is inserted.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void LogToProductTables(SqlGuid machineId, SqlString productGuidString,
        SqlString actionEventId, SqlDateTime coreAgentLogTime, SqlString mappedLogTime, SqlString mappedActionEventId)
    {
        SqlConnection conn = null;

        using (conn = new SqlConnection("context connection=true"))
        {
            string queyMappedLogTime = mappedLogTime.ToString();
            string queyMappedActionEventId = mappedActionEventId.ToString();

            if (!String.IsNullOrEmpty(queyMappedLogTime) || !String.IsNullOrEmpty(queyMappedActionEventId))
            {
                const string chUnwantedChars = "{}";
                StringBuilder tableName = new StringBuilder("tbl", 64);
                // Only braces at the ends are trimmed; the dashes inside the GUID are replaced
                // with underscores on the next line.
                tableName.Append(productGuidString.ToString().Trim(chUnwantedChars.ToCharArray()));
                tableName.Replace("-", "_");
                tableName.Append("_Status"); 

                var insertField = new List<string>(15);
                var updateField = new List<string>(15);
                var insertFieldValue = new List<string>(15);

                SqlCommand command = new SqlCommand();

                command.CommandType = CommandType.Text;
                command.Connection = conn;

                insertField.Add("MachineId");
                insertFieldValue.Add("@machineId");


                command.Parameters.AddWithValue("@machineId", machineId);

                // Example: mappedLogTime "T_Time" with an empty mappedActionEventId gives "INSERT
                // INTO <table> (MachineId,T_Time) VALUES (@machineId,@coreAgentLogTime);" and
                // "UPDATE <table> SET T_Time=@coreAgentLogTime WHERE MachineId=@machineId".
                if (!String.IsNullOrEmpty(queyMappedLogTime))
                {
                    insertField.Add(queyMappedLogTime);
                    updateField.Add(string.Format("{0}=@coreAgentLogTime", queyMappedLogTime));
                    insertFieldValue.Add("@coreAgentLogTime");
                    command.Parameters.AddWithValue("@coreAgentLogTime", coreAgentLogTime);
                }

                if (!String.IsNullOrEmpty(queyMappedActionEventId))
                {
                    insertField.Add(queyMappedActionEventId);
                    updateField.Add(string.Format("{0}=@actionEventId", queyMappedActionEventId));
                    insertFieldValue.Add("@actionEventId");                    
                    command.Parameters.AddWithValue("@actionEventId", actionEventId);
                }

                insertField.TrimExcess();
                updateField.TrimExcess();
                insertFieldValue.TrimExcess();

                string queryInsert = String.Format("INSERT INTO {0} ({1}) VALUES ({2});", tableName,
                    string.Join(",", insertField.ToArray()), string.Join(",", insertFieldValue.ToArray()));
                string queryUpdate = String.Format("UPDATE {0} SET {1} WHERE MachineId=@machineId",
                    tableName, string.Join(", ", updateField.ToArray()));

                // The chosen branch decides what happens to columns that are not mapped: on update
                // they keep their stored values, on insert they take the table's defaults.
                string queryString = String.Format(
                    "IF EXISTS (SELECT MachineId FROM {0} WHERE MachineId=@machineId) BEGIN {1} END ELSE " + 
                    " BEGIN {2} END",
                    tableName, queryUpdate, queryInsert);

                command.CommandText = queryString;
                conn.Open();
                command.ExecuteNonQuery();
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Stores one agent event and passes it on. It inserts the event, plus its XML extra data if
    /// any, and updates the product status row through LogToProductTables in the same transaction.
    /// After commit it records the changed columns through UpsertLKSWatchEventItems and runs
    /// FilterIncomingEvent with the new event id. It returns 0, or the number of a SqlException in
    /// the list below, which is returned instead of thrown; other errors are rethrown.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static Int32 LogProductEvent(SqlGuid machineId, SqlString actionEventId, SqlString productId,
        SqlDateTime coreAgentLogTime, SqlString productSequenceNumber,
        SqlXml extraDataXML, SqlString mappedLogTime, SqlString mappedActionEventId, SqlString mappedColumns, SqlInt32 productNumberId, SqlString serverId)
    {
        int errorNumber = 0;
        Int64 logEventId;

        SqlTransaction transaction = null;
        SqlCommand tableCommand = null;
        SqlCommand upsertLKSCommand = null;
        SqlCommand insertLogCommandW = null;
        SqlCommand logEventCommand = null;

        using (SqlConnection conn = new SqlConnection("context connection = true"))
        {
            try
            {
                conn.Open();
                logEventCommand = GetLogEventCommand(conn, machineId, actionEventId, productNumberId, productSequenceNumber, coreAgentLogTime);
                tableCommand = GetLogToProductTablesCommand(conn, machineId, productId, actionEventId, coreAgentLogTime, mappedLogTime, mappedActionEventId);
                upsertLKSCommand = GetUpsertLKSCommand(conn, mappedColumns.ToString(), coreAgentLogTime, serverId);
                insertLogCommandW = GetFilterIncomingEventCommand(conn, machineId, actionEventId, productNumberId);
                
                // The extra-data insert is appended to the same batch and guarded by @errorNumber,
                // so it runs only after a successful event insert and reuses @thisLogEventId.
                if (!String.IsNullOrEmpty(extraDataXML.Value))
                {
                    logEventCommand.CommandText +=
                        " IF @errorNumber = 0 BEGIN INSERT INTO tbl_LogExtraData(LogEventId, XMLData) VALUES (@thisLogEventId, @extraDataXML); END";
                    logEventCommand.Parameters.AddWithValue("@extraDataXML", extraDataXML);
                }

                // ReadUncommitted means this transaction takes no shared locks for its reads. The
                // transaction covers only the event insert and the status-table update.
                transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                logEventCommand.Transaction = transaction;
                logEventCommand.ExecuteNonQuery();

                //Get the ID of the sql-event
                logEventId = (Int64)logEventCommand.Parameters["@thisLogEventId"].Value;

                int logEventError = (Int32)logEventCommand.Parameters["@errorNumber"].Value;
                if (logEventError == 0)
                {
                    tableCommand.Transaction = transaction;
                    tableCommand.ExecuteNonQuery();
                }

                transaction.Commit();
                // Nulling transaction after commit keeps the catch blocks from rolling back a
                // finished transaction. It also means upsertLKSCommand below gets no transaction,
                // so the watch-item upsert and the filter step run on their own after the
                // committed unit.
                transaction = null;

                if (logEventError == 0)
                {
                    upsertLKSCommand.Transaction = transaction;
                    upsertLKSCommand.ExecuteNonQuery();
                }

                //filter on products too
                insertLogCommandW.Parameters.AddWithValue("@logEventId", logEventId);
                // The event id exists only at this point, so the parameter is added here rather
                // than when the command was built.
                insertLogCommandW.ExecuteNonQuery();
               
            }
            catch (SqlException ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                // Every error in the exception is scanned, and the first listed number found is
                // returned. Any other number leaves errorNumber at 0, and the exception is
                // rethrown.
                if (ex != null && ex.Errors != null)
                {
                    for (int i = 0; i < ex.Errors.Count; i++)
                    {
                        int serverer = ex.Errors[i].Number;
                        //SQL-generated  error 2601 is a ADO-conn.Execute PK error (only logevents-table)
                        if (serverer == 1205 || serverer == 2601 || serverer == 207 || serverer == 4615
                            || serverer == 210 || serverer == 241 || serverer == 245 || serverer == 295
                            || serverer == 6318 || serverer == 8169 || serverer == 11007)
                        {
                            errorNumber = serverer;
                            break;
                        }
                    }
                }

                if (errorNumber == 0)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
                if (logEventCommand != null)
                {
                    logEventCommand.Dispose();
                }
                if (tableCommand != null)
                {
                    tableCommand.Dispose();
                }
                if (upsertLKSCommand != null)
                {
                    upsertLKSCommand.Dispose();
                }
                if (insertLogCommandW != null)
                {
                    insertLogCommandW.Dispose();
                }
            }

        }

        //return the SQLError level– generally used for overflow checking
        return errorNumber;
    }

    /// <summary>
    /// Queues log events for deletion. It copies LogEventId and TransferDate from a caller-created
    /// temp table into tbl_EventsToBeDeleted, skipping ids already queued, and then drops the temp
    /// table, all in one serializable transaction. DeleteLogEventsFromEventsToDelete later
    /// processes the queue.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void MarkEventsTobeDeleted(SqlString tableName)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlTransaction tr = null;
            try
            {
                SqlCommand command = CreateCommand();
                command.Connection = conn;

                StringBuilder queryStrB = new StringBuilder(255);
                queryStrB.AppendFormat("INSERT INTO tbl_EventsToBeDeleted (LogEventId, TransferDate) SELECT b.LogEventId, b.TransferDate " +
                    "FROM #{0} b " +
                    " WHERE NOT EXISTS (SELECT LogEventId FROM tbl_EventsToBeDeleted WHERE tbl_EventsToBeDeleted.LogEventId=b.LogEventId); ", tableName.ToString());
                queryStrB.AppendFormat(" DROP TABLE #{0};", tableName.ToString());
                command.CommandText = queryStrB.ToString();

                conn.Open();
                tr = conn.BeginTransaction(IsolationLevel.Serializable);
                command.Transaction = tr;
                SqlContext.Pipe.ExecuteAndSend(command);
                tr.Commit();
            }
            catch (Exception ex)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }
                throw ex;
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

    }


    /// <summary>
    /// Returns every product id with its table name from tbl_Owners.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetProductTableNamesCache()
    {
        SqlConnection conn = null;
        SqlCommand cmd = null;
        string query = "SELECT ProductId, ProductTableName FROM tbl_Owners;";
        try
        {
            conn = new SqlConnection("context connection=true");
            cmd = new SqlCommand(query, conn);
            cmd.CommandType = CommandType.Text;
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            if (cmd != null)
            {
                cmd.Dispose();
                cmd = null;
            }
        }
    }

    
    /// <summary>
    /// Returns one row per registered product table with its column names joined by commas, leaving
    /// out MachineId, TmpStmp and WorkstationId. FOR XML PATH('') concatenates ",A,B", and STUFF
    /// removes the first character, so a table with columns MachineId, A and B gives "A,B".
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetAllProductTableColumnsCache()
    {
        SqlConnection conn = null;
        SqlCommand cmd = null;
        string query = ";with tblcols ([TableNames], [ColumnNames]) as " +
            "( " +
            "SELECT [TableNames] = OBJECT_NAME(c.object_id), [ColumnNames] = c.name FROM sys.columns c " +
            "WHERE Exists (Select ProductTableName FROM [tbl_Owners] WHERE OBJECT_NAME(c.object_id)=[tbl_Owners].ProductTableName ) " +
            ") " +
            "select distinct [TableNames], STUFF( " +
            " ( " +
            "select ',' + [ColumnNames] from tblcols as C1 " +
            " where C.[TableNames] = C1.[TableNames] AND (C1.[ColumnNames] <> N'MachineId' AND C1.[ColumnNames] <> N'TmpStmp' AND C1.[ColumnNames] <> N'WorkstationId') order by [TableNames] for xml path('') ),1,1,'') as [ColumnNames] " +
            "from tblcols as C;";
        try
        {
            conn = new SqlConnection("context connection=true");
            cmd = new SqlCommand(query, conn);
            cmd.CommandType = CommandType.Text;
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            if (cmd != null)
            {
                cmd.Dispose();
                cmd = null;
            }
        }
    }

    /// <summary>
    /// Registers a product by inserting its tbl_Owners row (id, version and table name) and a
    /// tbl_Products row for the same GUID, in one transaction, so either both rows are written or
    /// neither is. CreateProductTable calls this procedure by name inside its own transaction.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void RegisterProduct(SqlString productId, SqlString productVersion, SqlString productTableName)
    {
        SqlTransaction tr = null;
        using (SqlConnection conn = new SqlConnection("context connection = true"))
        {
            try
            {
                string queryString = "INSERT INTO tbl_Owners (ProductId, ProductVersion, ProductTableName) VALUES (@productId, @productVersion, @productTableName)";

                SqlCommand command = CreateCommand(queryString, conn);

                if (conn.State == ConnectionState.Closed)
                    conn.Open();

                tr = conn.BeginTransaction();
                command.Transaction = tr;
                command.Parameters.AddWithValue("@productId", productId);
                command.Parameters.AddWithValue("@productVersion", productVersion);
                command.Parameters.AddWithValue("@productTableName", productTableName);

                command.CommandText = queryString;
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();

                string queryString2 = "INSERT INTO tbl_Products (ProductGuid) VALUES (@productId);";

                SqlCommand command2 = CreateCommand(queryString2, conn);

                command2.Transaction = tr;
                command2.Parameters.AddWithValue("@productId", productId);

                command2.CommandText = queryString2;
                command2.CommandType = CommandType.Text;
                command2.ExecuteNonQuery();

                tr.Commit();
            }
            catch (Exception ex)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }
                throw ex;
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }
    }


    /// <summary>
    /// Removes the machines listed in a caller-created temp table from the database. It deletes
    /// their alert links, alerts left with no machine, and the log extra data, matches and
    /// deletion-queue rows of their events. It then deletes their rows from every table with a
    /// MachineId column except a fixed skip list, with the core workstation table last. All deletes
    /// run as one batch in one serializable transaction. nRows receives the row count that
    /// ExecuteNonQuery reports for the batch.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void RemoveWks(SqlString tmpTblName, SqlString coreTableName, out Int32 nRows)
    {
        nRows = 0;
        string coreTblQuery = null;

        // append all table
        StringBuilder strBld = new StringBuilder(1024);

        SqlConnection conn = null;
        SqlCommand command = null;
        SqlTransaction tr = null;
        SqlDataReader reader = null;

        strBld.Append("DECLARE @deletedRec TABLE ");

        strBld.Append("( ");
        strBld.Append("AlertId bigint ");
        strBld.Append(") ");


        // OUTPUT captures the alert ids of the deleted links into @deletedRec. The next DELETE
        // removes those alerts only when no machine link is left, so an alert also linked to a
        // machine that is not being removed survives.
        strBld.AppendFormat("DELETE FROM tbl_AlertMachines OUTPUT DELETED.AlertId INTO @deletedRec WHERE EXISTS (SELECT MachineId FROM #{0} WHERE #{0}.MachineId = tbl_AlertMachines.MachineId);",
            tmpTblName);

        strBld.Append("DELETE FROM tbl_Alerts ");
        strBld.Append("WHERE Exists (SELECT AlertId FROM @deletedRec as dr WHERE dr.AlertId=tbl_Alerts.AlertId ) AND NOT EXISTS (SELECT AlertId FROM tbl_AlertMachines WHERE tbl_AlertMachines.AlertId=tbl_Alerts.AlertId); ");

        // These three deletes find their rows through tbl_LogEvents, which has a MachineId column
        // and is deleted by the loop below. They are appended first so they run while the events
        // still exist.
        strBld.AppendFormat("DELETE FROM tbl_LogExtraData WHERE exists (SELECT LogEventId FROM tbl_LogEvents WHERE exists (SELECT MachineId FROM #{0} where #{0}.MachineId=tbl_LogEvents.MachineId) and tbl_LogEvents.LogEventId=tbl_LogExtraData.LogEventId);", tmpTblName.ToString());
        strBld.AppendFormat("DELETE FROM tbl_MatchedEvents WHERE exists (SELECT LogEventId FROM tbl_LogEvents WHERE exists (SELECT MachineId FROM #{0} where #{0}.MachineId=tbl_LogEvents.MachineId) and tbl_LogEvents.LogEventId=tbl_MatchedEvents.LogEventId);", tmpTblName.ToString());
        strBld.AppendFormat("DELETE FROM tbl_EventsToBeDeleted WHERE exists (SELECT LogEventId FROM tbl_LogEvents WHERE exists (SELECT MachineId FROM #{0} where #{0}.MachineId=tbl_LogEvents.MachineId) and tbl_LogEvents.LogEventId=tbl_EventsToBeDeleted.LogEventId);", tmpTblName.ToString());
                

        // Lists every table that has a column named MachineId. string.Format without arguments
        // returns the text unchanged.
        string qryStr = string.Format(@"SELECT t.name AS Name FROM sys.tables AS t INNER JOIN sys.columns c ON t.OBJECT_ID = c.OBJECT_ID WHERE c.name = 'MachineId'");

        try
        {
            conn = new SqlConnection("context connection=true");
            command = CreateCommand(qryStr, conn);
            conn.Open();
            reader = command.ExecuteReader();
            while (reader.Read())
            {
                string coreTblName = reader.GetString(0);

                // Need to skip some tables
                if (coreTblName == tmpTblName.ToString() || coreTblName == "tbl_Workstations" ||
                    coreTblName == "tbl_TaskScheduledWorkstations" || coreTblName == "tbl_TaskActionInfo" ||
                    coreTblName == "tbl_TaskActionLog" || coreTblName == "tbl_TaskQueue" ||
                    coreTblName == "tbl_Tasks" || coreTblName == "tbl_TaskBackoff" || coreTblName == "tbl_TaskActionResult")
                    continue;

                // The core workstation table
                if (coreTblName == coreTableName.ToString())
                {
                    // The core table's delete is held back and appended after all the others, so
                    // it is the last statement of the batch.
                    coreTblQuery = string.Format("DELETE FROM {0} WHERE EXISTS (SELECT MachineId FROM #{1} WHERE #{1}.MachineId={0}.MachineId);", coreTblName, tmpTblName.ToString());
                    continue;
                }

                // The remaining tables are deleted in the order sys.tables returns them, which
                // this query does not fix.
                strBld.AppendFormat("DELETE FROM {0} WHERE EXISTS (SELECT MachineId FROM #{1} where #{1}.MachineId={0}.Machineid);", coreTblName, tmpTblName.ToString());

            }
            // The reader must be closed before the delete batch runs on the same connection,
            // because that connection can serve only one open reader or command at a time.
            reader.Close();
            if (coreTblQuery != null)
                strBld.Append(coreTblQuery);

            command = CreateCommand(strBld.ToString(), conn);
            tr = conn.BeginTransaction(System.Data.IsolationLevel.Serializable);
            command.Transaction = tr;
            nRows = command.ExecuteNonQuery();
            // commit transaction
            tr.Commit();
        }
        catch (Exception)
        {
            tr.Rollback();
            throw;
        }
        finally
        {
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
            if (command != null)
            {
                command.Dispose();
            }
            if (reader != null)
            {
                reader.Close();
                reader.Dispose();
            }
        }

    }

    /// <summary>
    /// Appends one transition row with the activity type, the old and new ids and the current local
    /// time. ExecuteAndSend returns nothing visible because NOCOUNT is on and the statement is an
    /// INSERT.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void InsertWorkstationTransitions(SqlChars activityType, SqlString newWksId,
       SqlString oldWksIds)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand();
            try
            {
                command.CommandText =
                    "SET NOCOUNT ON;" +
                    "INSERT INTO tbl_WksTransitionLog (ActivityType, OldId, NewId, LogTime) VALUES(@actType,@oldIds,@newId, @coreAgentLogTime)";
                command.Parameters.AddWithValue("@actType", activityType);
                command.Parameters.AddWithValue("@oldIds", oldWksIds);
                command.Parameters.AddWithValue("@newId", newWksId);
                command.Parameters.AddWithValue("@coreAgentLogTime", DateTime.Now);
                command.Connection = conn;
                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(command);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void Sys_GetTableColumns(SqlString tblNames)
    {
        StringBuilder query = new StringBuilder(512);
        query.Append("SELECT DISTINCT [Column Name] = c.name, [Description] = ex.value ");
        query.Append("FROM sys.columns c ");
        query.Append("LEFT OUTER JOIN sys.extended_properties ex ");
        query.Append("ON ex.major_id = c.object_id AND ex.minor_id = c.column_id AND ex.name = 'MS_Description'");
        query.Append("WHERE OBJECTPROPERTY(c.object_id, 'IsMsShipped')=0 ");
        StringBuilder argStr = new StringBuilder(512);

        string[] tables = tblNames.ToString().Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < tables.Length; i++)
        {
            argStr.Append("@table");
            argStr.Append(i);
            argStr.Append(",");
        }
       
        // Removes the comma left after the last parameter name.
        if (argStr.Length > 0)
        {
            argStr.Remove(argStr.Length - 1, 1);
        }

        string filter = string.Format("AND OBJECT_NAME(c.object_id) IN ( {0} );", argStr.ToString());
        query.Append(filter);

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand command = CreateCommand(query.ToString(), conn);
            for (int i = 0; i < tables.Length; i++)
            {
                command.Parameters.AddWithValue("@table" + i, tables[i]);
            }
            conn.Open();
            // One record object is reused for every row; only field 0 is rewritten before each
            // SendResultsRow.
            SqlDataRecord record = new SqlDataRecord(new SqlMetaData("Column Name", SqlDbType.NVarChar, 128), new SqlMetaData("Description", SqlDbType.NVarChar, 50));
            SqlContext.Pipe.SendResultsStart(record);
            SqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                record.SetString(0, (string)reader["Column Name"]);
                SqlContext.Pipe.SendResultsRow(record);
            }
            SqlContext.Pipe.SendResultsEnd();
            conn.Close();
        }
    }

    /// <summary>
    /// Upserts a task by TaskGuid and returns its TaskId as the single result value. On update,
    /// each CASE keeps the stored value when the argument is null, so a null leaves that field as
    /// it was. On insert, nulls are stored as given. The insert path returns SCOPE_IDENTITY(), a
    /// numeric, while the update path returns TaskId as stored.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void AddOrUpdateTask(SqlGuid taskGuid, SqlInt32 taskActionInfoId, SqlDateTime createdTime,
        SqlString name, SqlBoolean isScheduled, SqlString owner, SqlInt32 displayOptions, SqlString groupName,
        SqlXml actionData, SqlInt32 behaviourRetryTime, SqlInt32 behaviourTimeLimit, SqlInt32 behaviourParallelWorkstations,
        SqlInt32 behaviourAttributes, SqlInt32 processingAttributes, SqlInt32 tense)
    {
        SqlTransaction tr = null;
        SqlConnection conn = null;
        SqlCommand comm = null;
        try
        {
            StringBuilder queryStr = new StringBuilder();
            queryStr.AppendLine("IF EXISTS (SELECT [TaskId] FROM [tbl_Tasks] WHERE TaskGuid = @taskGuid)");
            queryStr.AppendLine("BEGIN");
            queryStr.AppendLine("UPDATE [tbl_Tasks] SET");
            queryStr.AppendLine("[TaskActionInfoId] = (CASE WHEN @taskActionInfoId IS NULL THEN TaskActionInfoId ELSE @taskActionInfoId END),");
            queryStr.AppendLine("[CreatedTime] = (CASE WHEN @createdTime IS NULL THEN CreatedTime ELSE @createdTime END),");
            queryStr.AppendLine("[Name] = (CASE WHEN @name IS NULL THEN Name ELSE @name END),");
            queryStr.AppendLine("[IsScheduled] = (CASE WHEN @isScheduled IS NULL THEN IsScheduled ELSE @isScheduled END),");
            queryStr.AppendLine("[Owner] = (CASE WHEN @owner IS NULL THEN [Owner] ELSE @owner END),");
            queryStr.AppendLine("[DisplayOptions] = (CASE WHEN @displayOptions IS NULL THEN DisplayOptions ELSE @displayOptions END),");
            queryStr.AppendLine("[GroupName] = (CASE WHEN @groupName IS NULL THEN GroupName ELSE @groupName END),");
            queryStr.AppendLine("[ActionData] = (CASE WHEN @actionData IS NULL THEN ActionData ELSE @actionData END),");
            queryStr.AppendLine("[BehaviourRetryTime] = (CASE WHEN @behaviourRetryTime IS NULL THEN BehaviourRetryTime ELSE @behaviourRetryTime END),");
            queryStr.AppendLine("[BehaviourTimeLimit] = (CASE WHEN @behaviourTimeLimit IS NULL THEN BehaviourTimeLimit ELSE @behaviourTimeLimit END),");
            queryStr.AppendLine("[BehaviourParallelWorkstations] = (CASE WHEN @behaviourParallelWorkstations IS NULL THEN BehaviourParallelWorkstations ELSE @behaviourParallelWorkstations END),");
            queryStr.AppendLine("[BehaviourAttributes] = (CASE WHEN @behaviourAttributes IS NULL THEN BehaviourAttributes ELSE @behaviourAttributes END),");
            queryStr.AppendLine("[ProcessingAttributes] = (CASE WHEN @processingAttributes IS NULL THEN ProcessingAttributes ELSE @processingAttributes END),");
            queryStr.AppendLine("[Tense] = (CASE WHEN @tense IS NULL THEN Tense ELSE @tense END)");
            queryStr.AppendLine("WHERE TaskGuid = @taskGuid");
            // After the UPDATE, the separate SELECT supplies the existing TaskId, so both branches
            // produce one id row for ExecuteAndSend to pass on.
            queryStr.AppendLine("SELECT [TaskId] FROM [tbl_Tasks] WHERE [TaskGuid] = @taskGuid");
            queryStr.AppendLine("END");
            queryStr.AppendLine("ELSE");
            queryStr.AppendLine("BEGIN");
            queryStr.AppendLine("INSERT INTO [tbl_Tasks] ([TaskGuid], [TaskActionInfoId], [CreatedTime], [Name],");
            queryStr.AppendLine("[IsScheduled], [Owner], [DisplayOptions], [GroupName], [ActionData],");
            queryStr.AppendLine("[BehaviourRetryTime], [BehaviourTimeLimit], [BehaviourParallelWorkstations],");
            queryStr.AppendLine("[BehaviourAttributes], [ProcessingAttributes], [Tense])");
            queryStr.AppendLine("VALUES(@taskGuid, @taskActionInfoId, @createdTime, @name, @isScheduled, @owner,");
            queryStr.AppendLine("@displayOptions, @groupName, @actionData, @behaviourRetryTime, @behaviourTimeLimit,");
            queryStr.AppendLine("@behaviourParallelWorkstations, @behaviourAttributes, @processingAttributes, @tense)");
            queryStr.AppendLine("SELECT SCOPE_IDENTITY()");
            queryStr.AppendLine("END");

            using (conn = new SqlConnection("context connection = true"))
            {
                using (comm = new SqlCommand(queryStr.ToString(), conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddWithValue("@taskGuid", taskGuid);
                    comm.Parameters.AddWithValue("@taskActionInfoId", taskActionInfoId);
                    comm.Parameters.AddWithValue("@createdTime", createdTime);
                    comm.Parameters.AddWithValue("@name", name);
                    comm.Parameters.AddWithValue("@isScheduled", isScheduled);
                    comm.Parameters.AddWithValue("@owner", owner);
                    comm.Parameters.AddWithValue("@displayOptions", displayOptions);
                    comm.Parameters.AddWithValue("@groupName", groupName);
                    comm.Parameters.AddWithValue("@actionData", actionData);
                    comm.Parameters.AddWithValue("@behaviourRetryTime", behaviourRetryTime);
                    comm.Parameters.AddWithValue("@behaviourTimeLimit", behaviourTimeLimit);
                    comm.Parameters.AddWithValue("@behaviourParallelWorkstations", behaviourParallelWorkstations);
                    comm.Parameters.AddWithValue("@behaviourAttributes", behaviourAttributes);
                    comm.Parameters.AddWithValue("@processingAttributes", processingAttributes);
                    comm.Parameters.AddWithValue("@tense", tense);

                    conn.Open();
                    // The check and the write share one read-committed transaction, which is
                    // committed after the result has been sent.
                    tr = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    comm.Transaction = tr;
                    SqlContext.Pipe.ExecuteAndSend(comm);
                    tr.Commit();
                }
            }
        }
        catch (Exception ex)
        {
            if (tr != null)
            {
                tr.Rollback();
            }
            throw ex;
        }
        finally
        {
            if (conn != null && conn.State != ConnectionState.Closed)
            {
                conn.Close();
                conn.Dispose();
            }
            if (comm != null)
            {
                comm.Dispose();
            }
        }
    }

    /// <summary>
    /// Upserts a task action keyed by the triple ActionId, ProductId and ServerId, with the same
    /// keep-if-null rule and id result as AddOrUpdateTask. If any key argument is null, the
    /// equality test with NULL is not true, so a new row is inserted. In the UPDATE, the key
    /// columns are set to the values they were matched on, which leaves them unchanged.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void AddOrUpdateTaskActionInfo(SqlString actionId, SqlInt32 productId, SqlGuid serverId, 
        SqlInt32 retryTime, SqlInt32 timeLimit, SqlInt32 recommendedParallelWorkstations, 
        SqlInt32 attributes, SqlInt32 editableAttributes, SqlInt32 visibleAttributes)
    {
        SqlTransaction tr = null;
        SqlConnection conn = null;
        SqlCommand comm = null;
        try
        {
            StringBuilder queryStr = new StringBuilder();

            queryStr.AppendLine("IF EXISTS (SELECT [TaskActionInfoId] FROM [tbl_TaskActionInfo]");
            queryStr.AppendLine("WHERE ([ActionId] = @actionId AND [ProductId] = @productId AND [ServerId] = @serverId)) ");
            queryStr.AppendLine("BEGIN");
            queryStr.AppendLine("UPDATE [tbl_TaskActionInfo] SET");
            queryStr.AppendLine("[ActionId] = (CASE WHEN @actionId IS NULL THEN ActionId ELSE @actionId END),");
            queryStr.AppendLine("[ProductId] = (CASE WHEN @productId IS NULL THEN ProductId ELSE @productId END),");
            queryStr.AppendLine("[ServerId] = (CASE WHEN @serverId IS NULL THEN ServerId ELSE @serverId END),");
            queryStr.AppendLine("[RetryTime] = (CASE WHEN @retryTime IS NULL THEN RetryTime ELSE @retryTime END),");
            queryStr.AppendLine("[TimeLimit] = (CASE WHEN @timeLimit IS NULL THEN TimeLimit ELSE @timeLimit END),");
            queryStr.AppendLine("[RecommendedParallelWorkstations] = (CASE WHEN @recommendedParallelWorkstations IS NULL THEN RecommendedParallelWorkstations ELSE @recommendedParallelWorkstations END),");
            queryStr.AppendLine("[Attributes] = (CASE WHEN @attributes IS NULL THEN Attributes ELSE @attributes END),");
            queryStr.AppendLine("[EditableAttributes] = (CASE WHEN @editableAttributes IS NULL THEN EditableAttributes ELSE @editableAttributes END),");
            queryStr.AppendLine("[VisibleAttributes] = (CASE WHEN @visibleAttributes IS NULL THEN VisibleAttributes ELSE @visibleAttributes END)");
            queryStr.AppendLine("WHERE ([ActionId] = @actionId AND [ProductId] = @productId AND [ServerId] = @serverId)");
            queryStr.AppendLine("SELECT [TaskActionInfoId] FROM [tbl_TaskActionInfo] WHERE ([ActionId] = @actionId AND [ProductId] = @productId AND [ServerId] = @serverId)");
            queryStr.AppendLine("END");
            queryStr.AppendLine("ELSE");
            queryStr.AppendLine("BEGIN");
            queryStr.AppendLine("INSERT INTO [tbl_TaskActionInfo]");
            queryStr.AppendLine("([ActionId], [ProductId], [ServerId], [RetryTime], [TimeLimit],");
            queryStr.AppendLine("[RecommendedParallelWorkstations], [Attributes], [EditableAttributes], [VisibleAttributes])");
            queryStr.AppendLine("VALUES (@actionId, @productId, @serverId, @retryTime, @timeLimit, ");
            queryStr.AppendLine("@recommendedParallelWorkstations, @attributes, @editableAttributes, @visibleAttributes)");
            queryStr.AppendLine("SELECT SCOPE_IDENTITY()");
            queryStr.AppendLine("END");

            using (conn = new SqlConnection("context connection = true"))
            {
                using (comm = new SqlCommand(queryStr.ToString(), conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddWithValue("@actionId", actionId);
                    comm.Parameters.AddWithValue("@productId", productId);
                    comm.Parameters.AddWithValue("@serverId", serverId);
                    comm.Parameters.AddWithValue("@retryTime", retryTime);
                    comm.Parameters.AddWithValue("@timeLimit", timeLimit);
                    comm.Parameters.AddWithValue("@recommendedParallelWorkstations", recommendedParallelWorkstations);
                    comm.Parameters.AddWithValue("@attributes", attributes);
                    comm.Parameters.AddWithValue("@editableAttributes", editableAttributes);
                    comm.Parameters.AddWithValue("@visibleAttributes", visibleAttributes);

                    conn.Open();
                    tr = conn.BeginTransaction();
                    comm.Transaction = tr;
                    SqlContext.Pipe.ExecuteAndSend(comm);
                    tr.Commit();
                }
            }
        }
        catch (Exception ex)
        {
            if (tr != null)
            {
                tr.Rollback();
            }
            throw ex;
        }
        finally
        {
            if (conn != null && conn.State != ConnectionState.Closed)
            {
                conn.Close();
                conn.Dispose();
            }
            if (comm != null)
            {
                comm.Dispose();
            }
        }
    }

    /// <summary>
    /// Deletes a task by its GUID in its own transaction. An unknown GUID deletes nothing and
    /// raises no error.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void DeleteTask(SqlGuid taskGuid)
    {
        SqlTransaction tr = null;
        SqlConnection conn = null;
        SqlCommand comm = null;
        try
        {
            string queryStr = "DELETE FROM [tbl_tasks] WHERE TaskGuid = @taskGuid";

            using (conn = new SqlConnection("context connection = true"))
            {
                using (comm = new SqlCommand(queryStr, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddWithValue("@taskGuid", taskGuid);

                    conn.Open();
                    tr = conn.BeginTransaction();
                    comm.Transaction = tr;
                    comm.ExecuteNonQuery();
                    tr.Commit();
                }
            }
        }
        catch (Exception ex)
        {
            if (tr != null)
            {
                tr.Rollback();
            }
            throw ex;
        }
        finally
        {
            if (conn != null && conn.State != ConnectionState.Closed)
            {
                conn.Close();
                conn.Dispose();
            }
            if (comm != null)
            {
                comm.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns the ProductId for a product GUID, first inserting a tbl_Products row when none
    /// exists, so one value always comes back on success. A new id comes from SCOPE_IDENTITY() as a
    /// numeric.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void GetExistingOrNewProductId(SqlString productGuid)
    {
        SqlTransaction tr = null;
        SqlConnection conn = null;
        SqlCommand comm = null;
        try
        {
            StringBuilder queryStr = new StringBuilder();
            queryStr.AppendLine("IF EXISTS (SELECT [ProductId] FROM [tbl_Products]");
            queryStr.AppendLine("WHERE [ProductGuid] = @productGuid)");
            queryStr.AppendLine("BEGIN");
            queryStr.AppendLine("SELECT [ProductId] FROM [tbl_Products] WHERE [ProductGuid] = @productGuid");
            queryStr.AppendLine("END");
            queryStr.AppendLine("ELSE");
            queryStr.AppendLine("BEGIN");
            queryStr.AppendLine("INSERT INTO [tbl_Products] ([ProductGuid]) VALUES (@productGuid)");
            queryStr.AppendLine("SELECT SCOPE_IDENTITY()");
            queryStr.AppendLine("END");

            using (conn = new SqlConnection("context connection = true"))
            {
                using (comm = new SqlCommand(queryStr.ToString(), conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddWithValue("@productGuid", productGuid);

                    conn.Open();
                    tr = conn.BeginTransaction();
                    comm.Transaction = tr;
                    SqlContext.Pipe.ExecuteAndSend(comm);
                    tr.Commit();
                }
            }
        }
        catch (Exception ex)
        {
            if (tr != null)
            {
                tr.Rollback();
            }
            throw ex;
        }
        finally
        {
            if (conn != null && conn.State != ConnectionState.Closed)
            {
                conn.Close();
                conn.Dispose();
            }
            if (comm != null)
            {
                comm.Dispose();
            }
        }
    }

    /// <summary>
    /// Appends one row to the task action log and upserts the per-workstation result for
    /// (WorkstationId, TaskId), both in one read-committed transaction. On update, null arguments
    /// keep the stored values. startTime and finishTime go only to the result row, and actionTime
    /// only to the log row.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void LogTaskActionEntry(SqlInt32 taskId, SqlInt64 workstationId, SqlDateTime actionTime, SqlInt32 actionType,
        SqlInt32 resultCode, SqlDateTime startTime, SqlDateTime finishTime, SqlXml actionData)
    {
        SqlTransaction tr = null;
        SqlConnection conn = null;
        SqlCommand comm = null;
        try
        {
            StringBuilder queryStr = new StringBuilder();
            queryStr.AppendLine("INSERT INTO [tbl_TaskActionLog]([TaskId], [WorkstationId],");
            queryStr.AppendLine("[ActionTime], [ActionType], [ResultCode], [ActionData]) VALUES (@taskId,");
            queryStr.AppendLine("@workstationId, @actionTime, @actionType, @resultCode, @actionData)");

            StringBuilder queryStr1 = new StringBuilder();
            queryStr1.AppendLine("IF EXISTS (SELECT [WorkstationId] FROM [tbl_TaskActionResult] WHERE");
            queryStr1.AppendLine("[WorkstationId] = @workstationId AND [TaskId] = @taskId)");
            queryStr1.AppendLine("BEGIN");
            queryStr1.AppendLine("UPDATE [tbl_TaskActionResult] SET");
            queryStr1.AppendLine("[TaskId] = (CASE WHEN @taskId IS NULL THEN TaskId ELSE @taskId END),");
            queryStr1.AppendLine("[WorkstationId] = (CASE WHEN @workstationId IS NULL THEN WorkstationId ELSE @workstationId END),");
            queryStr1.AppendLine("[StartTime] = (CASE WHEN @startTime IS NULL THEN StartTime ELSE @startTime END),");
            queryStr1.AppendLine("[FinishTime] = (CASE WHEN @finishTime IS NULL THEN FinishTime ELSE @finishTime END),");
            queryStr1.AppendLine("[ResultCode] = (CASE WHEN @resultCode IS NULL THEN ResultCode ELSE @resultCode END),");
            queryStr1.AppendLine("[ActionType] = (CASE WHEN @actionType IS NULL THEN ActionType ELSE @actionType END),");
            queryStr1.AppendLine("[ActionData] = (CASE WHEN @actionData IS NULL THEN ActionData ELSE @actionData END)");
            queryStr1.AppendLine("WHERE [WorkstationId] = @workstationId AND [TaskId] = @taskId");
            queryStr1.AppendLine("END");
            queryStr1.AppendLine("ELSE");
            queryStr1.AppendLine("BEGIN");
            queryStr1.AppendLine("INSERT INTO [tbl_TaskActionResult]([TaskId], [WorkstationId],");
            queryStr1.AppendLine("[StartTime], [FinishTime], [ActionType], [ResultCode], [ActionData])");
            queryStr1.AppendLine("VALUES (@taskId, @workstationId, @startTime, @finishTime, @actionType,");
            queryStr1.AppendLine("@resultCode, @actionData)");
            queryStr1.AppendLine("END");

            string queryString = queryStr.ToString() + queryStr1.ToString();

            using (conn = new SqlConnection("context connection = true"))
            {
                using (comm = new SqlCommand(queryString, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddWithValue("@taskId", taskId);
                    comm.Parameters.AddWithValue("@workstationId", workstationId);
                    comm.Parameters.AddWithValue("@ActionTime", actionTime);
                    comm.Parameters.AddWithValue("@ActionType", actionType);
                    comm.Parameters.AddWithValue("@ResultCode", resultCode);
                    comm.Parameters.AddWithValue("@ActionData", actionData);
                    comm.Parameters.AddWithValue("@StartTime", startTime);
                    comm.Parameters.AddWithValue("@FinishTime", finishTime);

                    conn.Open();
                    tr = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    comm.Transaction = tr;
                    comm.ExecuteNonQuery();
                    tr.Commit();
                }
            }
        }
        catch (Exception ex)
        {
            if (tr != null)
            {
                tr.Rollback();
            }
            throw ex;
        }
        finally
        {
            if (conn != null && conn.State != ConnectionState.Closed)
            {
                conn.Close();
                conn.Dispose();

            }
            if (comm != null)
            {
                comm.Dispose();
            }
        }
    }




    /// <summary>
    /// Removes only the tbl_Owners row; the product table and its tbl_Products row stay.
    /// DeleteProductTable is the procedure that drops the table.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UnRegisterProduct(SqlString productId)
    {
        using (SqlConnection conn = new SqlConnection("context connection = true"))
        {
            SqlCommand command = CreateCommand("DELETE FROM tbl_Owners WHERE ProductId=@productId", conn);
            command.Parameters.AddWithValue("@productId", productId);
            conn.Open();
            command.ExecuteNonQuery();
            conn.Close();
        }
    }

    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpsertLKSWatchEventItems(SqlChars items, SqlDateTime coreAgentLogTime, SqlString serverId)
    {
        var sqlItems = new string(items.Value, 0, items.Value.Length);
        var itemsArray = sqlItems.Split(',');
        string query = string.Empty;

        string queryInsert = string.Empty;
        string queryUpdate = string.Empty;

        int itemIndex = 0;
        foreach (var item in itemsArray)
        {
            // itemIndex here and the parameter loop below both count from 0 over the same array,
            // so the block for entry i uses the value added as "@item" + i.
            string itemParameter = "@item" + itemIndex++;
            queryInsert = string.Format("INSERT INTO tbl_LKSWatchEventItems (LogEventsChangeTime, StatusItemId, ServerId) VALUES (@coreAgentLogTime, {0}, @serverId);", itemParameter);
            queryUpdate = string.Format("UPDATE tbl_LKSWatchEventItems SET LogEventsChangeTime=@coreAgentLogTime WHERE StatusItemId={0} AND ServerId=@serverId;", itemParameter);
            query +=
                string.Format("IF EXISTS (SELECT 1 FROM tbl_LKSWatchEventItems WHERE StatusItemId={0} AND ServerId=@serverId) BEGIN ", itemParameter) +
                queryUpdate + " END ELSE BEGIN " + queryInsert + "END;";
        }

        string queryString = "SET NOCOUNT ON;" + query;

        SqlConnection conn = null;
        SqlCommand command = null;
        try
        {
            conn = new SqlConnection("context connection=true");
            command = CreateCommand();

            command.Connection = conn;
            command.CommandText = queryString;
            command.CommandType = CommandType.Text;
            command.Parameters.AddWithValue("@coreAgentLogTime", coreAgentLogTime);
            command.Parameters.AddWithValue("@serverId", serverId);
            for (int i = 0; i < itemsArray.Length; i++)
            {
                command.Parameters.AddWithValue("@item" + i, itemsArray[i]);
            }
            conn.Open();
            command.ExecuteNonQuery();
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (command != null)
            {
                command.Dispose();
            }
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
        }
    }

    /// <summary>
    /// Performs the same per-item upsert as UpsertLKSWatchEventItems, on tbl_LKSWatchStatusItems
    /// with StatusChangeTime. One specific item id gets a different UPDATE, which targets rows of
    /// other servers, while its existence check still looks at this server.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpsertLKSWatchStatusItems(SqlChars items, SqlDateTime statusChangeTime, SqlString serverId)
    {
        var sqlItems = new string(items.Value, 0, items.Value.Length);
        var itemsArray = sqlItems.Split(',');
        string query = string.Empty;

        string queryInsert = string.Empty;
        string queryUpdate = string.Empty;

        int itemIndex = 0;
        foreach (var item in itemsArray)
        {
            string itemParameter = "@item" + itemIndex++;
            queryInsert = string.Format("INSERT INTO tbl_LKSWatchStatusItems (StatusChangeTime, StatusItemId, ServerId) VALUES (@statusChangeTime, {0}, @serverId);", itemParameter);
            // For that item, when a row already exists for this server, the block stamps the
            // item's rows of every other server and leaves this server's row as it is. When no row
            // exists for this server, it inserts one.
            if (item == "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_ServerId")
            {
                queryUpdate = string.Format("UPDATE tbl_LKSWatchStatusItems SET StatusChangeTime=@statusChangeTime WHERE StatusItemId={0} AND ServerId<>@serverId;", itemParameter);
            }
            else
            {
                queryUpdate = string.Format("UPDATE tbl_LKSWatchStatusItems SET StatusChangeTime=@statusChangeTime WHERE StatusItemId={0} AND ServerId=@serverId;", itemParameter);
            }

            query +=
                string.Format("IF EXISTS (SELECT 1 FROM tbl_LKSWatchStatusItems WHERE StatusItemId={0} AND ServerId=@serverId) BEGIN ", itemParameter) +
                queryUpdate + " END ELSE BEGIN " + queryInsert + "END;";
        }

        string queryString = "SET NOCOUNT ON;" + query;

        SqlConnection conn = null;
        SqlCommand command = null;
        try
        {
            conn = new SqlConnection("context connection=true");
            command = CreateCommand();
            
            command.Connection = conn;
            command.CommandText = queryString;
            command.CommandType = CommandType.Text;
            command.Parameters.AddWithValue("@statusChangeTime", statusChangeTime);
            command.Parameters.AddWithValue("@serverId", serverId);
            for (int i = 0; i < itemsArray.Length; i++)
            {
                command.Parameters.AddWithValue("@item" + i, itemsArray[i]);
            }
            conn.Open();
            command.ExecuteNonQuery();
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (command != null)
            {
                command.Dispose();
            }
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
        }
    }

    /// <summary>
    /// Sets the version of one registered product. An unknown id updates nothing and raises no
    /// error. UpdateTableDefinition calls this procedure by name inside its transaction.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpdateProductVersionNumber(SqlString prodId, SqlString newVersion)
    {
        using (SqlConnection conn = new SqlConnection("context connection = true"))
        {
            using (SqlCommand command = CreateCommand())
            {
                try
                {
                    command.Connection = conn;
                    command.Parameters.AddWithValue("@prodId", prodId);
                    command.Parameters.AddWithValue("@newVersion", newVersion);
                    command.CommandText = "UPDATE tbl_Owners SET ProductVersion=@newVersion WHERE ProductId=@prodId";
                    conn.Open();
                    command.ExecuteNonQuery();
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Alters a product table by dropping a comma-separated list of columns, adding column
    /// definitions, or both, then updates the product version through UpdateProductVersionNumber,
    /// all in one serializable transaction. isSuccess is 1 after commit. It is 0 when there was
    /// nothing to alter or when a SqlException rolled everything back; other exceptions also set 0
    /// and are rethrown.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpdateTableDefinition(SqlString tableName, SqlString colToDelete, SqlString colToAdd, SqlString prodId, SqlString newVersion, out SqlInt32 isSuccess)
    {
        using (SqlConnection conn = new SqlConnection("context connection = true"))
        {
            string deleteColTblAlterQuery = null;
            string addColTblAlterQuery = null;

            if (colToDelete.ToString() != string.Empty)
            {
                // The drop list is quoted name by name: "A, B" gives "ALTER TABLE [T] DROP COLUMN
                // [A],[B]". The add part is used as given, since it carries full definitions such
                // as "C nvarchar(38) NULL".
                deleteColTblAlterQuery = string.Format("ALTER TABLE {0} DROP COLUMN {1}", QuoteIdentifier(tableName.ToString()), QuoteIdentifierList(colToDelete.ToString()));
            }

            if (colToAdd.ToString() != string.Empty)
            {
                addColTblAlterQuery = string.Format("ALTER TABLE {0} ADD {1}", QuoteIdentifier(tableName.ToString()), colToAdd.ToString());
            }

            // With nothing to change, the connection is never opened, and the method returns 0
            // without touching the version.
            if (deleteColTblAlterQuery == null && addColTblAlterQuery == null)
            {
                isSuccess = new SqlInt32(0);
                conn.Close();
                return;
            }

            conn.Open();

            SqlTransaction tr = null;
            try
            {
                tr = conn.BeginTransaction(IsolationLevel.Serializable);

                if (deleteColTblAlterQuery != null)
                {
                    SqlCommand alterTblCommand = CreateCommand();
                    alterTblCommand.Connection = conn;
                    alterTblCommand.Transaction = tr;
                    alterTblCommand.CommandText = deleteColTblAlterQuery;
                    alterTblCommand.ExecuteNonQuery();
                }

                if (addColTblAlterQuery != null)
                {
                    SqlCommand alterTblCommand2 = CreateCommand();
                    alterTblCommand2.Connection = conn;
                    alterTblCommand2.Transaction = tr;
                    alterTblCommand2.CommandText = addColTblAlterQuery;
                    alterTblCommand2.ExecuteNonQuery();
                }

                SqlCommand productVersionUpdateQuery = CreateCommand("UpdateProductVersionNumber", conn);
                productVersionUpdateQuery.Transaction = tr;
                productVersionUpdateQuery.Parameters.AddWithValue("@newVersion", newVersion);
                productVersionUpdateQuery.Parameters.AddWithValue("@prodId", prodId);
                productVersionUpdateQuery.CommandType = CommandType.StoredProcedure;
                productVersionUpdateQuery.ExecuteNonQuery();

                tr.Commit();
                isSuccess = new SqlInt32(1);
            }
            catch (System.Data.SqlClient.SqlException)
            {
                tr.Rollback();
                isSuccess = new SqlInt32(0);
                return;
            }
            catch(Exception ex)
            {
                tr.Rollback();
                isSuccess = new SqlInt32(0);
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Makes one column nullable if it is not. It reads the column's schema through a TOP(1) query,
    /// and if AllowDBNull is False it alters the column to nvarchar(38) NULL, whatever its type was
    /// before. A column that is already nullable is left as it is.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static void UpgradeTableSchemaDefiniton(SqlString tblName, SqlString colName)
    {
        string qryStr = string.Format("SELECT TOP(1) {0} FROM {1};", colName.ToString(), tblName.ToString());

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlDataReader reader = null;
            try
            {
                SqlCommand command = CreateCommand(qryStr.ToString(), conn);
                conn.Open();

                reader = command.ExecuteReader();
                DataTable dt = reader.GetSchemaTable();
                foreach (DataRow row in dt.Rows)
                {
                    foreach (DataColumn col in dt.Columns)
                    {
                        if (col.ColumnName == "AllowDBNull" && row[col].ToString() == "False")
                        {
                            // The reader is closed first because the ALTER runs on the same
                            // connection, which cannot execute a second command while a reader is
                            // open.
                            reader.Close();
                            CreateCommand(string.Format("ALTER TABLE {0} ALTER COLUMN {1} nvarchar (38) NULL;",
                                tblName, colName), conn).ExecuteNonQuery();
                            return;
                        }
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Writes one workstation's status into several product tables. sqlInsert and sqlUpdate each
    /// hold one statement per product, separated by "$;$", in matching order. For each product the
    /// update runs first, and the insert runs only when the update changed no row. The product at
    /// index coreProduct is written first, then the others in order, all in one transaction. The
    /// total number of rows affected is sent back as a one-column count row, and the inserted
    /// column names are recorded through UpsertLKSWatchStatusItems.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlProcedure]
    public static Int32 WriteProductData(SqlInt16 coreProduct, SqlString productNames, SqlChars sqlInsert, SqlChars sqlUpdate, SqlString serverId)
    {
        int errorNumber = 0;
        // coreProduct.Value throws when the argument is null, before the connection opens.
        int idx = coreProduct.Value;
        SqlTransaction tr = null;
        // bulkinsert combines all inserting sql-strings into one string (seperator is $;$)
        string[] sqlInsertArr;
        string[] sqlUpdateArr;
        int sqlAffected = 0;    // tells how many rows that was changed in the database

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            try
            {
                string sqlInsertStr = new String(sqlInsert.Value, 0, sqlInsert.Value.Length);
                string sqlUpdateStr = new String(sqlUpdate.Value, 0, sqlUpdate.Value.Length);

                string[] PKCheckList;
                const string seperator = "$;$";
                sqlInsertArr = sqlInsertStr.Split(new[] { seperator }, StringSplitOptions.RemoveEmptyEntries);
                sqlUpdateArr = sqlUpdateStr.Split(new[] { seperator }, StringSplitOptions.RemoveEmptyEntries);

                //Change to command
                StringBuilder sqlInsertBuilder = new StringBuilder(1024);
                foreach (string insertStr in sqlInsertArr)
                {
                    // Takes the text between the first '(' and the first ')' of each insert, which
                    // is its column list: "INSERT INTO P (MachineId, A, B) VALUES (…)" gives
                    // "MachineId, A, B".
                    int indexStart = insertStr.IndexOf('(') + 1;
                    int indexEnd = insertStr.IndexOf(')');
                    sqlInsertBuilder.Append(insertStr.Substring(indexStart, indexEnd - indexStart));
                    sqlInsertBuilder.Append(",");
                }
                // Splitting on "MachineId", commas and spaces leaves the bare column names, so the
                // example above yields A and B. The "MachineId" separator also removes that text
                // when it appears inside a longer name.
                PKCheckList = sqlInsertBuilder.ToString().Split(new[] { "MachineId", ",", " " }, StringSplitOptions.RemoveEmptyEntries);

                // It has to start with updating since if something goes wrong
                conn.Open();
                tr = conn.BeginTransaction();

                SqlCommand updateTblCmd = CreateCommand();
                updateTblCmd.Connection = conn;
                updateTblCmd.Transaction = tr;
                // idx must be a valid index into both arrays: coreProduct 2 with only two
                // statements throws IndexOutOfRangeException before any write, and the catch rolls
                // the transaction back.
                updateTblCmd.CommandText = sqlUpdateArr[idx];
                int rowAffected = updateTblCmd.ExecuteNonQuery();

                if (rowAffected == 0)
                {
                    SqlCommand insertTblCmd = CreateCommand();
                    insertTblCmd.Connection = conn;
                    insertTblCmd.Transaction = tr;
                    insertTblCmd.CommandText = sqlInsertArr[idx];
                    rowAffected = insertTblCmd.ExecuteNonQuery();
                }
                sqlAffected += rowAffected;


                // loops through all supported products
                for (int i = 0; i < sqlInsertArr.Length; i++)
                {
                    // Index idx was already written above, so it is skipped here. The loop bound
                    // is the insert count but it also indexes sqlUpdateArr, so both arrays must
                    // have the same length.
                    if (i != idx)
                    {
                        //Apply sql Update
                        SqlCommand sqlCommand = CreateCommand();
                        sqlCommand.Connection = conn;
                        sqlCommand.Transaction = tr;
                        sqlCommand.CommandText = sqlUpdateArr[i];

                        rowAffected = sqlCommand.ExecuteNonQuery();
                        if (rowAffected == 0)
                        {
                            SqlCommand insertCmd = CreateCommand();
                            insertCmd.Connection = conn;
                            insertCmd.Transaction = tr;
                            insertCmd.CommandText = sqlInsertArr[i];
                            rowAffected = insertCmd.ExecuteNonQuery();
                        }

                        sqlAffected += rowAffected;
                    }
                }

                tr.Commit();

                // The count row is sent only after commit. It sums the rows affected by each
                // update or fallback insert that ran.
                SqlDataRecord record = new SqlDataRecord(new SqlMetaData("count", SqlDbType.Int));
                record.SetInt32(0, sqlAffected);
                SqlContext.Pipe.Send(record);    // sends back the data

                //Upserting LKSWatchItem
                SqlCommand comm = CreateCommand("UpsertLKSWatchStatusItems", conn);
                // The watch-item call runs after commit with no transaction, so a failure here
                // comes after the data and the count row have already gone out.
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.AddWithValue("@items", String.Join(",", PKCheckList));
                comm.Parameters.AddWithValue("@statusChangeTime", DateTime.Now);
                comm.Parameters.AddWithValue("@serverId", serverId);
                comm.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }
                if (ex != null && ex.Errors != null)
                {
                    for (int i = 0; i < ex.Errors.Count; i++)
                    {
                        int serverer = ex.Errors[i].Number;
                        // This is the same list as in LogProductEvent without 2601. The first
                        // listed number found becomes the return value instead of an exception.
                        if (serverer == 1205 || serverer == 207 || serverer == 4615
                            || serverer == 210 || serverer == 241 || serverer == 245 || serverer == 295
                            || serverer == 6318 || serverer == 8169 || serverer == 11007)
                        {
                            errorNumber = serverer;
                            break;
                        }
                    }

                    // When the exception has an error collection, a count of 0 is sent whether or
                    // not its number is in the list, so the caller still receives a count row.
                    SqlDataRecord record = new SqlDataRecord(new SqlMetaData("count", SqlDbType.Int));
                    record.SetInt32(0, 0);
                    SqlContext.Pipe.Send(record);    // sends back the data
                }


                if (errorNumber == 0)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
            }
        }
        //return the SQLError level– generally used for overflow checking
        return errorNumber;
    }
}
