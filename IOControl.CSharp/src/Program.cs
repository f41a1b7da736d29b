/*
 * Connects to a JNIOR controller, logs in, then runs a timed sequence of relay output changes and
 * prints the output bitmask after each one. Failing to connect or log in prints a message, waits
 * for Enter and ends. A failure in the first three output steps ends at once. ConnectToJnior
 * offers the same connect-and-login steps, driven by a DeviceSettings object.
 */
using System;
using JniorDll.Net;

namespace IOControl.CSharp
{
    internal class Program
    {
		/// <summary>
		/// Shared by Main and ConnectToJnior; each assigns a fresh instance before connecting.
		/// </summary>
		private static Jnior m_jnior;
        static void Main(string[] args)
        {
	        Console.WriteLine(".NET Wrapper Version: " + Jnior.GetAssemblyVersion() + ", DLL Version: " + Jnior.GetDllVersion() + "\r\n\r\n");

			m_jnior = new JniorDll.Net.Jnior();

			Console.WriteLine("\r\n\r\nConnecting...");

			// The first command-line argument, when present, replaces the default host; the port
			// is fixed at 9200.
			ConnectionProperties conProps = new ConnectionProperties(args.Length > 0 ? args[0] : "10.0.0.198", 9200, 2, 0);

			bool bRet = m_jnior.Connect(conProps);

			if (bRet == false)
			{
				Console.WriteLine("Could not connect");
				Console.ReadLine();
				return;
			}

			Console.WriteLine("Logging In...");

			LoginProperties logProps = new LoginProperties("jnior", "jnior");
			logProps.Encode = true;

			m_jnior.Login(logProps);

			// Login's result is not checked; success is judged only by IsLoggedIn afterwards.
			bRet = m_jnior.IsLoggedIn();

			if (bRet == false)
			{
				Console.WriteLine("Could not log in");
				Console.ReadLine();
				return;
			}

			Console.WriteLine("Open All Outputs");
			// Both this call and the one labelled Close All pass 0xFF first and differ only in the
			// second argument (0 here, 0xFF there).
			bRet = (m_jnior.BlockSetRelays(0xFF, 0) == jnior_dll_calls.STATUS_OK); 

			if (bRet == false)
			{
				Console.WriteLine("Could not open all outputs");
				return;
			}

			System.Threading.Thread.Sleep(5000);

			Console.WriteLine("Set Output 5");
			// Output 5 is passed as index 4 here, while CloseOutput below takes the 1-based
			// number.
			bRet = (m_jnior.SetOutput(5 - 1, 1) == jnior_dll_calls.STATUS_OK); 
			if (bRet == false)
			{
				Console.WriteLine("Could not set output 5");
				return;
			}

			System.Threading.Thread.Sleep(5000);

			Console.WriteLine("Close Output 1");
			bRet = (m_jnior.CloseOutput(1) == jnior_dll_calls.STATUS_OK);  /*Close output 1 using the 1 based convention*/
			if (bRet == false)
			{
				Console.WriteLine("Could not close output 1");
				return;
			}
			
			System.Threading.Thread.Sleep(1000);

			int nOutputs = 0;

			/*Check the current state of the outputs*/
			nOutputs = m_jnior.GetOutputs();
			PrintOutputs(nOutputs);

			Console.WriteLine("Close All Outputs");
			m_jnior.BlockSetRelays(0xff,0xff);

			System.Threading.Thread.Sleep(1000);

			nOutputs = m_jnior.GetOutputs();
			PrintOutputs(nOutputs);

			Console.WriteLine("Open Output 3");
			m_jnior.OpenOutput(3);

			System.Threading.Thread.Sleep(1000);

			nOutputs = m_jnior.GetOutputs();
			PrintOutputs(nOutputs);

			Console.WriteLine("Toggle Output 1");
			m_jnior.ToggleOutput(1);

			System.Threading.Thread.Sleep(1000);
			nOutputs = m_jnior.GetOutputs();
			PrintOutputs(nOutputs);
			Console.ReadKey();
			
		}

		/// <summary>
		/// Reads the low eight bits from least significant up, so bit 0 is Output 1. For example,
		/// 0x11 prints Output 1 and Output 5 as ON and the rest OFF.
		/// </summary>
		static void PrintOutputs(int outputs)
		{
			Console.WriteLine("Output Mask: 0x" + outputs.ToString("X2"));

			for (int i = 0; i < 8; i++)
			{
				bool bState = ((outputs & 0x1) == 0x1);

				Console.WriteLine("   Output " + (i+1) + ": " + (bState == true ? "ON" : "OFF"));
				outputs = outputs >> 1;
			}
		}
		/// <summary>
		/// Connect's return value is ignored. After a one-second pause, IsConnected decides whether
		/// to log in, and the method returns true only when the session is logged in.
		/// </summary>
		static bool ConnectToJnior(DeviceSettings myRequest)
        {
			ConnectionProperties conProps = new ConnectionProperties(myRequest.DeviceIP, myRequest.DevicePort, 2, 0);
			m_jnior = new JniorDll.Net.Jnior();

			m_jnior.Connect(conProps);


			LoginProperties logProps;
			System.Threading.Thread.Sleep(1000);

			bool bRet = m_jnior.IsConnected();

			if (bRet == true)
			{
				logProps= new LoginProperties(myRequest.UserName, myRequest.Password);
				logProps.Encode = true;

				m_jnior.Login(logProps);

				bRet = m_jnior.IsLoggedIn();

				if (bRet == true)
				{
					return true;
				}
				else
					return false;
			}
            else
                return false;
            
        }
    }
    /// <summary>
    /// Carries the host, port and credentials that ConnectToJnior uses to connect and log in.
    /// </summary>
    class DeviceSettings
    {
        public string DeviceIP;
        public int DevicePort;
        public string UserName;
        public string Password;
        public DeviceSettings(string deviceIp, int devicePort, string userName, string password)
        {
            DeviceIP = deviceIp;
            DevicePort = devicePort;
            UserName = userName;
            Password = password;

        }

    }
}
