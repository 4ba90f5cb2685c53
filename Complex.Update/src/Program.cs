using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Complex.Update
{
    class Program
    {
        /// <summary>
        /// Steps run strictly in sequence, each waiting for the last: close, uninstall, install,
        /// delete, restart.
        /// </summary>
        static void Main(string[] args)
        {
            //変数宣言
            string procId = "0";                 //起動アプリケーションのプロセスID
            // These defaults apply only when the argument count is not exactly four; then appPath
            // stays null and is taken from the running process.
            string productDisplayName = "'BelleMex Trader Pro 3.07 (x64)'"; //UninstallString検索用
            string msiPath = "'C:\\Users\\Admin\\AppData\\Local\\Temp\\tmp7BD2.tmp.msi'";           //MSIファイルのパス
            string appPath = null;               //起動アプリケーションのパス

            //引数取り出し
            if (args.Length == 4)
            {
                procId = args[0];
                productDisplayName = args[1];
                msiPath = args[2];
                appPath = args[3];
            }
            //引数のダブルクォーテーション削除
            productDisplayName = productDisplayName.Replace("\"", "");
            // Quotes are stripped so the path can be passed to Process.Start and File.Delete as it
            // stands.
            msiPath = msiPath.Replace("\"", "");
            if (appPath != null)
            {
                appPath = appPath.Replace("\"", "");
            }

            //プロセスID変換
            int pid = int.Parse(procId);

            //引数のプロセスが存在する場合
            if (pid > 0)
            {
                //プロセスを取得
                Process proc = null;
                try
                {
                    // Throws ArgumentException when no process has this ID, which is treated as
                    // already closed.
                    proc = Process.GetProcessById(pid);
                }
                catch (ArgumentException)
                {
                    //プロセスが既に終了している
                }

                //プロセスが存在する場合
                if (proc != null)
                {
                    //起動アプリケーションのファイルパスが指定されていない場合
                    if (string.IsNullOrEmpty(appPath))
                    {
                        //起動アプリケーションのファイルパスを取得する
                        appPath = proc.MainModule.FileName;
                    }

                    //プロセスの終了を待つ
                    proc.WaitForExit();
                }
            }


            //ProductCodeを取得する
            string productCode = GetGuid(productDisplayName);

            //ProductCodeが検索できた場合
            if (productCode != null)
            {
                //アンインストール開始
                Process prcMsi = Process.Start("msiexec.exe", "/x \"" + productCode.Replace("\"", "") + "\" /passive");

                //アンインストール用プロセスが終了を待つ
                prcMsi.WaitForExit();
            }

            //インストール開始
            Process prcInstall = Process.Start(msiPath, "/passive");

            //インストール用プロセスが終了を待つ
            prcInstall.WaitForExit();

            //インストールファイルを削除する
            File.Delete(msiPath);


            //アプリケーションをバックグラウンド起動
            if (appPath != null) {
                // Runs only after the installer has exited and the package is deleted, so the new
                // build is what starts.
                Process.Start(appPath, "");
            }
        }


        /// <summary>
        /// アプリケーションのインストール情報を取得し、UninstallStringからProductCode（内部ID）を取り出す
        /// </summary>
        /// <param name="productDisplayName">製品名</param>
        /// <returns>ProductCode</returns>
        public static string GetGuid(string productDisplayName)
        {
            //HKEY_LOCAL_MACHINEを取得する
            RegistryKey topKey = Registry.LocalMachine;
            //サブキー名を作る
            string subKeyName = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            //Software→Microsoft→Windows→CurrentVersion→Uninstall
            using (RegistryKey appKey = topKey.OpenSubKey(subKeyName))
            {
                //サブキーの一覧を取得する
                string[] subKeyList = appKey.GetSubKeyNames();
                foreach (string productKeyName in subKeyList)
                {
                    using (RegistryKey rSubKey = appKey.OpenSubKey(productKeyName))
                    {
                        if (rSubKey != null)
                        {
                            string displayName = (string)rSubKey.GetValue("DisplayName");
                            // Contains, not equality, so the first subkey whose DisplayName holds the name
                            // and whose UninstallString holds a product code wins; the order of subkeys
                            // decides which product is matched.
                            if (displayName != null && displayName.Contains(productDisplayName))
                            {
                                string uninstallString = (string)rSubKey.GetValue("UninstallString");
                                // Starts at the first '{' so any msiexec switch before the product code is
                                // dropped; an entry with no brace is not an MSI product and is passed over.
                                if (uninstallString != null && uninstallString.IndexOf('{') >= 0)
                                {
                                    return uninstallString.Substring(uninstallString.IndexOf('{'));
                                }
                            }
                        }
                    }
                }
            }
            // Null means nothing matched, and the caller then skips the uninstall and goes
            // straight to the install.
            return null;
        }
    }
}
