using System.Threading.Tasks;
using JniorDll.Net;
using Xunit;

public class RegistryTests
{
   [Fact]
   public void KeyWrittenByOneSessionReadsBackInAnother()
   {
      Registry writer = new Registry(Session.Open(out int port));
      // Opening on the same port puts both sessions on one device, so they see the same keys.
      Registry reader = new Registry(Session.Open(port));
      RegistryArgs read = null;
      // The read callback is checked after ReadRegistryKey returns, so it must fire before that
      // call returns.
      reader.AddRegistryCallback((jnior, args) => read = args);

      RegistryKey written = writer.GetRegistryKey("AppData/Greeting");
      written.Value = "hello there";
      // Registry calls report success as non-zero, unlike Jnior's output calls, which return 0.
      Assert.NotEqual(0, writer.WriteRegistryKey(written));
      RegistryKey key = reader.GetRegistryKey("AppData/Greeting");
      Assert.NotEqual(0, reader.ReadRegistryKey(key, "none"));

      Assert.Equal("hello there", key.Value);
      Assert.NotEqual(0, key.ID);
      Assert.Equal("AppData/Greeting", read.Keys[0].Key);
      Assert.Equal("hello there", read.Keys[0].Value);
      // The callback's key carries the same ID that the read assigned to key.
      Assert.Equal(key.ID, read.Keys[0].ID);
   }

   [Fact]
   public void ReadingAKeyTheDeviceLacksGivesTheDefault()
   {
      Registry registry = new Registry(Session.Open(out _));
      RegistryKey key = registry.GetRegistryKey("AppData/Missing");

      registry.ReadRegistryKey(key, "fallback");

      Assert.Equal("fallback", key.Value);
   }

   [Fact]
   public void KeyCallbackFiresWhenAnotherSessionWritesASubscribedKey()
   {
      Registry subscriber = new Registry(Session.Open(out int port));
      Registry writer = new Registry(Session.Open(port));
      RegistryKey key = subscriber.GetRegistryKey("AppData/Watched");
      subscriber.SubscribeRegistryKey(key, "");
      TaskCompletionSource<RegistryArgs> changed = new TaskCompletionSource<RegistryArgs>();
      subscriber.AddRegistryKeyCallback(new[] { key }, (jnior, args) => changed.TrySetResult(args));

      RegistryKey written = writer.GetRegistryKey("AppData/Watched");
      written.Value = "changed";
      writer.WriteRegistryKey(written);

      // The key callback arrives asynchronously, so the test waits up to five seconds for it.
      Assert.True(changed.Task.Wait(5000));
      Assert.Equal("changed", changed.Task.Result.Keys[0].Value);
   }

   [Fact]
   public void ListingReportsTheNamesWrittenUnderAPath()
   {
      Registry registry = new Registry(Session.Open(out _));
      foreach (string name in new[] { "Listed/B", "Listed/A", "Listed/Sub/C", "Other/D" })
      {
         RegistryKey key = registry.GetRegistryKey(name);
         key.Value = "1";
         registry.WriteRegistryKey(key);
      }
      TaskCompletionSource<RegistryListingArgs> listed = new TaskCompletionSource<RegistryListingArgs>();
      registry.AddRegistryListingCallback((jnior, args) => listed.TrySetResult(args));

      registry.ListRegistryAsync("Listed");

      Assert.True(listed.Task.Wait(5000));
      Assert.Equal("Listed", listed.Task.Result.Path);
      Assert.Equal(new[] { "A", "B", "Sub" }, listed.Task.Result.KeyNames);
   }
}
