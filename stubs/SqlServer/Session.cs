// SQL Server stand-in: one client connection; reads TDS messages and answers them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one client connection on its own thread. It reads each whole TDS message, dispatches
    /// it by message type and answers with one reply message split into packets. The SQLite
    /// connection opened at login is disposed when the client disconnects. Unlike SQL Server, it
    /// never checks the login's user name or password.
    /// </summary>
    public class Session
    {
        private const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly Databases databases;
        private readonly SessionState state = new SessionState();
        private SqliteConnection database;
        private Executor executor;
        private int packetSize = 4096;
        private long transactionDescriptor;

        public Session(TcpClient client, Databases databases)
        {
            this.client = client;
            this.databases = databases;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type, status;
                    var message = ReadMessage(out type, out status);
                    if (message == null) break;
                    // Here both reset bits roll back and clear only FormatOnly. SQL Server instead
                    // resets the whole session state, and it keeps the open transaction when only
                    // the skip-transaction reset bit 0x10 is set.
                    if ((status & 0x18) != 0) ResetConnection();
                    var reply = new TdsWriter();
                    try
                    {
                        Handle(type, message, reply);
                    }
                    catch (Exception ex)
                    {
                        reply = new TdsWriter();
                        reply.Error(ex.Message);
                        reply.Done(0xFD, DoneError, 0, 0);
                    }
                    Send(reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (database != null) database.Dispose();
                client.Close();
            }
        }

        private void Handle(byte type, byte[] message, TdsWriter reply)
        {
            var reader = new TdsReader(message);
            switch (type)
            {
                case 0x12: PreLogin(reply); break;
                case 0x10: Login(message, reply); break;
                case 0x01:
                    reader.SkipAllHeaders();
                    Batch(reader.Unicode((message.Length - reader.Position) / 2), reply);
                    break;
                case 0x03: reader.SkipAllHeaders(); Rpc(reader, reply); break;
                case 0x0E: reader.SkipAllHeaders(); TransactionRequest(reader, reply); break;
                case 0x07: BulkLoad(reader, reply); break;
                case 0x06: reply.Done(0xFD, DoneAttention, 0, 0); break;
                default: throw new NotSupportedException("TDS message type " + type);
            }
        }

        private void PreLogin(TdsWriter reply)
        {
            // VERSION, ENCRYPTION (not supported, so no TLS follows), INSTOPT, THREADID, MARS.
            var options = new[] { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            var offset = options.Length * 5 + 1;
            for (var i = 0; i < options.Length; i++)
            {
                reply.Byte(i);
                reply.Byte(offset >> 8); reply.Byte(offset & 0xFF);
                reply.Byte(0); reply.Byte(options[i].Length);
                offset += options[i].Length;
            }
            reply.Byte(0xFF);
            foreach (var option in options) reply.Bytes(option);
        }

        private void Login(byte[] message, TdsWriter reply)
        {
            var reader = new TdsReader(message);
            var requestedPacketSize = BitConverter.ToInt32(message, 8);
            reader.Position = 68;
            var databaseOffset = reader.UShort();
            var databaseLength = reader.UShort();
            reader.Position = databaseOffset;
            var name = reader.Unicode(databaseLength);
            if (name.Length == 0) name = "master";

            database = databases.Open(name);
            executor = new Executor(database, state);

            reply.EnvChange(1, name, "master");
            reply.EnvChange(7, TypeInfo.DefaultCollation, new byte[0]);
            if (requestedPacketSize >= 512 && requestedPacketSize <= 32767) packetSize = requestedPacketSize;
            reply.EnvChange(4, packetSize.ToString(), "4096");

            var ack = new TdsWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("SQL Server stand-in");
            ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            var bytes = ack.ToArray();
            reply.Byte(0xAD);
            reply.UShort(bytes.Length);
            reply.Bytes(bytes);
            reply.Done(0xFD, 0, 0, 0);
        }

        private void Batch(string sql, TdsWriter reply)
        {
            var trimmed = sql.TrimStart();
            if (trimmed.StartsWith("insert bulk", StringComparison.OrdinalIgnoreCase))
            {
                state.BulkTable = Executor.BulkTableName(trimmed);
                reply.Done(0xFD, 0, 0, 0);
                return;
            }

            var results = new List<Result>();
            try
            {
                executor.RunBatch(sql, new Scope(), results);
            }
            catch (Exception ex)
            {
                WriteResults(reply, results, 0xFD);
                reply.Error(ex.Message);
                reply.Done(0xFD, DoneError, 0, 0);
                return;
            }
            WriteResults(reply, results, 0xFD);
            reply.Done(0xFD, 0, 0, 0);
        }

        private void Rpc(TdsReader reader, TdsWriter reply)
        {
            var nameLength = reader.UShort();
            string name;
            if (nameLength == 0xFFFF)
            {
                var id = reader.UShort();
                // SQL Server maps several procedure ids, such as those of sp_prepare and
                // sp_execute, to system procedures; here only id 10 is recognized, and every other
                // id becomes a name of the form procN.
                name = id == 10 ? "sp_executesql" : "proc" + id;
            }
            else
                name = reader.Unicode(nameLength);
            reader.UShort();

            var parameters = new List<RpcParameter>();
            while (!reader.AtEnd)
            {
                var parameter = new RpcParameter { Name = reader.BVarChar() };
                parameter.Output = (reader.Byte() & 0x01) != 0;
                parameter.Type = reader.TypeInfo(false);
                parameter.Value = reader.Value(parameter.Type);
                parameters.Add(parameter);
            }

            var results = new List<Result>();
            int returnStatus;
            Dictionary<string, object> outputs;
            try
            {
                if (Executor.BareName(name).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    var scope = new Scope();
                    // The parameter-definition string in the second parameter is ignored, unlike
                    // SQL Server, which declares the parameters from it; each variable takes its
                    // type from the parameter's own type info instead.
                    foreach (var p in parameters.Skip(2)) scope.Set(p.Name, p.Type.SqlName, p.Value);
                    executor.RunBatch((string)parameters[0].Value, scope, results);
                    returnStatus = 0;
                    outputs = parameters.Skip(2).Where(p => p.Output).ToDictionary(p => p.Name, p => scope.Get(p.Name), StringComparer.OrdinalIgnoreCase);
                }
                else
                {
                    var arguments = parameters.Select(p => new Argument { Name = p.Name, Value = p.Value, Output = p.Output }).ToList();
                    returnStatus = executor.RunProcedure(name, arguments, results, out outputs);
                }
            }
            catch (Exception ex)
            {
                WriteResults(reply, results, 0xFF);
                reply.Error(ex.Message);
                reply.Done(0xFE, DoneError, 0, 0);
                return;
            }

            WriteResults(reply, results, 0xFF);
            reply.Byte(0x79);
            reply.Int(returnStatus);
            for (var i = 0; i < parameters.Count; i++)
            {
                var p = parameters[i];
                if (!p.Output) continue;
                reply.Byte(0xAC);
                reply.UShort(i);
                reply.BVarChar(p.Name);
                reply.Byte(0x01);
                reply.Int(0);
                reply.UShort(0x0009);
                var type = p.Type.Type == 0x6A || p.Type.Type == 0x6C || p.Type.Type == 0x2A || p.Type.Type == 0x28 ? ResultType(p.Type.SqlName) : p.Type;
                reply.TypeInfo(type);
                object value;
                outputs.TryGetValue(p.Name, out value);
                reply.Value(type, value);
            }
            reply.Done(0xFE, 0, 0, 0);
        }

        private static TypeInfo ResultType(string sqlName)
        {
            return TypeInfo.FromSqlName(sqlName) ?? TypeInfo.NVarChar(false);
        }

        private void TransactionRequest(TdsReader reader, TdsWriter reply)
        {
            var request = reader.UShort();
            var descriptor = BitConverter.GetBytes(transactionDescriptor);
            switch (request)
            {
                case 5:
                    if (!state.InTransaction) executor.Transaction("BEGIN");
                    transactionDescriptor++;
                    reply.EnvChange(8, BitConverter.GetBytes(transactionDescriptor), new byte[0]);
                    break;
                case 7:
                    if (state.InTransaction) executor.Transaction("COMMIT");
                    reply.EnvChange(9, new byte[0], descriptor);
                    break;
                case 8:
                    if (state.InTransaction) executor.Transaction("ROLLBACK");
                    reply.EnvChange(10, new byte[0], descriptor);
                    break;
                // Only begin, commit and rollback are served: save-point and other
                // transaction-manager requests that SQL Server accepts throw here, and the
                // isolation level and transaction name sent with a request are never read.
                default: throw new NotSupportedException("Transaction request " + request);
            }
            reply.Done(0xFD, 0, 0, 0);
        }

        private void BulkLoad(TdsReader reader, TdsWriter reply)
        {
            var columns = new List<KeyValuePair<string, TypeInfo>>();
            var rows = new List<object[]>();
            while (!reader.AtEnd)
            {
                var token = reader.Byte();
                if (token == 0x81)
                {
                    var count = reader.UShort();
                    for (var i = 0; i < count; i++)
                    {
                        reader.UInt();
                        reader.UShort();
                        var type = reader.TypeInfo(true);
                        columns.Add(new KeyValuePair<string, TypeInfo>(reader.BVarChar(), type));
                    }
                }
                else if (token == 0xD1)
                    rows.Add(columns.Select(c => reader.Value(c.Value)).ToArray());
                else
                    break;
            }

            executor.BulkInsert(state.BulkTable, columns.Select(c => c.Key).ToArray(), rows);
            reply.Done(0xFD, DoneCount, 0, rows.Count);
        }

        private static void WriteResults(TdsWriter reply, List<Result> results, int doneToken)
        {
            foreach (var result in results)
            {
                if (result.Columns != null)
                {
                    reply.ColumnMetadata(result.Columns);
                    foreach (var row in result.Rows) reply.Row(result.Columns, row);
                }
                reply.Done(doneToken, DoneMore | DoneCount, result.Command, result.Count);
            }
        }

        private void ResetConnection()
        {
            if (state.InTransaction) executor.Transaction("ROLLBACK");
            state.FormatOnly = false;
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            var message = new MemoryStream();
            type = 0;
            status = 0;
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header, 8)) return null;
                type = header[0];
                status |= header[1];
                var length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadExactly(body, body.Length)) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] data)
        {
            var chunk = packetSize - 8;
            var packetNumber = 1;
            var offset = 0;
            do
            {
                var length = Math.Min(chunk, data.Length - offset);
                var last = offset + length >= data.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)((length + 8) & 0xFF);
                // The SPID bytes are left zero, whereas SQL Server puts the session's process id
                // there.
                packet[6] = (byte)(packetNumber++ & 0xFF);
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < data.Length);
        }

        private class RpcParameter
        {
            public string Name;
            public bool Output;
            public TypeInfo Type;
            public object Value;
        }
    }
}
