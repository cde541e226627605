// Stand-in for the OSharp library (not served here): the client's address and the reading of its
// User-Agent header.
using System.Text.RegularExpressions;

namespace OSharp.AspNetCore
{
    public static class HttpContextExtensions
    {
        /// <summary>The client's IP: the first address of X-Forwarded-For, else X-Real-IP, else the connection's.</summary>
        public static string GetClientIp(this HttpContext context)
        {
            string ip = context.Request.Headers["X-Forwarded-For"].FirstOrDefault()?.Split(',')[0].Trim();
            if (string.IsNullOrEmpty(ip))
            {
                ip = context.Request.Headers["X-Real-IP"].FirstOrDefault();
            }
            if (string.IsNullOrEmpty(ip))
            {
                ip = context.Connection.RemoteIpAddress?.MapToIPv4().ToString();
            }
            return ip;
        }
    }
}

namespace OSharp.Net
{
    /// <summary>The operating system and browser that a User-Agent header names.</summary>
    public class UserAgent
    {
        private static readonly (string Pattern, string Name)[] Systems =
        {
            (@"Windows NT 10\.0", "Windows 10"), (@"Windows NT 6\.3", "Windows 8.1"), (@"Windows NT 6\.2", "Windows 8"),
            (@"Windows NT 6\.1", "Windows 7"), (@"Windows", "Windows"), (@"Android[ /]?([\d.]*)", "Android"),
            (@"(iPhone|iPad|iPod).*OS ([\d_]+)", "iOS"), (@"Mac OS X ?([\d_.]*)", "Mac OS X"), (@"CrOS", "Chrome OS"), (@"Linux", "Linux")
        };

        // Order matters: Edge and Opera also say Chrome, Chrome also says Safari.
        private static readonly (string Pattern, string Name)[] Browsers =
        {
            (@"Edg(?:e|A|iOS)?/([\d.]+)", "Edge"), (@"(?:OPR|Opera)/([\d.]+)", "Opera"), (@"Firefox/([\d.]+)", "Firefox"),
            (@"(?:Chrome|CriOS)/([\d.]+)", "Chrome"), (@"Version/([\d.]+).*Safari", "Safari"), (@"MSIE ([\d.]+)", "IE"), (@"Trident/.*rv:([\d.]+)", "IE")
        };

        private readonly string _userAgent;

        public UserAgent(string userAgent)
        {
            _userAgent = userAgent ?? "";
        }

        /// <summary>The system's name, e.g. "Windows 10" or "Android 14"; "Unknown" when none is named.</summary>
        public string GetSystem()
        {
            foreach (var (pattern, name) in Systems)
            {
                Match match = Regex.Match(_userAgent, pattern);
                if (match.Success)
                {
                    string version = match.Groups[match.Groups.Count - 1].Value.Replace('_', '.');
                    return match.Groups.Count > 1 && version.Length > 0 && char.IsDigit(version[0]) ? $"{name} {version}" : name;
                }
            }
            return "Unknown";
        }

        /// <summary>The browser's name and version, e.g. "Chrome 120.0.0.0"; "Unknown" when none is named.</summary>
        public string GetBrowser()
        {
            foreach (var (pattern, name) in Browsers)
            {
                Match match = Regex.Match(_userAgent, pattern);
                if (match.Success)
                {
                    return $"{name} {match.Groups[1].Value}";
                }
            }
            return "Unknown";
        }
    }
}
