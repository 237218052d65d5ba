/*
 * Wraps the Windows calls the UI needs behind IOSFacilities: registry reads and writes, process
 * launches, window placement and title bar theme, file signature checks and system queries. Most
 * native calls sit behind OperatingSystem checks, and GetWindowPlacementOrDefault falls back to
 * the caller's value. Process launches go through the private Start, which logs the command line
 * and returns null off Windows, so callers test or null-conditionally dispose the result. The
 * antivirus list comes from one WMI query per instance, cached in a Lazy.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Models;

namespace PelvaZo.Core.Interfaces
{
    /// <summary>
    /// The Windows calls of the program. Registry paths are under HKEY_CURRENT_USER; the program's
    /// own values are in Software\PelvaZo. Away from Windows (the tests) reads answer "nothing
    /// there" and nothing is started, so code paths that reach them still run.
    /// </summary>
    public class OSFacilities : IOSFacilities
    {
        /// <summary>
        /// Built from CommonStrings.ProgramName at compile time, so renaming the program moves
        /// where HasKey, DeleteKey and WriteRegistryValue look.
        /// </summary>
        private const string ProgramKeyPath = @"Software\" + CommonStrings.ProgramName;
        /// <summary>
        /// Looked up only in AppContext.BaseDirectory, the program's own folder.
        /// </summary>
        private const string AssistantFileName = "DraberiaAssistant.exe";
        /// <summary>
        /// GetSystemMetrics index whose value is 0 for a normal boot and nonzero for the safe mode
        /// variants.
        /// </summary>
        private const int SM_CLEANBOOT = 67;
        /// <summary>
        /// ShowCmd value of a window that was maximized when its placement was read.
        /// </summary>
        private const int SW_SHOWMAXIMIZED = 3;
        /// <summary>
        /// Known folder ID passed to SHGetKnownFolderPath by GetDownloadsFolderLocation.
        /// </summary>
        private static readonly Guid DownloadsFolderId = new Guid("374DE290-123F-4565-9164-39C4925E467B");
        /// <summary>
        /// WinVerifyTrust action passed by IsSignedByTrustedPublisher; it selects the policy that
        /// verifies the file.
        /// </summary>
        private static readonly Guid GenericVerifyV2ActionId = new Guid("00AAC56B-CD44-11D0-8CC2-00C04FC295EE");
        /// <summary>
        /// WinTrustData.UIChoice value that keeps WinVerifyTrust from showing any dialog.
        /// </summary>
        private const uint WTD_UI_NONE = 2;
        /// <summary>
        /// WinTrustData.UnionChoice value saying the File field points to a WinTrustFileInfo.
        /// </summary>
        private const uint WTD_CHOICE_FILE = 1;

        private readonly ILogger<OSFacilities> _logger;
        /// <summary>
        /// Filled on the first read of GetInstalledAntiVirusPrograms; Lazy's default thread-safe
        /// mode runs the query once even with concurrent readers.
        /// </summary>
        private readonly Lazy<IReadOnlyList<string>> _antiVirusPrograms;

        public OSFacilities(ILogger<OSFacilities> logger)
        {
            _logger = logger;
            _antiVirusPrograms = new Lazy<IReadOnlyList<string>>(QueryAntiVirusPrograms);
        }

        /// <summary>
        /// Off Windows this answers false without calling user32.
        /// </summary>
        public bool IsSafeMode() => OperatingSystem.IsWindows() && GetSystemMetrics(SM_CLEANBOOT) != 0;

        /// <summary>
        /// False on any other OS, since IsWindowsVersionAtLeast checks the platform first.
        /// </summary>
        public bool IsWindows10OrHigher() => OperatingSystem.IsWindowsVersionAtLeast(10);

        public string GetWindowsVersionString() => Environment.OSVersion.VersionString;

        /// <summary>The Security Center's antivirus products, asked once.</summary>
        public IEnumerable<string> GetInstalledAntiVirusPrograms() => _antiVirusPrograms.Value;

        /// <summary>When the program folder was created, that is, installed.</summary>
        public DateTime GetCleanInstallationDateTime() => Directory.GetCreationTimeUtc(AppContext.BaseDirectory);

        /// <summary>
        /// TimeSpan.Days truncates, so 47 hours after installation gives 1; a creation time in the
        /// future gives a negative count.
        /// </summary>
        public int GetDaysSinceInstall() => (DateTime.UtcNow - GetCleanInstallationDateTime()).Days;

        public string GetDownloadsFolderLocation()
        {
            // SHGetKnownFolderPath returns 0 on success; any failure, or another OS, falls back to
            // Downloads under the user profile.
            if (OperatingSystem.IsWindows() && SHGetKnownFolderPath(DownloadsFolderId, 0, IntPtr.Zero, out string path) == 0)
            {
                return path;
            }

            // The fallback may name a folder that does not exist; nothing here creates it.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        public bool GetCurrentSessionID(out int sessionId)
        {
            try
            {
                // The Process object is disposed on return; only SessionId is kept.
                using var process = Process.GetCurrentProcess();
                sessionId = process.SessionId;
                return true;
            }
            catch (Win32Exception ex)
            {
                // Failure leaves sessionId 0 and returns false, so callers must test the result
                // rather than the value.
                _logger.Error(ex, "The session of the program could not be read");
                sessionId = 0;
                return false;
            }
        }

        public string GetSystemMessage(int winErrorCode) => new Win32Exception(winErrorCode).Message;

        public WindowLayout GetWindowPlacementOrDefault(IntPtr windowHandle, double scale, WindowLayout defaultPlacement)
        {
            // Windows expects Length to hold the struct size before GetWindowPlacement fills it.
            var placement = new WindowPlacement { Length = Marshal.SizeOf<WindowPlacement>() };
            // A zero handle, a scale of zero or below (which would divide by zero or flip signs)
            // or a failed call gives the caller's default.
            if (!OperatingSystem.IsWindows() || windowHandle == IntPtr.Zero || scale <= 0 || !GetWindowPlacement(windowHandle, ref placement))
            {
                return defaultPlacement;
            }

            // NormalPosition is the restored rectangle in pixels even when the window is maximized
            // or minimized; dividing by scale gives device-independent units, e.g. Left 300 and
            // Right 1800 at scale 1.5 give Left 200 and Width 1000.
            var bounds = placement.NormalPosition;
            return new WindowLayout
            {
                Left = bounds.Left / scale,
                Top = bounds.Top / scale,
                Width = (bounds.Right - bounds.Left) / scale,
                Height = (bounds.Bottom - bounds.Top) / scale,
                Maximized = placement.ShowCmd == SW_SHOWMAXIMIZED
            };
        }

        public void SetImmersiveDarkMode(Theme theme, Window window)
        {
            // Older builds and a null window are left untouched.
            if (window == null || !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 17763))
            {
                return;
            }

            // EnsureHandle creates the native window if it has none yet, so the title bar can be
            // set before the first show.
            IntPtr handle = new WindowInteropHelper(window).EnsureHandle();
            // DWM takes a BOOL-sized value: 1 asks for a dark title bar, 0 for a light one.
            int useDarkMode = theme == Theme.Dark ? 1 : 0;
            // The attribute is 20 since Windows 10 20H1 and 19 on the builds before it.
            if (DwmSetWindowAttribute(handle, 20, ref useDarkMode, sizeof(int)) != 0)
            {
                // The result of this second attempt is ignored, so on builds that know neither
                // attribute the title bar keeps its default.
                DwmSetWindowAttribute(handle, 19, ref useDarkMode, sizeof(int));
            }
        }

        /// <summary>The programs that have a window open, one entry per executable, by name.</summary>
        public List<ProcessDetailsWithIcon> GenerateProcessListWithIcons()
        {
            var list = new List<ProcessDetailsWithIcon>();
            // Every Process from GetProcesses is disposed by the using block below, including
            // those skipped by continue.
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    try
                    {
                        // The program's own process and processes without a main window give no
                        // path; MainModule can throw for processes of other users or ones that
                        // exit meanwhile, which the catch below absorbs.
                        string path = process.Id == Environment.ProcessId || process.MainWindowHandle == IntPtr.Zero ? null : process.MainModule?.FileName;
                        // Paths compare ignoring case, so several instances of one executable give
                        // one entry, the first one found.
                        if (path == null || list.Any(p => string.Equals(p.Path, path, StringComparison.OrdinalIgnoreCase)))
                        {
                            continue;
                        }

                        // A blank file description falls back to the process name, e.g. a process
                        // notepad with no description is listed as notepad.
                        string description = FileVersionInfo.GetVersionInfo(path).FileDescription;
                        list.Add(new ProcessDetailsWithIcon
                        {
                            Name = string.IsNullOrWhiteSpace(description) ? process.ProcessName : description,
                            Path = path,
                            Icon = GetIcon(path)
                        });
                    }
                    catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or FileNotFoundException)
                    {
                        // A process of another user or one that has just exited is left out.
                    }
                }
            }

            // Sorted by display name in the current culture, ignoring case.
            return list.OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        public object ReadRegistryValueData(string keyPath, string valueName)
        {
            // Off Windows every value reads as missing.
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }

            // A missing key makes OpenSubKey return null, which also reads as a missing value.
            using var key = Registry.CurrentUser.OpenSubKey(keyPath);
            return key?.GetValue(valueName);
        }

        /// <summary>
        /// Any stored data counts as present, so an empty string value still gives true.
        /// </summary>
        public bool HasKey(string name) => ReadRegistryValueData(ProgramKeyPath, name) != null;

        public void DeleteKey(string name)
        {
            if (OperatingSystem.IsWindows())
            {
                using var key = Registry.CurrentUser.OpenSubKey(ProgramKeyPath, true);
                // Opened writable; a missing key is skipped by the null check and a missing value
                // is ignored because throwOnMissingValue is false.
                key?.DeleteValue(name, false);
            }
        }

        public void WriteRegistryValue(string name, string value)
        {
            if (OperatingSystem.IsWindows())
            {
                // CreateSubKey opens the key or creates it, so the first write also creates the
                // program key.
                using var key = Registry.CurrentUser.CreateSubKey(ProgramKeyPath);
                // A string argument is stored as a REG_SZ value.
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// UseShellExecute hands the URL to its default handler; Start returns null off Windows,
        /// hence the null-conditional Dispose.
        /// </summary>
        public void OpenUrl(Uri url) => Start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true })?.Dispose();

        public void LaunchProcess(string path, string arguments, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal)
        {
            // Callers may quote the path so that spaces stay in it; the shell takes it unquoted.
            Start(new ProcessStartInfo(path.Trim('"'), arguments ?? string.Empty) { UseShellExecute = true, WindowStyle = windowStyle })?.Dispose();
        }

        /// <summary>
        /// True when the file carries a valid signature from a publisher that Windows trusts.
        /// </summary>
        public bool IsSignedByTrustedPublisher(string path)
        {
            // Off Windows no file counts as signed.
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }

            // The path is copied to unmanaged memory because WinTrustFileInfo holds a raw pointer;
            // both blocks are freed in the finally block even if verification throws.
            var filePath = Marshal.StringToCoTaskMemUni(path);
            var file = Marshal.AllocCoTaskMem(Marshal.SizeOf<WinTrustFileInfo>());
            try
            {
                // fDeleteOld is false because the block is freshly allocated and holds nothing to
                // release.
                Marshal.StructureToPtr(new WinTrustFileInfo { Size = Marshal.SizeOf<WinTrustFileInfo>(), FilePath = filePath }, file, false);
                // The Size fields tell WinVerifyTrust which struct layout it received;
                // RevocationChecks and StateAction stay 0, so no revocation check or state handle
                // is requested.
                var data = new WinTrustData { Size = Marshal.SizeOf<WinTrustData>(), UIChoice = WTD_UI_NONE, UnionChoice = WTD_CHOICE_FILE, File = file };
                // A zero handle means no parent window; only a return of 0 counts as trusted, and
                // any error code, such as for an unsigned or altered file, gives false.
                return WinVerifyTrust(IntPtr.Zero, GenericVerifyV2ActionId, ref data) == 0;
            }
            finally
            {
                Marshal.FreeCoTaskMem(file);
                Marshal.FreeCoTaskMem(filePath);
            }
        }

        /// <summary>
        /// Runs the assistant beside the program and waits for it; true when it succeeds. Without
        /// an assistant there is no service of the program to act on, which also counts as done.
        /// </summary>
        public bool RunDraberiaAssistant(string arguments)
        {
            string path = Path.Combine(AppContext.BaseDirectory, AssistantFileName);
            if (!File.Exists(path))
            {
                _logger.Info($"No {AssistantFileName} beside the program: nothing to run for '{arguments}'");
                return true;
            }

            // Started directly and without a window; a null from Start, as off Windows, counts as
            // failure.
            using var process = Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false, CreateNoWindow = true });
            if (process == null)
            {
                return false;
            }

            // Blocks the calling thread, with no timeout, until the assistant exits.
            process.WaitForExit();
            return process.ExitCode == 0;
        }

        /// <summary>
        /// /r restarts and /t 0 removes the delay, so the restart begins at once.
        /// </summary>
        public void RestartComputer() => Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true })?.Dispose();

        public void Exit(int exitCode)
        {
            // Shutdown throws InvalidOperationException off the UI thread; App then exits the process.
            if (Application.Current != null)
            {
                Application.Current.Shutdown(exitCode);
            }
            else
            {
                // Without a WPF application, Environment.Exit ends the process at once.
                Environment.Exit(exitCode);
            }
        }

        /// <summary>
        /// Every launch passes through here and is logged first, even on other OSes where nothing
        /// starts and null is returned.
        /// </summary>
        private Process Start(ProcessStartInfo startInfo)
        {
            _logger.Info($"Starting '{startInfo.FileName}' {startInfo.Arguments}");
            return OperatingSystem.IsWindows() ? Process.Start(startInfo) : null;
        }

        private static ImageSource GetIcon(string path)
        {
            // The GDI icon is disposed when the method returns.
            using var icon = Icon.ExtractAssociatedIcon(path);
            if (icon == null)
            {
                return null;
            }

            // Int32Rect.Empty takes the whole icon, and empty size options keep its own size.
            var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // Frozen, so the list built on a worker thread can be shown on the UI thread.
            source.Freeze();
            return source;
        }

        /// <summary>
        /// Reached only through the Lazy, so the WMI query runs at most once per instance.
        /// </summary>
        private IReadOnlyList<string> QueryAntiVirusPrograms()
        {
            var names = new List<string>();
            if (!OperatingSystem.IsWindows())
            {
                return names;
            }

            try
            {
                // SWbemLocator is created late-bound from its ProgID, and the calls below are
                // resolved at run time through dynamic.
                dynamic locator = Activator.CreateInstance(Type.GetTypeFromProgID("WbemScripting.SWbemLocator", true));
                // "." is the local machine; root\SecurityCenter2 is the WMI namespace that lists
                // registered security products.
                dynamic securityCenter = locator.ConnectServer(".", @"root\SecurityCenter2");
                foreach (dynamic product in securityCenter.ExecQuery("SELECT displayName FROM AntiVirusProduct"))
                {
                    // Names are kept as reported; duplicates are not removed.
                    names.Add((string)product.displayName);
                }
            }
            catch (COMException ex)
            {
                // Windows Server has no Security Center.
                _logger.Warning(ex, "The installed antivirus programs could not be read");
            }

            // Names read before a COM failure are still returned.
            return names;
        }

        /// <summary>
        /// Matches the Windows RECT layout: four 32-bit edges in order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Mirrors WINDOWPLACEMENT, with its min and max POINTs laid out as pairs of ints so the
        /// sequential layout matches.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WindowPlacement
        {
            public int Length;
            public int Flags;
            public int ShowCmd;
            public int MinPositionX;
            public int MinPositionY;
            public int MaxPositionX;
            public int MaxPositionY;
            public NativeRect NormalPosition;
        }

        /// <summary>
        /// Mirrors WINTRUST_FILE_INFO; only Size and FilePath are set, so the handle and subject
        /// stay zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public int Size;
            public IntPtr FilePath;
            public IntPtr FileHandle;
            public IntPtr KnownSubject;
        }

        /// <summary>
        /// Mirrors WINTRUST_DATA field for field; order and sizes must match the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int Size;
            public IntPtr PolicyCallbackData;
            public IntPtr SIPClientData;
            public uint UIChoice;
            public uint RevocationChecks;
            public uint UnionChoice;
            public IntPtr File;
            public uint StateAction;
            public IntPtr StateData;
            public IntPtr URLReference;
            public uint ProvFlags;
            public uint UIContext;
            public IntPtr SignatureSettings;
        }

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        /// <summary>
        /// LPStruct passes the Guid by pointer, as the native signature expects.
        /// </summary>
        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(IntPtr windowHandle, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, ref WinTrustData data);

        /// <summary>
        /// SetLastError keeps the Windows error code for Marshal.GetLastWin32Error, though
        /// GetWindowPlacementOrDefault only uses the bool.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowPlacement(IntPtr windowHandle, ref WindowPlacement placement);

        /// <summary>
        /// Returns an HRESULT; 0 means the attribute was accepted.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr windowHandle, int attribute, ref int value, int size);

        /// <summary>
        /// Unicode matches the wide-character path the API returns; a return of 0 means success.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid folderId, uint flags, IntPtr token, out string path);
    }
}
