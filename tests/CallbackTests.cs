using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using DeviceStub;
using JniorDll.Net;
using Xunit;

public class CallbackTests
{
   [Fact]
   public void StatusCallbackSeesConnectionAndLoginStates()
   {
      int port = new Device().Start(0);
      List<int> statuses = new List<int>();
      List<StatusArgs> reports = new List<StatusArgs>();
      Jnior jnior = new Jnior();
      Jnior refused = new Jnior();
      Jnior unreachable = new Jnior();
      // Both lists are filled under one lock, so each status and its report share an index.
      StatusCallbackWrapper wrapper = new StatusCallbackWrapper(jnior, (j, args) => { lock (statuses) { statuses.Add(args.Status); reports.Add(args); } });
      // The same wrapper delegate is added to all three session handles.
      foreach (Jnior session in new[] { jnior, refused, unreachable })
         jnior_dll_calls.AddStatusCallback(session.GetHandle(), wrapper.m___statusCallback);

      jnior.Connect(new ConnectionProperties("127.0.0.1", port, 0, 0));
      jnior.Login(new LoginProperties("jnior", "jnior"));
      refused.Connect(new ConnectionProperties("127.0.0.1", port, 0, 0));
      refused.Login(new LoginProperties("jnior", "wrong"));
      unreachable.Connect(new ConnectionProperties("127.0.0.1", Session.ClosedPort(), 0, 0));

      Assert.Equal(new[] {
         jnior_dll_calls.STATUS_CONNECTED, jnior_dll_calls.STATUS_LOGGED_IN_ADMIN,
         jnior_dll_calls.STATUS_CONNECTED, jnior_dll_calls.STATUS_LOGIN_FAILED,
         jnior_dll_calls.STATUS_CONNECTION_FAILED }, statuses);
      // Each report's Message must equal the native description of its Status.
      Assert.All(reports, report => Assert.Equal(report.Message,
         Marshal.PtrToStringAnsi(jnior_dll_calls.GetStatusDescription(report.Status))));

      // With the callback removed from jnior's handle, the later login adds nothing and the count
      // stays at five.
      jnior_dll_calls.RemoveStatusCallback(jnior.GetHandle(), wrapper.m___statusCallback);
      jnior.Login(new LoginProperties("jnior", "jnior"));
      Assert.Equal(5, statuses.Count);
      GC.KeepAlive(wrapper);
   }

   [Fact]
   public void CommunicationsCallbackSeesTheBytesSentAndReceived()
   {
      Jnior jnior = Session.Open(out _);
      // Outputs are set to 0xA5 (165) before the callback is added, so this exchange is not
      // captured.
      jnior.BlockSetRelays(0xFF, 0xA5);
      List<CommunicationArgs> messages = new List<CommunicationArgs>();
      CommunicationCallbackWrapper wrapper = new CommunicationCallbackWrapper(jnior, (j, args) => { lock (messages) messages.Add(args); });
      jnior_dll_calls.AddCommunicationsCallback(jnior.GetHandle(), wrapper.m___communicationCallback);

      jnior.GetOutputs();

      Assert.Equal(2, messages.Count);
      Assert.Equal(1, messages[0].Direction);
      Assert.Equal(-1, messages[1].Direction);
      Assert.All(messages, message => Assert.Equal(message.Count, message.Bytes.Length));
      Assert.Contains("165", Encoding.ASCII.GetString(messages[1].Bytes));
      GC.KeepAlive(wrapper);
   }

   [Fact]
   public void CustomCommandReplyComesBackAsCustomCommandArgs()
   {
      Jnior jnior = Session.Open(out _);
      CustomCommandArgs reply = null;
      CustomCommandCallbackWrapper wrapper = new CustomCommandCallbackWrapper(jnior, (j, args) => reply = args);
      jnior_dll_calls.AddCustomCommandCallback(jnior.GetHandle(), wrapper.m___customCommandCallback);
      byte[] payload = { 0, 1, 0x7F, 0xFE };
      IntPtr buffer = Marshal.AllocHGlobal(payload.Length);
      Marshal.Copy(payload, 0, buffer, payload.Length);

      Assert.Equal(0, jnior_dll_calls.CustomCommand(jnior.GetHandle(), "echo", 3, (short)payload.Length, buffer));

      Marshal.FreeHGlobal(buffer);
      Assert.Equal(0, reply.ReturnStatus);
      Assert.Equal(payload.Length, reply.Count);
      Assert.Equal(payload, reply.Bytes);
      GC.KeepAlive(wrapper);
   }
}
