// Stands in for the catalogue server: parses the settings and runs the replacement server until it is killed.
using System;
using System.Threading;

namespace MediaApiServer
{
    public static class Program
    {
        private const string Usage =
            "usage: MediaApiServer [--port N] [--token T] [--consumer C] [--secret S] [--version V] [--data FILE] [--delay MS]\n" +
            "       (or MEDIAAPI_PORT, MEDIAAPI_TOKEN, MEDIAAPI_CONSUMER, MEDIAAPI_SECRET, MEDIAAPI_VERSION, MEDIAAPI_DATA, MEDIAAPI_DELAY)";

        public static int Main(string[] args)
        {
            var settings = new ServerSettings();
            int delay = 0;
            try
            {
                Apply(settings, ref delay, "port", Environment.GetEnvironmentVariable("MEDIAAPI_PORT"));
                Apply(settings, ref delay, "token", Environment.GetEnvironmentVariable("MEDIAAPI_TOKEN"));
                Apply(settings, ref delay, "consumer", Environment.GetEnvironmentVariable("MEDIAAPI_CONSUMER"));
                Apply(settings, ref delay, "secret", Environment.GetEnvironmentVariable("MEDIAAPI_SECRET"));
                Apply(settings, ref delay, "version", Environment.GetEnvironmentVariable("MEDIAAPI_VERSION"));
                Apply(settings, ref delay, "data", Environment.GetEnvironmentVariable("MEDIAAPI_DATA"));
                Apply(settings, ref delay, "delay", Environment.GetEnvironmentVariable("MEDIAAPI_DELAY"));
                for (int i = 0; i < args.Length; i++)
                {
                    if (!args[i].StartsWith("--") || i + 1 >= args.Length)
                    {
                        throw new ArgumentException(args[i]);
                    }
                    Apply(settings, ref delay, args[i].Substring(2), args[++i]);
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine("MediaApiServer: bad setting " + e.Message + "\n" + Usage);
                return 2;
            }

            using (var server = new CatalogueServer(settings))
            {
                server.ResponseDelay = TimeSpan.FromMilliseconds(delay);
                server.Start();
                Console.WriteLine("MediaApiServer: catalogue at " + settings.BaseUrl + ", secure " + settings.SecureUrl + ", data " + settings.DataFile);
                var stopped = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stopped.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stopped.Set();
                stopped.Wait();
            }
            return 0;
        }

        private static void Apply(ServerSettings settings, ref int delay, string name, string value)
        {
            if (value == null)
            {
                return;
            }
            switch (name)
            {
                case "port": settings.Port = int.Parse(value); break;
                case "token": settings.Token = value; break;
                case "consumer": settings.Consumer = value; break;
                case "secret": settings.Secret = value; break;
                case "version": settings.Version = value; break;
                case "data": settings.DataFile = value; break;
                case "delay": delay = int.Parse(value); break;
                default: throw new ArgumentException("--" + name);
            }
        }
    }
}
