/*
 * Runs a Thrift server on the loopback address, port 7911, that dispatches HubiCParent calls to a
 * HubiCParentHandler. Start first stops any running server, then builds and serves on a new thread
 * inside an autorelease pool; Stop halts the stored server if one exists.
 */
using System;
using System.Net;
using System.Net.Sockets;
using MonoMac.Foundation;
using Thrift;
using Thrift.Transport;
using Thrift.Server;
using Telmeria.Utility;
using Telmeria.Hubic.Sync;
using Telmeria.Hubic.Sync.ViewModel;

namespace Telmeria.Hubic.MacOS
{
    public class IPCHubiCServer
    {
        private TServer server;
        
        public IPCHubiCServer()
        {
        }

        public void Start()
        {
            Stop();
            NSThread.Start (() => {
	            using (new NSAutoreleasePool()) {
		            try
		            {
                        Log.Main.Info("Creating the server...");
			            HubiCParentHandler handler = new HubiCParentHandler();
			            HubiCParent.Processor processor = new HubiCParent.Processor(handler);
			            TServerTransport serverTransport = new TServerSocket(new TcpListener(IPAddress.Loopback, 7911));
			            server = new TSimpleServer(processor, serverTransport);
						Log.Main.Info("Starting the server...");
			            // Serve blocks this thread until the server is stopped; if setup or
			            // serving throws, the reference is cleared and the error logged.
			            server.Serve();
		            }
		            catch (Exception e)
		            {
                        server = null;
                        Log.Main.Error(e.Message + ": " + e.StackTrace);
		            }
	            }
            });
        }

        public void Stop()
        {
            if (server != null)
            {
                server.Stop();
            }
        }
    }
}
