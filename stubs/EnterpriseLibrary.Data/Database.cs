// Stand-in for Enterprise Library's Data Access Application Block (Microsoft.Practices.EnterpriseLibrary.Data),
// which NuGet does not serve: only the two members the back office calls. It hands on to MySqlConnector,
// since MariaDB stands in for SQL Server: a stored procedure is run as CALL procedure(@p0, ...) with the
// values in order, and each result set becomes one DataTable.
using MySqlConnector;
using System;
using System.Configuration;
using System.Data;
using System.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string name, bool useDefault)
        {
            return new Database(ConfigurationManager.ConnectionStrings[name].ConnectionString);
        }
    }

    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            using (var connection = new MySqlConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "CALL " + storedProcedureName + "(" + string.Join(",", parameterValues.Select((v, i) => "@p" + i)) + ")";
                for (int i = 0; i < parameterValues.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, parameterValues[i] ?? DBNull.Value);
                DataSet dataSet = new DataSet();
                new MySqlDataAdapter(command).Fill(dataSet);
                return dataSet;
            }
        }
    }
}
