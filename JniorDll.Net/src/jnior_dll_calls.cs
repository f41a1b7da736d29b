using System;
using System.Runtime.InteropServices; // for DllImport.
using System.Text;
#if USE_LOGGER
using NLog;
#endif

namespace JniorDll.Net
{
   /*
    * This class is the C# .NET way of calling into the native DLL methods
    * contained in JniorDll.dll and JniorDll.h
    */
   public static class jnior_dll_calls
   {
      // Callbacks for the .NET DLL wrappers. The .NET marshaller takes care of passing in the
      // correct managed pointer, so we need only declare them here.
      // See the wrapper classes below for the inner structures.
      //
      public delegate void AcceptedConnectionCallback(Jnior jnior);
      public delegate void StatusCallback(Jnior jnior, StatusArgs args);
      public delegate void MonitorCallback(Jnior jnior, MonitorArgs args);
      public delegate void RegistryCallback(Jnior jnior, RegistryArgs args);
      public delegate void RegistryListingCallback(Jnior jnior, RegistryListingArgs args);
      public delegate void CommunicationsCallback(Jnior jnior, CommunicationArgs args);
      public delegate void DebugCallback(string text);
      public delegate void CustomCommandCallback(Jnior jnior, CustomCommandArgs args);

      // Callbacks for the DLL. SINGLE pointer.
      //
      public delegate void __AcceptedConnectionCallback(Int32 handle);
      public delegate void __StatusCallback(IntPtr ptr);
      public delegate void __MonitorCallback(IntPtr ptr);
      public delegate void __RegistryCallback(IntPtr ptr);
      public delegate void __RegistryListingCallback(IntPtr ptr);
      public delegate void __CommunicationsCallback(IntPtr ptr);
      public delegate void __CustomCommandCallback(IntPtr ptr);
      
      // Message Types.
      //
      public const Int32 PACKET_MONITOR = 1;
      public const Int32 PACKET_EXTERNAL_MONITOR = 2;
      public const Int32 PACKET_REQUEST = 5;
      public const Int32 PACKET_DATE_TIME = 6;
      public const Int32 PACKET_SET_CLOCK = 7;
      public const Int32 PACKET_USAGE_METER_RESPONSE = 8;
      public const Int32 PACKET_COMMAND = 10;
      public const Int32 PACKET_READ_REGISTRY_KEYS = 11;
      public const Int32 PACKET_READ_REGISTRY_KEYS_RESPONSE = 12;
      public const Int32 PACKET_WRITE_REGISTRY_KEYS = 13;
      public const Int32 PACKET_WRITE_REGISTRY_KEYS_RESPONSE = 14;
      public const Int32 PACKET_SUBSCRIBE_REGISTRY_KEYS = 15;
      public const Int32 PACKET_LIST_REGISTRY = 16;
      public const Int32 PACKET_LIST_REGISTRY_RESPONSE = 17;
      public const Int32 PACKET_READ_DEVICES = 21;
      public const Int32 PACKET_READ_DEVICES_RESPONSE = 22;
      public const Int32 PACKET_WRITE_DEVICES = 23;
      public const Int32 PACKET_WRITE_DEVICES_RESPONSE = 24;
      public const Int32 PACKET_SUBSCRIBE_DEVICES = 25;
      public const Int32 PACKET_ENUMERATE_DEVICES = 26;
      public const Int32 PACKET_ENUMERATE_DEVICES_RESPONSE = 27;
      public const Int32 PACKET_LOGIN_REQUEST = 126;
      public const Int32 PACKET_LOGIN_ACKNOWLEDGEMENT = 125;
      
      // Status Return Codes
      //
      public const Int32 STATUS_COMMAND_TIMEOUT = -2;
      public const Int32 STATUS_FAILED = -1;
      public const Int32 STATUS_OK = 0;
      public const Int32 STATUS_REBOOTING = 1;
      public const Int32 STATUS_NOT_CONNECTED = 2;
      public const Int32 STATUS_DISCONNECTED = 3;
      public const Int32 STATUS_CONNECTING = 4;
      public const Int32 STATUS_RECONNECTING = 5;
      public const Int32 STATUS_CONNECTED = 6;
      public const Int32 STATUS_CONNECTION_FAILED = 7;
      public const Int32 STATUS_CANCELLED = 8;
      public const Int32 STATUS_ACCEPTED_CONNECTION = 9;
      public const Int32 STATUS_QUERY_JNIOR_PORT = 18;
      public const Int32 STATUS_QUERY_JNIOR_PORT_SUCCESS = 19;
      
      public const Int32 STATUS_NOT_LOGGED_IN = 100;
      public const Int32 STATUS_LOGGED_OUT = 101;
      public const Int32 STATUS_LOGGING_IN = 102;
      public const Int32 STATUS_LOGGED_IN_GUEST = 103;
      public const Int32 STATUS_LOGGED_IN_USER = 104;
      public const Int32 STATUS_LOGGED_IN_ADMIN = 105;
      public const Int32 STATUS_LOGIN_FAILED = 106;
      public const Int32 STATUS_LOGIN_INCORRECT_LEVEL = 107;

      public const Int32 STATUS_MONITOR_PACKET_RECEIVED = 1001;
         
      public const Int32 STATUS_USAGE_METER_PACKET_RECEIVED = 1008;

      public const Int32 STATUS_REGISTRY_WRITING = 1013;
      public const Int32 STATUS_REGISTRY_WRITE_RECEIVED = 1014;
      
      public const Int32 LOGIN_ADMIN = 128;
      public const Int32 LOGIN_USER = 64;
      public const Int32 LOGIN_GUEST = 0;
      
      // Structure returning StatusCallback arguments.
      //
      [StructLayout(LayoutKind.Sequential, Pack=1)]
      public class STATUS_CALLBACK_ARGS
      {
         public Int32 handle;
         public Int32 status;
         public string message;
      }
     
      // Connection properties structure.
      //
      [StructLayout(LayoutKind.Sequential, Pack=1)]
      public struct CONNECTION_PROPS
      {
         public IntPtr host;
         public Int32 port;
         public Int32 retryCount;
         public Int32 retryInterval;
         public Int32 retriesRemaining;
         public Int32 webPort;
         public Int32 secondsRemaining;
         public Int32 status;
         public IntPtr message;
      }

      // Login properties structure.
      //
      [StructLayout(LayoutKind.Sequential, Pack=1)]
      public struct LOGIN_PROPS
      {
         public IntPtr username;
         public IntPtr password;
         public bool encode;
      }

      [StructLayout(LayoutKind.Sequential, Pack=1)]
      public class CUSTOM_COMMAND_CALLBACK_ARGS
      {
         public Int32 handle;
         public byte returnStatus;
         public Int16 count;
         public IntPtr bytePtr;
      }
      
      // Structure returned from MonitorCallback
      //
      [StructLayout(LayoutKind.Sequential, Pack=1)]
      public class MONITOR_CALLBACK_ARGS
      {
         public Int32 handle;
         public IntPtr monitorPtr;
      }
      
      // Structure returned from CommunicationsCallback
      //
      [StructLayout(LayoutKind.Sequential, Pack=1)]
      public class COMMUNICATION_CALLBACK_ARGS
      {
         public Int32 handle;
         public sbyte direction;
         public Int16 count;
         public IntPtr  bytePtr;
      }     

      // Structure returned from RegistryCallback
      //
      [StructLayout(LayoutKind.Sequential, Pack=1)]
      public class REGISTRY_CALLBACK_ARGS
      {
         public Int32 handle;
         public Int16 count;
         // Pointer to an array of IntPtrs JNIOR_REGISTRY_KEY_PTR.
         public IntPtr keyPtrs;
      }
      
      // Structure returned from RegistryListingCallback
      //
      [StructLayout(LayoutKind.Sequential, Pack=1)]
      public class REGISTRY_LISTING_CALLBACK_ARGS
      {
         public Int32 handle;
         public Int16 count;
         public IntPtr path;
         public IntPtr keyNamePtrs;
      }

      [DllImport("JniorDll.dll")]
      // Retrieve the version of the DLL as a string.
      //
      // Required parameters :
      // dllVersion = A StringBuilder reference to retrieve the version of this DLL.
      //
      // Returns true on success or false otherwise.
      //
      public extern static int GetDllVersion(StringBuilder dllVersion);

      [DllImport("JniorDll.dll")]
      // Retrieve a status message when supplied a status code.
      //
      // Required parameters :
      // status   = Status code to retrieve the descriptor for.
      //
      // Returns a pointer to the status descriptor text; read it with Marshal.PtrToStringAnsi.
      //
      public extern static IntPtr GetStatusDescription(Int32 status);

      [DllImport("JniorDll.dll")]
      // Called to start the global data server. When called all future JNIOR 
      // connections will be accepted.  
      //
      // Required parameters :
      // connectParams = Connection properties structure.
      //
      // Returns the socket port that the server will accept connections on.
      //
      public extern static Int32 StartServer(IntPtr connectParams);

      [DllImport("JniorDll.dll")]
      // Create a JNIOR connection structure.  
      //
      // No parameters are required.
      //
      // Returns the handle to the created connection structure indicating success 
      // or zero for failure.
      //
      public extern static Int32 CreateJniorSession();

      [DllImport("JniorDll.dll")]
      // Reboot a JNIOR from the application. This will reboot the JNIOR immediately, 
      // terminating all connections. There is no return from this function as the 
      // command to reboot is given directly to the JNIOR.
      //
      // Required parameters :
      // handle   = Connection handle to reboot.
      //
      // Returns True on success, false otherwise.
      public extern static Int32 Reboot(Int32 handle);
      
      [DllImport("JniorDll.dll")]
      // Sets the callback to handle incoming connections.
      //
      // Required parameters :
      // lProcAddress= Callback procedure the DLL will call.
      //
      // Returns true on success, false on failure.
      public extern static Int32 SetAcceptedConnectionCallback(__AcceptedConnectionCallback lProcAddress);
      
      [DllImport("JniorDll.dll")]
      // Adds a status callback to the connected JNIOR. This callback is executed when 
      // a new incoming JNIOR connection is accepted. Only one status callback can be 
      // defined per handle.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // lProcAddress = Address of the status callback function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 AddStatusCallback(Int32 handle, __StatusCallback lProcAddress);
      
      [DllImport("JniorDll.dll")]
      // Adds a monitor callback to the connected JNIOR.  This callback is executed when 
      // an incoming monitor packet has been received from the JNIOR. Only one monitor 
      // callback can be defined per JNIOR handle.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // lProcAddress = Address of the status callback function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 AddMonitorCallback(Int32 handle, __MonitorCallback lProcAddress);

      [DllImport("JniorDll.dll")]
      // Removes a status callback from the connected JNIOR.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // lProcAddress = Address of the status callback function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 RemoveStatusCallback(Int32 handle, __StatusCallback lProcAddress);
      
      [DllImport("JniorDll.dll")]
      // Adds a connection callback to the connected JNIOR. This callback is executed when 
      // a JNIOR connection status command is received. Only one connection callback can be 
      // defined per JNIOR handle.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // lProcAddress = Status address of the connection callback function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 AddConnectionCallback(Int32 handle, __StatusCallback lProcAddress);
      
      [DllImport("JniorDll.dll")]
      // Adds a login callback to the connected JNIOR. This callback is executed when 
      // a JNIOR login status command is received. Only one login callback can be 
      // defined per JNIOR handle.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // lProcAddress  = Status address of the login callback function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 AddLoginCallback(Int32 handle, __StatusCallback lProcAddress);
      
      [DllImport("JniorDll.dll")]
      // Add a registry callback. This callback is executed when a response to a read 
      // registry value request is received. Only one registry callback can be defined 
      // per JNIOR handle.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // lProcAddress = Status address of the registry callback function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 AddRegistryCallback(Int32 handle, __RegistryCallback lProcAddress);

      [DllImport("JniorDll.dll")]
      // Add a registry callback. This callback is executed when a response to a list 
      // registry response is received. Only one registry callback can be defined
      // per JNIOR handle.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // lProcAddress = Status address of the registry listing callback function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 AddRegistryListingCallback(Int32 handle, __RegistryListingCallback lProcAddress);
      
      [DllImport("JniorDll.dll")]
      // Add a registry key update callback. This call is executed when a subscribed 
      // registry key changes.  Multiple key update callbacks can be added to the same
      // JNIOR handle, but all callback will occur for each registry key update.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // keys     = Array of registry key pointers that were subscribed.
      // size     = Number of registry keys subscribed.
      // lProcAddress = Status address of the registry subscription function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 AddRegistryKeyCallback(Int32 handle, IntPtr[] keys, Int32 size, __RegistryCallback lProcAddress);

      [DllImport("JniorDll.dll")]
      // Add a communications callback.  This callback is executed when a JNIOR receives
      // a request to start receiving TCP traffic.  By default, the callback only fires
      // for remote packets.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // lProcAddress = Status address of the communications callback function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 AddCommunicationsCallback(Int32 handle, __CommunicationsCallback lProcAddress);

      [DllImport("JniorDll.dll")]
      // Add a debug callback.  This callback is executed when the JNIOR DLL
      // wants to display some verbose message in the debugger.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // lProcAddress = Address of the debug callback function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 AddDebugCallback(Int32 handle, DebugCallback lProcAddress);

      [DllImport("JniorDll.dll")]
      // Add a custom command callback.  This callback is executed when the DLL
      // receives a custom command from the JNIOR.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // lProcAddress = Status address of the custom command callback function.
      //
      // Returns true on success, false on failure.
      public extern static Int32 AddCustomCommandCallback(Int32 handle, __CustomCommandCallback lProcAddress);

      [DllImport("JniorDll.dll")]
      // Sets the communications dump file.  When set, all inbound and outbound packets
      // will be logged to the file specified, or will assign the file to a temporary data
      // file if the name is unspecified.  Each dump begins a new line.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // filename = The filename (can be empty to use a temp file.)
      //
      // Returns true on success, false on failure.
      public extern static Int32 SetDumpFile(Int32 handle, StringBuilder filename);

      [DllImport("JniorDll.dll")]
      // Retrieve the connection properties from a JNIOR connection handle.
      //
      // Required parameters :
      // handle = Handle to the connected JNIOR.
      // connectParams  = Pointer to a CONNECTION_PROPS structure to return the information.
      //
      // Returns a pointer to the connection properties.
      public extern static IntPtr GetConnectionProperties(Int32 handle, IntPtr connectParams);
      
      [DllImport("JniorDll.dll")]
      // Attempt to asynchronously connect the connection to the JNIOR. Since 
      // retry/connect time can be very long, the caller should use wait on the status of 
      // the StatusCallback.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // connectParams = Connection properties structure.
      //
      // Returns true on success, false on failure.
      public extern static Int32 ConnectAsync(Int32 handle, IntPtr connectParams);
            
      [DllImport("JniorDll.dll")]
      // Attempt to connect the connection to the JNIOR.  The user interface will
      // stop responding until the connection times out or is successful.  The
      // retry and delay factors are suitable only for a console application.
      //
      // Required parameters:
      // handle   = Handle to the connected JNIOR.
      // connectParams   = Connection properties structure.
      //
      // Returns true on success, false on failure.
      public extern static Int32 Connect(Int32 handle, IntPtr connectParams);
            
      [DllImport("JniorDll.dll")]
      // Disconnect an existing JNIOR connection.  
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      //
      // Returns true on success, false on failure.
      public extern static Int32 Disconnect(Int32 handle);
      
      [DllImport("JniorDll.dll")]
      // Determine if the connection is alive, without requesting any information.  
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      //
      // Returns true if connected, false if not.
      public extern static Int32 IsConnected(Int32 handle);
      
      [DllImport("JniorDll.dll")]
      // Login to the JNIOR using the authentication information.  Server may allow
      // for default 'guest' login if the 'username' parameter is overridden to a
      // "" parameter, or if there is no username/password defined on the JNIOR.
      //
      // Required Parameters:
      // handle = Handle to the connected JNIOR.
      // loginParams = Login properties structure.
      //
      // Returns true on success, false on failure.
      public extern static Int32 Login(Int32 handle, IntPtr loginParams);

      [DllImport("JniorDll.dll")]
      // Login to the JNIOR using the authentication information asynchronously.  
      // Server may allow for default 'guest' login if the 'username' parameter 
      // is overridden to a "" parameter, or if there is no username/password 
      // defined on the JNIOR.
      //
      // Required Parameters:
      // handle = Handle to the connected JNIOR.
      // loginParams = Login properties structure.
      //
      // Returns true on success, false on failure.
      public extern static Int32 LoginAsync(Int32 handle, IntPtr loginParams);
      
      [DllImport("JniorDll.dll")]
      // Test the login status of the handle.  The 'login' command must have
      // been attempted to receive a positive response.
      //
      // Required Parameters:
      // handle = Handle to the connected JNIOR.
      //
      // Returns true if successfully logged in, false otherwise.
      public extern static Int32 IsLoggedIn(Int32 handle);
      
      [DllImport("JniorDll.dll")]
      // Get the current login status of the connected JNIOR. This status can 
      // optionally be obtained from the StatusCallback.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      //
      // Returns the login status of the current connection.
      public extern static Int32 GetLoginStatus(Int32 handle);

      [DllImport("JniorDll.dll")]
      // Retrieve the monitor packet from the JNIOR. This asynchronously flags the
      // JNIOR and sets the correct status to indicate when the JNIOR has sent down its
      // monitor packet. The packet is passed to the MonitorCallback or can be read from the
      // 'GetMonitor' command.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // monitorInterval = The amount of time (in msec's) between consecutive monitor 
      //           packets from the JNIOR.  Specify 0 for the default interval.
      //
      // Returns true on success, false on failure.
      public extern static Int32 RequestMonitorPacket(Int32 handle, Int32 monitorInterval);
      
      [DllImport("JniorDll.dll")]
      // Retrieve the usage meter packet from the JNIOR. This asynchronously flags the
      // JNIOR and sets the correct status to indicate when the JNIOR has sent down usage
      // meter packet.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      //
      // Returns true on success, false on failure.
      public extern static Int32 RequestUsageMeterPacket(Int32 handle);

      [DllImport("JniorDll.dll")]
      // Cancels any connections attempts that has yet to complete.  This will
      // set the status to 'STATUS_COMMAND_TIMEOUT'.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      //
      // Returns True on success, false on failure.
      public extern static Int32 Cancel(Int32 handle);

      [DllImport("JniorDll.dll")]
      // Gets the version number of the JNIOR software in this format:
      // Major.Minor.Rev_Letter.Code_Letter#Internal_Revision.JNIOR_Build.OS_Build.
      // A sample software version might be 1.15.17.11#c31.23a
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // sb      = A StringBuilder to receive the software information.
      //
      // Returns true on success, false on failure.
      public extern static Int32 GetSoftwareVersion(Int32 handle, StringBuilder sb);
      
      [DllImport("JniorDll.dll")]
      // Retrieves the age of the last monitor packet.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      //
      // Returns monitor freshness in milliseconds, 0 if no packet,
      // or -1 for function failure.
      public extern static Int64 GetMonitorFreshness(Int32 handle);
      
      [DllImport("JniorDll.dll")]
      // Stop the JNIOR from sending the unsolicited monitor packet.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      //
      // Returns the current JNIOR monitor packet interval.
      public extern static Int64 DisableMonitorPackets(Int32 handle);

      [DllImport("JniorDll.dll")]
      // Have the JNIOR send the unsolicited monitor packet.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      //
      // Returns the current JNIOR monitor packet interval.
      public extern static Int64 EnableMonitorPackets(Int32 handle);

      [DllImport("JniorDll.dll")]
      // Retreives the time according to an existing jnior time snapshot.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      //
      // Returns a best guess for the time on the machine, in ms.
      public extern static Int64 GetKnownJniorTime(Int32 handle);

      [DllImport("JniorDll.dll")]
      // Retrieve the clock time from the JNIOR. This asynchronously flags the
      // JNIOR and sets the correct status to indicate when the JNIOR has sent down its
      // clock packet. The time will be specified in the return status.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      //
      // Returns the exact time from the JNIOR (in msec's).
      public extern static Int64 RequestClock(Int32 handle);

      [DllImport("JniorDll.dll")]
      // Sets the clock of the JNIOR to the current PC time. 
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // milliseconds = Milliseconds to set the JNIOR to.  Specify -1 to use the current
      // host time.
      //
      // Returns true on success, false on failure.
      public extern static Int32 SetClock(Int32 handle, Int64 milliseconds);

      [DllImport("JniorDll.dll")]
      // Retrieves an input channel on the JNIOR. This value is updated on each monitor 
      // packet interval.
      //
      // Required Parameters:
      // handle = Handle to the connected JNIOR.
      // channel = The input channel to retrieve. Valid input channel values are 
      // found in the 'JNIOR_INPUT_CHANNEL' enumeration.
      //
      // Returns > 0 on success, -1 if error.
      public extern static Int32 GetInput(Int32 handle, Int32 channel);

      [DllImport("JniorDll.dll")]
      // Retrieves all input channels on the JNIOR. This value is updated on each monitor 
      // packet interval.
      //
      // Required Parameters:
      // handle = Handle to the connected JNIOR.
      //
      // Returns the contents of the JNIOR input value on success, -1 if error. This is
      // bitmapped where each bit in the value corresponds to an input channel ON or OFF.
      public extern static Int32 GetInputs(Int32 handle);

      [DllImport("JniorDll.dll")]
      // Retrieves an output state on the JNIOR. This value is updated on each monitor 
      // packet interval.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // channel = The output channel to retrieve. Valid channel values are 
      // found in the 'JNIOR_OUTPUT_CHANNEL' enumeration
      //
      // Returns one of the 'JNIOR_OUTPUT' enumerations. 'JNIOR_OUTPUT_ERROR' 
      // is returned if an error has occurred.
      public extern static Int32 GetOutput(Int32 handle, Int32 channel);

      [DllImport("JniorDll.dll")]
      // Retrieves all output states on the JNIOR. This value is updated on each monitor 
      // packet interval.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      //
      // Returns the contents of the JNIOR output value on success, -1 if error. This is
      // bitmapped where each bit in the value corresponds to an output channel ON or OFF.
      public extern static Int32 GetOutputs(Int32 handle);
      
      [DllImport("JniorDll.dll")]
      // Send a custom command to the JNIOR.  This will echo back any data specified.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // commandString = A string that contains the command to send.
      // returnString = A StringBuilder item that contains the return from the command.
      //
      // Returns true on success, false on failure
      public extern static Int32 Command(Int32 handle, string commandString, StringBuilder returnString);

      [DllImport("JniorDll.dll")]
      // Closes an output on the JNIOR.
      //
      // Required Parameters:
      // handle  = Handle to the connected JNIOR.
      // channel = The output value to close. Valid output values are 
      // defined in the JNIOR_OUTPUT_CHANNEL enum
      //
      // Returns true on success, false on failure.
      public extern static Int32 CloseOutput(Int32 handle, Int32 channel);

      [DllImport("JniorDll.dll")]
      // Opens an output on the JNIOR.
      //
      // Required Parameters:
      // handle  = Handle to the connected JNIOR.
      // channel = The output channel to open. Valid output channel values are 
      // defined in the JNIOR_OUTPUT_CHANNEL enum.
      //
      // Returns true on success, false on failure.
      public extern static Int32 OpenOutput(Int32 handle, Int32 channel);

      [DllImport("JniorDll.dll")]
      // Toggles an output to the opposite state.
      //
      // Required Parameters:
      // handle  = Handle to the connected JNIOR.
      // channel = The output channel to toggle. Valid output channel values are
      // defined in the JNIOR_OUTPUT_CHANNEL enum
      //
      // Returns true on success, false on failure.
      public extern static Int32 ToggleOutput(Int32 handle, Int32 channel);

      [DllImport("JniorDll.dll")]
      // Resets an input latch after an enabled input latch has been detected.
      //
      // Required Parameters:
      // handle  = Handle to the connected JNIOR.
      // channel = The input channel to reset. Valid input channel values are
      // defined in the JNIOR_INPUT_CHANNEL enum
      //
      // Returns true on success, false on failure.
      public extern static Int32 ResetInputLatch(Int32 handle, Int32 channel);

      [DllImport("JniorDll.dll")]
      // Resets an input counter to 0 after counting has been enabled on an input.
      //
      // Required Parameters :
      // handle  = Handle to the connected JNIOR.
      // channel = The input channel to reset the counter over. Valid input  channel 
      // values are defined in the 'JNIOR_INPUT_CHANNEL' enum.
      //
      // Returns true on success, false on failure.
      public extern static Int32 ClearInputCounter(Int32 handle, Int32 channel);

      [DllImport("JniorDll.dll")]
      // Clears an input's usage count. 
      //
      // Required Parameters:
      // handle  = Handle to the connected JNIOR.
      // channel = The input channel to reset the usage count. Valid input channel 
      // values are defined in the 'JNIOR_INPUT_CHANNEL' enum.
      //
      // Returns true on success, false on failure.
      public extern static Int32 ClearInputUsage(Int32 handle, Int32 channel);

      [DllImport("JniorDll.dll")]
      // Clears an output's usage count.
      //
      // Required Parameters :
      // handle  = Handle to the connected JNIOR.
      // channel = The output channel to reset the usage count. Valid output channel
      // values are defined in the 'JNIOR_OUTPUT_CHANNEL' enum.
      //
      // Returns true on success, false on failure.
      public extern static Int32 ClearOutputUsage(Int32 handle, Int32 channel);

      [DllImport("JniorDll.dll")]
      // Pulse a relay ON or OFF (on the 675-10 only) for the specified duration.  
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // channel  = Channel to pulse, corresponds to JNIOR_OUTPUT_CHANNEL.
      // duration = The time in milliseconds to pulse the relay.
      //
      // Returns true on success, false on failure.
      public extern static Int32 PulseOutput(Int32 handle, Int32 channel, Int32 duration);

      [DllImport("JniorDll.dll")]
      // Switch a relay open (off), or closed (on) for 675-10. This command has no effect 
      // on the 678 / 775 devices.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // channel  = Channel to pulse by. Use this value in the 0 based channel value to
      //            pulse - - i.e. use  0 for relay one, 1 for relay two, and so on.
      // state = Requested JNIOR_OUTPUT state to set the relay to.
      //
      // Returns true on success, false on failure.
      public extern static Int32 SetOutput(Int32 handle, Int32 channel, Int32 state);
      
      [DllImport("JniorDll.dll")]
      // Block the pulsing of the JNIOR relays - default for power on.
      // Relays can be selectively pulsed using the selection mask.
      // All relays are pulsed using the 255 (0xff) channel mask and 
      // the required relay state mask.
      // A channel maskof 0x1 will pulse relay 1, 0x2 relay 2, 0x1000 relay 12.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // channelMask  = Channel mask to pulse by.
      // stateMask  = Mask of the new required state pulsing.
      // duration = Duration of the required pulse.
      //
      // Returns True on success, False on failure.
      public extern static Int32 BlockPulseRelays(Int32 handle, Int32 channelMask, Int32 stateMask, Int32 duration);

      [DllImport("JniorDll.dll")]
      // Block the setting of the JNIOR relays.
      // Relays can be selectively set using the selection mask.
      // All relays are pulsed using the 255 (0xff) channel mask and 
      // the required relay state mask.
      // A channel maskof 0x1 will set relay 1, 0x2 relay 2, 0x1000 relay 12.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // channelMask  = Channel mask to set by.
      // stateMask  = The new required state of the relay.
      //
      // Returns True on success, False on failure.
      public extern static Int32 BlockSetRelays(Int32 handle, Int32 channelMask, Int32 stateMask);

      [DllImport("JniorDll.dll")]
      // Retrieve a pointer to the monitor structure for the JNIOR.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      //
      // Returns a pointer to the internal tagJniorMonitor structure containing 
      // monitor data. Returns zero on failure. Internal data will not require
      // freeing.
      public extern static IntPtr GetMonitor(Int32 handle);

      [DllImport("JniorDll.dll")]
      // Retrieve an external device's monitor value from the Jnior.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // deviceType = The device type to retrieve (defined in the JNIOR_EXTERNAL_TYPE.
      // ioSelection = Input or output.  (defined in JNIOR_EXTERNAL_SELECTION).
      // channelNumber = The channel on the selected device.
      //
      // Returns the value of the selected channel.
      public extern static double GetExternalValue(Int32 handle, Byte deviceType, Byte ioSelection, Byte channelNumber);

      //
      // JNIOR configuration and advanced object registry commands
      //

      [DllImport("JniorDll.dll")]
      // Retrieves the JNIOR registry key handle for a key based on its name.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // key     = Name of the registry key.
      //
      // Returns a pointer to the internal JNIOR_REGISTRY_KEY item for the specified key. If
      // the function fails, the key will be set to zero. Free the pointer by calling
      // 'FreeRegistryKey'.
      public extern static IntPtr GetRegistryKeyHandle(Int32 handle, string key);

      [DllImport("JniorDll.dll")]
      // Retrieves a JNIOR registry key identifier from the registry pointer.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // key = Registry key structure returned from JNIOR's registry file.
      //
      // Returns the registry key id for the specified key four bytes from 0 to 4.
      // The function fails with a return value of 0.
      public extern static Int32 GetRegistryKeyId(Int32 handle, IntPtr key);

      [DllImport("JniorDll.dll")]
      // Retrieves the path of the registry key.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // key     = Registry key structure returned from GetRegistryKeyHandle().
      // value   = A returned copy of the path of this registry key.
      //
      // Returns TRUE on success, FALSE on failure.
      public extern static Int32 GetRegistryKey(Int32 handle, IntPtr key, StringBuilder value);
      
      [DllImport("JniorDll.dll")]
      // Retrieves the value of the registry key.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // key     = Registry key structure returned from GetRegistryKeyHandle().
      // value   = A returned copy of the value at this registry key.
      //
      // Returns TRUE on success, FALSE on failure.
      public extern static Int32 GetRegistryKeyValue(Int32 handle, IntPtr key, StringBuilder value);

      [DllImport("JniorDll.dll")]
      // Sets the value of the registry key. This does not write the value to the registry
      // key.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // key     = Registry key structure returned from GetRegistryKeyHandle().
      // value   = A value to set locally for this registry key.
      //
      // Returns TRUE on success, FALSE on failure.
      public extern static Int32 SetRegistryKeyValue(Int32 handle, IntPtr key, string value);
      
      [DllImport("JniorDll.dll")]
      // Starts an asynchronous read of the specified registry keys.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // keys     = An array of registry keys returned from GetRegistryKeyHandle().
      // size     = The size of the items to read.
      // defaultValue = The default value if the key doesn't exist or
      //                is undefined on the JNIOR.
      //
      // Returns TRUE the request was sent to the server, FALSE on failure.
      public extern static Int32 ReadRegistryKeysAsync(Int32 handle, IntPtr[] keys, Int16 size, string defaultValue);

      [DllImport("JniorDll.dll")]
      // Starts a synchronous read of the specified registry keys.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // keys     = An array of registry keys returned from GetRegistryKeyHandle().
      // size     = The size of the items to read.
      // defaultValue = The default value if the key doesn't exist or
      //                is undefined on the JNIOR.
      //
      // Returns TRUE the request was sent to the server, FALSE on failure.
      public extern static Int32 ReadRegistryKeys(Int32 handle, IntPtr[] keys, Int16 size, string defaultValue);

      [DllImport("JniorDll.dll")]
      // Starts an asynchronous subscription to the specified registry keys.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // keys     = An array of registry keys returned from GetRegistryKeyHandle().
      // size     = The size of the items to read.
      // defaultValue = A local default value to use if the value in the registry key
      //                is undefined.
      //
      // Returns TRUE the request was sent to the server, FALSE on failure.
      public extern static Int32 SubscribeRegistryKeysAsync(Int32 handle, IntPtr[] keys, Int16 size, string defaultValue);

      [DllImport("JniorDll.dll")]
      // Starts a synchronous subscription to the specified registry keys.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // keys     = An array of registry keys returned from GetRegistryKeyHandle().
      // size     = The size of the items to read.
      // defaultValue = A local default value to use if the value in the registry key
      //                is undefined.
      //
      // Returns TRUE the request was sent to the server, FALSE on failure.
      public extern static Int32 SubscribeRegistryKeys(Int32 handle, IntPtr[] keys, Int16 size, string defaultValue);

      [DllImport("JniorDll.dll")]
      // Starts an asynchronous write of the specified registry keys. The
      // 'SetRegistryKeyValue' function should be called by the caller to load
      // the value for the registry key.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // keys = An array of registry keys returned from GetRegistryKeyHandle().
      // size = The size of the items to write.
      //
      // Returns TRUE upon success, FALSE if none of the keys were submitted to the server
      public extern static Int32 WriteRegistryKeysAsync(Int32 handle, IntPtr[] keys, Int16 size);
      
      [DllImport("JniorDll.dll")]
      // Starts a synchronous write of the specified registry keys. The
      // 'SetRegistryKeyValue' function should be called by the caller to load
      // the value for the registry key.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // keys = An array of registry keys returned from GetRegistryKeyHandle().
      // size = The size of the items to write.
      //
      // Returns TRUE upon success, FALSE if none of the keys were submitted to the server
      public extern static Int32 WriteRegistryKeys(Int32 handle, IntPtr[] keys, Int16 size);

      [DllImport("JniorDll.dll")]
      // Retrieve the sub-keys of the specific registry path.
      //
      // Required parameters :
      // handle  = Handle to the connected JNIOR.
      // path = Registry path to look up and query for sub-keys.
      //
      // Returns TRUE the request was sent to the server, FALSE on failure.
      public extern static Int32 ListRegistryAsync(Int32 handle, string path);

      [DllImport("JniorDll.dll")]
      // Starts a read of the specified devices.
      //
      // Required parameters :
      // handle    = Handle to the connected JNIOR.
      // deviceIds = An array of device identifiers.
      // size      = The number of devices to read.
      //
      // Returns TRUE the request was sent to the server, FALSE on failure.
      public extern static Int32 ReadDevices(Int32 handle, Int64[] deviceIds, Int32 size);

      [DllImport("JniorDll.dll")]
      // Starts a subscription to the specified devices.
      //
      // Required parameters :
      // handle    = Handle to the connected JNIOR.
      // deviceIds = An array of device identifiers.
      // size      = The number of devices to subscribe to.
      //
      // Returns TRUE the request was sent to the server, FALSE on failure.
      public extern static Int32 SubscribeDevices(Int32 handle, Int64[] deviceIds, Int32 size);

      [DllImport("JniorDll.dll")]
      // Sends the requested command to the custom application handler.  The handler's return
      // value will be sent back.  There are no guaranteed return values since custom applications
      // can be created by the customer.
      //
      // Required parameters :
      // handle   = Handle to the connected JNIOR.
      // commandName = A string representing the handler's command token.
      // commandType = an unsigned 8-bit value between 0-255 representing value to send
      // payloadSize = The size of the payload
      // payload  = A block of data representing the payload.
      // 
      // Returns 0 on success, non-zero on failure
      public extern static Int32 CustomCommand(Int32 handle, string commandName, byte commandType, Int16 payloadSize, IntPtr payload);
   }
}
