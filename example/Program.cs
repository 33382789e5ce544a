/*
 * Command-line demo for the settings API: given a vendor name alone it only reads that vendor's
 * stored settings; given four arguments it first stores the token, login URL and tracking flag. It
 * then prints the values it read, logs system information and prints the process bitness. Exit
 * codes are 2 for a wrong argument count, 1 for any exception and 0 for success.
 */
using System;
using log4net.Config;

namespace CommonUtility.Example
{
    /// <summary>
    /// Saves a vendor's settings when given them, reads them back and logs the system line.
    /// Usage: CommonUtility.Example.exe &lt;EvraZo|ZenvaNo&gt; [token loginUrl tracked]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Sets up log4net's console output before anything logs, so AppLogger messages reach
            // the console.
            BasicConfigurator.Configure();
            if (args.Length != 1 && args.Length != 4)
            {
                Console.WriteLine("usage: CommonUtility.Example.exe <EvraZo|ZenvaNo> [token loginUrl tracked]");
                return 2;
            }
            try
            {
                // A name that is not a PluginVender member throws here and ends in the catch block
                // with exit code 1.
                var vender = (PluginVender)Enum.Parse(typeof(PluginVender), args[0]);
                if (args.Length == 4)
                {
                    // Parsed before either save, so a flag such as "yes" throws before anything is
                    // written.
                    bool tracked = bool.Parse(args[3]);
                    ProcessSetting.SaveToken(args[1], args[2], vender);
                    ProcessSetting.SaveTracking(tracked, vender);
                }

                AccountData data = ProcessSetting.GetSavedToken(vender);
                Console.WriteLine("APIKey: " + data.APIKey);
                Console.WriteLine("LoginURL: " + data.LoginURL);
                Console.WriteLine("IsTracked: " + data.IsTracked);
                // Null or empty both warn, which covers a vendor that has no settings file yet.
                if (string.IsNullOrEmpty(data.APIKey))
                    AppLogger.Warning("No token saved for " + vender);

                ProcessSetting.GetSystemInfoData();
                Console.WriteLine("Process bitness: " + ProcessSetting.GetApplicationBitness());
                return 0;
            }
            catch (Exception ex)
            {
                AppLogger.Error("Example failed", ex);
                return 1;
            }
        }
    }
}
