/*
 * Starts the company editor. The installer's custom action runs "CompanyEditor.exe /install" on an
 * attended install and waits for it: the editor then logs to CompanyEditor.log beside the exe, finds
 * the top level directories and the default company (SingleCompanyModel.Initialize) and shows the
 * single company window, whose Save and Close writes Companies.xml beside the exe.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using CompanyEditor.Model;

namespace CompanyEditor
{
    public class App : Application
    {
        const string INSTALL_SWITCH = "/install";

        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Any(x => x.Equals(INSTALL_SWITCH, StringComparison.OrdinalIgnoreCase)))
            {
                string logFileName = Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".log");
                using (StreamWriter logger = new StreamWriter(logFileName, true))
                {
                    SingleCompanyModel model = new SingleCompanyModel(logger);
                    model.Initialize();

                    new App().Run(new SingleCompanyWindow(model));
                }
            }
        }
    }
}
