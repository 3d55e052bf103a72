// Stands in for System.Data.SqlClient on PostgreSQL: copies a DataTable's rows, by column position,
// into the destination table with a binary COPY.
using System.Threading.Tasks;

namespace System.Data.SqlClient
{
    public sealed class SqlBulkCopy : IDisposable
    {
        private readonly SqlConnection _connection;

        public SqlBulkCopy(SqlConnection connection) => _connection = connection;

        public string DestinationTableName { get; set; }
        /// <summary>
        /// BatchSize is kept but never read here: every row goes in one COPY, while SqlClient sends
        /// rows to the server in batches of that size.
        /// </summary>
        public int BatchSize { get; set; }
        public int BulkCopyTimeout { get; set; } = 30;

        private string Copy => $"COPY {TSqlCommand.Translate(DestinationTableName)} FROM STDIN (FORMAT BINARY)";

        public void WriteToServer(DataTable table)
        {
            using var importer = _connection.Inner.BeginBinaryImport(Copy);
            importer.Timeout = TimeSpan.FromSeconds(BulkCopyTimeout);
            foreach (DataRow row in table.Rows) importer.WriteRow(row.ItemArray);
            importer.Complete();
        }

        public async Task WriteToServerAsync(DataTable table)
        {
            await using var importer = await _connection.Inner.BeginBinaryImportAsync(Copy);
            importer.Timeout = TimeSpan.FromSeconds(BulkCopyTimeout);
            foreach (DataRow row in table.Rows) await importer.WriteRowAsync(default, row.ItemArray);
            await importer.CompleteAsync();
        }

        public void Dispose() { }
    }
}
