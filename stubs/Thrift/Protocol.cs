// Stands in for the Thrift 0.9.2 C# runtime: message and field headers, the binary protocol.
using System.IO;
using System.Text;
using Thrift.Transport;

namespace Thrift.Protocol
{
    public enum TType : byte { Stop = 0, Void = 1, Bool = 2, Byte = 3, Double = 4, I16 = 6, I32 = 8, I64 = 10, String = 11, Struct = 12, Map = 13, Set = 14, List = 15 }

    public enum TMessageType { Call = 1, Reply = 2, Exception = 3, Oneway = 4 }

    public struct TMessage
    {
        public TMessage(string name, TMessageType type, int seqid)
        {
            Name = name;
            Type = type;
            SeqID = seqid;
        }

        public string Name { get; set; }
        public TMessageType Type { get; set; }
        public int SeqID { get; set; }
    }

    public struct TStruct
    {
        public TStruct(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    public struct TField
    {
        public string Name { get; set; }
        public TType Type { get; set; }
        public short ID { get; set; }
    }

    /// <summary>
    /// This stub declares only the members this program uses. The library's TProtocol also has
    /// byte, i16, i64, double and binary writes, plus list, map and set begin and end calls.
    /// </summary>
    public abstract class TProtocol
    {
        protected TProtocol(TTransport trans)
        {
            Transport = trans;
        }

        public TTransport Transport { get; private set; }

        public abstract void WriteMessageBegin(TMessage message);
        public virtual void WriteMessageEnd() { }
        public virtual void WriteStructBegin(TStruct struc) { }
        public virtual void WriteStructEnd() { }
        public abstract void WriteFieldBegin(TField field);
        public virtual void WriteFieldEnd() { }
        public abstract void WriteFieldStop();
        public abstract void WriteBool(bool b);
        public abstract void WriteI32(int i32);
        public abstract void WriteString(string s);
        public abstract TMessage ReadMessageBegin();
        public virtual void ReadMessageEnd() { }
        public virtual void ReadStructBegin() { }
        public virtual void ReadStructEnd() { }
        public abstract TField ReadFieldBegin();
        public virtual void ReadFieldEnd() { }
        public abstract bool ReadBool();
        public abstract sbyte ReadByte();
        public abstract short ReadI16();
        public abstract int ReadI32();
        public abstract long ReadI64();
        public abstract byte[] ReadBinary();
        public abstract string ReadString();
    }

    public class TBinaryProtocol : TProtocol
    {
        const uint VERSION_1 = 0x80010000;
        byte[] buf = new byte[8];

        public TBinaryProtocol(TTransport trans) : base(trans)
        {
        }

        public override void WriteMessageBegin(TMessage message)
        {
            WriteI32((int)(VERSION_1 | (uint)message.Type));
            WriteString(message.Name);
            WriteI32(message.SeqID);
        }

        public override void WriteFieldBegin(TField field)
        {
            WriteRaw((long)field.Type << 16 | (ushort)field.ID, 3);
        }

        public override void WriteFieldStop()
        {
            WriteRaw(0, 1);
        }

        public override void WriteBool(bool b)
        {
            WriteRaw(b ? 1 : 0, 1);
        }

        public override void WriteI32(int i32)
        {
            WriteRaw(i32, 4);
        }

        public override void WriteString(string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            WriteI32(b.Length);
            Transport.Write(b, 0, b.Length);
        }

        void WriteRaw(long value, int size)
        {
            for (int i = 0; i < size; i++)
                buf[i] = (byte)(value >> 8 * (size - 1 - i));
            Transport.Write(buf, 0, size);
        }

        public override TMessage ReadMessageBegin()
        {
            int size = ReadI32();
            if (size >= 0)
                return new TMessage(Encoding.UTF8.GetString(ReadBytes(size)), (TMessageType)ReadByte(), ReadI32());
            // A bad version word raises IOException in this stub, while the library raises
            // TProtocolException with BAD_VERSION.
            if ((size & 0xffff0000) != VERSION_1)
                throw new IOException("Bad version in ReadMessageBegin: " + size);
            return new TMessage(ReadString(), (TMessageType)(size & 0xff), ReadI32());
        }

        public override TField ReadFieldBegin()
        {
            TField field = new TField { Type = (TType)ReadByte() };
            if (field.Type != TType.Stop)
                field.ID = ReadI16();
            return field;
        }

        public override bool ReadBool() => ReadByte() == 1;
        public override sbyte ReadByte() => (sbyte)ReadRaw(1);
        public override short ReadI16() => (short)ReadRaw(2);
        public override int ReadI32() => (int)ReadRaw(4);
        public override long ReadI64() => ReadRaw(8);
        public override byte[] ReadBinary() => ReadBytes(ReadI32());
        public override string ReadString() => Encoding.UTF8.GetString(ReadBinary());

        byte[] ReadBytes(int size)
        {
            byte[] b = new byte[size];
            Transport.ReadAll(b, 0, size);
            return b;
        }

        long ReadRaw(int size)
        {
            Transport.ReadAll(buf, 0, size);
            long value = 0;
            for (int i = 0; i < size; i++)
                value = value << 8 | buf[i];
            return value;
        }
    }

    public static class TProtocolUtil
    {
        public static void Skip(TProtocol prot, TType type)
        {
            switch (type)
            {
                case TType.Bool: case TType.Byte: prot.ReadByte(); break;
                case TType.I16: prot.ReadI16(); break;
                case TType.I32: prot.ReadI32(); break;
                case TType.I64: case TType.Double: prot.ReadI64(); break;
                case TType.String: prot.ReadBinary(); break;
                case TType.Struct:
                    prot.ReadStructBegin();
                    for (TField field; (field = prot.ReadFieldBegin()).Type != TType.Stop; prot.ReadFieldEnd())
                        Skip(prot, field.Type);
                    prot.ReadStructEnd();
                    break;
                // Container headers as the binary protocol writes them: element type(s), then the count.
                case TType.Map:
                    TType key = (TType)prot.ReadByte(), value = (TType)prot.ReadByte();
                    for (int n = prot.ReadI32(); n > 0; n--)
                    {
                        Skip(prot, key);
                        Skip(prot, value);
                    }
                    break;
                case TType.Set: case TType.List:
                    TType elem = (TType)prot.ReadByte();
                    for (int n = prot.ReadI32(); n > 0; n--)
                        Skip(prot, elem);
                    break;
            }
        }
    }
}
