/*
 * Fetches a workflow's documents by calling a stored procedure that returns its rows through a
 * ref-cursor output parameter, and hands them back as a DataTable.
 */
using System.Data;
using System.Data.OracleClient;
using ESKA.Workflow.Configuration;

namespace Eska.WorkFlow.BLL.UserSide
{
    public class WorkflowUserTransactions
    {
        /// <summary>
        /// the documents attached to a workflow: attachments ('|'-separated file paths), user_name, creation_date
        /// </summary>
        public DataTable GetWorkflowDocuments(string sWorkflowID)
        {
            DataSet ds = new DataSet();
            using (OracleConnection connect = new OracleConnection(DatabaseConfig.WorkflowDBConnectionString))
            using (OracleCommand cmd = new OracleCommand("DBPKG_USERSIDE.DBP_GET_WORKFLOW_DOCUMENTS", connect))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                OracleParameter pWorkflowID = new OracleParameter();
                pWorkflowID.ParameterName = "P_WORKFLOW_ID";
                pWorkflowID.OracleType = OracleType.VarChar;
                pWorkflowID.Value = sWorkflowID;
                cmd.Parameters.Add(pWorkflowID);
                // No value goes in for the cursor; the adapter reads the result rows from it.
                cmd.Parameters.Add("P_REF_CUR", OracleType.Cursor).Direction = ParameterDirection.Output;

                using (OracleDataAdapter adapter = new OracleDataAdapter(cmd))
                {
                    // Fill opens and closes the connection itself, so no Open call is needed.
                    adapter.Fill(ds);
                }
            }
            // Only the cursor's result set is read, and it arrives as the first table of the
            // DataSet.
            return ds.Tables[0];
        }
    }
}
