/*
 * Holds one communications event as built by CommunicationCallbackWrapper: connection handle,
 * direction value, byte count and the copied bytes, so Count equals Bytes.Length there. Every
 * field is set once in the constructor and exposed read-only.
 */
using System;

namespace JniorDll.Net
{
   public class CommunicationArgs
   {
      private Int32 m_handle;
      private SByte m_direction;
      private Int16 m_count;
      private byte[] m_bytes;
      
      public CommunicationArgs(Int32 handle, SByte direction, Int16 count, byte[] bytes)
      {
         m_handle = handle;
         m_direction = direction;
         m_count = count;
         m_bytes = bytes;
      }
      
      public Int32 Handle
      {
         get { return m_handle; }
      }
      
      public SByte Direction 
      {
         get { return m_direction; }
      }
      
      public Int16 Count
      {
         get { return m_count; }
      }
      
      public byte[] Bytes
      {
         get { return m_bytes; }
      }
   }
}
