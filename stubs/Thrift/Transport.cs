// Stands in for the Thrift 0.9.2 C# runtime: socket transports.
using System;
using System.IO;
using System.Net.Sockets;

namespace Thrift.Transport
{
    public abstract class TTransport : IDisposable
    {
        public abstract void Open();
        public abstract void Close();
        public abstract int Read(byte[] buf, int off, int len);
        public abstract void Write(byte[] buf, int off, int len);
        public abstract void Flush();

        /// <summary>
        /// A closed stream raises IOException here, while the library's ReadAll raises
        /// TTransportException.
        /// </summary>
        public void ReadAll(byte[] buf, int off, int len)
        {
            for (int got = 0, n; got < len; got += n)
                if ((n = Read(buf, off + got, len - got)) <= 0)
                    throw new IOException("Cannot read, remote side has closed");
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class TSocket : TTransport
    {
        string host;
        int port;
        TcpClient client;
        Stream input, output;

        public TSocket(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        internal TSocket(TcpClient client)
        {
            SetClient(client);
        }

        void SetClient(TcpClient c)
        {
            client = c;
            input = new BufferedStream(c.GetStream());
            output = new BufferedStream(c.GetStream());
        }

        public override void Open()
        {
            TcpClient c = new TcpClient();
            c.Connect(host, port);
            SetClient(c);
        }

        public override void Close()
        {
            client?.Close();
            client = null;
        }

        /// <summary>
        /// There is no open check here: before Open, input is null and Read fails with
        /// NullReferenceException, unlike the library, which throws TTransportException with
        /// NotOpen.
        /// </summary>
        public override int Read(byte[] buf, int off, int len) => input.Read(buf, off, len);
        public override void Write(byte[] buf, int off, int len) => output.Write(buf, off, len);
        public override void Flush() => output.Flush();
    }

    public abstract class TServerTransport
    {
        public abstract void Listen();
        public abstract TTransport Accept();
        public abstract void Close();
    }

    public class TServerSocket : TServerTransport
    {
        TcpListener server;

        public TServerSocket(TcpListener listener)
        {
            server = listener;
        }

        public override void Listen() => server.Start();
        public override TTransport Accept() => new TSocket(server.AcceptTcpClient());
        public override void Close() => server.Stop();
    }
}
