/*
 * Shuts Windows down from the current process. The code opens the process token, looks up the
 * shutdown privilege and enables it, then calls ExitWindowsEx with the caller's method and reason
 * flags. The calls are chained with a short-circuit ||, so the first one that fails stops the
 * chain, and its Win32 error code is thrown.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace garmeLin
{
  /// <summary>
  /// Завершение работы Windows (ExitWindowsEx с привилегией SeShutdownPrivilege)
  /// </summary>
  public static class ExitWindows
  {
    [Flags]
    public enum ShutdownMethod : uint
    {
      ShutDown = 0x00000001,
      Force = 0x00000004
    }

    public enum ShutdownReason : uint
    {
      FlagPlanned = 0x80000000
    }

    /// <summary>
    /// Pack = 1 lays this out as a TOKEN_PRIVILEGES with one entry: a 4-byte count, an 8-byte LUID
    /// and 4-byte attributes, 16 bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct TokenPrivileges
    {
      public int PrivilegeCount;
      public long Luid;
      public int Attributes;
    }

    private const int SE_PRIVILEGE_ENABLED = 0x00000002;
    private const int TOKEN_QUERY = 0x00000008;
    private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;

    [DllImport("kernel32.dll")]
    private static extern IntPtr GetCurrentProcess();
    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);
    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool LookupPrivilegeValue(string host, string name, out long luid);
    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState, int len, IntPtr prevState, IntPtr retLen);
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool ExitWindowsEx(ShutdownMethod flags, ShutdownReason reason);

    /// <summary>
    /// Выключение компьютера; при неудаче - исключение Win32Exception
    /// </summary>
    public static void Shutdown(ShutdownMethod method, ShutdownReason reason)
    {
      IntPtr token;
      TokenPrivileges tp = new TokenPrivileges();
      // The count is 1 because the struct holds exactly one privilege entry.
      tp.PrivilegeCount = 1;
      tp.Attributes = SE_PRIVILEGE_ENABLED;
      // A zero length and null pointers tell AdjustTokenPrivileges that the previous privilege
      // state is not wanted.
      if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token)
        || !LookupPrivilegeValue(null, "SeShutdownPrivilege", out tp.Luid)
        || !AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero)
        || !ExitWindowsEx(method, reason))
        throw new Win32Exception(Marshal.GetLastWin32Error());
    }
  }
}
