// Stands in for the Thrift 0.9.2 C# runtime: the one-client-at-a-time server.
using System;
using Thrift.Protocol;
using Thrift.Transport;

namespace Thrift.Server
{
    public abstract class TServer
    {
        public abstract void Serve();
        public abstract void Stop();
    }

    public class TSimpleServer : TServer
    {
        TProcessor processor;
        TServerTransport serverTransport;
        volatile bool stop;

        public TSimpleServer(TProcessor processor, TServerTransport serverTransport)
        {
            this.processor = processor;
            this.serverTransport = serverTransport;
        }

        public override void Serve()
        {
            serverTransport.Listen();
            while (!stop)
            {
                TTransport client;
                try
                {
                    client = serverTransport.Accept();
                }
                catch (Exception) when (stop)
                {
                    break;
                }
                using (client)
                {
                    // A TBinaryProtocol is built directly on each accepted socket; the library's
                    // two-argument constructor reaches the same protocol through
                    // TBinaryProtocol.Factory.
                    TProtocol prot = new TBinaryProtocol(client);
                    try
                    {
                        while (!stop && processor.Process(prot, prot)) { }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Thrift client dropped: " + e.Message);
                    }
                }
            }
            serverTransport.Close();
        }

        public override void Stop()
        {
            stop = true;
            serverTransport.Close();
        }
    }
}
