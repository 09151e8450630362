// SQL Server stand-in: reading and writing the TDS tokens, types and values that SqlClient uses.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// A column's or a parameter's TDS type.
    /// </summary>
    public class TypeInfo
    {
        public byte Type;
        public int MaxLength;
        public byte Precision;
        public byte Scale;
        public byte[] Collation;

        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public bool IsPlp { get { return MaxLength == 0xFFFF && (Type == 0xE7 || Type == 0xEF || Type == 0xA7 || Type == 0xAF || Type == 0xA5 || Type == 0xAD); } }

        public static TypeInfo Int(int length) { return new TypeInfo { Type = 0x26, MaxLength = length }; }
        public static TypeInfo Bit() { return new TypeInfo { Type = 0x68, MaxLength = 1 }; }
        public static TypeInfo Float() { return new TypeInfo { Type = 0x6D, MaxLength = 8 }; }
        public static TypeInfo DateTime() { return new TypeInfo { Type = 0x6F, MaxLength = 8 }; }
        public static TypeInfo NVarChar(bool max) { return new TypeInfo { Type = 0xE7, MaxLength = max ? 0xFFFF : 8000, Collation = DefaultCollation }; }
        public static TypeInfo Binary() { return new TypeInfo { Type = 0xA5, MaxLength = 8000 }; }
        public static TypeInfo Variant() { return new TypeInfo { Type = 0x62, MaxLength = 8016 }; }

        /// <summary>
        /// The T-SQL type name, as the interpreter keeps it for variables.
        /// </summary>
        public string SqlName
        {
            get
            {
                switch (Type)
                {
                    case 0x30: return "tinyint";
                    case 0x34: return "smallint";
                    case 0x38: return "int";
                    case 0x7F: return "bigint";
                    case 0x26: return MaxLength == 1 ? "tinyint" : MaxLength == 2 ? "smallint" : MaxLength == 4 ? "int" : "bigint";
                    case 0x32: case 0x68: return "bit";
                    case 0x3D: case 0x3A: case 0x6F: case 0x2A: case 0x28: return "datetime";
                    case 0x3B: case 0x3E: case 0x6D: case 0x6A: case 0x6C: case 0x6E: case 0x3C: case 0x7A: return "float";
                    case 0xA5: case 0xAD: case 0x22: return "varbinary";
                    default: return "nvarchar";
                }
            }
        }

        /// <summary>
        /// The type of a result column from its declared T-SQL type.
        /// </summary>
        public static TypeInfo FromSqlName(string name)
        {
            var n = (name ?? string.Empty).ToLowerInvariant();
            if (n.StartsWith("sql_variant")) return Variant();
            if (n.StartsWith("bigint")) return Int(8);
            if (n.StartsWith("smallint")) return Int(2);
            if (n.StartsWith("tinyint")) return Int(1);
            if (n.StartsWith("int")) return Int(4);
            if (n.StartsWith("bit")) return Bit();
            // Every type name containing date, such as date, datetime2 or datetimeoffset, becomes
            // datetime here. SQL Server reports each of these under its own type.
            if (n.Contains("date")) return DateTime();
            // decimal, numeric and money columns are described as float in this stub, while SQL
            // Server sends them as exact decimal or money types.
            if (n.StartsWith("float") || n.StartsWith("real") || n.StartsWith("decimal") || n.StartsWith("numeric") || n.Contains("money")) return Float();
            if (n.Contains("binary") || n.StartsWith("image")) return Binary();
            if (n.Contains("char") || n.Contains("text")) return NVarChar(n.Contains("max"));
            return null;
        }
    }

    public class TdsReader
    {
        private readonly byte[] data;
        public int Position;

        public TdsReader(byte[] data, int position = 0)
        {
            this.data = data;
            Position = position;
        }

        public bool AtEnd { get { return Position >= data.Length; } }
        public byte Byte() { return data[Position++]; }
        public ushort UShort() { var v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(data, Position); Position += 4; return v; }
        public uint UInt() { var v = BitConverter.ToUInt32(data, Position); Position += 4; return v; }
        public ulong ULong() { var v = BitConverter.ToUInt64(data, Position); Position += 8; return v; }
        public byte[] Bytes(int count) { var v = new byte[count]; Array.Copy(data, Position, v, 0, count); Position += count; return v; }
        public string Unicode(int chars) { var v = Encoding.Unicode.GetString(data, Position, chars * 2); Position += chars * 2; return v; }
        public string BVarChar() { return Unicode(Byte()); }
        public string UsVarChar() { return Unicode(UShort()); }

        /// <summary>
        /// Skips the ALL_HEADERS block that starts SQL batches, RPC and transaction requests.
        /// </summary>
        public void SkipAllHeaders()
        {
            var total = BitConverter.ToInt32(data, Position);
            Position += total;
        }

        public TypeInfo TypeInfo(bool inColumnMetadata)
        {
            var t = new TypeInfo { Type = Byte() };
            switch (t.Type)
            {
                case 0x30: t.MaxLength = 1; break;
                case 0x32: t.MaxLength = 1; break;
                case 0x34: t.MaxLength = 2; break;
                case 0x38: case 0x3A: case 0x3B: case 0x7A: t.MaxLength = 4; break;
                case 0x7F: case 0x3D: case 0x3E: case 0x3C: t.MaxLength = 8; break;
                case 0x1F: break;
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: t.MaxLength = Byte(); break;
                case 0x6A: case 0x6C: t.MaxLength = Byte(); t.Precision = Byte(); t.Scale = Byte(); break;
                case 0x28: break;
                case 0x29: case 0x2A: case 0x2B: t.Scale = Byte(); break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: t.MaxLength = UShort(); t.Collation = Bytes(5); break;
                case 0xA5: case 0xAD: t.MaxLength = UShort(); break;
                case 0x63: case 0x23:
                    t.MaxLength = Int(); t.Collation = Bytes(5);
                    if (inColumnMetadata) SkipTableName();
                    break;
                case 0x22:
                    t.MaxLength = Int();
                    if (inColumnMetadata) SkipTableName();
                    break;
                default: throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2") + " is not supported by the stand-in");
            }
            return t;
        }

        private void SkipTableName()
        {
            var parts = Byte();
            for (var i = 0; i < parts; i++) UsVarChar();
        }

        /// <summary>
        /// A value as the interpreter stores it: long, double, string, byte[] or null; dates as text.
        /// </summary>
        public object Value(TypeInfo t)
        {
            switch (t.Type)
            {
                case 0x1F: return null;
                case 0x30: case 0x32: case 0x34: case 0x38: case 0x7F: return FixedInt(t.MaxLength);
                case 0x3B: case 0x3E: return FixedFloat(t.MaxLength);
                case 0x3D: case 0x3A: return DateText(FixedDateTime(t.MaxLength));
                // Money values become double here, not the exact money value SQL Server returns.
                case 0x3C: case 0x7A: return FixedMoney(t.MaxLength);
                case 0x26: case 0x68: { var len = Byte(); return len == 0 ? null : FixedInt(len); }
                case 0x6D: { var len = Byte(); return len == 0 ? null : FixedFloat(len); }
                case 0x6F: { var len = Byte(); return len == 0 ? null : DateText(FixedDateTime(len)); }
                case 0x6E: { var len = Byte(); return len == 0 ? null : FixedMoney(len); }
                case 0x24: { var len = Byte(); return len == 0 ? null : new Guid(Bytes(16)).ToString(); }
                // Decimal and numeric values are read as double, and only the first 12 magnitude
                // bytes are used, so digits beyond double precision are lost. SQL Server keeps
                // them exact.
                case 0x6A: case 0x6C: { var len = Byte(); return len == 0 ? null : Decimal(len, t.Scale); }
                case 0x28: { var len = Byte(); return len == 0 ? null : DateText(new DateTime(1, 1, 1).AddDays(Int3())); }
                case 0x2A:
                    {
                        var len = Byte();
                        if (len == 0) return null;
                        var timeBytes = Bytes(len - 3);
                        long units = 0;
                        for (var i = timeBytes.Length - 1; i >= 0; i--) units = (units << 8) | timeBytes[i];
                        var time = TimeSpan.FromTicks((long)(units * Math.Pow(10, 7 - t.Scale)));
                        return DateText(new DateTime(1, 1, 1).AddDays(Int3()).Add(time));
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    {
                        byte[] bytes;
                        if (t.IsPlp)
                            bytes = Plp();
                        else
                        {
                            var len = UShort();
                            bytes = len == 0xFFFF ? null : Bytes(len);
                        }
                        return Decode(t, bytes);
                    }
                case 0x63: case 0x23: case 0x22:
                    {
                        var pointerLength = Byte();
                        if (pointerLength == 0) return null;
                        Bytes(pointerLength + 8);
                        return Decode(t, Bytes(Int()));
                    }
                default: throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2"));
            }
        }

        private static object Decode(TypeInfo t, byte[] bytes)
        {
            if (bytes == null) return null;
            switch (t.Type)
            {
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(bytes);
                // varchar and text bytes are decoded as Latin-1 whatever collation was read. SQL
                // Server uses the code page of the column's collation.
                case 0xA7: case 0xAF: case 0x23: return Encoding.Latin1.GetString(bytes);
                default: return bytes;
            }
        }

        private byte[] Plp()
        {
            var total = ULong();
            if (total == ulong.MaxValue) return null;
            var stream = new MemoryStream();
            while (true)
            {
                var chunk = (int)UInt();
                if (chunk == 0) break;
                stream.Write(Bytes(chunk), 0, chunk);
            }
            return stream.ToArray();
        }

        private long FixedInt(int length)
        {
            switch (length)
            {
                case 1: return Byte();
                case 2: return (short)UShort();
                case 4: return Int();
                default: return (long)ULong();
            }
        }

        private double FixedFloat(int length)
        {
            if (length == 4) { var v = BitConverter.ToSingle(data, Position); Position += 4; return v; }
            var d = BitConverter.ToDouble(data, Position); Position += 8; return d;
        }

        private double FixedMoney(int length)
        {
            if (length == 4) return Int() / 10000.0;
            var high = (long)Int();
            var low = UInt();
            return ((high << 32) | low) / 10000.0;
        }

        private DateTime FixedDateTime(int length)
        {
            if (length == 4) { var days4 = UShort(); var minutes = UShort(); return new DateTime(1900, 1, 1).AddDays(days4).AddMinutes(minutes); }
            var days = Int();
            var ticks = UInt();
            return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
        }

        private double Decimal(int length, byte scale)
        {
            var positive = Byte() == 1;
            var magnitude = Bytes(length - 1);
            var words = new int[4];
            for (var i = 0; i < magnitude.Length && i < 12; i++) words[i / 4] |= magnitude[i] << (8 * (i % 4));
            return (double)new decimal(words[0], words[1], words[2], !positive, scale);
        }

        private int Int3() { var b = Bytes(3); return b[0] | (b[1] << 8) | (b[2] << 16); }

        public static string DateText(DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }

    public class TdsWriter
    {
        private readonly MemoryStream stream = new MemoryStream();

        public byte[] ToArray() { return stream.ToArray(); }
        public void Byte(int v) { stream.WriteByte((byte)v); }
        public void Bytes(byte[] v) { stream.Write(v, 0, v.Length); }
        public void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void BVarChar(string v) { v = v ?? string.Empty; Byte(v.Length); Bytes(Encoding.Unicode.GetBytes(v)); }
        public void UsVarChar(string v) { v = v ?? string.Empty; UShort(v.Length); Bytes(Encoding.Unicode.GetBytes(v)); }

        public void Done(int token, int status, int command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Long(count);
        }

        public void Error(string message, int number = 50000, int severity = 16)
        {
            var body = new TdsWriter();
            body.Int(number);
            body.Byte(1);
            body.Byte(severity);
            body.UsVarChar(message);
            // The server name is always STANDIN, and the state and line number are always 1 here.
            // SQL Server reports its own name and the failing line.
            body.BVarChar("STANDIN");
            body.BVarChar(string.Empty);
            body.Int(1);
            var bytes = body.ToArray();
            Byte(0xAA);
            UShort(bytes.Length);
            Bytes(bytes);
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(1 + 1 + newValue.Length + 1 + oldValue.Length);
            Byte(type);
            Byte(newValue.Length);
            Bytes(newValue);
            Byte(oldValue.Length);
            Bytes(oldValue);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            var n = Encoding.Unicode.GetBytes(newValue);
            var o = Encoding.Unicode.GetBytes(oldValue);
            Byte(0xE3);
            UShort(1 + 1 + n.Length + 1 + o.Length);
            Byte(type);
            Byte(newValue.Length);
            Bytes(n);
            Byte(oldValue.Length);
            Bytes(o);
        }

        public void TypeInfo(TypeInfo t)
        {
            Byte(t.Type);
            switch (t.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: Byte(t.MaxLength); break;
                case 0x6A: case 0x6C: Byte(t.MaxLength); Byte(t.Precision); Byte(t.Scale); break;
                case 0x29: case 0x2A: case 0x2B: Byte(t.Scale); break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: UShort(t.MaxLength); Bytes(t.Collation ?? SqlServerStandIn.TypeInfo.DefaultCollation); break;
                case 0xA5: case 0xAD: UShort(t.MaxLength); break;
                case 0x28: break;
                case 0x62: Int(t.MaxLength); break;
                default: throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2"));
            }
        }

        public void ColumnMetadata(Column[] columns)
        {
            Byte(0x81);
            UShort(columns.Length);
            foreach (var column in columns)
            {
                Int(0);
                // Every column gets user type 0 and the same flags, whatever its real nullability
                // or updatability. SQL Server sets these per column.
                UShort(0x0009);
                TypeInfo(column.Type);
                BVarChar(column.Name);
            }
        }

        public void Row(Column[] columns, object[] row)
        {
            Byte(0xD1);
            for (var i = 0; i < columns.Length; i++)
                Value(columns[i].Type, row[i]);
        }

        /// <summary>
        /// Writes a stored value as the given type; values the type cannot hold are written as null.
        /// </summary>
        public void Value(TypeInfo t, object value)
        {
            if (value is DBNull) value = null;
            switch (t.Type)
            {
                case 0x26:
                    if (value == null) { Byte(0); return; }
                    Byte(t.MaxLength);
                    var l = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    if (t.MaxLength == 1) Byte((byte)l);
                    else if (t.MaxLength == 2) UShort((short)l);
                    else if (t.MaxLength == 4) Int((int)l);
                    else Long(l);
                    return;
                case 0x68:
                    if (value == null) { Byte(0); return; }
                    Byte(1);
                    Byte(Convert.ToBoolean(value is string ? (object)(value.Equals("1") || ((string)value).ToLowerInvariant() == "true") : value) ? 1 : 0);
                    return;
                case 0x6D:
                    if (value == null) { Byte(0); return; }
                    var d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    if (t.MaxLength == 4) { Byte(4); Bytes(BitConverter.GetBytes((float)d)); }
                    else { Byte(8); Bytes(BitConverter.GetBytes(d)); }
                    return;
                case 0x6F:
                    DateTime date;
                    if (!(value is string) || !System.DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) { Byte(0); return; }
                    var since = date - new DateTime(1900, 1, 1);
                    var ticks = (int)Math.Round((since.TotalMilliseconds - Math.Floor(since.TotalDays) * 86400000) * 0.3);
                    Byte(8);
                    Int((int)Math.Floor(since.TotalDays));
                    Int(ticks);
                    return;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    byte[] bytes = null;
                    if (value != null)
                    {
                        if (t.Type == 0xA5 || t.Type == 0xAD) bytes = value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        else
                        {
                            var text = value is byte[] ? Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
                            bytes = t.Type == 0xA7 || t.Type == 0xAF ? Encoding.Latin1.GetBytes(text) : Encoding.Unicode.GetBytes(text);
                        }
                    }
                    if (t.IsPlp)
                    {
                        if (bytes == null) { Long(-1); return; }
                        Long(bytes.Length);
                        if (bytes.Length > 0) { Int(bytes.Length); Bytes(bytes); }
                        Int(0);
                        return;
                    }
                    if (bytes == null) { UShort(0xFFFF); return; }
                    UShort(bytes.Length);
                    Bytes(bytes);
                    return;
                case 0x62:
                    Variant(value);
                    return;
                default:
                    throw new NotSupportedException("Writing TDS type 0x" + t.Type.ToString("X2"));
            }
        }

        /// <summary>
        /// A sql_variant value in its own base type: int, or bigint past int's range; numeric with
        /// the precision and scale of the value; varbinary; any other value as nvarchar.
        /// </summary>
        private void Variant(object value)
        {
            if (value == null) { Int(0); return; }
            if (value is long)
            {
                var l = (long)value;
                var fitsInt = l >= int.MinValue && l <= int.MaxValue;
                Int(fitsInt ? 6 : 10);
                Byte(fitsInt ? 0x38 : 0x7F);
                Byte(0);
                if (fitsInt) Int((int)l);
                else Long(l);
                return;
            }
            // Every double is sent as a numeric sql_variant, while SQL Server keeps a variant's
            // base type, so a stored float comes back to the client as a decimal. The cast to
            // decimal throws OverflowException for NaN, infinities or magnitudes past decimal's
            // range.
            if (value is double)
            {
                var m = (decimal)(double)value;
                var bits = decimal.GetBits(m);
                var scale = (bits[3] >> 16) & 0xFF;
                var digits = Math.Abs(m).ToString(CultureInfo.InvariantCulture).Replace(".", string.Empty).TrimStart('0').Length;
                Int(21);
                Byte(0x6C);
                Byte(2);
                Byte(Math.Max(Math.Max(digits, scale), 1));
                Byte(scale);
                Byte(m < 0 ? 0 : 1);
                Int(bits[0]);
                Int(bits[1]);
                Int(bits[2]);
                Int(0);
                return;
            }
            var binary = value as byte[];
            if (binary != null)
            {
                Int(4 + binary.Length);
                Byte(0xA5);
                Byte(2);
                UShort(8000);
                Bytes(binary);
                return;
            }
            // Dates, which are kept as text, and any other value that is not a long, double or
            // byte array come back as nvarchar. SQL Server would keep datetime or varchar as the
            // variant's base type.
            var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
            Int(9 + text.Length);
            Byte(0xE7);
            Byte(7);
            Bytes(SqlServerStandIn.TypeInfo.DefaultCollation);
            UShort(8000);
            Bytes(text);
        }
    }
}
