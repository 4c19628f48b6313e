/*
 * Throws an AccessViolationException when more than 31 whole days separate the current UTC time
 * from a fixed build time, and puts the caller's class name in the message.
 */
using System;

namespace EllaVex
{
    internal static class Protection
    {
        #region Protection Duration
        
        private const Int32 timeoutPeriodDays = 31;
        
        #endregion Protection Duration
        
        #region Build Date
        
        public static DateTime BuildAt {
            get {
                // Ticks set at build time
                return new DateTime(638424070586001489L);
            }
        }
        
        #endregion Build Date
        
        #region Method
        
        /// <param name="className">
        /// Name of the class containing the caller.
        /// </param>
        public static void Check(string className)
        {
            // TimeSpan.Days truncates, so 31 days and 23 hours still passes and the exception only
            // starts once 32 full days have elapsed.
            if ((DateTime.UtcNow - BuildAt).Days > timeoutPeriodDays) {
                throw new System.AccessViolationException("Access forbidden: " + className);
            }
        }
        
        #endregion Method
    }
}
