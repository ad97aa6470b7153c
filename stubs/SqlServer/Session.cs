// Stand-in for Microsoft SQL Server, for the tests and the example only; it is not SQL Server.
// One client connection: TDS packets ([MS-TDS] 2.2.3), PRELOGIN, LOGIN7, SQL batches, RPC
// requests, and the token stream of the answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    class Session
    {
        const byte DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        readonly Server server; readonly TcpClient client; readonly NetworkStream net;
        Engine engine; int packetSize = 4096; byte packetId;

        public Session(Server server, TcpClient client) { this.server = server; this.client = client; net = client.GetStream(); }

        public void Close() { try { client.Close(); } catch (Exception) { } }

        public void Serve()
        {
            try
            {
                while (true)
                {
                    var msg = Read(out byte type, out byte status);
                    if (msg == null) break;
                    // Only NOCOUNT is reset here; SQL Server's connection reset also drops
                    // temporary tables and restores the other session settings.
                    if ((status & 0x08) != 0 && engine != null) engine.NoCount = false; // sp_reset_connection
                    Handle(type, msg);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { server.Log("session ended: " + e); }
            finally
            {
                if (engine != null) lock (server.Gate) engine.Close();
                Close();
                server.Forget(this);
            }
        }

        // ---------- packets ----------
        byte[] Read(out byte type, out byte status)
        {
            var ms = new MemoryStream(); type = 0; status = 0; var head = new byte[8];
            while (true)
            {
                if (!Fill(head)) return null;
                type = head[0]; status |= head[1];
                var body = new byte[(head[2] << 8 | head[3]) - 8];
                if (!Fill(body)) return null;
                ms.Write(body, 0, body.Length);
                if ((head[1] & 0x01) != 0) return ms.ToArray();
            }
        }

        bool Fill(byte[] buf)
        {
            for (int got = 0, n; got < buf.Length; got += n) if ((n = net.Read(buf, got, buf.Length - got)) <= 0) return false;
            return true;
        }

        void Send(byte[] data, byte type = 0x04)
        {
            int max = packetSize - 8, off = 0;
            do
            {
                int n = Math.Min(max, data.Length - off);
                var pkt = new byte[n + 8];
                pkt[0] = type; pkt[1] = (byte)(off + n >= data.Length ? 1 : 0);
                pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)(n + 8); pkt[5] = 0x33; pkt[6] = ++packetId;
                Array.Copy(data, off, pkt, 8, n);
                net.Write(pkt, 0, pkt.Length);
                off += n;
            } while (off < data.Length);
        }

        // ---------- requests ----------
        void Handle(byte type, byte[] msg)
        {
            switch (type)
            {
                case 0x12: PreLogin(); break;
                case 0x10: Login(msg); break;
                case 0x01:
                    var r = new TdsReader(msg); r.SkipAllHeaders();
                    string sql = r.Ucs2((msg.Length - r.P) / 2);
                    server.Log("batch: " + sql);
                    Respond(() => { engine.Batch(sql); return 0; }, false, null);
                    break;
                case 0x03: Rpc(msg); break;
                case 0x06: var w = new TdsWriter(); Done(w, 0xFD, DoneAttn, 0, 0); Send(w.ToArray()); break;
                case 0x0E: Transaction(msg); break;
                default: server.Log("ignored packet type " + type); break;
            }
        }

        void PreLogin()
        {
            // options VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, then the terminator
            byte[] data = { 0x0C, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 };
            int[] lens = { 6, 1, 1, 0, 1 };
            var w = new TdsWriter(); int off = lens.Length * 5 + 1;
            for (int i = 0; i < lens.Length; i++) { w.B((byte)i); w.B((byte)(off >> 8)); w.B((byte)off); w.B(0); w.B((byte)lens[i]); off += lens[i]; }
            w.B(0xFF); w.Bytes(data);
            Send(w.ToArray());
        }

        /// <summary>
        /// Any login name and password are accepted here, whereas SQL Server checks the credentials
        /// sent in LOGIN7.
        /// </summary>
        void Login(byte[] msg)
        {
            var r = new TdsReader(msg);
            int requested = BitConverter.ToInt32(msg, 8);
            string db = r.Ucs2At(BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70));
            engine = new Engine(server, db);
            server.Log("login, database " + engine.Database + ", packet size " + requested);
            var w = new TdsWriter();
            EnvChange(w, 1, engine.Database, "master");
            var col = new TdsWriter(); col.B(7); col.B(5); col.Bytes(SqlType.Collation); col.B(0);
            w.B(0xE3); w.U16(col.Length); w.Bytes(col.ToArray());
            EnvChange(w, 2, "us_english", "");
            // The packet size the client asked for is only logged and the answer keeps 4096,
            // whereas SQL Server agrees to the requested size.
            EnvChange(w, 4, packetSize.ToString(), packetSize.ToString());
            var ack = new TdsWriter();
            ack.B(1); ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); ack.BVar("Microsoft SQL Server"); ack.Bytes(new byte[] { 12, 0, 0x07, 0xD0 });
            w.B(0xAD); w.U16(ack.Length); w.Bytes(ack.ToArray());
            Done(w, 0xFD, 0, 0, 0);
            Send(w.ToArray());
        }

        static void EnvChange(TdsWriter w, byte type, string now, string old)
        {
            w.B(0xE3); w.U16(3 + 2 * (now.Length + old.Length)); w.B(type); w.BVar(now); w.BVar(old);
        }

        /// <summary>Transaction manager requests (SqlConnection.BeginTransaction): acknowledged, not isolated.</summary>
        void Transaction(byte[] msg)
        {
            var r = new TdsReader(msg); r.SkipAllHeaders();
            int req = r.U16();
            var w = new TdsWriter();
            if (req == 5 || req == 7 || req == 8)
            {
                byte[] id = { 1, 0, 0, 0, 0, 0, 0, 0 };
                bool begin = req == 5;
                w.B(0xE3); w.U16(11); w.B((byte)(begin ? 8 : req == 7 ? 9 : 10));
                if (begin) { w.B(8); w.Bytes(id); w.B(0); } else { w.B(0); w.B(8); w.Bytes(id); }
            }
            Done(w, 0xFD, 0, 0, 0);
            Send(w.ToArray());
        }

        class RpcParam { public string Name; public Var Var; public bool Output; }

        void Rpc(byte[] msg)
        {
            var r = new TdsReader(msg); r.SkipAllHeaders();
            int nameLen = r.U16();
            // Only the well-known procedure id 10 is recognized; SQL Server also serves others by
            // id, such as sp_prepexec, which get the name "?" here.
            string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Ucs2(nameLen);
            r.U16(); // option flags
            var ps = new List<RpcParam>();
            Respond(() =>
            {
                while (r.More)
                {
                    var p = new RpcParam { Name = r.Ucs2(r.B()) };
                    p.Output = (r.B() & 0x01) != 0;
                    p.Var = r.Param();
                    ps.Add(p);
                }
                server.Log("rpc " + proc + ": " + string.Join(", ", ps.Select(p => p.Name + "=" + (p.Var.Value ?? "NULL"))));
                if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    engine.ExecuteSql((string)ps[0].Var.Value, ps.Skip(2).ToDictionary(p => p.Name, p => p.Var, StringComparer.OrdinalIgnoreCase));
                    return 0;
                }
                Engine.SplitName(TSql.Tokenize(proc), out var db, out var name);
                var args = ps.Select(p => Tuple.Create(p.Name == "" ? null : p.Name, p.Var, p.Output)).ToList();
                return engine.CallProc(db, name, args, out _);
            }, true, ps);
        }

        /// <summary>Runs a request on the engine and sends its results, or its error.</summary>
        void Respond(Func<int> run, bool rpc, List<RpcParam> ps)
        {
            TSqlError error = null; int status = 0; List<Output> outs;
            lock (server.Gate)
            {
                engine.Out.Clear();
                try { status = run(); }
                catch (TSqlError e) { error = e; }
                catch (Exception e) { error = new TSqlError(50000, e.Message); }
                outs = engine.Out.ToList();
            }
            byte[] answer;
            try { answer = Answer(outs, error, status, rpc, ps); }
            catch (Exception e) { answer = Answer(new List<Output>(), e as TSqlError ?? new TSqlError(50000, e.Message), 0, rpc, ps); }
            Send(answer);
        }

        byte[] Answer(List<Output> outs, TSqlError error, int status, bool rpc, List<RpcParam> ps)
        {
            if (error != null) server.Log("error " + error.Number + ": " + error.Message);
            var w = new TdsWriter();
            for (int i = 0; i < outs.Count; i++)
            {
                var o = outs[i];
                if (o.Cols != null) Rows(w, o);
                bool last = i == outs.Count - 1 && error == null && !rpc;
                Done(w, rpc ? (byte)0xFF : (byte)0xFD, (byte)((last ? 0 : DoneMore) | (o.HasCount ? DoneCount : 0)), o.CurCmd, o.Count);
            }
            if (error != null)
            {
                var e = new TdsWriter();
                e.I32(error.Number); e.B(1); e.B(16); e.UsVar(error.Message); e.BVar("standin"); e.BVar(""); e.I32(1);
                w.B(0xAA); w.U16(e.Length); w.Bytes(e.ToArray());
                if (!rpc) Done(w, 0xFD, DoneError, 0, 0);
            }
            if (rpc)
            {
                if (error == null) { w.B(0x79); w.I32(status); }
                for (int i = 0; error == null && ps != null && i < ps.Count; i++)
                {
                    var p = ps[i];
                    if (!p.Output) continue;
                    var t = SqlType.FromDecl(p.Var.Type) ?? SqlType.Infer(new List<object[]> { new[] { p.Var.Value } }, 0);
                    var v = t.Coerce(p.Var.Value);
                    t.FitTo(new List<object[]> { new[] { v } }, 0);
                    w.B(0xAC); w.U16(i); w.BVar(p.Name); w.B(1); w.I32(0); w.U16(1);
                    t.WriteInfo(w); t.WriteValue(w, v);
                }
                Done(w, 0xFE, error == null ? (byte)0 : DoneError, 0, 0);
            }
            else if (outs.Count == 0 && error == null) Done(w, 0xFD, 0, 0, 0);
            return w.ToArray();
        }

        static void Rows(TdsWriter w, Output o)
        {
            w.B(0x81); w.U16(o.Cols.Count);
            foreach (var c in o.Cols) { w.I32(0); w.U16(0x0009); c.Type.WriteInfo(w); w.BVar(c.Name); }
            foreach (var row in o.Rows)
            {
                w.B(0xD1);
                for (int i = 0; i < row.Length; i++) o.Cols[i].Type.WriteValue(w, row[i]);
            }
        }

        static void Done(TdsWriter w, byte token, byte status, byte curCmd, long count)
        {
            w.B(token); w.U16(status); w.U16(curCmd); w.I64(count);
        }
    }
}
