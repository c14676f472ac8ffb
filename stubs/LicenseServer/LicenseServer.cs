// Stand-in for the licence server that ZenviNia's ServiceRalbeTiaClient asks for a licence: a WCF
// service (BasicHttpBinding) on this machine that refuses every request. No key is ever made.
using System;
using System.ServiceModel;
using System.Threading;
using ZenviNia.MellaVex;

namespace LicenseServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LicenseService : IServiceRalbeTia
    {
        /// <summary>
        /// Where the plug-in's client looks when ZENVINIA_LICENSE_SERVER is not set.
        /// </summary>
        public const string DefaultAddress = "http://localhost:8733/ZenviNia/LicenseServer";

        /// <summary>
        /// The answer to every request.
        /// </summary>
        public const string Refusal = "Licence refused: this licence server grants no licences.";

        private static ServiceHost host;
        private static int requests;

        /// <summary>
        /// How many requests the running server has refused since it was started.
        /// </summary>
        public static int Requests => requests;

        /// <summary>
        /// Starts the server at address; null or empty takes ZENVINIA_LICENSE_SERVER, the same
        /// setting the client reads, or DefaultAddress. A server already running is stopped first.
        /// Returns the address it listens at.
        /// </summary>
        public static string Start(string address = null)
        {
            Stop();
            if (string.IsNullOrEmpty(address))
                address = Environment.GetEnvironmentVariable("ZENVINIA_LICENSE_SERVER");
            if (string.IsNullOrEmpty(address))
                address = DefaultAddress;
            requests = 0;
            ServiceHost h = new ServiceHost(new LicenseService(), new Uri(address));
            h.AddServiceEndpoint(typeof(IServiceRalbeTia), new BasicHttpBinding(), "");
            h.Open();
            host = h;
            return address;
        }

        /// <summary>
        /// Run by itself: listens at Start's address and prints it until standard input ends.
        /// </summary>
        public static void Main()
        {
            Console.WriteLine(Start());
            Console.In.ReadToEnd();
            Stop();
        }

        public static void Stop()
        {
            if (host == null)
                return;
            try { host.Close(); }
            catch (Exception) { host.Abort(); }
            host = null;
        }

        public string LicenseRequest(string client, string xmlString, string appName, string userName)
        {
            Interlocked.Increment(ref requests);
            return Refusal;
        }
    }
}
