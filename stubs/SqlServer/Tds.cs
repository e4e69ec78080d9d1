// The TDS 7.4 side of the SQL Server stand-in: packets, pre-login, login, SQL batches, RPC calls
// (sp_executesql and named procedures with their parameters), transactions and the tokens of result sets.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public class Column(string name, string type, int precision = 0, int scale = 0)
{
    public string Name { get; } = name;
    public string Type { get; } = type;
    public int Precision { get; } = precision;
    public int Scale { get; } = scale;
}

public class Result
{
    public List<Column> Columns { get; } = new();
    public List<object[]> Rows { get; } = new();
    public int? RowCount { get; set; }
}

public class SqlError(string message) : Exception(message);

public class TdsConnection(Socket socket, Engine engine)
{
    private readonly NetworkStream stream = new(socket, true);
    private static long lastTransaction;
    private string database = "master";
    private byte[] transaction = [];
    private Database snapshot;

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, data) = ReadMessage();
                if (type < 0) return;
                switch (type)
                {
                    case 0x12: Send(0x04, PreLogin()); break;
                    case 0x10: Send(0x04, Login(data)); break;
                    case 0x01: Send(0x04, Batch(data)); break;
                    case 0x03: Send(0x04, Rpc(data)); break;
                    case 0x0E: Send(0x04, Transaction(data)); break;
                    case 0x06: { var w = new TokenWriter(); w.Done(0x20, 0, null); Send(0x04, w.ToArray()); break; }
                    default: return;
                }
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            if (snapshot != null) engine.Restore(snapshot);
            stream.Dispose();
        }
    }

    private (int type, byte[] data) ReadMessage()
    {
        var body = new MemoryStream();
        int type;
        while (true)
        {
            var header = new byte[8];
            if (!ReadExactly(header)) return (-1, null);
            type = header[0];
            var length = (header[2] << 8) | header[3];
            var data = new byte[length - 8];
            if (!ReadExactly(data)) return (-1, null);
            body.Write(data);
            if ((header[1] & 0x01) != 0) break;
        }
        return (type, body.ToArray());
    }

    private bool ReadExactly(byte[] buffer)
    {
        var read = 0;
        while (read < buffer.Length)
        {
            var n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    private void Send(byte type, byte[] data)
    {
        const int size = 4096 - 8;
        var offset = 0;
        byte packet = 1;
        do
        {
            var length = Math.Min(size, data.Length - offset);
            var last = offset + length >= data.Length;
            var header = new byte[] { type, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 };
            stream.Write(header);
            stream.Write(data, offset, length);
            offset += length;
        } while (offset < data.Length);
        stream.Flush();
    }

    private static byte[] PreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator.
        byte[] version = [16, 0, 0, 0, 0, 0];
        var options = new (byte token, byte[] value)[] { (0, version), (1, [2]), (2, [0]), (3, [0, 0, 0, 0]), (4, [0]) };
        var w = new MemoryStream();
        var offset = options.Length * 5 + 1;
        foreach (var (token, value) in options)
        {
            w.WriteByte(token);
            w.WriteByte((byte)(offset >> 8)); w.WriteByte((byte)offset);
            w.WriteByte((byte)(value.Length >> 8)); w.WriteByte((byte)value.Length);
            offset += value.Length;
        }
        w.WriteByte(0xFF);
        foreach (var (_, value) in options) w.Write(value);
        return w.ToArray();
    }

    /// <summary>
    /// Any login and password are accepted unchecked, unlike SQL Server, which authenticates them;
    /// only the database name is read.
    /// </summary>
    private byte[] Login(byte[] data)
    {
        // The database name is at offset 68 (offset, length in characters) of the LOGIN7 record.
        int dbOffset = BitConverter.ToUInt16(data, 68), dbLength = BitConverter.ToUInt16(data, 70);
        if (dbLength > 0) database = Encoding.Unicode.GetString(data, dbOffset, dbLength * 2);
        engine.UseDatabase(database);

        var w = new TokenWriter();
        w.EnvChange(1, database, "master");
        w.EnvChangeCollation();
        w.EnvChange(4, "8000", "4096");
        w.LoginAck();
        // An empty FEATUREEXTACK means no requested feature extension is acknowledged, whereas SQL
        // Server acknowledges the features it supports.
        w.Byte(0xAE); w.Byte(0xFF);
        w.Done(0, 0, null);
        return w.ToArray();
    }

    private byte[] Transaction(byte[] data)
    {
        var p = BitConverter.ToInt32(data, 0);
        var request = BitConverter.ToUInt16(data, p);
        var w = new TokenWriter();
        // Only begin (5), commit (7) and rollback (8) are acted on; any other transaction manager
        // request, such as a save point, gets a bare DONE, while SQL Server carries it out.
        switch (request)
        {
            case 5:
                snapshot = engine.Snapshot(database);
                transaction = BitConverter.GetBytes(Interlocked.Increment(ref lastTransaction));
                w.EnvChangeBytes(8, transaction, []);
                break;
            case 7:
                snapshot = null;
                w.EnvChangeBytes(9, [], transaction);
                break;
            case 8:
                if (snapshot != null) engine.Restore(snapshot);
                snapshot = null;
                w.EnvChangeBytes(10, [], transaction);
                break;
        }
        w.Done(0, 0, null);
        return w.ToArray();
    }

    private byte[] Batch(byte[] data)
    {
        var headers = BitConverter.ToInt32(data, 0);
        var sql = Encoding.Unicode.GetString(data, headers, data.Length - headers);
        return Execute(() => engine.Execute(database, sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)), false);
    }

    private byte[] Rpc(byte[] data)
    {
        var r = new TdsReader(data, BitConverter.ToInt32(data, 0));
        string procedure;
        var nameLength = r.UInt16();
        if (nameLength == 0xFFFF)
        {
            var id = r.UInt16();
            // Other well-known procedure ids become a plain proc name here, whereas SQL Server
            // runs its matching system procedure such as sp_prepare.
            procedure = id == 10 ? "sp_executesql" : "proc" + id;
        }
        else
        {
            procedure = r.Unicode(nameLength);
        }
        r.UInt16();

        var values = new List<(string name, object value)>();
        // The loop stops at a batch separator, so any further RPC in the same request is not run,
        // while SQL Server runs each one.
        while (!r.End && r.Peek() != 0xFF && r.Peek() != 0xFE)
        {
            var name = r.Unicode(r.Byte());
            // The parameter status flags are skipped, so output parameters get no RETURNVALUE
            // token back, unlike SQL Server.
            r.Byte();
            values.Add((name, r.TypedValue()));
        }

        return Execute(() =>
        {
            if (procedure == "sp_executesql")
            {
                var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var (name, value) in values.Skip(2)) parameters[name] = value;
                return engine.Execute(database, (string)values[0].value, parameters);
            }
            return engine.Procedure(database, procedure, values.Where(v => v.name != "").ToDictionary(v => v.name, v => v.value, StringComparer.OrdinalIgnoreCase));
        }, true);
    }

    /// <summary>
    /// A batch ends with DONE; an RPC's statements end with DONEINPROC and the call with a return
    /// status and DONEPROC.
    /// </summary>
    private static byte[] Execute(Func<List<Result>> run, bool rpc)
    {
        var w = new TokenWriter();
        byte inner = rpc ? (byte)0xFF : (byte)0xFD;
        try
        {
            foreach (var result in run())
            {
                if (result.Columns.Count > 0)
                {
                    w.ColumnMetadata(result.Columns);
                    foreach (var row in result.Rows) w.Row(result.Columns, row);
                    w.Done(0x01, 0xC1, result.Rows.Count, inner);
                }
                else
                {
                    w.Done(0x01, 0xC3, result.RowCount, inner);
                }
            }
            if (rpc) { w.ReturnStatus(0); w.Done(0, 0, null, 0xFE); } else w.Done(0, 0, null);
        }
        catch (SqlError e)
        {
            w.Error(e.Message);
            if (rpc) { w.ReturnStatus(1); w.Done(0x02, 0, null, 0xFE); } else w.Done(0x02, 0, null);
        }
        return w.ToArray();
    }
}
