// Stand-in for the verification server and the password-reset API, which can't be had here.
// Usage: Server PORT. What the real ones would send (SMS, e-mail, push) is printed.
using System;
using System.Threading;

namespace ServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (var server = new VerificationServer(int.Parse(args[0]), Console.Out))
            {
                Console.WriteLine("Listening on " + server.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
