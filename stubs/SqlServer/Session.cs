// Stand-in for SQL Server: one client connection. PRELOGIN (encryption not supported, so the session is
// plain TCP), LOGIN7, SQL batches, RPC calls of sp_executesql, transaction manager requests and attention.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace SqlServerStandIn
{
    sealed class Session
    {
        readonly TcpClient client;
        readonly Stream stream;
        readonly Databases databases;
        string loginDatabase;
        Engine engine;
        byte[] transaction = new byte[8];   // the descriptor the client puts in ALL_HEADERS
        static long transactions;

        public Session(TcpClient client, Databases databases)
        {
            this.client = client;
            stream = client.GetStream();
            this.databases = databases;
        }

        public void Run()
        {
            try
            {
                while (Tds.Read(stream) is var (type, status, data))
                {
                    // Only the open transaction and the current database are reset here, whereas
                    // SQL Server's connection reset also clears other session state such as
                    // temporary tables and SET options.
                    if ((status & 0x08) != 0 && engine != null)   // RESETCONNECTION: back to the login's database, no transaction
                    {
                        if (engine.InTransaction) engine.Rollback();
                        if (!engine.Database.Equals(loginDatabase, StringComparison.OrdinalIgnoreCase)) engine.Use(loginDatabase);
                    }
                    var w = new TdsWriter();
                    switch (type)
                    {
                        case Tds.PreLogin: Tds.Write(stream, Tds.Reply, PreLoginReply()); continue;
                        case Tds.Login7: Login(data, w); break;
                        case Tds.SqlBatch:
                        {
                            var r = new TdsReader(data);
                            r.SkipAllHeaders();
                            var results = Engine().Run(r.Rest(), null, out var error);
                            Respond(w, results, error, false);
                            break;
                        }
                        case Tds.Rpc: Rpc(data, w); break;
                        case Tds.TransactionManager: TransactionManager(data, w); break;
                        // requests run to their end before the next message is read, so an attention (cancel) only needs its acknowledgement
                        case Tds.Attention: w.Done(Tds.TokDone, Tds.DoneAttention, 0, 0); break;
                        default:
                            w.Error(50000, $"The SQL Server stand-in does not handle TDS message type 0x{type:X2}.", Program.ServerName);
                            w.Done(Tds.TokDone, Tds.DoneError, 0, 0);
                            break;
                    }
                    Tds.Write(stream, Tds.Reply, w.ToArray());
                }
            }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("session ended: " + e); }
            finally
            {
                engine?.Dispose();
                client.Dispose();
            }
        }

        Engine Engine() => engine ?? throw new SqlError(18456, "Login failed: no LOGIN7 was received.");

        static byte[] PreLoginReply()
        {
            // options VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID (empty), MARS (off), then their data
            var options = new (byte Token, byte[] Data)[]
            {
                (0, new byte[] { 10, 50, 0x06, 0x40, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }),
            };
            var w = new TdsWriter();
            int offset = options.Length * 5 + 1;
            foreach (var (token, d) in options)
            {
                w.U8(token); w.U8(offset >> 8); w.U8(offset); w.U8(d.Length >> 8); w.U8(d.Length);
                offset += d.Length;
            }
            w.U8(0xFF);
            foreach (var (_, d) in options) w.Bytes(d);
            return w.ToArray();
        }

        void Login(byte[] data, TdsWriter w)
        {
            int packetSize = BitConverter.ToInt32(data, 8);
            string database = new TdsReader(data, BitConverter.ToUInt16(data, 68)).Chars(BitConverter.ToUInt16(data, 70));
            // An empty database name falls back to master in this stub, whereas SQL Server uses
            // the login's default database.
            if (database.Length == 0) database = "master";
            engine?.Dispose();
            engine = null;
            // Only the database name is checked, and the user name and password in LOGIN7 are
            // never verified, whereas SQL Server authenticates the login.
            if (!databases.TryGet(database, out _, out _))
            {
                string user = new TdsReader(data, BitConverter.ToUInt16(data, 40)).Chars(BitConverter.ToUInt16(data, 42));
                w.Error(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", Program.ServerName);
                w.Error(18456, $"Login failed for user '{user}'.", Program.ServerName);
                w.Done(Tds.TokDone, Tds.DoneError, 0, 0);
                return;
            }
            loginDatabase = database;
            engine = new Engine(databases, database);
            w.EnvChange(1, database, "master");
            w.EnvChangeBytes(7, Tds.Collation, new byte[0]);
            w.EnvChange(2, "us_english", "");
            w.LoginAck();
            w.EnvChange(4, packetSize.ToString(), "4096");
            w.Done(Tds.TokDone, 0, 0, 0);
        }

        /// <summary>Encodes what a batch or procedure call gave. Each result is encoded whole before it is added.</summary>
        static void Respond(TdsWriter w, List<Result> results, SqlError error, bool rpc)
        {
            for (int i = 0; i < results.Count && error == null; i++)
            {
                var r = results[i];
                bool last = i == results.Count - 1 && !rpc;
                var part = new TdsWriter();
                try
                {
                    if (r.Columns != null)
                    {
                        part.ColMetadata(r.Columns);
                        foreach (var row in r.Rows) part.Row(r.Columns, row);
                    }
                    ushort status = (ushort)((last ? 0 : Tds.DoneMore) | (r.Count != null ? Tds.DoneCount : 0));
                    part.Done(rpc ? Tds.TokDoneInProc : Tds.TokDone, status, r.Command, r.Count ?? 0);
                    w.Append(part);
                }
                catch (SqlError e) { error = e; }
            }
            if (error != null) w.Error(error.Number, error.Message, Program.ServerName);
            if (rpc)
            {
                w.ReturnStatus(error == null ? 0 : -6);
                w.Done(Tds.TokDoneProc, error == null ? (ushort)0 : Tds.DoneError, 0, 0);
            }
            else if (error != null) w.Done(Tds.TokDone, Tds.DoneError, 0, 0);
            else if (results.Count == 0) w.Done(Tds.TokDone, 0, 0, 0);
        }

        void Rpc(byte[] data, TdsWriter w)
        {
            SqlError error = null;
            var results = new List<Result>();
            try
            {
                var r = new TdsReader(data);
                r.SkipAllHeaders();
                int nameLength = r.U16();
                string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "#proc") : r.Chars(nameLength);
                r.U16();   // option flags
                var args = new List<(string Name, object Value)>();
                while (r.More && r.U8() is var b && b != 0x80 && b != 0xFF) { r.Pos--; args.Add(r.Parameter()); }
                // Only sp_executesql runs here, and any other procedure, including the other
                // well-known procedure IDs, fails with 2812, whereas SQL Server runs them.
                if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && !proc.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
                if (args.Count == 0 || !(args[0].Value is string sql)) throw new SqlError(8144, "sp_executesql needs a statement.");
                var declared = Declarations(args.Count > 1 ? args[1].Value as string : null);
                var pars = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
                foreach (var (name, value) in args.Skip(2))
                    pars[name] = new Param { Value = value, Type = declared.TryGetValue(name, out var t) ? t : SqlType.NVarCharMax };
                results = Engine().Run(sql, pars, out error);
            }
            catch (SqlError e) { error = e; }
            catch (Exception e) when (e is IndexOutOfRangeException or ArgumentException)
            {
                error = new SqlError(8009, "The stand-in could not read the RPC request: " + e.Message);
            }
            Respond(w, results, error, true);
        }

        /// <summary>sp_executesql's declarations, e.g. "@p0 int,@p1 nvarchar(4000),@p2 decimal(18,2)".</summary>
        static Dictionary<string, SqlType> Declarations(string text)
        {
            var d = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(text)) return d;
            foreach (var part in TSql.SplitCommas(TSql.Parse(text)))
            {
                if (part.Count < 2 || part[0].Kind != K.Var) continue;
                if (part.Any(t => t.IsAny("OUTPUT", "OUT"))) throw new SqlError(50000, "OUTPUT parameters are not supported by the SQL Server stand-in.");
                int i = 1;
                d[part[0].Text] = TSql.ReadType(part, ref i);
            }
            return d;
        }

        void TransactionManager(byte[] data, TdsWriter w)
        {
            try
            {
                var r = new TdsReader(data);
                r.SkipAllHeaders();
                int request = r.U16();
                switch (request)
                {
                    case 5:   // TM_BEGIN_XACT: isolation level, name
                        // The isolation level is read and ignored in this stub, whereas SQL Server
                        // applies it to the new transaction.
                        r.U8();
                        Engine().Begin();
                        transaction = BitConverter.GetBytes(System.Threading.Interlocked.Increment(ref transactions));
                        w.EnvChangeBytes(8, transaction, new byte[0]);
                        break;
                    case 7:   // TM_COMMIT_XACT
                        Engine().Commit();
                        w.EnvChangeBytes(9, new byte[0], transaction);
                        break;
                    case 8:   // TM_ROLLBACK_XACT: name (a savepoint when given)
                    {
                        string name = r.BVarChar();
                        Engine().Rollback(name);
                        if (name.Length == 0) w.EnvChangeBytes(10, new byte[0], transaction);
                        break;
                    }
                    case 9:   // TM_SAVE_XACT
                        Engine().Save(r.BVarChar());
                        break;
                    // Requests other than begin, commit, rollback and save, such as the
                    // distributed-transaction requests, fail here, whereas SQL Server handles
                    // them.
                    default: throw new SqlError(50000, $"Transaction manager request {request} is not supported by the SQL Server stand-in.");
                }
                w.Done(Tds.TokDone, 0, 0, 0);
            }
            catch (SqlError e)
            {
                w.Error(e.Number, e.Message, Program.ServerName);
                w.Done(Tds.TokDone, Tds.DoneError, 0, 0);
            }
        }
    }
}
