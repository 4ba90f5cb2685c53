/*
 * Tests the plug-in entry point luaopen_QuikLua, which must return 0 in both cases. The first test
 * calls it from the build folder with a nonzero pointer and expects the working directory moved to
 * that folder, a QLua in the private static field qLua and no qerror.txt. The second loads a copy
 * from a fresh folder, passes a zero pointer and expects qerror.txt there naming luaopen_QuikLua.
 */
using System;
using System.IO;
using System.Reflection;
using Complex.Trader;
using Xunit;

namespace Complex.Tests
{
    public class QuikLuaTests
    {
        [Fact]
        public void LoadsQLuaFromThePluginFolder()
        {
            string folder = Path.GetDirectoryName(new Uri(typeof(QuikLua).Assembly.CodeBase).LocalPath);
            File.Delete(Path.Combine(folder, "qerror.txt"));
            // The working directory starts elsewhere so the later check shows that the call
            // changed it.
            Directory.SetCurrentDirectory(Path.GetTempPath());

            Assert.Equal(0, QuikLua.luaopen_QuikLua(new IntPtr(1)));

            Assert.Equal(folder, Directory.GetCurrentDirectory());
            object qLua = typeof(QuikLua).GetField("qLua", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal("Complex.Trader.QLua", qLua.GetType().FullName);
            Assert.False(File.Exists(Path.Combine(folder, "qerror.txt")));
        }

        [Fact]
        public void WithoutQuikServerTheStackTraceGoesToQerror()
        {
            string folder = UpdateTests.TempDir();
            File.Copy(typeof(QuikLua).Assembly.Location, Path.Combine(folder, "QuikLua.dll"));
            Type quikLua = Assembly.LoadFile(Path.Combine(folder, "QuikLua.dll")).GetType("Complex.Trader.QuikLua");

            Assert.Equal(0, quikLua.GetMethod("luaopen_QuikLua").Invoke(null, new object[] { IntPtr.Zero }));

            Assert.Contains("luaopen_QuikLua", File.ReadAllText(Path.Combine(folder, "qerror.txt")));
        }
    }
}
