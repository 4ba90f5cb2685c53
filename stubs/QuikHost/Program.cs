// Stand-in for the trading terminal's Lua: makes a Lua state and opens the plug-in as require "QuikLua" does.
using System;
using System.Runtime.InteropServices;

namespace QuikHost {
    class Program {
        [DllImport("liblua5.1.so.0")]
        static extern IntPtr luaL_newstate();
        static void Main() {
            Console.WriteLine(Complex.Trader.QuikLua.luaopen_QuikLua(luaL_newstate()));
        }
    }
}
