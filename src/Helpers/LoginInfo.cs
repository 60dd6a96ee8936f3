/*
 * Holds one static, process-wide cookie container shared by every caller.
 */
using System.Net;

namespace MellaRa.Helpers
{
    public class LoginInfo
    {
        public static CookieContainer CookieContainer = new CookieContainer();
    }
}
