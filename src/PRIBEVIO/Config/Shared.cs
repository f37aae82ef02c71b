namespace PRIBEVIO.Config
{
   /// <summary>
   /// The host's settings; every switch is off by default.
   /// </summary>
   public static class Shared
   {
      public static bool PrintAllE6APIMessages;
      public static bool ForceAllForesightCallsToFail;
      public static bool E6Config_LogToFile;
      public static bool E6Config_ShowPostShot;
   }
}
