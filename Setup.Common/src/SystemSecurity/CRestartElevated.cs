/*
 * Checks whether the current Windows user is in the Administrators role.
 */
using System;
using System.Security.Principal;

namespace Setup.Common.SystemSecurity
{
    public static class CRestartElevated
    {
        /// <summary>
        /// Whether the program runs with administrator rights.
        /// </summary>
        public static bool IsAdmin()
        {
            try
            {
                // Under UAC an administrator running without elevation has a filtered token, so
                // this returns false for them.
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception ex)
            {
                LogManager.LogError("IsAdmin: " + ex.Message);
                return false;
            }
        }
    }
}
