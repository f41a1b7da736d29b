namespace JniorDll.Net
{
   /// <summary>
   /// Named by the MonitorCallback delegate; nothing builds or reads one.
   /// </summary>
   public class MonitorArgs
   {
   }
}
