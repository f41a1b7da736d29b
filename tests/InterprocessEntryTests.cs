/*
 * Checks how InterprocessEntry parses a buffer. The buffer holds a length-prefixed command name
 * and an argument count byte, then arguments in the InterprocessArgument layout. Truncated input
 * is cut rather than rejected.
 */
using System.Text;
using JniorDll.Net;
using Xunit;

public class InterprocessEntryTests
{
   [Fact]
   public void ParsesCommandNameAndEachArgument()
   {
      // Name length 3 and "set", count 2, then type 1, length 0x0002, "on", then type 7, length
      // 0x0003, bytes 9 8 7.
      byte[] bytes = { 3, (byte)'s', (byte)'e', (byte)'t', 2, 1, 0, 2, (byte)'o', (byte)'n', 7, 0, 3, 9, 8, 7 };

      InterprocessEntry entry = new InterprocessEntry(bytes);

      Assert.Equal("set", entry.CommandName);
      Assert.Equal(2, entry.Arg.Length);
      Assert.Equal(1, entry.Arg[0].getType());
      Assert.Equal("on", Encoding.ASCII.GetString(entry.Arg[0].getData()));
      Assert.Equal(7, entry.Arg[1].getType());
      Assert.Equal(new byte[] { 9, 8, 7 }, entry.Arg[1].getData());
   }

   [Fact]
   public void EmptyBufferGivesEmptyNameAndNoArguments()
   {
      InterprocessEntry entry = new InterprocessEntry(new byte[0]);

      Assert.Equal("", entry.CommandName);
      // With no count byte after the name, Arg stays null rather than becoming an empty array.
      Assert.Null(entry.Arg);
   }

   [Fact]
   public void NameLongerThanBufferIsCut()
   {
      // The length byte says 9, but only two name bytes follow.
      InterprocessEntry entry = new InterprocessEntry(new byte[] { 9, (byte)'a', (byte)'b' });

      Assert.Equal("ab", entry.CommandName);
   }

   [Fact]
   public void ArgumentsStopWhereAHeaderDoesNotFitAndDataIsCutAtTheEnd()
   {
      // Three arguments announced: the first whole, the second's data runs past the end, and
      // no header of the third fits.
      byte[] bytes = { 1, (byte)'x', 3, 4, 0, 1, 5, 6, 0, 9, 1, 2 };

      // Name "x", count 3; argument 0 is type 4, length 1, data 5; argument 1 announces 9 bytes
      // but only 1 and 2 remain.
      InterprocessEntry entry = new InterprocessEntry(bytes);

      Assert.Equal(2, entry.Arg.Length);
      Assert.Equal(new byte[] { 5 }, entry.Arg[0].getData());
      Assert.Equal(6, entry.Arg[1].getType());
      Assert.Equal(new byte[] { 1, 2 }, entry.Arg[1].getData());
   }
}
