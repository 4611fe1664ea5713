// Stand-in for the host's network data library: its log and the alive messages that manikin
// servers broadcast. The alive messages it has been told of are the ones the NETDATA_ALIVE
// environment variable names, as "sender=ip;..." (none when it is unset); they count as just received.
using System;
using System.Collections.Generic;

namespace NetDataLib
{
    public static class Log
    {
        public static void Info(string message)
        {
            Console.WriteLine(message);
        }
    }

    public class AliveData
    {
        public string mSender;
        public string mIP;
    }

    public class ClientFacade
    {
        private static readonly ClientFacade instance = new ClientFacade();

        public static ClientFacade sGet()
        {
            return instance;
        }

        public List<AliveData> GetServerAliveDataNoOlderThan(int milliseconds)
        {
            var alive = new List<AliveData>();
            var entries = (Environment.GetEnvironmentVariable("NETDATA_ALIVE") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            foreach (var entry in entries)
            {
                var fields = entry.Split('=');
                if (fields.Length == 2)
                {
                    alive.Add(new AliveData { mSender = fields[0], mIP = fields[1] });
                }
            }
            return alive;
        }
    }
}
