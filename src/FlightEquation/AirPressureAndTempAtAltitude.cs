using System;

namespace PRIBEVIO.E6.FlightEquation
{
   /// <summary>
   /// The standard atmosphere below 11 km: 15°C and 101325 Pa at sea level, cooling 6.5°C a km.
   /// </summary>
   public static class AirPressureAndTempAtAltitude
   {
      public static double GetPSI(double elevationMetres, out double temperatureC)
      {
         temperatureC = 15.0 - 0.0065 * elevationMetres;
         double pascals = 101325.0 * Math.Pow(1.0 - 0.0065 * elevationMetres / 288.15, 5.25588);
         return pascals / 6894.757;
      }
   }
}
