// Stands in for System.Data.SqlClient on PostgreSQL: a DbConnection over an NpgsqlConnection whose
// commands turn their T-SQL into PostgreSQL as they run (see TSqlCommand).
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner;

        public SqlConnection(string connectionString) => Inner = new NpgsqlConnection(connectionString);

        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();

        /// <summary>
        /// Unlike SqlClient, whose Open only opens the connection, each open here also runs
        /// TSqlCommand.Setup on the database; OpenAsync does the same.
        /// </summary>
        public override void Open()
        {
            Inner.Open();
            using var setup = new NpgsqlCommand(TSqlCommand.Setup, Inner);
            setup.ExecuteNonQuery();
        }

        public override async Task OpenAsync(CancellationToken cancellationToken)
        {
            await Inner.OpenAsync(cancellationToken);
            await using var setup = new NpgsqlCommand(TSqlCommand.Setup, Inner);
            await setup.ExecuteNonQueryAsync(cancellationToken);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new TSqlCommand(this);

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
