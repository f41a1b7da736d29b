using System;
using System.Net;
using System.Net.Sockets;
using DeviceStub;
using JniorDll.Net;
using Xunit;

public static class Session
{
   /// <summary>
   /// Starts a device stand-in on a free loopback port and returns a Jnior connected to it and
   /// logged in as both programs log in.
   /// </summary>
   public static Jnior Open(out int port)
   {
      // Port 0 lets the listener pick a free port, and Start reports which one it chose.
      port = new Device().Start(0);
      return Open(port);
   }

   public static Jnior Open(int port)
   {
      Jnior jnior = new Jnior();
      Assert.True(jnior.Connect(new ConnectionProperties("127.0.0.1", port, 0, 0)));
      // Login's result is not checked here; the IsLoggedIn assertion below is the test.
      jnior.Login(new LoginProperties("jnior", "jnior"));
      Assert.True(jnior.IsLoggedIn());
      return jnior;
   }

   /// <summary>
   /// A loopback port where nothing listens.
   /// </summary>
   public static int ClosedPort()
   {
      // Binding port 0 and stopping the listener leaves a port number that nothing listens on.
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
   }
}

public class JniorTests
{
   [Fact]
   public void SetClockSequenceReadsBackTheTimeSet()
   {
      Jnior jnior = Session.Open(out _);

      // SetClock maps success to STATUS_OK (0). Local midnight goes out as Unix milliseconds, and
      // RequestClock turns the device time back into local time. The device clock keeps running,
      // so the two agree within a second.
      Assert.Equal(0, jnior.SetClock(DateTime.Now.Date));
      // The device clock runs on from the time set.
      Assert.Equal(DateTime.Now.Date, jnior.RequestClock(), TimeSpan.FromSeconds(1));

      jnior.SetClock(DateTime.Now);
      Assert.Equal(DateTime.Now, jnior.RequestClock(), TimeSpan.FromSeconds(1));
   }

   [Fact]
   public void IOControlSequenceGivesTheMasksItPrints()
   {
      Jnior jnior = Session.Open(out _);

      // Trace: all off gives 0. SetOutput channel 4 sets 0x10, CloseOutput(1) sets 0x01, giving
      // 0x11. After all on, OpenOutput(3) clears 0x04 to give 0xFB, and ToggleOutput(1) flips 0x01
      // to give 0xFA.
      Assert.Equal(0, jnior.BlockSetRelays(0xFF, 0));
      Assert.Equal(0, jnior.SetOutput(5 - 1, 1));
      Assert.Equal(0, jnior.CloseOutput(1));
      Assert.Equal(0x11, jnior.GetOutputs());
      jnior.BlockSetRelays(0xff, 0xff);
      Assert.Equal(0xFF, jnior.GetOutputs());
      jnior.OpenOutput(3);
      Assert.Equal(0xFB, jnior.GetOutputs());
      jnior.ToggleOutput(1);
      Assert.Equal(0xFA, jnior.GetOutputs());
   }

   [Fact]
   public void ConnectWhereNothingListensFailsAndCallsReportFailure()
   {
      Jnior jnior = new Jnior();

      // Even with a retry count of 1 the connect fails. The output call that follows gets
      // STATUS_FAILED because its native call returns zero.
      Assert.False(jnior.Connect(new ConnectionProperties("127.0.0.1", Session.ClosedPort(), 1, 0)));
      Assert.False(jnior.IsConnected());
      Assert.Equal(jnior_dll_calls.STATUS_FAILED, jnior.CloseOutput(1));
   }

   [Fact]
   public void LoginWithAWrongPasswordIsRefused()
   {
      int port = new Device().Start(0);
      Jnior jnior = new Jnior();
      jnior.Connect(new ConnectionProperties("127.0.0.1", port, 0, 0));

      jnior.Login(new LoginProperties("jnior", "wrong"));

      // A refused login leaves the connection open but not logged in.
      Assert.True(jnior.IsConnected());
      Assert.False(jnior.IsLoggedIn());
   }
}
