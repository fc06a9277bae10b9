/*
 * Uninstalls camera driver packages from the Windows driver store and then deletes the matching
 * driver binaries from the system drivers folder. The OS version picks both the store folder to
 * scan and whether the later delete step runs. Each store subfolder whose path names one of four
 * camera prefixes has its .inf files passed, one at a time, to a dpinst executable chosen by the
 * registry's processor architecture. Finally, the fixed list of .sys names is deleted from
 * System32\drivers, skipping missing files and ignoring failures.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

namespace RemoveQuabevelDrivers
{
    class Program
    {
        static void Main(string[] args)
        {
            List<string> sysFileList = InitializeSysFileList();

            string fileSearchPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // Stays empty unless the OS is 6.0 to 6.3 or 10, and an empty value makes the method
            // return before any .sys file is deleted.
            string firstSysCopyDirectory = string.Empty;

            // Major version 5 scans System\DRVSTORE. A major-6 minor outside 0 to 3, or any other
            // major, leaves the scan on the System folder itself.
            switch (Environment.OSVersion.Version.Major)
            {
                case 5:
                    fileSearchPath = Path.Combine(fileSearchPath, "DRVSTORE");
                    break;
                case 6:
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 0: // Vista
                        case 1: // Win7
                        case 2: // Win8
                        case 3: // Win8.1
                            fileSearchPath = Path.Combine(fileSearchPath, @"DriverStore\FileRepository");
                            firstSysCopyDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers");
                            break;
                    }
                    break;
                case 10: // Win10 and Win11
                    fileSearchPath = Path.Combine(fileSearchPath, @"DriverStore\FileRepository");
                    firstSysCopyDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers");
                    break;
            }

            // 레지스트리에서 아키텍처 정보를 읽기
            Microsoft.Win32.RegistryKey localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");
            string architecture = localKey.GetValue("PROCESSOR_ARCHITECTURE") as string;
            // Any other architecture string selects the 64-bit dpinst.
            bool x86 = (architecture.Contains("x86"));

            foreach (string directory in Directory.GetDirectories(fileSearchPath))
            {
                // The match is case-insensitive and checks the whole path, so
                // "...\FileRepository\LuCam.inf_x86_abc" matches on "lucam".
                if (directory.ToLower().Contains("lwcam") || directory.ToLower().Contains("lmcam") || directory.ToLower().Contains("ltcam") || (directory.ToLower().Contains("lucam")))
                {
                    foreach (string file in Directory.GetFiles(directory, "*.inf"))
                    {
                        ProcessStartInfo runDpinstProc = new ProcessStartInfo();
                        string appPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                        if (x86)
                            runDpinstProc.FileName = Path.Combine(appPath, "dpinst32.exe");
                        else
                            runDpinstProc.FileName = Path.Combine(appPath, @"Lucamusb Driver Files", "dpinst64.exe");
                        runDpinstProc.WorkingDirectory = appPath;
                        // The quotes keep an .inf path with spaces as one argument.
                        runDpinstProc.Arguments = "/u \"" + file + "\" /s /d";
                        runDpinstProc.UseShellExecute = false;
                        Process installDriver = Process.Start(runDpinstProc);
                        // Waiting makes each uninstall finish before the next .inf starts.
                        installDriver.WaitForExit();
                    }
                }
            }

            if (firstSysCopyDirectory == string.Empty)
                return;

            foreach (string sysFile in sysFileList)
            {
                FileInfo file = new FileInfo(Path.Combine(firstSysCopyDirectory, sysFile));
                if (file.Exists)
                {
                    try
                    {
                        // A file that cannot be deleted is skipped so the rest of the list is
                        // still tried.
                        file.Delete();
                    }
                    catch
                    {
                        // 중단하지 않는다.
                    }
                }
            }
        }

        /// <summary>
        /// Names only; Main looks each one up in System32\drivers.
        /// </summary>
        private static List<string> InitializeSysFileList()
        {
            List<string> sysFileList = new List<string>();

            sysFileList.Add("lwcam180.sys");
            sysFileList.Add("lwldr180.sys");
            sysFileList.Add("lwcam1c8.sys");
            sysFileList.Add("lwldr1c8.sys");
            sysFileList.Add("lmcam2c8.sys");
            sysFileList.Add("lmldr2c8.sys");
            sysFileList.Add("ltcamusb.sys");

            return sysFileList;
        }
    }
}
