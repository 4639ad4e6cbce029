using System;

namespace ObdaNor
{
    /// <summary>
    /// The Windows version by name, as ObdaNor_Load compares it.
    /// </summary>
    public class OSver
    {
        public static string getOSLegacy()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
            {
                return os.Platform.ToString();
            }
            Version v = os.Version;
            if (v.Major == 5)
            {
                return "XP";
            }
            if (v.Major == 6)
            {
                switch (v.Minor)
                {
                    case 0: return "Vista";
                    case 1: return "7";
                    case 2: return "8";
                    case 3: return "8.1";
                }
            }
            if (v.Major == 10)
            {
                return "10";
            }
            return v.ToString();
        }
    }
}
