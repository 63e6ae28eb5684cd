// Stand-in for the eye tracker's control server (a device, not rebuilt): it listens on TCP port
// 4242 on every local address, prints each command, answers <SET .../> with <ACK .../>, sends gaze
// records while ENABLE_SEND_DATA is 1 and, after IMAGE_TX, a blank eye image over UDP every 100 ms
// while ENABLE_SEND_IMAGE is 1. The gaze point is the last "x y" (0 to 1, origin top-left) typed
// on its standard input, or none.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public sealed class EyeTrackerServer
{
    public const int Port = 4242;

    /// <summary>A blank 4x3 PNG, the eye image.</summary>
    static readonly byte[] BlankImage = {
        0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52, 0x00, 0x00, 0x00, 0x04,
        0x00, 0x00, 0x00, 0x03, 0x08, 0x06, 0x00, 0x00, 0x00, 0xB4, 0xF4, 0xAE, 0xC6, 0x00, 0x00, 0x00, 0x0C, 0x49, 0x44, 0x41,
        0x54, 0x78, 0xDA, 0x63, 0x60, 0x20, 0x19, 0x00, 0x00, 0x00, 0x33, 0x00, 0x01, 0xB9, 0xA3, 0x4F, 0xF9, 0x00, 0x00, 0x00,
        0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82 };

    readonly TcpListener listener = new TcpListener(IPAddress.Any, Port);
    readonly ConcurrentDictionary<string, string> states = new ConcurrentDictionary<string, string>();
    readonly object writeLock = new object();
    TcpClient client;
    IPEndPoint imageTarget;
    volatile bool running;

    /// <summary>The gaze point, or null for none.</summary>
    public volatile string Gaze;

    /// <summary>Every command received, in order.</summary>
    public readonly ConcurrentQueue<string> Commands = new ConcurrentQueue<string>();

    public static void Main()
    {
        EyeTrackerServer server = new EyeTrackerServer();
        server.Start();
        Console.WriteLine("Eye tracker stand-in on port " + Port + ". Type a gaze point as \"x y\" (0 to 1), or none.");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1 && words[0] == "none") server.Gaze = null;
            else if (words.Length == 2) server.Gaze = float.Parse(words[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " " + float.Parse(words[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
        server.Stop();
    }

    public void Start()
    {
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
        running = true;
        new Thread(Accept) { IsBackground = true }.Start();
        new Thread(SendRecords) { IsBackground = true }.Start();
        new Thread(SendImages) { IsBackground = true }.Start();
    }

    /// <summary>Drops the connection with a reset, as a device that is unplugged.</summary>
    public void Stop()
    {
        running = false;
        listener.Stop();
        if (client != null) client.Client.Close(0);
    }

    void Accept()
    {
        try
        {
            while (running)
            {
                TcpClient accepted = listener.AcceptTcpClient();
                accepted.LingerState = new LingerOption(true, 0);
                states.Clear();
                client = accepted;
                new Thread(() => Read(accepted)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { }
    }

    void Read(TcpClient connection)
    {
        try
        {
            StreamReader reader = new StreamReader(connection.GetStream(), Encoding.ASCII);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                Console.WriteLine("[tracker] " + line);
                Commands.Enqueue(line);
                Match set = Regex.Match(line, "<SET ID=\"(\\w+)\"(.*)/>");
                if (!set.Success) continue;
                string id = set.Groups[1].Value;
                Match state = Regex.Match(line, "STATE=\"(\\w*)\"");
                if (state.Success) states[id] = state.Groups[1].Value;
                Match address = Regex.Match(line, "ADDRESS=\"([^\"]+)\" PORT=\"(\\d+)\"");
                if (address.Success) imageTarget = new IPEndPoint(IPAddress.Parse(address.Groups[1].Value), int.Parse(address.Groups[2].Value));
                Write("<ACK ID=\"" + id + "\"" + set.Groups[2].Value + "/>");
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    void Write(string line)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
        lock (writeLock)
        {
            try { client.GetStream().Write(bytes, 0, bytes.Length); }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is ObjectDisposedException) { }
        }
    }

    bool IsOn(string id) { return states.TryGetValue(id, out string value) && value == "1"; }

    void SendRecords()
    {
        while (running)
        {
            if (client != null && IsOn("ENABLE_SEND_DATA"))
            {
                string gaze = Gaze;
                string[] point = gaze == null ? new[] { "0", "0" } : gaze.Split(' ');
                Write("<REC FPOGX=\"" + point[0] + "\" FPOGY=\"" + point[1] + "\" FPOGV=\"" + (gaze == null ? "0" : "1") + "\" />");
            }
            Thread.Sleep(5);
        }
    }

    void SendImages()
    {
        using (UdpClient udp = new UdpClient())
        {
            byte[] datagram = new byte[8 + BlankImage.Length];
            BlankImage.CopyTo(datagram, 8);
            while (running)
            {
                if (imageTarget != null && IsOn("ENABLE_SEND_IMAGE")) udp.Send(datagram, datagram.Length, imageTarget);
                Thread.Sleep(100);
            }
        }
    }
}
