using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The exe's runs share its monthly log, which one run holds open at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BradeRel.Tests
{
   /// <summary>
   /// stubs/update_server.py serving a new folder on a free port of 127.0.0.1.
   /// </summary>
   public class StubServer : IDisposable
   {
      public readonly string Folder = Helpers.NewFolder();
      public readonly string Url;
      private readonly Process process;

      public StubServer()
      {
         TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
         listener.Start();
         int port = ((IPEndPoint)listener.LocalEndpoint).Port;
         listener.Stop();
         string script = Path.Combine(Helpers.RepoRoot(), "stubs", "update_server.py");
         process = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" \"" + Folder + "\" " + port)
            { UseShellExecute = false });
         Url = "http://127.0.0.1:" + port + "/";
         for (int i = 0; i < 100; i++)
         {
            try { new TcpClient("127.0.0.1", port).Close(); return; }
            catch (SocketException) { Thread.Sleep(100); }
         }
      }

      public void Dispose()
      {
         process.Kill();
      }
   }

   static class Helpers
   {
      public static string NewFolder()
      {
         return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "BradeRelTests", Guid.NewGuid().ToString("N"))).FullName;
      }

      public static string RepoRoot()
      {
         DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
         while (!File.Exists(Path.Combine(dir.FullName, "stubs", "update_server.py")))
            dir = dir.Parent;
         return dir.FullName;
      }

      public static string Exe
      {
         get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradeRel.exe"); }
      }

      /// <summary>
      /// Runs BradeRel.exe under Mono, as the README starts it.
      /// </summary>
      public static void RunBradeRel(params string[] args)
      {
         ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Exe + "\" \"" + string.Join("\" \"", args) + "\"")
            { UseShellExecute = false };
         start.EnvironmentVariables["MONO_IOMAP"] = "all";
         Process p = Process.Start(start);
         Assert.True(p.WaitForExit(120000));
      }

      public static void WriteFile(string path, string text)
      {
         Directory.CreateDirectory(Path.GetDirectoryName(path));
         File.WriteAllText(path, text);
      }

      /// <summary>
      /// Serves a package: each file holds its own name, and pkgIniName lists them with their sizes.
      /// </summary>
      public static void Package(string folder, string pkgIniName, params string[] fileNames)
      {
         string pkgIni = "[Package]\nNumFiles=" + fileNames.Length + "\n[Files]\n";
         for (int i = 0; i < fileNames.Length; i++)
         {
            WriteFile(Path.Combine(folder, fileNames[i]), fileNames[i]);
            pkgIni += "SrcFile_" + (i + 1) + "=" + fileNames[i] + "\nSize_" + (i + 1) + "=" + fileNames[i].Length + "\n";
         }
         WriteFile(Path.Combine(folder, pkgIniName), pkgIni);
      }

      /// <summary>
      /// A self-update ini for version 5.2 of product, every server at stubUrl unless extra sets it.
      /// </summary>
      public static string SelfUpdateIni(string folder, string product, string stubUrl, string extra)
      {
         string ini = Path.Combine(folder, "selfupdate.ini");
         WriteFile(ini, extra + "\n[Application]\nVersion=5.2\n[SelfUpdate]\nProduct=" + product
            + "\nCurrentRevision=12\n[AUV]\nURL1=" + stubUrl + "\n[PDS]\nURL1=" + stubUrl + "\n[DWS]\nURL1=" + stubUrl
            + "\n[LF]\nURL1=" + stubUrl + "upload\n[HTTPClient]\nHTTPID=TESTPC\n");
         return ini;
      }
   }
}
