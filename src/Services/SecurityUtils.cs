using System.Security.Principal;

namespace GarsaNor.Services
{
    public static class SecurityUtils
    {
        /// <summary>
        /// True when the process runs elevated, in the Administrator role.
        /// </summary>
        public static bool IsAdmin()
        {
            using var identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
