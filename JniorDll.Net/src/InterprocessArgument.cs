using System;

namespace JniorDll.Net
{
   /// <summary>
   /// One argument of an interprocess message: a type byte, a two-byte big-endian data length,
   /// then the data.
   /// </summary>
   public class InterprocessArgument
   {
      byte _type;
      int _length;
      byte[] _data;

      public void parse(byte[] bytes, int index)
      {
         _type = bytes[index];
         _length = (bytes[index + 1] << 8) | bytes[index + 2];
         // Data that runs past the end of the buffer is cut to what remains.
         _data = new byte[Math.Min(_length, bytes.Length - index - 3)];
         Array.Copy(bytes, index + 3, _data, 0, _data.Length);
      }

      public byte getType()
      {
         return _type;
      }

      public int getLength()
      {
         return _length;
      }

      public byte[] getData()
      {
         return _data;
      }
   }
}
