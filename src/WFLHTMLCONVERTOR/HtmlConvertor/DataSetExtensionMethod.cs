/*
 * Moves notification rows between the workflow Oracle database and a DataSet through stored
 * procedures. Load fills the DataSet from a ref cursor, then renames the first table to
 * "Notification" and its EMAIL_From and EMAIL_To columns to From and To. WriteDB reads that
 * "Notification" table back and sends each row's ID and IS_SEND to the database as one XML CLOB,
 * so Load, or another fill that produces the same table, must run first. WriteError updates a
 * single notification by ID without using a DataSet.
 */
using System;
using System.Data;
using ESKA.Workflow.Configuration;
using System.Data.OracleClient;

namespace WFLHTMLCONVERTOR
{
    /// <summary>
    /// wrapper around Oracle procedures that write/read data from notifications table
    /// </summary>
    public static class DataSetExtensionMethod
    {
        /// <summary>
        /// saves notifications to DB
        /// </summary>
        public static void WriteDB(this DataSet ds)
        {
            using (var connectTemp = new OracleConnection(DatabaseConfig.WorkflowDBConnectionString))
            using (OracleCommand cmd = new OracleCommand("DBPKG_USERSIDE.DBP_WRITE_NOTIFICATION", connectTemp))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                OracleParameter pName = new OracleParameter();
                pName.ParameterName = "P_XML_CONTENT";
                pName.OracleType = OracleType.Clob;
                cmd.Parameters.Add(pName);
                OracleParameter pName1 = new OracleParameter();
                pName1.ParameterName = "P_BODY";
                pName1.OracleType = OracleType.Clob;
                // P_BODY is always sent as database null, so only P_XML_CONTENT carries row data.
                pName1.Value = DBNull.Value;
                cmd.Parameters.Add(pName1);
                pName.Value = "<Notifications>";

                // Each row adds one Notification element, with Subject set to the literal text
                // NULL; for example, rows (ID 5, IS_SEND 1) and (ID 7, IS_SEND 0) give
                // <Notifications><Notification><ID>5</ID><IS_SEND>1</IS_SEND><Subject>NULL</Subject></Notification><Notification><ID>7</ID>…</Notification></Notifications>.
                for (int j = 0; j < ds.Tables["Notification"].Rows.Count; j++)
                         pName.Value +=
                            "<Notification>"
                            + "<ID>" + Convert.ToString(ds.Tables["Notification"].Rows[j]["ID"])
                            + "</ID>"
                            + "<IS_SEND>" +
                            Convert.ToString(ds.Tables["Notification"].Rows[j]["IS_SEND"]) + "</IS_SEND>" +
                            "<Subject>NULL</Subject>" +
                            "</Notification>";
                pName.Value +=
                    "</Notifications>";

                // The connection opens only after the whole XML string is built, so it stays open
                // just for the single procedure call.
                connectTemp.Open();
                cmd.ExecuteNonQuery();
                connectTemp.Close();
            }
        }

        public static void Load(this DataSet ds)
        {
            using (OracleConnection connect = new OracleConnection(ESKA.Workflow.Configuration.DatabaseConfig.WorkflowDBConnectionString))
            using (OracleCommand cmd = new OracleCommand("DBPKG_USERSIDE.DBP_GET_NOTIFICATIONS", connect))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // The procedure returns its rows through this output ref cursor, which the adapter
                // reads into the DataSet.
                cmd.Parameters.Add("P_REF_CUR",
                    OracleType.Cursor).Direction = ParameterDirection.Output;

                using (OracleDataAdapter adapter = new OracleDataAdapter(cmd))
                {
                    adapter.Fill(ds);
                }
            }
            // When the fill adds no table, renaming is skipped; otherwise the table is renamed to
            // Notification so WriteDB can find it by that name.
            if (ds.Tables.Count <= 0) return;
            ds.Tables[0].Columns["EMAIL_From"].ColumnName = "From";
            ds.Tables[0].Columns["EMAIL_To"].ColumnName = "To";	
            ds.Tables[0].TableName = "Notification";            
        }

        public static void WriteError(string notificationID, int nIs_send)
        {
            using (OracleConnection connect = new OracleConnection(
                    ESKA.Workflow.Configuration.DatabaseConfig.WorkflowDBConnectionString))
            using (OracleCommand cmd = new OracleCommand("DBPKG_USERSIDE.DBP_UPDATE_NOTIFICATIONERROR",
                connect))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                // The ID and status are passed as they are, so one call updates one notification's
                // IS_SEND value.
                OracleParameter pNotification_ID = new OracleParameter();
                pNotification_ID.ParameterName = "P_notification_ID";
                pNotification_ID.OracleType = OracleType.VarChar;
                pNotification_ID.Value = notificationID;
                cmd.Parameters.Add(pNotification_ID);

                OracleParameter pIs_send = new OracleParameter();
                pIs_send.ParameterName = "P_IS_SEND";
                pIs_send.OracleType = OracleType.Number;
                pIs_send.Value = nIs_send;
                cmd.Parameters.Add(pIs_send);
                connect.Open();
                cmd.ExecuteNonQuery();
                connect.Close();
            }

        }
    }
}
