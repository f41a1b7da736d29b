/*
 * Adapts native JniorDll callbacks to managed delegates. Each wrapper stores the owning Jnior and
 * the user's delegate, and builds a single-pointer delegate bound to its own handler. Native code
 * calls that handler with a pointer to an argument structure. The handler copies the structure
 * into managed objects (StatusArgs, RegistryArgs, RegistryListingArgs, CommunicationArgs), then
 * calls the user's delegate with the Jnior. When no user delegate was supplied, the handlers read
 * nothing from the pointer; only the status wrapper unregisters its handler, from its finalizer.
 */
using System;
using System.Runtime.InteropServices;
using JniorDll.Net;

namespace JniorDll.Net
{
   public class StatusCallbackWrapper
   {
      private Jnior m_jnior = null;
      private jnior_dll_calls.StatusCallback m_statusCallback = null;
      /// <summary>
      /// The delegate instance handed to native code. The finalizer passes this same instance to
      /// RemoveStatusCallback, so registration must use it rather than a new delegate over the same
      /// method; holding it in a field keeps it reachable while the wrapper lives.
      /// </summary>
      public jnior_dll_calls.__StatusCallback m___statusCallback = null;
      
      public StatusCallbackWrapper(Jnior jnior, jnior_dll_calls.StatusCallback callback)
      {
         m_jnior = jnior;
         m_statusCallback = callback;
         m___statusCallback = new jnior_dll_calls.__StatusCallback(__onStatusCallback);
      }
      
      public void __onStatusCallback(System.IntPtr ptr)
      {
         if(m_statusCallback != null)
         {
            // Copies the native structure into a new managed STATUS_CALLBACK_ARGS, with the
            // message marshalled into a managed string.
            jnior_dll_calls.STATUS_CALLBACK_ARGS args = (jnior_dll_calls.STATUS_CALLBACK_ARGS)Marshal.PtrToStructure(ptr, typeof(jnior_dll_calls.STATUS_CALLBACK_ARGS));
            StatusArgs sa = new StatusArgs(args.handle, args.status, args.message);
            m_statusCallback(m_jnior, sa);
         }
      }
      
      ~StatusCallbackWrapper()
      {
         // Unregisters the native handler when the wrapper is finalized, identifying it by the
         // delegate instance stored in the constructor.
         jnior_dll_calls.RemoveStatusCallback(m_jnior.GetHandle(), m___statusCallback);
      }
   }
   
   public class StatusArgs
   {
      private Int32 m_handle;
      private Int32 m_status;
      private string m_message;
      
      public StatusArgs(Int32 handle, Int32 status, string message)
      {
         m_handle = handle;
         m_status = status;
         m_message = message;
      }
      
      public Int32 Handle
      {
         get { return m_handle; }
      }
      
      public Int32 Status
      {
         get { return m_status; }
      }
      
      public string Message
      {
         get { return m_message; }
      }
   }
   
   public class RegistryCallbackWrapper
   {
      private Jnior m_jnior = null;
      private jnior_dll_calls.RegistryCallback m_callback = null;
      public jnior_dll_calls.__RegistryCallback m___callback = null;
      
      public RegistryCallbackWrapper(Jnior jnior, jnior_dll_calls.RegistryCallback callback)
      {
         m_jnior = jnior;
         m_callback = callback;
         m___callback = new jnior_dll_calls.__RegistryCallback(__onCallback);
      }
      
      public void __onCallback(System.IntPtr ptr)
      {
         if(m_callback != null)
         {
            jnior_dll_calls.REGISTRY_CALLBACK_ARGS r_args = (jnior_dll_calls.REGISTRY_CALLBACK_ARGS)Marshal.PtrToStructure(ptr, typeof(jnior_dll_calls.REGISTRY_CALLBACK_ARGS));
            
            // One managed key per native entry; count is the number of pointers in the keyPtrs
            // array.
            RegistryKey [] keys = new RegistryKey[r_args.count];
            for(int index = 0; index < keys.Length; index++)
            {
               // Reads the index-th pointer: on a 64-bit process index 2 sits at byte offset 16,
               // on a 32-bit process at offset 8.
               IntPtr keyPtr = Marshal.ReadIntPtr(r_args.keyPtrs, index * IntPtr.Size);
               System.Text.StringBuilder name = new System.Text.StringBuilder(255);
               System.Text.StringBuilder value = new System.Text.StringBuilder(255);
               // The DLL fills name and value into 255-capacity buffers, using the connection
               // handle from the structure rather than the wrapper's Jnior.
               jnior_dll_calls.GetRegistryKey(r_args.handle, keyPtr, name);
               jnior_dll_calls.GetRegistryKeyValue(r_args.handle, keyPtr, value);
               keys[index] = new RegistryKey(name.ToString(), value.ToString());
               keys[index].ID = jnior_dll_calls.GetRegistryKeyId(r_args.handle, keyPtr);
               keys[index].DllSafePointer = keyPtr;
            }
            
            RegistryArgs ra = new RegistryArgs(r_args.handle, r_args.count, keys);
            m_callback(m_jnior, ra);
         }
      }
   }
   
   public class RegistryListingCallbackWrapper
   {
      private Jnior m_jnior = null;
      private jnior_dll_calls.RegistryListingCallback m_callback = null;
      public jnior_dll_calls.__RegistryListingCallback m___callback = null;
      
      public RegistryListingCallbackWrapper(Jnior jnior, jnior_dll_calls.RegistryListingCallback callback)
      {
         m_jnior = jnior;
         m_callback = callback;
         m___callback = new jnior_dll_calls.__RegistryListingCallback(__onCallback);
      }
      
      public void __onCallback(System.IntPtr ptr)
      {
         if(m_callback != null)
         {
            jnior_dll_calls.REGISTRY_LISTING_CALLBACK_ARGS l_args = (jnior_dll_calls.REGISTRY_LISTING_CALLBACK_ARGS)Marshal.PtrToStructure(ptr, typeof(jnior_dll_calls.REGISTRY_LISTING_CALLBACK_ARGS));
            
            // Path and key names are read as ANSI null-terminated strings and copied into managed
            // strings.
            string path = Marshal.PtrToStringAnsi(l_args.path);
            string [] keyNames = new string[l_args.count];
            for(int index = 0; index < keyNames.Length; index++)
            {
               // Each element of the native pointer array is pointer-sized.
               IntPtr keyPtr = Marshal.ReadIntPtr(l_args.keyNamePtrs, index * IntPtr.Size);
               keyNames[index] = Marshal.PtrToStringAnsi(keyPtr);
            }
            
            RegistryListingArgs arr = new RegistryListingArgs(l_args.handle, l_args.count, path, keyNames);
            m_callback(m_jnior, arr);
         }
      }
   }
   
   public class CommunicationCallbackWrapper
   {
      private Jnior m_jnior = null;
      private jnior_dll_calls.CommunicationsCallback m_communicationCallback = null;
      public jnior_dll_calls.__CommunicationsCallback m___communicationCallback = null;
      
      public CommunicationCallbackWrapper(Jnior jnior, jnior_dll_calls.CommunicationsCallback callback)
      {
         m_jnior = jnior;
         m_communicationCallback = callback;
         m___communicationCallback = new jnior_dll_calls.__CommunicationsCallback(__onCommunicationCallback);
      }
      
      public void __onCommunicationCallback(System.IntPtr ptr)
      {
         if(m_communicationCallback != null)
         {
            jnior_dll_calls.COMMUNICATION_CALLBACK_ARGS args = (jnior_dll_calls.COMMUNICATION_CALLBACK_ARGS)Marshal.PtrToStructure(ptr, typeof(jnior_dll_calls.COMMUNICATION_CALLBACK_ARGS));
            
            // Copies count bytes out of the native buffer so the array handed to the user does not
            // depend on native memory; a count of 0 yields an empty array.
            byte[] bytes = new byte[args.count];
            Marshal.Copy(args.bytePtr, bytes, 0, args.count);

            CommunicationArgs sa = new CommunicationArgs(args.handle, args.direction, args.count, bytes);
            m_communicationCallback(m_jnior, sa);
         }
      }
   }
}
