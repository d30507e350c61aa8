// Stands in for the Finder extension: serves HubiCFinder on 7912 and asks the program's HubiCParent on 7911.
using System;
using System.Net;
using System.Net.Sockets;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;

class Program : HubiCFinder.Iface
{
    static object Call(Func<HubiCParent.Client, object> call)
    {
        using (TTransport transport = new TSocket("localhost", 7911))
        {
            transport.Open();
            return call(new HubiCParent.Client(new TBinaryProtocol(transport)));
        }
    }

    public bool refreshIconAtPath(string path)
    {
        Console.WriteLine("refresh: " + path + " overlay: " + Call(c => c.getOverlayPathForFile(path)));
        return true;
    }

    static int Main(string[] args)
    {
        string path = args.Length > 1 ? args[1] : null;
        try
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "serve":
                    Console.WriteLine("serving on 127.0.0.1:7912");
                    new TSimpleServer(new HubiCFinder.Processor(new Program()), new TServerSocket(new TcpListener(IPAddress.Loopback, 7912))).Serve();
                    return 0;
                case "status": Console.WriteLine(Call(c => c.getFileStatus(path))); return 0;
                case "overlay": Console.WriteLine(Call(c => c.getOverlayPathForFile(path))); return 0;
                case "folder": Console.WriteLine(Call(c => c.getSynchronizedFolder())); return 0;
                case "folderimage": Console.WriteLine(Call(c => c.getCustomImageForSynchronizedFolder())); return 0;
                case "link": Console.WriteLine(Call(c => c.getPublicationUrl(path))); return 0;
                case "publish": Call(c => { c.publish(path); return null; }); Console.WriteLine("publish requested"); return 0;
                case "unpublish": Call(c => { c.unpublish(path); return null; }); Console.WriteLine("unpublish requested"); return 0;
            }
            Console.Error.WriteLine("usage: FinderPlugin.exe serve | status PATH | overlay PATH | folder | folderimage | link PATH | publish PATH | unpublish PATH");
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("error: " + e.Message);
        }
        return 1;
    }
}
