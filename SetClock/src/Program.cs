using System;
using JniorDll.Net;

namespace SetClock
{
    /// <summary>
    /// Runs one fixed sequence against one host: the first argument, else the coded address.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Display the required JniorDLL & .NET versions
            Console.WriteLine("DLL Version: " + Jnior.GetDllVersion());
            Console.WriteLine(".NET Version: " + Jnior.GetAssemblyVersion());
            Console.WriteLine();

            // Create a Jnior object
            Jnior J = new Jnior();

            // Connect to example Jnior on standard port (9200) with default QOS (0) using low priority connection (0)
            ConnectionProperties CP = new ConnectionProperties(args.Length > 0 ? args[0] : "10.0.0.63", 9200, 0, 0);

            // Assigned only inside the logged-in branch.
            DateTime JniorTime;

            Console.WriteLine("Connect to " + CP.Host + ":" + CP.Port);
            J.Connect(CP);
            if (J.IsConnected())
            {
                // Connected
                Console.WriteLine("Connected");

                // Login runs only after IsConnected is true; each stage is gated on the previous
                // one.
                LoginProperties LP = new LoginProperties("jnior", "jnior");
                J.Login(LP);
                if (J.IsLoggedIn())
                {
                    // Logged in ok
                    Console.WriteLine("Logged In");

                    // Get the Jnior Clock
                    JniorTime = J.RequestClock();
                    Console.WriteLine("Current Jnior Time: " + JniorTime);

                    // Set the Jnior Clock to 00:00:00 of current date
                    J.SetClock(DateTime.Now.Date);
                    // Read back right after setting midnight so the printed value shows what the
                    // device accepted, not what was sent.
                    JniorTime = J.RequestClock();
                    Console.WriteLine("Start of day Jnior Time: " + JniorTime);

                    // Set the Jnior Clock to current date & time
                    J.SetClock(DateTime.Now);
                    JniorTime = J.RequestClock();
                    Console.WriteLine("Current Jnior Time: " + JniorTime);
                 }
            }

            // Console.Read blocks until input, so the window stays open after success or after a
            // failed connect or login. Both failures print nothing further.
            Console.Read();
        }
    }
}
