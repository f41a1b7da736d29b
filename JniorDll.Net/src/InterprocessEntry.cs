/*
 * Parses a byte message: one length byte, that many ASCII name bytes, one argument-count byte,
 * then arguments each spanning getLength() plus 3 bytes. Example: {3,'a','b','c',2,...} gives name
 * "abc" and two arguments starting at offset 5.
 */
using System;
using System.Text;

namespace JniorDll.Net
{
   public class InterprocessEntry
   {
      string _commandName;
      InterprocessArgument[] _args;

      public InterprocessEntry(byte[] bytes)
      {
         int index = 0;
         int len = bytes.Length > 0 ? bytes[index++] : 0;
         // A length of 10 with only 4 bytes left reads 4 characters.
         len = Math.Min(len, bytes.Length - index);

         CommandName = Encoding.ASCII.GetString(bytes, index, len);

         index += len;

         // With nothing after the name, Arg stays null rather than empty.
         if(index < bytes.Length)
         {
            len = bytes[index++];

            _args = new InterprocessArgument[len];

            for(int i = 0; i < len; i++)
            {
               // Fewer than three bytes left: shrink the array to the arguments already parsed.
               if(index < 0 || index + 3 > bytes.Length)
               {
                  Array.Resize(ref _args, i);
                  break;
               }
               Arg[i] = new InterprocessArgument();
               Arg[i].parse(bytes, index);
               index += Arg[i].getLength() + 3;
            }
         }
      }

      public string CommandName
      {
         get { return _commandName; }
         set { _commandName = value;  }
      }

      public InterprocessArgument[] Arg
      {
         get { return _args; }
         set { _args = value; }
      }
   }
}
