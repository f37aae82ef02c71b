using System;

namespace PRIBEVIO
{
   public static class Unhandled
   {
      /// <summary>
      /// The exception a caller throws when it meets a value that none of its cases handles.
      /// </summary>
      public static Exception Value(object value)
      {
         return new ArgumentOutOfRangeException(nameof(value), value, "Unhandled value: " + value);
      }
   }
}
