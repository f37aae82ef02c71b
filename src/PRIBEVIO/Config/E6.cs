/*
 * Holds one static, read-only host name in the configuration namespace.
 */
using PRIBEVIO.E6;

namespace PRIBEVIO.Config
{
   class E6
   {
      public static readonly string ForesightBaseURL = "api.foresightsports.com";
   }
}
