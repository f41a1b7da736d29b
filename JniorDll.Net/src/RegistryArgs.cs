using System;
#if USE_LOGGER
using NLog;
#endif
using JniorDll.Net;


namespace JniorDll.Net
{
   public class RegistryArgs
   {
      private Int32 m_handle;
      private Int16 m_count;
      private RegistryKey[] m_keys;
      
      public RegistryArgs(Int32 handle, Int16 count, RegistryKey[] keys)
      {
         m_handle = handle;
         m_count = count;
         m_keys = keys;
      }
      
      public Int32 Handle
      {
         get { return m_handle; }
      }
      
      public Int16 Count
      {
         get { return m_count; }
      }
      
      public RegistryKey[] Keys
      {
         get { return m_keys; }
      }
   }
}
