/*
 * Computes a business-day count for a workflow task and formats it as an HTML snippet.
 * calculateBusniessDate reads the task's date controls through the Oracle stored procedure
 * DBPKG_USERSIDE.GETTASKDATECONTROLS. It picks the start and end dates by control IDs taken from
 * the StartDateControl and EndDateControl app settings and passes them to BusinessDaysUntil, which
 * counts the days between them, less weekend days.
 */
using System;
using System.Data.OracleClient;
using System.Configuration;
using System.Data;
using System.Security.Cryptography;
using System.Globalization;
using ESKA.Workflow.Configuration;

namespace WFLHTMLCONVERTOR
{
    static class Utility
    {
        /// <summary>
        /// Returns an empty string when the procedure returns no table, no rows, or lacks either
        /// date; an ArgumentException from BusinessDaysUntil, when the start is after the end,
        /// propagates.
        /// </summary>
        public static string calculateBusniessDate(int TaskID)
        {
           
            System.Data.DataSet dsConstants = new System.Data.DataSet() ;
            
                using (OracleConnection conn = new OracleConnection(DatabaseConfig.WorkflowDBConnectionString))
                {
                    using (OracleCommand cmd = new OracleCommand("DBPKG_USERSIDE.GETTASKDATECONTROLS", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        OracleParameter param = new OracleParameter();

                        param.ParameterName = "P_TaskID";
                        param.OracleType = OracleType.Number;
                        param.Value = TaskID;
                        cmd.Parameters.Add(param);

                        // The procedure returns its rows through this output ref cursor, which the
                        // adapter reads into the first table.
                        cmd.Parameters.Add("P_REF_CUR", OracleType.Cursor).Direction = ParameterDirection.Output;

                        using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                        {
                            da.Fill(dsConstants);
                        }
                    }
                }
            
             DateTime StartTime = new DateTime();
             DateTime endTime = new DateTime();
             if(dsConstants.Tables.Count >0)
            {
                int cnt = dsConstants.Tables[0].Rows.Count;

                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
                if(cnt >0)
                {
                    DataTable dt = dsConstants.Tables[0];
                    for (int i= 0; i < cnt; i++)
                    { 
                        // Empty values are skipped, so a blank control leaves that date at
                        // DateTime.MinValue.
                        if (dt.Rows[i]["CONTROL_VALUE"].ToString() == "") continue;
                        if (dt.Rows[i]["CONTROL_ID"].ToString()==System.Configuration.ConfigurationManager.AppSettings["StartDateControl"].ToString())
                    {
                        String strstartTime = dt.Rows[i]["CONTROL_VALUE"].ToString();
                        string[] ls = strstartTime.Split('/');
                        // Values are split on '/' as day/month/year; ls[2] is the year and ls[0]
                        // the day.
                        StartTime = new DateTime(Convert.ToInt32(ls[2]), Convert.ToInt32(ls[1]), Convert.ToInt32(ls[0]));

                    }
                    if (dt.Rows[i]["CONTROL_ID"].ToString()==System.Configuration.ConfigurationManager.AppSettings["EndDateControl"].ToString())
                    {
                        String strendTime = dt.Rows[i]["CONTROL_VALUE"].ToString();
                        string[] ls = strendTime.Split('/');
                        endTime = new DateTime(Convert.ToInt32(ls[2]), Convert.ToInt32(ls[1]), Convert.ToInt32(ls[0]));

                    }
                }

                    // DateTime.MinValue marks a date that was never found.
                    if (StartTime == DateTime.MinValue || endTime == DateTime.MinValue)
                        return string.Empty;
                    return "<br/><SPAN style=\"font-family:arial; font-size:12px; COLOR: #ff8c00; FONT-WEIGHT: bold\">"
                        + "Business days count  = " + BusinessDaysUntil(StartTime, endTime).ToString() + " </p>" 
                        + "";
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Counts days inclusively, takes two days off for each full week, and adjusts for any
        /// leftover days by their day of week.
        /// </summary>
        public static int BusinessDaysUntil(DateTime firstDay, DateTime lastDay)
        {
            firstDay = firstDay.Date;
            lastDay  = lastDay.Date;
            if (firstDay > lastDay)
                throw new ArgumentException("Incorrect last day " + lastDay);
            TimeSpan span = lastDay - firstDay;
            // Inclusive count: a start on a Monday and an end on the following Sunday gives span
            // 6, so 7 days.
            int businessDays = span.Days + 1;
            int fullWeekCount = businessDays / 7;
            // Only a partial week remains to adjust; in the Monday-to-Sunday case 7 is not greater
            // than 7, so this is skipped.
            if (businessDays > fullWeekCount * 7)
            {
                int firstDayOfWeek = (int)firstDay.DayOfWeek;
                int lastDayOfWeek = (int)lastDay.DayOfWeek;
                if (lastDayOfWeek < firstDayOfWeek)
                    lastDayOfWeek += 7;
                if (firstDayOfWeek <= 6)
                {
                    if (lastDayOfWeek >= 6)
                        businessDays -= 2;
                    else if (lastDayOfWeek >= 5)
                        businessDays -= 1;
                }
                else if (firstDayOfWeek <= 7 && lastDayOfWeek >= 7)
                    businessDays -= 1;
            }
            // Subtracts two per full week: the Monday-to-Sunday case gives 7 - 2 = 5.
            businessDays -= fullWeekCount + fullWeekCount;
            return businessDays;
        }
       
    }
}
