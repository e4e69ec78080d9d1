// Reading parameter values and writing result tokens of TDS 7.4.
using System.Text;

namespace SqlServerStandIn;

public class TdsReader(byte[] data, int position)
{
    private int p = position;

    public bool End => p >= data.Length;
    public byte Peek() => data[p];
    public byte Byte() => data[p++];
    public ushort UInt16() { var v = BitConverter.ToUInt16(data, p); p += 2; return v; }
    public int Int32() { var v = BitConverter.ToInt32(data, p); p += 4; return v; }
    public byte[] Bytes(int n) { var v = data[p..(p + n)]; p += n; return v; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    private byte[] Plp()
    {
        var total = BitConverter.ToUInt64(data, p); p += 8;
        if (total == ulong.MaxValue) return null;
        var w = new MemoryStream();
        for (var chunk = Int32(); chunk > 0; chunk = Int32()) w.Write(Bytes(chunk));
        return w.ToArray();
    }

    public object TypedValue()
    {
        var type = Byte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
            {
                Byte();
                var len = Byte();
                if (len == 0) return null;
                var b = Bytes(len);
                return type switch
                {
                    0x26 => len switch { 1 => (object)(int)b[0], 2 => (int)BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                    0x68 => b[0] != 0,
                    0x6D => len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                    0x6E => (len == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m,
                    0x6F => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(BitConverter.ToUInt32(b, 4) * 10 / 3.0),
                    _ => new Guid(b)
                };
            }
            case 0x6A: case 0x6C:
            {
                Byte(); Byte(); var scale = Byte();
                var len = Byte();
                if (len == 0) return null;
                var sign = Byte();
                var raw = Bytes(len - 1);
                var value = (decimal)new System.Numerics.BigInteger(raw, true);
                for (var i = 0; i < scale; i++) value /= 10;
                return sign == 0 ? -value : value;
            }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
            {
                // The five collation bytes are skipped and narrow strings are always decoded as
                // Latin-1, whereas SQL Server uses the code page of the sent collation.
                var max = UInt16(); Bytes(5);
                var unicode = type is 0xE7 or 0xEF;
                byte[] b;
                if (max == 0xFFFF) b = Plp();
                else { var len = UInt16(); b = len == 0xFFFF ? null : Bytes(len); }
                return b == null ? null : unicode ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
            }
            case 0xA5: case 0xAD:
            {
                var max = UInt16();
                if (max == 0xFFFF) return Plp();
                var len = UInt16();
                return len == 0xFFFF ? null : Bytes(len);
            }
            case 0xF1:
            {
                if (Byte() != 0) throw new SqlError("Stand-in SQL Server does not support typed XML parameters.");
                var b = Plp();
                return b == null ? null : Encoding.Unicode.GetString(b);
            }
            case 0x2A: case 0x28:
            {
                var scale = type == 0x2A ? Byte() : 7;
                var len = Byte();
                if (len == 0) return null;
                var b = Bytes(len);
                var timeBytes = new byte[8];
                Array.Copy(b, timeBytes, len - 3);
                var ticks = BitConverter.ToInt64(timeBytes) * (long)Math.Pow(10, 7 - scale);
                var days = b[len - 3] | (b[len - 2] << 8) | (b[len - 1] << 16);
                return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
            }
            // Types not handled above, such as time, datetimeoffset or sql_variant, are refused
            // here, though SQL Server accepts them as parameters.
            default:
                throw new SqlError($"Stand-in SQL Server does not support parameter type 0x{type:X2}.");
        }
    }
}

public class TokenWriter
{
    /// <summary>
    /// One fixed collation is sent for every string column and at login, unlike SQL Server, which
    /// reports the database's and each column's own.
    /// </summary>
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    private readonly MemoryStream w = new();

    public byte[] ToArray() => w.ToArray();
    public void Byte(byte b) => w.WriteByte(b);
    private void UInt16(int v) => w.Write(BitConverter.GetBytes((ushort)v));
    private void BVarChar(string s) { Byte((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
    private void UsVarChar(string s) { UInt16(s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string value, string old)
    {
        var body = new TokenWriter();
        body.Byte(type); body.BVarChar(value); body.BVarChar(old);
        Token(0xE3, body.ToArray());
    }

    public void EnvChangeCollation()
    {
        var body = new TokenWriter();
        body.Byte(7); body.Byte((byte)Collation.Length); body.w.Write(Collation); body.Byte(0);
        Token(0xE3, body.ToArray());
    }

    public void EnvChangeBytes(byte type, byte[] value, byte[] old)
    {
        var body = new TokenWriter();
        body.Byte(type); body.Byte((byte)value.Length); body.w.Write(value); body.Byte((byte)old.Length); body.w.Write(old);
        Token(0xE3, body.ToArray());
    }

    public void LoginAck()
    {
        var body = new TokenWriter();
        // TDS version 7.4 is acknowledged whatever the client asked for, with a fixed server name
        // and version, unlike SQL Server.
        body.Byte(1); body.w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        body.BVarChar("Stand-in SQL Server"); body.w.Write(new byte[] { 16, 0, 0, 0 });
        Token(0xAD, body.ToArray());
    }

    private void Token(byte token, byte[] body)
    {
        Byte(token); UInt16(body.Length); w.Write(body);
    }

    public void Error(string message)
    {
        var body = new TokenWriter();
        // Every error carries the same fixed number, state, class and line with an empty procedure
        // name; SQL Server sends the real ones for each error.
        body.w.Write(BitConverter.GetBytes(50000)); body.Byte(1); body.Byte(16);
        body.UsVarChar(message); body.BVarChar("StandIn"); body.BVarChar(""); body.w.Write(BitConverter.GetBytes(1));
        Token(0xAA, body.ToArray());
    }

    public void Done(ushort status, ushort command, long? rowCount, byte token = 0xFD)
    {
        Byte(token);
        UInt16(status | (rowCount.HasValue ? 0x10 : 0));
        UInt16(command);
        w.Write(BitConverter.GetBytes(rowCount ?? 0));
    }

    public void ReturnStatus(int value)
    {
        Byte(0x79); w.Write(BitConverter.GetBytes(value));
    }

    public void ColumnMetadata(List<Column> columns)
    {
        Byte(0x81); UInt16(columns.Count);
        foreach (var c in columns)
        {
            // Each column gets user type 0 and flags with the nullable bit set, even where SQL
            // Server would mark the column NOT NULL.
            w.Write(BitConverter.GetBytes(0)); UInt16(0x09);
            switch (Kind(c.Type))
            {
                case "int": Byte(0x26); Byte(4); break;
                case "bigint": Byte(0x26); Byte(8); break;
                case "smallint": Byte(0x26); Byte(2); break;
                case "tinyint": Byte(0x26); Byte(1); break;
                case "bit": Byte(0x68); Byte(1); break;
                case "float": Byte(0x6D); Byte(8); break;
                case "datetime": Byte(0x6F); Byte(8); break;
                case "decimal": Byte(c.Type == "numeric" ? (byte)0x6C : (byte)0x6A); Byte(17); Byte((byte)c.Precision); Byte((byte)c.Scale); break;
                case "money": Byte(0x6E); Byte(8); break;
                case "date": Byte(0x28); break;
                case "uniqueidentifier": Byte(0x24); Byte(16); break;
                case "binary": Byte(0xA5); UInt16(8000); break;
                case "max": Byte(0xE7); UInt16(0xFFFF); w.Write(Collation); break;
                default: Byte(0xE7); UInt16(8000); w.Write(Collation); break;
            }
            BVarChar(c.Name ?? "");
        }
    }

    /// <summary>
    /// Types not named here, among them varchar, char, time, datetime2 and smallmoney, are all sent
    /// as nvarchar with an 8000-byte maximum, and real goes out as an 8-byte float, where SQL
    /// Server keeps each column's own type.
    /// </summary>
    private static string Kind(string type) => type switch
    {
        "int" or "bigint" or "smallint" or "tinyint" or "bit" or "float" or "datetime" or "uniqueidentifier" or "decimal" or "money" or "date" => type,
        "numeric" => "decimal",
        "real" => "float",
        "binary" or "varbinary" or "timestamp" or "rowversion" => "binary",
        "nvarchar(max)" or "xml" => "max",
        _ => "string"
    };

    public void Row(List<Column> columns, object[] row)
    {
        Byte(0xD1);
        for (var i = 0; i < columns.Count; i++)
        {
            var v = row[i];
            switch (Kind(columns[i].Type))
            {
                case "int": Fixed(v == null ? null : BitConverter.GetBytes(Convert.ToInt32(v))); break;
                case "bigint": Fixed(v == null ? null : BitConverter.GetBytes(Convert.ToInt64(v))); break;
                case "smallint": Fixed(v == null ? null : BitConverter.GetBytes(Convert.ToInt16(v))); break;
                case "tinyint": Fixed(v == null ? null : [Convert.ToByte(v)]); break;
                case "bit": Fixed(v == null ? null : [(byte)(Convert.ToBoolean(v) ? 1 : 0)]); break;
                case "float": Fixed(v == null ? null : BitConverter.GetBytes(Convert.ToDouble(v))); break;
                case "uniqueidentifier": Fixed(v == null ? null : ((Guid)v).ToByteArray()); break;
                case "datetime":
                    if (v == null) { Fixed(null); break; }
                    var d = Convert.ToDateTime(v, System.Globalization.CultureInfo.InvariantCulture);
                    var days = (int)(d.Date - new DateTime(1900, 1, 1)).TotalDays;
                    Fixed([.. BitConverter.GetBytes(days), .. BitConverter.GetBytes((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3))]);
                    break;
                case "date":
                    Fixed(v == null ? null : BitConverter.GetBytes((int)(Convert.ToDateTime(v, System.Globalization.CultureInfo.InvariantCulture).Date - DateTime.MinValue).TotalDays)[..3]);
                    break;
                case "money":
                    if (v == null) { Fixed(null); break; }
                    var money = (long)Math.Round(Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture) * 10000);
                    Fixed([.. BitConverter.GetBytes((int)(money >> 32)), .. BitConverter.GetBytes((uint)money)]);
                    break;
                case "decimal":
                    if (v == null) { Fixed(null); break; }
                    var number = Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture);
                    var scaled = Math.Round(Math.Abs(number), columns[i].Scale);
                    for (var k = 0; k < columns[i].Scale; k++) scaled *= 10;
                    var digits = new System.Numerics.BigInteger(scaled).ToByteArray(true);
                    Byte(17); Byte((byte)(number < 0 ? 0 : 1)); w.Write(digits); w.Write(new byte[16 - digits.Length]);
                    break;
                case "binary":
                    if (v == null) { UInt16(0xFFFF); break; }
                    var b = (byte[])v; UInt16(b.Length); w.Write(b); break;
                case "max":
                    if (v == null) { w.Write(BitConverter.GetBytes(ulong.MaxValue)); break; }
                    var text = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    w.Write(BitConverter.GetBytes((ulong)text.Length));
                    if (text.Length > 0) { w.Write(BitConverter.GetBytes(text.Length)); w.Write(text); }
                    w.Write(BitConverter.GetBytes(0));
                    break;
                default:
                    if (v == null) { UInt16(0xFFFF); break; }
                    var s = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    UInt16(s.Length); w.Write(s); break;
            }
        }
    }

    private void Fixed(byte[] value)
    {
        if (value == null) { Byte(0); return; }
        Byte((byte)value.Length); w.Write(value);
    }
}
