/*
 * Main starts one LANTICK per argument triple, prints a line per module while a side thread waits
 * on the console, and stops all modules once that thread ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Polls the modules named on the command line as IP USER PASSWORD triples and prints their
    /// states every two seconds until Enter, or the end of standard input.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: WindowsFormsApplication1.exe IP USER PASSWORD [IP USER PASSWORD ...]");
                Environment.ExitCode = 1;
                return;
            }

            List<LANTICK> modules = new List<LANTICK>();
            // The bound i + 2 < args.Length takes whole triples only: with five arguments one
            // module is built and the last two arguments are ignored.
            for (int i = 0; i + 2 < args.Length; i += 3)
            {
                LANTICK module = new LANTICK(args[i], args[i + 1], args[i + 2]);
                module.Start();
                modules.Add(module);
            }

            Thread enter = new Thread(() => Console.ReadLine());
            enter.IsBackground = true;
            enter.Start();
            // Join returns false at each two-second timeout, so the states print again, and true
            // once ReadLine returns on Enter or with null at end of input.
            while (!enter.Join(2000))
            {
                foreach (LANTICK module in modules)
                {
                    Console.WriteLine(module.IP + " " + module.ModuleName + " in " + module.ModuleIN + " out " + module.ModuleOUT
                        + " on " + module.ModuleON + " temp " + module.ModuleTemp + " counters " + string.Join(" ", module.ModuleCounter)
                        + " good " + module.ReadGood + " bad " + module.ReadBad + (module.Error != 0 ? " error " + module.ExceptionMessage : ""));
                }
            }

            foreach (LANTICK module in modules) module.Stop();
        }
    }
}
