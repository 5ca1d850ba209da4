// Stand-in for System.Data.OracleClient (Oracle can't be had here): only the members the service calls,
// handed on to Npgsql and a local PostgreSQL. Procedure PKG.PROC runs function pkg.proc with named
// arguments; the rows of a Cursor output parameter are the function's result set.
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace System.Data.OracleClient
{
    public enum OracleType { Clob, Cursor, Number, VarChar }

    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Connection;
        public OracleConnection(string connectionString) { Connection = new NpgsqlConnection(connectionString); }
        public void Open() { Connection.Open(); }
        public void Close() { Connection.Close(); }
        public void Dispose() { Connection.Dispose(); }
    }

    public class OracleParameter
    {
        public string ParameterName { get; set; }
        public OracleType OracleType { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
        public OracleParameter Add(string parameterName, OracleType oracleType)
        {
            OracleParameter parameter = new OracleParameter { ParameterName = parameterName, OracleType = oracleType };
            Add(parameter);
            return parameter;
        }
    }

    public class OracleCommand : IDisposable
    {
        private readonly string procedure;
        private readonly OracleConnection connection;
        public OracleCommand(string procedure, OracleConnection connection) { this.procedure = procedure; this.connection = connection; }
        /// <summary>
        /// CommandType is stored but never read in this stub: the procedure name is always run as a
        /// function call, whereas the library runs the text as SQL unless it is StoredProcedure.
        /// </summary>
        public CommandType CommandType { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();
        public int ExecuteNonQuery() { using (NpgsqlCommand cmd = ToNpgsql()) return cmd.ExecuteNonQuery(); }

        internal NpgsqlCommand ToNpgsql()
        {
            List<OracleParameter> inputs = Parameters.Where(p => p.Direction != ParameterDirection.Output).ToList();
            NpgsqlCommand cmd = new NpgsqlCommand("SELECT * FROM " + procedure + "("
                + string.Join(", ", inputs.Select((p, i) => p.ParameterName + " => @p" + i)) + ")", connection.Connection);
            for (int i = 0; i < inputs.Count; i++)
                cmd.Parameters.AddWithValue("p" + i, inputs[i].Value ?? DBNull.Value);
            return cmd;
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike the library's command, which releases its
        /// resources.
        /// </summary>
        public void Dispose() { }
    }

    public class OracleDataAdapter : IDisposable
    {
        private readonly OracleCommand command;
        public OracleDataAdapter(OracleCommand command) { this.command = command; }

        public int Fill(DataSet dataSet)
        {
            using (NpgsqlCommand cmd = command.ToNpgsql())
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd))
                return adapter.Fill(dataSet);
        }

        public void Dispose() { }
    }
}
