using System.Collections.Generic;

namespace PRIBEVIO.E6
{
   /// <summary>
   /// A vector E6 sends as an object with X, Y and Z.
   /// </summary>
   public struct Vec3
   {
      public double X { get; set; }
      public double Y { get; set; }
      public double Z { get; set; }
   }

   /// <summary>
   /// Vectors E6 sends as JSON arrays of numbers.
   /// </summary>
   public class Vec2Array : List<double>
   {
   }

   public class Vec3Array : List<double>
   {
   }

   public class Vec2LowerCase
   {
      public double x { get; set; }
      public double y { get; set; }
   }

   public class Vec3LowerCase
   {
      public double x { get; set; }
      public double y { get; set; }
      public double z { get; set; }
   }

   public class Vec3LowerCaseNullable
   {
      public double? x { get; set; }
      public double? y { get; set; }
      public double? z { get; set; }
   }
}
