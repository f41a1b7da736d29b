// A plain stand-in for the networked relay/IO controller (the device) that the native library
// talks to, which isn't here. It listens on 127.0.0.1 (port 9200, or the first argument) and
// answers plain text lines, one reply line for each request line:
//   LOGIN user password  -> OK 128 (the admin level) for jnior / jnior, else ERR
//   CLOCK                -> OK ms since 1970 UTC     SETCLOCK ms -> OK
//   OUTPUTS              -> OK mask                  SET mask states, TOGGLE mask -> OK mask
//   READ key, SUB key    -> OK value, or NONE where the registry has no such key
//   WRITE key value      -> OK                       LIST path -> OK name name ...
//   CUSTOM name type hex -> OK 0 hex (the custom application handler answers with the payload)
// It holds eight outputs, all off at start, a clock that runs as this machine's time plus an
// offset that a set moves, and a registry of keys named like Path/Name, empty at start and shared
// by all connections. SUB subscribes the connection to the key: each later write of it is sent
// to the connection on its own as "!KEY key value". Tests start it in-process on a free port
// with Start(0).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStub
{
   public class Device
   {
      private readonly object m_lock = new object();
      private TcpListener m_listener;
      private int m_outputs = 0;
      private long m_clockOffset = 0;
      private readonly Dictionary<string, string> m_registry = new Dictionary<string, string>();
      private readonly Dictionary<string, List<StreamWriter>> m_subscribers = new Dictionary<string, List<StreamWriter>>();

      public static void Main(string[] args)
      {
         int port = new Device().Start(args.Length > 0 ? int.Parse(args[0]) : 9200);
         Console.WriteLine("Device stand-in listening on 127.0.0.1:" + port);
         Thread.Sleep(Timeout.Infinite);
      }

      /// <summary>
      /// Starts listening and serving connections in the background; returns the port.
      /// </summary>
      public int Start(int port)
      {
         m_listener = new TcpListener(IPAddress.Loopback, port);
         m_listener.Start();
         new Thread(Accept) { IsBackground = true }.Start();
         return ((IPEndPoint)m_listener.LocalEndpoint).Port;
      }

      private void Accept()
      {
         while (true)
         {
            TcpClient client = m_listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
         }
      }

      private void Serve(TcpClient client)
      {
         using (client)
         {
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            string line;
            try
            {
               while ((line = reader.ReadLine()) != null)
               {
                  string reply = Answer(line.Split(' ', 3), writer);
                  lock (writer)
                     writer.WriteLine(reply);
               }
            }
            catch (IOException)
            {
               // The connection was cut.
            }
            lock (m_lock)
               foreach (List<StreamWriter> subscribers in m_subscribers.Values)
                  subscribers.Remove(writer);
         }
      }

      private string Answer(string[] words, StreamWriter writer)
      {
         long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
         lock (m_lock)
         {
            switch (words[0])
            {
               case "LOGIN":
                  return words.Length == 3 && words[1] == "jnior" && words[2] == "jnior" ? "OK 128" : "ERR";
               case "CLOCK":
                  return "OK " + (now + m_clockOffset);
               case "SETCLOCK":
                  m_clockOffset = long.Parse(words[1]) - now;
                  return "OK";
               case "OUTPUTS":
                  return "OK " + m_outputs;
               case "SET":
                  int mask = int.Parse(words[1]);
                  m_outputs = (m_outputs & ~mask | int.Parse(words[2]) & mask) & 0xFF;
                  return "OK " + m_outputs;
               case "TOGGLE":
                  m_outputs = (m_outputs ^ int.Parse(words[1])) & 0xFF;
                  return "OK " + m_outputs;
               case "SUB":
                  if (!m_subscribers.ContainsKey(words[1]))
                     m_subscribers[words[1]] = new List<StreamWriter>();
                  if (!m_subscribers[words[1]].Contains(writer))
                     m_subscribers[words[1]].Add(writer);
                  goto case "READ";
               case "READ":
                  return m_registry.TryGetValue(words[1], out string value) ? "OK " + value : "NONE";
               case "WRITE":
                  m_registry[words[1]] = words.Length > 2 ? words[2] : "";
                  if (m_subscribers.ContainsKey(words[1]))
                     foreach (StreamWriter subscriber in m_subscribers[words[1]])
                        lock (subscriber)
                           subscriber.WriteLine("!KEY " + words[1] + " " + m_registry[words[1]]);
                  return "OK";
               case "LIST":
                  SortedSet<string> names = new SortedSet<string>();
                  foreach (string key in m_registry.Keys)
                     if (key.StartsWith(words[1] + "/"))
                        names.Add(key.Substring(words[1].Length + 1).Split('/')[0]);
                  return ("OK " + string.Join(" ", names)).TrimEnd();
               case "CUSTOM":
                  string[] command = words[2].Split(' ');
                  return "OK 0 " + (command.Length > 1 ? command[1] : "");
               default:
                  return "ERR";
            }
         }
      }
   }
}
