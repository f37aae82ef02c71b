/*
 * Each public check builds its failure text only when the check fails and passes it to Fail. A
 * passing check therefore costs only its comparison, and the caller carries on after a failure.
 */
using System;
using System.Collections.Generic;

namespace PRIBEVIO
{
   /// <summary>
   /// Run-time assertions that never throw: a failed one prints what failed and calls
   /// AppBase.TryToBreak.
   /// </summary>
   public static class AssertRT
   {
      public static void AreEqual<T>(T expected, T actual)
      {
         // Uses the default comparer for T, so T's own Equals decides, and two nulls count as
         // equal.
         if (!EqualityComparer<T>.Default.Equals(expected, actual))
            Fail("expected <" + expected + "> but was <" + actual + ">");
      }

      public static void IsTrue(bool condition, string message = null)
      {
         if (!condition) Fail(message ?? "expected true");
      }

      public static void IsFalse(bool condition)
      {
         if (condition) Fail("expected false");
      }

      public static void IsNull(object value)
      {
         if (value != null) Fail("expected null but was <" + value + ">");
      }

      public static void IsNotNull(object value)
      {
         if (value == null) Fail("expected a value but was null");
      }

      public static void IsNullOrWhiteSpace(string value)
      {
         if (!string.IsNullOrWhiteSpace(value)) Fail("expected null or white space but was <" + value + ">");
      }

      private static void Fail(string message)
      {
         // Environment.StackTrace is taken inside Fail, so the printed trace also shows Fail and
         // the assert method above the caller.
         Console.WriteLine("===ASSERT FAILED=== " + message + Environment.NewLine + Environment.StackTrace);
         AppBase.TryToBreak();
      }
   }
}
