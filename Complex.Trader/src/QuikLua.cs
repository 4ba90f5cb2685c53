/*
 * Exposes a Lua module entry point that loads QuikServer.dll from this assembly's own folder,
 * makes that folder the working directory, and constructs Complex.Trader.QLua from it with the Lua
 * state pointer. Under a debugger, the static constructor also resolves missing assemblies from
 * that folder.
 */
using System;
using System.IO;
using System.Reflection;

namespace Complex.Trader {
    public class QuikLua {
        /// <summary>
        /// Keeps the created instance referenced after the entry point returns.
        /// </summary>
        private static object qLua;
        static QuikLua() {
            if (System.Diagnostics.Debugger.IsAttached) {
                AppDomain.CurrentDomain.AssemblyResolve += delegate(Object sender, ResolveEventArgs args) {
                    String folderPath = new FileInfo(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath).Directory.FullName;
                    Assembly assembly = null;
                    try {
                        String assemblyName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(",")) : args.Name;
                        assemblyName += ".dll";
                        string assemblyPath = Path.Combine(folderPath, assemblyName);
                        assembly = Assembly.LoadFile(assemblyPath);
                    } catch (Exception) {
                    }
                    // Null when loading fails, leaving the resolution failure to the runtime.
                    return assembly;
                };
            }
        }
        public static int luaopen_QuikLua(IntPtr luaState) {
            String folderPath = new FileInfo(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath).Directory.FullName;
            
            try {
                Assembly assembly = Assembly.LoadFile(Path.Combine(folderPath, "QuikServer.dll"));
                Type t = assembly.GetType("Complex.Trader.QLua");
                ConstructorInfo con = t.GetConstructor(new Type[]{typeof(IntPtr)});
                // Set before construction, so relative paths used by the constructed object
                // resolve against this folder.
                Directory.SetCurrentDirectory(folderPath);
                qLua = con.Invoke(new Object[] { luaState });
            } catch (Exception ex) {
                // Failures only append a stack trace to qerror.txt, and 0 is still returned,
                // meaning no values are pushed onto the Lua stack.
                File.AppendAllText(Path.Combine(folderPath, "qerror.txt"), ex.StackTrace + Environment.NewLine);
            }
            return 0;
        }
    }

}
