using System;
using System.Diagnostics;

namespace PRIBEVIO
{
   /// <summary>
   /// Breaks into an attached debugger where the code meets something it did not expect; without a
   /// debugger it does nothing and the program goes on.
   /// </summary>
   public static class AppBase
   {
      public static void TryToBreak()
      {
         if (Debugger.IsAttached) Debugger.Break();
      }

      public static void TryToBreak(Exception e)
      {
         TryToBreak();
      }
   }
}
