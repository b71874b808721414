// Stand-in for the network media server (another program, not in the repository): it answers, on
// this machine, the detection and software update requests of Draridex's MainDataModel, in the
// same plain text protocol. "DETECT" gets "<version> <audio base port> <video base port>";
// "UPDATE" switches it to the update version and gets "OK". Start it with, e.g.:
//   dotnet run --project stubs/NetworkMediaServer -- --port 50000 --version 1.0.0
//     --update-version 2.0.0 --audio-base-port 50100 --video-base-port 50200
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

var options = new Dictionary<string, string>
{
    ["--port"] = "50000",
    ["--version"] = "1.0.0",
    ["--update-version"] = "2.0.0",
    ["--audio-base-port"] = "50100",
    ["--video-base-port"] = "50200",
};
for (var i = 0; i + 1 < args.Length; i += 2)
{
    options[args[i]] = args[i + 1];
}

var version = options["--version"];
using var udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(options["--port"])));
Console.WriteLine("Network media server stand-in {0} on {1}", version, udpClient.Client.LocalEndPoint);
while (true)
{
    UdpReceiveResult request;
    try
    {
        request = await udpClient.ReceiveAsync();
    }
    catch (SocketException)
    {
        // On Windows, an answer to a client that has already gone reports here; wait for the next.
        continue;
    }

    var text = Encoding.ASCII.GetString(request.Buffer);
    string answer = null;
    if (text == "DETECT")
    {
        answer = string.Format("{0} {1} {2}", version, options["--audio-base-port"], options["--video-base-port"]);
    }
    else if (text == "UPDATE")
    {
        version = options["--update-version"];
        answer = "OK";
    }

    Console.WriteLine("{0}: {1} -> {2}", request.RemoteEndPoint, text, answer ?? "(no answer)");
    if (answer != null)
    {
        var datagram = Encoding.ASCII.GetBytes(answer);
        await udpClient.SendAsync(datagram, datagram.Length, request.RemoteEndPoint);
    }
}
