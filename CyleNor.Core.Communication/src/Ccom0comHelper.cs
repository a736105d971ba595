using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

// ReSharper disable once CheckNamespace
namespace CyleNor.Core.Communication
{
  /// <summary>
  /// helper class for the namagement of com0com
  /// </summary>
  public static class Ccom0comHelper
  {
    private const string _ExecutableDir = "com0com";
    private const string _Executable = "setupc.exe";
    private static string _Com0ComExecutableDir;

    private static void SetExecutableDir(string p_ExecutablePath)
    {
      _Com0ComExecutableDir = p_ExecutablePath;
    }

    /// <summary>
    /// retrieves the next free port from given port
    /// </summary>
    /// <param name="p_Prefix">specifies the prefix redirect ports are made from</param>
    /// <param name="p_Start">the starting port to check from</param>
    /// <returns>the next available port</returns>
    public static int GetNextFreePort(string p_Prefix, int p_Start)
    {
      var port = p_Start;
      if (p_Start > 0)
      {
        var ports = GetBusyPorts(p_Prefix);
        for (; ports.Contains(port) && port < 100; port++) {}
      }
      if (port < 1 || port >= 100) {
        port = -1;
      }
      return port;
    }

    /// <summary>
    /// returns if the specified port is busy already
    /// </summary>
    /// <param name="p_PortName">the name of the redirected port</param>
    /// <returns></returns>
    public static bool IsBusy(string p_PortName)
    {
      if (!IsSafeArgument(p_PortName))
      {
        return false;
      }
      string output;
      var result = ExecuteCommand("busynames " + p_PortName, out output);
      if (result == 0) // only if the command executed successfully we actually got the port infos
      {
        using (var reader = new StringReader(output))
        {
          string line;
          while ((line = reader.ReadLine()) != null)
          {
            if (line == p_PortName)
            { // the port is busy already
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// returns if the specified port is busy already
    /// </summary>
    /// <param name="p_Prefix">specifies the prefix redirect ports are made from</param>
    /// <param name="p_PortNumber">the number of the redirected port</param>
    /// <returns></returns>
    public static bool IsBusy(string p_Prefix, int p_PortNumber)
    {
      var ports = GetBusyPorts(p_Prefix);
      return ports.Contains(p_PortNumber);
    }

    public static List<int> GetBusyPorts(string p_Prefix)
    {
      var ports = new List<int>();
      if (!IsSafeArgument(p_Prefix))
      {
        return ports;
      }
      string output;
      var result = ExecuteCommand("busynames " + p_Prefix + "*", out output);
      if (result == 0) // only if the command executed successfully we actually got the port list
      {
        using (var reader = new StringReader(output))
        {
          string line;
          while ((line = reader.ReadLine()) != null)
          {
            var portString = line.Substring(p_Prefix.Length);
            int portNumber;
            if (int.TryParse(portString, out portNumber))
            {
              ports.Add(portNumber);
            }
          }
        }
      }
      return ports;
    }

    /// <summary>
    /// creates a port pair with the given names
    /// </summary>
    /// <param name="p_PortA">port name</param>
    /// <param name="p_PortB">port name</param>
    /// <returns></returns>
    public static bool InstallPortPair(string p_PortA, string p_PortB)
    {
      if (!IsSafeArgument(p_PortA) || !IsSafeArgument(p_PortB))
      {
        return false;
      }
      var ret = ExecuteCommand("install  PortName="+p_PortA+" PortName="+p_PortB);
      return ret == 0;  // 0 = success, <> 0 = an error occurred!
    }

    public static void SetPortPair(int p_PairIndex, string p_PortA, string p_PortB)
    {
      if (!IsSafeArgument(p_PortA) || !IsSafeArgument(p_PortB))
      {
        return;
      }
      var ret = ExecuteCommand("change CNCA" + p_PairIndex +
                               " PortName=" + p_PortA);
      if (ret == 0)
      {
        ExecuteCommand("change CNCB" + p_PairIndex +
                       " PortName=" + p_PortB);
      }
    }

    /// <summary>
    /// retrieves the paired port for the specified port
    /// </summary>
    /// <param name="p_PortName">port name of which to retrieeve its paired port</param>
    /// <returns>port name for the paired port or String.Empty if the port isn't available</returns>
    public static string GetPairedPort(string p_PortName)
    {
      var strPairedPort = string.Empty;
      string output;
      var result = ExecuteCommand("list", out output);
      if (result == 0)   // only if the command has been run successfully we can retrieve the paired port
      {
        using (var reader = new StringReader(output))
        {
          var prevLine = string.Empty;
          string line;
          while ((line = reader.ReadLine()) != null)
          {
            line = line.Trim();
            if (!string.IsNullOrEmpty(prevLine) && GetPortName(prevLine) == p_PortName &&
                GetPairNumber(line) == GetPairNumber(prevLine))
            {
              strPairedPort = GetPortName(line);
              break;
            }
            if (GetPortName(line) == p_PortName && prevLine != string.Empty &&
                GetPairNumber(prevLine) == GetPairNumber(line))
            {
              strPairedPort = GetPortName(prevLine);
              break;
            }
            prevLine = line;
          }
        }
      }
      return strPairedPort;
    }

    private static int GetPairNumber(string p_Line)
    {
      var sub = p_Line.Substring(4);
      sub = sub.Substring(0, sub.IndexOf(' '));
      int number;
      if (int.TryParse(sub, out number))
      {
        return number;
      }
      return -1;
    }

    private static string GetPortName(string p_Line)
    {
      var nIndex = p_Line.IndexOf(',');
      var nStart = p_Line.IndexOf('=') + 1;
      if (nIndex >= 0)
      {
        return p_Line.Substring(nStart, nIndex - nStart);
      }
      return p_Line.Substring(nStart);
    }

    /// <summary>
    /// returns if com0com is installed
    /// </summary>
    /// <param name="p_InstallDir">directory where the installer resides</param>
    /// <returns>true if com0com is installed, otherwise false</returns>
    public static bool IsInstalled(string p_InstallDir)
    {
      if (_Com0ComExecutableDir == null)
      {
        GetExecutableDir(p_InstallDir);
      }
      return File.Exists(GetExecutable());
    }

    /// <summary>
    /// retrieves the setupc.exe executable path
    /// </summary>
    /// <returns>path to setupc.exe</returns>
    public static string GetExecutable()
    {
     return Path.Combine(_Com0ComExecutableDir, _Executable);
    }

    public static string GetExecutableDir(string p_InstallDir)
    {
      if (p_InstallDir == string.Empty)
      {
        p_InstallDir = Directory.GetCurrentDirectory();
      }
      var com0ComDirectory = Path.Combine(DirectoryUp(p_InstallDir), _ExecutableDir);
      if (Directory.Exists(com0ComDirectory))
      {
        SetExecutableDir(com0ComDirectory);
        return com0ComDirectory;
      }
      var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
      com0ComDirectory = Path.Combine(programFiles, _ExecutableDir);
      if (!Directory.Exists(com0ComDirectory))
      {
        var com0ComDirectoryX86 = Path.Combine(programFiles + " (x86)", _ExecutableDir);
        if (Directory.Exists(com0ComDirectoryX86))
        {
          com0ComDirectory = com0ComDirectoryX86;
        }
      }
      SetExecutableDir(com0ComDirectory);
      return com0ComDirectory;
    }

    public static string DirectoryUp(string p_Path)
    {
      if (p_Path.LastIndexOf(Path.DirectorySeparatorChar) == p_Path.Length - 1)
      {
        p_Path = p_Path.Remove(p_Path.LastIndexOf(Path.DirectorySeparatorChar));
      }
      return p_Path.Substring(0, p_Path.LastIndexOf(Path.DirectorySeparatorChar));
    }

    private static bool IsSafeArgument(string p_Value)
    {
      if (p_Value == null)
      {
        return true;
      }
      foreach (var c in p_Value)
      {
        if (char.IsWhiteSpace(c) || c == '"' || c == ',')
        {
          return false;
        }
      }
      return true;
    }

    private static int ExecuteCommand(string p_Command, out string p_Output)
    {
      int ret;
      using (var com0com = new Process())
      {
        com0com.StartInfo.UseShellExecute = false;
        com0com.StartInfo.RedirectStandardOutput = true;
        com0com.StartInfo.WorkingDirectory = _Com0ComExecutableDir;
        com0com.StartInfo.FileName = GetExecutable();
        com0com.StartInfo.Arguments = p_Command;
        com0com.Start();
        var output = new StringBuilder();
        while (!com0com.StandardOutput.EndOfStream)
        {
          output.AppendLine(com0com.StandardOutput.ReadLine());
        }
        com0com.WaitForExit();
        ret = com0com.ExitCode;
        p_Output = output.ToString();
      }
      return ret;
    }

    private static int ExecuteCommand(string p_Command)
    {
      int ret;
      using (var com0com = new Process())
      {
        com0com.StartInfo.UseShellExecute = false;
        com0com.StartInfo.WorkingDirectory = _Com0ComExecutableDir;
        com0com.StartInfo.FileName = GetExecutable();
        com0com.StartInfo.Arguments = p_Command;
        com0com.Start();
        com0com.WaitForExit();
        ret = com0com.ExitCode;
      }
      return ret;
    }
  }
}
