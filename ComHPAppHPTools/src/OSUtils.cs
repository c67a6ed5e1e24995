using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Com.HP.App.HPTools
{
    /// <summary>
    /// Operating system calls: the default browser and access rights.
    /// </summary>
    public static class OSUtils
    {
        private const int EveryoneFullAccessMode = 0x1FF; // rwxrwxrwx

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, int mode);

        /// <summary>
        /// Opens the url in the desktop's default browser (xdg-open; Mono cannot start a url itself).
        /// </summary>
        public static void LaunchDefaultBrowser(string url)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("xdg-open", "\"" + url + "\"");
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }

        /// <summary>
        /// Creates the folder where it is missing and lets everyone have full access to it.
        /// </summary>
        public static void SetEveryoneFullAccessDirectorySecurity(string path)
        {
            Directory.CreateDirectory(path);
            if (IsUnix)
            {
                Chmod(path);
                return;
            }
            DirectorySecurity security = Directory.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(Everyone, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            Directory.SetAccessControl(path, security);
        }

        /// <summary>
        /// Lets everyone have full access to the file.
        /// </summary>
        public static void SetEveryoneFullAccessFileSecurity(string path)
        {
            if (IsUnix)
            {
                Chmod(path);
                return;
            }
            FileSecurity security = File.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(Everyone, FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(path, security);
        }

        private static bool IsUnix
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix; }
        }

        private static SecurityIdentifier Everyone
        {
            get { return new SecurityIdentifier(WellKnownSidType.WorldSid, null); }
        }

        private static void Chmod(string path)
        {
            if (chmod(path, EveryoneFullAccessMode) != 0)
            {
                throw new UnauthorizedAccessException("chmod failed for " + path + ": errno " + Marshal.GetLastWin32Error());
            }
        }
    }
}
