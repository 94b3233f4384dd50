/*
 * Plain stand-in for the CAD host's part: what the CAD system does when a user picks a menu item.
 * It loads the add-in, reads one command name a line (Login, Import2Pdm, …), calls
 * CreoMain.<command>("") and prints the returned int; FormTest opens the test window. Login
 * state stays in the process from one command to the next, as in the CAD host.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace CreoHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Assembly addin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Briteza.Pdm.Addin.Creo.dll"));
            Type main = addin.GetType("Briteza.Pdm.Addin.Creo.CreoMain", true);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string command = line.Trim();
                if (command.Length == 0)
                {
                    continue;
                }
                if (command == "FormTest")
                {
                    using (var frm = (Form)Activator.CreateInstance(addin.GetType("Briteza.Pdm.Addin.Creo.FormTest", true)))
                    {
                        frm.ShowDialog();
                    }
                    continue;
                }
                MethodInfo method = main.GetMethod(command, BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                Console.WriteLine(method == null ? "unknown command: " + command : command + " " + method.Invoke(null, new object[] { "" }));
            }
        }
    }
}
