namespace PRIBEVIO
{
   public static class Interpolate
   {
      /// <summary>
      /// Brings an angle into [0, 360); for example -90 becomes 270 and 720 becomes 0.
      /// </summary>
      public static double NormalizeDegrees(double degrees)
      {
         degrees %= 360.0;
         return degrees < 0 ? degrees + 360.0 : degrees;
      }
   }
}
