using System;
using System.Net;

namespace PRIBEVIO
{
   public static class Extensions
   {
      /// <summary>
      /// Null counts as "".
      /// </summary>
      public static string SafeTrim(this string s)
      {
         return s == null ? "" : s.Trim();
      }

      public static double Clamp(this double value, double min, double max)
      {
         return Math.Clamp(value, min, max);
      }

      public static float Clamp(this float value, float min, float max)
      {
         return Math.Clamp(value, min, max);
      }

      public static double NormalizeDegrees(this double degrees)
      {
         return Interpolate.NormalizeDegrees(degrees);
      }

      /// <summary>
      /// Pads with zeroes to the given number of digits; for example 7 with 3 gives "007".
      /// </summary>
      public static string LeadZeroes(this int value, int digits)
      {
         return value.ToString().PadLeft(digits, '0');
      }

      /// <summary>
      /// True when the request got no response from the server at all.
      /// </summary>
      public static bool IsConnectionException(this WebException e)
      {
         return e.Response == null;
      }
   }
}
