/*
 * Runs each year's RegisterTalverioPlugin tool under Mono against a throwaway HiCAD folder in the
 * temp directory. It checks the tool's output, its exit code and the CLSID entries it leaves in
 * the registry. Layout builds a folder from the built files, Run starts the tool and captures
 * standard output, and Server reads the registered server path back. Dispose deletes every folder
 * that Layout made. Years 2015 and 2016 share the 2016 interface class and its GUID, and the other
 * years share the 2020 ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using COMPluginInterface;
using Microsoft.Win32;
using Xunit;

namespace RegisterTools.Tests
{
    // One class, so its cases run one after another: one of them moves regasm.exe out of the shared runtime folder.
    public class RegisterToolTests : IDisposable
    {
        /// <summary>
        /// This is four levels above the test output folder, then out/HiCAD/. The trailing slash
        /// matters because file names are appended by plain concatenation.
        /// </summary>
        static readonly string Built = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../out/HiCAD/"));
        static readonly string Regasm = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "regasm.exe");
        /// <summary>
        /// Read once and reused. The 32-bit test patches a clone, so this copy stays unchanged.
        /// </summary>
        static readonly byte[] HiCAD = File.ReadAllBytes(Built + "hicad.exe");
        readonly List<string> roots = new List<string>();

        public void Dispose() => roots.ForEach(root => Directory.Delete(root, true));

        // TalverioPluginIF2015, 2019 and 2021 are not in this code base: a built interface DLL is laid under that name.
        static byte[] InterfaceDll(string year) => File.ReadAllBytes(Built + "Plugins/TalverioPluginIF" + (year == "2015" || year == "2016" ? "2016" : "2020") + ".dll");

        static Guid Clsid(string year) => year == "2015" || year == "2016" ? typeof(TalverioInterface2016).GUID : typeof(TalverioInterface2020).GUID;

        // A HiCAD folder: hicad.exe, and Plugins/ with the tool and the interface DLL (null leaves a file out).
        string Layout(string year, byte[] hicad, byte[] dll)
        {
            // A fresh GUID in N format (32 hex digits) keeps each layout apart, and recording the
            // root lets Dispose delete it.
            string root = Path.Combine(Path.GetTempPath(), "HiCAD-" + Guid.NewGuid().ToString("N")), plugins = Path.Combine(root, "Plugins");
            roots.Add(root);
            Directory.CreateDirectory(plugins);
            File.Copy(Built + "Plugins/RegisterTalverioPlugin" + year + ".exe", Path.Combine(plugins, "RegisterTalverioPlugin" + year + ".exe"));
            if (hicad != null)
                File.WriteAllBytes(Path.Combine(root, "hicad.exe"), hicad);
            if (dll != null)
                File.WriteAllBytes(Path.Combine(plugins, "TalverioPluginIF" + year + ".dll"), dll);
            return root;
        }

        static (int code, string output) Run(string root, string year, string arg = "")
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(root, "Plugins", "RegisterTalverioPlugin" + year + ".exe") + "\" " + arg) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(start))
            {
                // Reading standard output to the end before WaitForExit keeps a full pipe from
                // stalling the child while the test waits.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        static string Server(string year, string kind)
        {
            // The doubled braces give literal ones, so the key reads CLSID\{guid}\kind with the
            // GUID in its default hyphenated form. A missing key yields null.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(string.Format(@"CLSID\{{{0}}}\{1}", Clsid(year), kind)))
                return (string)key?.GetValue("");
        }

        [Theory]
        [InlineData("2015")]
        [InlineData("2016")]
        [InlineData("2019")]
        [InlineData("2020")]
        [InlineData("2021")]
        public void UsageExitsZero(string year)
        {
            // Neither hicad.exe nor the DLL is laid out, so the usage text must come out before
            // any file check.
            var (code, output) = Run(Layout(year, null, null), year, "/?");
            Assert.Equal(0, code);
            Assert.Contains("RegisterTalverioPlugin" + year + ".exe /u to unregister the script interface.", output);
        }

        [Theory]
        [InlineData("2015")]
        [InlineData("2016")]
        [InlineData("2019")]
        [InlineData("2020")]
        [InlineData("2021")]
        public void RegistersAndUnregistersThroughRegasm(string year)
        {
            string root = Layout(year, HiCAD, InterfaceDll(year));
            var (code, output) = Run(root, year);
            Assert.Equal(0, code);
            Assert.Contains("TalverioPluginIF" + year + " successfully registered in 64 bit mode.", output);
            // The class is registered as a local server at the laid-out hicad.exe, with no
            // in-process server key.
            Assert.Equal(Path.Combine(root, "hicad.exe"), Server(year, "LocalServer32"));
            Assert.Null(Server(year, "InprocServer32"));

            // An I386 machine field in hicad.exe's PE header means 32 bit.
            byte[] hicad32 = (byte[])HiCAD.Clone();
            // Offset 0x3C holds the PE header's offset. The Machine field follows the 4-byte PE
            // signature, so bytes 4C 01 read little-endian as 0x014C.
            int pe = BitConverter.ToInt32(hicad32, 0x3c);
            hicad32[pe + 4] = 0x4c;
            hicad32[pe + 5] = 0x01;
            File.WriteAllBytes(Path.Combine(root, "hicad.exe"), hicad32);
            (code, output) = Run(root, year, "/u");
            Assert.Equal(0, code);
            Assert.Contains("TalverioPluginIF" + year + " successfully unregistered in 32 bit mode.", output);
            Assert.Null(Server(year, "LocalServer32"));
            // Unregistering removes the whole CLSID key, not just its server subkey.
            Assert.Null(Registry.ClassesRoot.OpenSubKey(string.Format(@"CLSID\{{{0}}}", Clsid(year))));
        }

        [Theory]
        [InlineData("2015")]
        [InlineData("2016")]
        [InlineData("2019")]
        [InlineData("2020")]
        [InlineData("2021")]
        public void EachFailedCheckPrintsItsMessageAndExitsOne(string year)
        {
            void Fails(string message, byte[] hicad, byte[] dll)
            {
                var (code, output) = Run(Layout(year, hicad, dll), year);
                Assert.Equal(1, code);
                Assert.StartsWith(message, output);
            }
            Fails("hicad.exe not found at ", null, InterfaceDll(year));
            Fails("TalverioPluginIF" + year + ".dll not found at ", HiCAD, null);
            // With sixteen zero bytes as hicad.exe, the tool prints the EndOfStreamException it
            // hits and exits 1.
            Fails("Error: System.IO.EndOfStreamException", new byte[16], InterfaceDll(year));

            // The finally puts regasm.exe back even if the check fails, because later cases call
            // it.
            File.Move(Regasm, Regasm + ".away");
            try
            {
                Fails("regasm.exe not found at " + Regasm, HiCAD, InterfaceDll(year));
            }
            finally
            {
                File.Move(Regasm + ".away", Regasm);
            }

            // regasm's own failure (no assembly to load) is passed on with its exit code.
            var (regasmCode, regasmOutput) = Run(Layout(year, HiCAD, new byte[16]), year);
            Assert.NotEqual(0, regasmCode);
            Assert.Contains("regasm error " + regasmCode, regasmOutput);
        }
    }
}
