/*
 * Starts the company editor. The installer's custom action runs "CompanyEditor.exe /install" on an
 * attended install and waits for it: the editor then logs to CompanyEditor.log beside the exe, finds
 * the top level directories and the default company (SingleCompanyModel.Initialize) and shows the
 * single company window, whose Save and Close writes Companies.xml beside the exe. Started without
 * /install, it logs the same way, loads Companies.xml (MultiCompanyModel.Initialize) and shows the
 * multi company window.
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
            string logFileName = Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".log");
            using (StreamWriter logger = new StreamWriter(logFileName, true))
            {
                if (args.Any(x => x.Equals(INSTALL_SWITCH, StringComparison.OrdinalIgnoreCase)))
                {
                    SingleCompanyModel model = new SingleCompanyModel(logger);
                    model.Initialize();

                    new App().Run(new SingleCompanyWindow(model));
                }
                else
                {
                    MultiCompanyModel model = new MultiCompanyModel(logger);
                    model.Initialize();

                    new App().Run(new MultiCompanyWindow(model));
                }
            }
        }
    }
}
