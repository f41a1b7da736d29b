using System;
using System.Text;

namespace JniorDll.Net
{
   /// <summary>
   /// One device session. The native session is created with the object, and its handle is
   /// what Registry and every callback wrapper pass to the native calls.
   /// </summary>
   public class Jnior
   {
      private Int32 m_handle;

      public Jnior()
      {
         m_handle = jnior_dll_calls.CreateJniorSession();
      }

      public Int32 GetHandle()
      {
         return m_handle;
      }

      public static string GetDllVersion()
      {
         StringBuilder dllVersion = new StringBuilder(255);
         jnior_dll_calls.GetDllVersion(dllVersion);
         return dllVersion.ToString();
      }

      public static string GetAssemblyVersion()
      {
         return typeof(Jnior).Assembly.GetName().Version.ToString();
      }

      public bool Connect(ConnectionProperties connectionProperties)
      {
         return jnior_dll_calls.Connect(m_handle, connectionProperties.DllSafePointer) != 0;
      }

      public bool IsConnected()
      {
         return jnior_dll_calls.IsConnected(m_handle) != 0;
      }

      public bool Login(LoginProperties loginProperties)
      {
         return jnior_dll_calls.Login(m_handle, loginProperties.DllSafePointer) != 0;
      }

      public bool IsLoggedIn()
      {
         return jnior_dll_calls.IsLoggedIn(m_handle) != 0;
      }

      /// <summary>
      /// The native side counts milliseconds since 1970 UTC; the result is in local time.
      /// </summary>
      public DateTime RequestClock()
      {
         return DateTimeOffset.FromUnixTimeMilliseconds(jnior_dll_calls.RequestClock(m_handle)).LocalDateTime;
      }

      public int SetClock(DateTime time)
      {
         return ToStatus(jnior_dll_calls.SetClock(m_handle, new DateTimeOffset(time).ToUnixTimeMilliseconds()));
      }

      // The output calls return STATUS_OK (0) on success, where the native calls return non-zero.
      public int BlockSetRelays(int channelMask, int stateMask)
      {
         return ToStatus(jnior_dll_calls.BlockSetRelays(m_handle, channelMask, stateMask));
      }

      public int SetOutput(int channel, int state)
      {
         return ToStatus(jnior_dll_calls.SetOutput(m_handle, channel, state));
      }

      public int CloseOutput(int output)
      {
         return ToStatus(jnior_dll_calls.CloseOutput(m_handle, output));
      }

      public int OpenOutput(int output)
      {
         return ToStatus(jnior_dll_calls.OpenOutput(m_handle, output));
      }

      public int ToggleOutput(int output)
      {
         return ToStatus(jnior_dll_calls.ToggleOutput(m_handle, output));
      }

      public int GetOutputs()
      {
         return jnior_dll_calls.GetOutputs(m_handle);
      }

      private static int ToStatus(Int32 nativeResult)
      {
         return nativeResult != 0 ? jnior_dll_calls.STATUS_OK : jnior_dll_calls.STATUS_FAILED;
      }
   }
}
