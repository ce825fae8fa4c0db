/*
 * Lists files and folders with the Win32 FindFirstFile and FindNextFile calls, returning paths
 * lazily as they are found. Each search keeps a stack of folders to visit: it pops one, lists the
 * entries matching the pattern, and for a deep search pushes subfolders that are not reparse
 * points. Around the whole walk it turns off WOW64 file system redirection on 64-bit Windows and
 * sets FailCriticalErrors, restoring both in a finally block. Find handles are wrapped in
 * SafeFindHandle so FindClose runs even when the caller stops early.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using System.Security;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace Proto.libs.FileSearcher
{
  public class WindowsFileSearcher : FileSearcher
  {
    /// <summary>
    /// Win32 error codes. On the first find, not found and access denied skip the folder quietly;
    /// after the last FindNextFile, only no-more-files counts as a normal end.
    /// </summary>
    private const int ERROR_FILE_NOT_FOUND = 2;
    private const int ERROR_ACCESS_DENIED = 5;
    private const int ERROR_NO_MORE_FILES = 18;

    /// <summary>
    /// The disable call stores the old redirection state in its argument, which must be passed
    /// unchanged to the revert call; the setting applies to the calling thread.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
    public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
    public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
    /// <summary>
    /// The find data is a class passed by reference and filled in place, so one buffer serves every
    /// call. The returned handle is owned by SafeFindHandle.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    private static extern WindowsFileSearcher.SafeFindHandle FindFirstFile(string lpFileName, [In, Out, MarshalAs(UnmanagedType.LPStruct)] WindowsFileSearcher.WIN32_FIND_DATA lpFindFileData);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    private static extern bool FindNextFile(WindowsFileSearcher.SafeFindHandle hndFindFile, [In, Out, MarshalAs(UnmanagedType.LPStruct)] WindowsFileSearcher.WIN32_FIND_DATA lpFindFileData);
    /// <summary>
    /// Returns the previous mode, which each search keeps and puts back when it ends.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern WindowsFileSearcher.ErrorModes SetErrorMode(WindowsFileSearcher.ErrorModes newMode);

    public override IEnumerable<string> GetFiles(string dir, string pattern, SearchOption searchOption)
    {
      // Because this is an iterator, this demand and every step below run only when enumeration
      // starts, not when GetFiles is called.
      new SecurityPermission(SecurityPermissionFlag.UnmanagedCode).Demand();

      IntPtr redirect = default(IntPtr);
      if (Environment.Is64BitOperatingSystem)
        WindowsFileSearcher.Wow64DisableWow64FsRedirection(ref redirect);

      // Each find call overwrites this buffer, so its name and attributes are used before the next
      // FindNextFile.
      WindowsFileSearcher.WIN32_FIND_DATA findData = new WindowsFileSearcher.WIN32_FIND_DATA();
      // Folders are taken last in, first out, so the walk goes deep before wide and the results
      // are not sorted: if A is pushed before B, B's files come first.
      Stack<string> directories = new Stack<string>();
      directories.Push(dir);
      // FailCriticalErrors makes the system return errors, such as an empty removable drive, to
      // this process instead of showing a message box.
      WindowsFileSearcher.ErrorModes origErrorMode = WindowsFileSearcher.SetErrorMode(WindowsFileSearcher.ErrorModes.FailCriticalErrors);
      try
      {
        while (directories.Count > 0)
        {
          // Whitespace is trimmed and an empty path is skipped, so a blank start folder yields
          // nothing.
          string dirPath = directories.Pop().Trim();
          if (dirPath.Length != 0)
          {
            // Example: "C:\data" becomes "C:\data\", so pattern "*.txt" searches "C:\data\*.txt";
            // a path already ending in either separator is kept.
            char lastChar = dirPath[dirPath.Length - 1];
            if (lastChar != Path.DirectorySeparatorChar && lastChar != Path.AltDirectorySeparatorChar)
              dirPath += Path.DirectorySeparatorChar;
            WindowsFileSearcher.SafeFindHandle safeFindHandle = WindowsFileSearcher.FindFirstFile(dirPath + pattern, findData);
            if (safeFindHandle.IsInvalid)
            {
              // Access denied and not found only skip this folder's entries, and the subfolder
              // pass below still runs for it. Any other error throws.
              int error = Marshal.GetLastWin32Error();
              if (error != ERROR_ACCESS_DENIED && error != ERROR_FILE_NOT_FOUND)
                throw new Win32Exception(error);
            }
            else
            {
              try
              {
                do
                {
                  // Only entries without the directory attribute are returned, which also drops
                  // "." and "..".
                  if ((findData.dwFileAttributes & FileAttributes.Directory) == 0)
                    yield return dirPath + findData.cFileName;
                }
                while (WindowsFileSearcher.FindNextFile(safeFindHandle, findData));
                // FindNextFile returning false ends the loop. Only ERROR_NO_MORE_FILES means the
                // listing finished; any other error throws.
                int error = Marshal.GetLastWin32Error();
                if (error != ERROR_NO_MORE_FILES)
                  throw new Win32Exception(error);
              }
              finally
              {
                // This also runs when the caller stops enumerating early, since disposing the
                // iterator runs pending finally blocks.
                safeFindHandle.Dispose();
              }
            }
            // A file pattern such as "*.txt" does not match folder names, so subfolders are listed
            // separately with "*" and one level only. That nested call sets and restores
            // redirection and error mode on its own.
            if (searchOption == SearchOption.AllDirectories)
            {
              foreach (string subDir in GetDirectories(dirPath, "*", SearchOption.TopDirectoryOnly))
              {
                FileAttributes attr = File.GetAttributes(subDir);
                // Reparse points such as junctions and symbolic links are not entered, so a link
                // back to an ancestor cannot make the walk endless.
                if ((attr & FileAttributes.ReparsePoint) == 0)
                  directories.Push(subDir);
              }
            }
          }
        }
      }
      finally
      {
        // Runs after the last result or when the enumerator is disposed, putting back the error
        // mode and redirection taken at the start.
        WindowsFileSearcher.SetErrorMode(origErrorMode);
        if (Environment.Is64BitOperatingSystem)
        {
          WindowsFileSearcher.Wow64RevertWow64FsRedirection(redirect);
        }
      }
    }

    /// <summary>
    /// Returns folders whose names match the pattern. With "*" and a deep search, each folder found
    /// is also pushed at once; with any other pattern, the separate pass below supplies the
    /// subfolders.
    /// </summary>
    public override IEnumerable<string> GetDirectories(string dir, string pattern, SearchOption searchOption)
    {
      new SecurityPermission(SecurityPermissionFlag.UnmanagedCode).Demand();

      IntPtr redirect = default(IntPtr);
      if (Environment.Is64BitOperatingSystem)
        WindowsFileSearcher.Wow64DisableWow64FsRedirection(ref redirect);

      WindowsFileSearcher.WIN32_FIND_DATA findData = new WindowsFileSearcher.WIN32_FIND_DATA();
      Stack<string> directories = new Stack<string>();
      directories.Push(dir);

      WindowsFileSearcher.ErrorModes origErrorMode = WindowsFileSearcher.SetErrorMode(WindowsFileSearcher.ErrorModes.FailCriticalErrors);
      try
      {
        while (directories.Count > 0)
        {
          string dirPath = directories.Pop().Trim();
          if (dirPath.Length != 0)
          {
            char lastChar = dirPath[dirPath.Length - 1];
            if (lastChar != Path.DirectorySeparatorChar && lastChar != Path.AltDirectorySeparatorChar)
              dirPath += Path.DirectorySeparatorChar;
            WindowsFileSearcher.SafeFindHandle safeFindHandle = WindowsFileSearcher.FindFirstFile(dirPath + pattern, findData);
            if (safeFindHandle.IsInvalid)
            {
              int error = Marshal.GetLastWin32Error();
              if (error != ERROR_ACCESS_DENIED && error != ERROR_FILE_NOT_FOUND)
                throw new Win32Exception(error);
            }
            else
            {
              try
              {
                do
                {
                  // The entry must be a folder and not the "." or ".." self and parent entries,
                  // which would make the walk loop.
                  if ((findData.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory &&
                        (findData.cFileName != ".." && findData.cFileName != "."))
                  {
                    var p = dirPath + findData.cFileName;
                    // A folder is returned before its own contents are searched, so a caller sees
                    // each parent ahead of its children.
                    yield return p;
                    if (searchOption == SearchOption.AllDirectories && pattern == "*")
                    {
                      var f = File.GetAttributes(p);
                      if ((f & FileAttributes.ReparsePoint) == 0)
                      {
                        directories.Push(p);
                      }
                    }
                  }
                }
                while (WindowsFileSearcher.FindNextFile(safeFindHandle, findData));
                int error = Marshal.GetLastWin32Error();
                if (error != ERROR_NO_MORE_FILES)
                  throw new Win32Exception(error);
              }
              finally
              {
                safeFindHandle.Dispose();
              }
            }
            // a narrower pattern finds only the matching folders above, so every subfolder is searched
            if (searchOption == SearchOption.AllDirectories && pattern != "*")
            {
              foreach (string subDir in GetDirectories(dirPath, "*", SearchOption.TopDirectoryOnly))
              {
                FileAttributes attr = File.GetAttributes(subDir);
                if ((attr & FileAttributes.ReparsePoint) == 0)
                  directories.Push(subDir);
              }
            }
          }
        }
      }
      finally
      {
        WindowsFileSearcher.SetErrorMode(origErrorMode);
        if (Environment.Is64BitOperatingSystem)
        {
          WindowsFileSearcher.Wow64RevertWow64FsRedirection(redirect);
        }
      }
    }

    /// <summary>
    /// Returns both files and folders matching the pattern, in one pass over each folder. Folders
    /// are handled as in GetDirectories, and entries without the directory attribute are returned
    /// as files.
    /// </summary>
    public override IEnumerable<string> GetAll(string dir, string pattern, SearchOption searchOption)
    {
      new SecurityPermission(SecurityPermissionFlag.UnmanagedCode).Demand();

      IntPtr redirect = default(IntPtr);
      if (Environment.Is64BitOperatingSystem)
        WindowsFileSearcher.Wow64DisableWow64FsRedirection(ref redirect);

      WindowsFileSearcher.WIN32_FIND_DATA findData = new WindowsFileSearcher.WIN32_FIND_DATA();
      Stack<string> directories = new Stack<string>();
      directories.Push(dir);

      WindowsFileSearcher.ErrorModes origErrorMode = WindowsFileSearcher.SetErrorMode(WindowsFileSearcher.ErrorModes.FailCriticalErrors);
      try
      {
        while (directories.Count > 0)
        {
          string dirPath = directories.Pop().Trim();
          if (dirPath.Length != 0)
          {
            char lastChar = dirPath[dirPath.Length - 1];
            if (lastChar != Path.DirectorySeparatorChar && lastChar != Path.AltDirectorySeparatorChar)
              dirPath += Path.DirectorySeparatorChar;
            WindowsFileSearcher.SafeFindHandle safeFindHandle = WindowsFileSearcher.FindFirstFile(dirPath + pattern, findData);
            if (safeFindHandle.IsInvalid)
            {
              int error = Marshal.GetLastWin32Error();
              if (error != ERROR_ACCESS_DENIED && error != ERROR_FILE_NOT_FOUND)
                throw new Win32Exception(error);
            }
            else
            {
              try
              {
                do
                {
                  if ((findData.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory &&
                        (findData.cFileName != ".." && findData.cFileName != "."))
                  {
                    var p = dirPath + findData.cFileName;
                    yield return p;
                    if (searchOption == SearchOption.AllDirectories && pattern == "*")
                    {
                      var f = File.GetAttributes(p);
                      if ((f & FileAttributes.ReparsePoint) == 0)
                      {
                        directories.Push(p);
                      }
                    }
                  }
                  else if ((findData.dwFileAttributes & FileAttributes.Directory) == 0)
                  {
                    yield return (dirPath + findData.cFileName);
                  }
                }
                while (WindowsFileSearcher.FindNextFile(safeFindHandle, findData));
                int error = Marshal.GetLastWin32Error();
                if (error != ERROR_NO_MORE_FILES)
                  throw new Win32Exception(error);
              }
              finally
              {
                safeFindHandle.Dispose();
              }
            }
            // a narrower pattern finds only the matching folders above, so every subfolder is searched
            if (searchOption == SearchOption.AllDirectories && pattern != "*")
            {
              foreach (string subDir in GetDirectories(dirPath, "*", SearchOption.TopDirectoryOnly))
              {
                FileAttributes attr = File.GetAttributes(subDir);
                if ((attr & FileAttributes.ReparsePoint) == 0)
                  directories.Push(subDir);
              }
            }
          }
        }
      }
      finally
      {
        WindowsFileSearcher.SetErrorMode(origErrorMode);
        if (Environment.Is64BitOperatingSystem)
        {
          Wow64RevertWow64FsRedirection(redirect);
        }
      }
    }

    /// <summary>
    /// The base class treats 0 and -1 as invalid, so a failed FindFirstFile shows as IsInvalid. The
    /// private constructor is called by interop marshalling, and passing true marks the handle as
    /// owned, so it is closed when released.
    /// </summary>
    private sealed class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
      [SuppressUnmanagedCodeSecurity]
      [DllImport("kernel32.dll")]
      [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
      private static extern bool FindClose(IntPtr handle);

      [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
      private SafeFindHandle()
          : base(true)
      {
      }

      /// <summary>
      /// Called at most once by the SafeHandle machinery when the handle is disposed or finalized;
      /// the result tells it whether FindClose succeeded.
      /// </summary>
      protected override bool ReleaseHandle()
      {
        return WindowsFileSearcher.SafeFindHandle.FindClose(this.handle);
      }
    }

    /// <summary>
    /// Mirrors the native find data layout field for field, with sequential layout and the same
    /// character set as FindFirstFile. The name fields are fixed buffers of 260 and 14 characters.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    [BestFitMapping(false)]
    private class WIN32_FIND_DATA
    {
      public FileAttributes dwFileAttributes;
      public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
      public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
      public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
      public int nFileSizeHigh;
      public int nFileSizeLow;
      public int dwReserved0;
      public int dwReserved1;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string cFileName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
      public string cAlternateFileName;

      public WIN32_FIND_DATA()
      {
      }
    }

    /// <summary>
    /// Flags for SetErrorMode. Only FailCriticalErrors is set by this class, and the value returned
    /// by that call is restored later.
    /// </summary>
    [Flags]
    private enum ErrorModes : int
    {
      Default = 0,
      FailCriticalErrors = 1,
      NoGpFaultErrorBox = 2,
      NoAlignmentFaultExcept = 4,
      NoOpenFileErrorBox = 32768,
    }
  }
}
