/*
 * Stand-in for the vendor's outside servers, on 127.0.0.1 only:
 *   - IntegrationAgent.asmx (SOAP 1.1):
 *       IsProductRegistered(serialNumber, productCode): a licence check; this stand-in always answers 0 (not
 *       registered), whatever it is asked and whatever is set.
 *       GetServiceAppUpdateInfo(siteId, siteKeysXml, serviceAppInfoXml): for each service application in
 *       serviceAppInfoXml (the updater's XmlSerializer List<ServiceAppVersionInfo>) that has a newer package in
 *       <data dir>/Updates, <UpgradePackages><UpgradePackage Name="<zip>" Checksum="<md5>"/></UpgradePackages>.
 *       A zip's application is the ServiceApplicationName of its Manifest.xml (as the agent's update handler reads
 *       it); its version is the end of its file name: <anything>_<version>.zip, e.g. CounterPointCore_1.2.0.0.zip.
 *       The checksum is the one published beside the zip (<zip>.md5, as md5sum writes it) if there is one, else
 *       the MD5 of the zip.
 *   - RegisterMerchant.asmx (SOAP 1.1): RegisterCompanies(CompaniesConfig) records each <TopLevelDir> of the
 *     registration in <data dir>/Registrations.xml (a new one replaces the one with the same SerialNumber) and
 *     answers how many it recorded.
 *   - The update download site: GET .../Updates/<name> serves <data dir>/Updates/<name>.
 * The three copies of the IntegrationAgent client use different XML namespaces: each answer is written in the
 * namespaces its request used.
 * HTTPS: Mono's HttpListener takes the certificate for port N from ~/.config/.mono/httplistener/N.cer and N.pvk
 * (make-cert.sh makes a test one for this machine).
 * Usage: VendorServices.exe [data dir (default VendorData)] [http port (8090)] [https port (8443, 0 = none)]
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace VendorServices
{
    public class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static string _dataDir;

        public static void Main(string[] args)
        {
            _dataDir = Path.GetFullPath(args.Length > 0 ? args[0] : "VendorData");
            int httpPort = args.Length > 1 ? int.Parse(args[1]) : 8090;
            int httpsPort = args.Length > 2 ? int.Parse(args[2]) : 8443;
            Directory.CreateDirectory(Path.Combine(_dataDir, "Updates"));

            // localhost binds 127.0.0.1 as well; HTTPS clients name it, because Mono's certificate name check
            // matches host names only (not the IP address in the certificate).
            var listener = new HttpListener();
            foreach (string host in new[] { "127.0.0.1", "localhost" })
            {
                listener.Prefixes.Add(string.Format("http://{0}:{1}/", host, httpPort));
                if (httpsPort > 0)
                {
                    listener.Prefixes.Add(string.Format("https://{0}:{1}/", host, httpsPort));
                }
            }
            listener.Start();
            Console.WriteLine("Vendor services stand-in on 127.0.0.1:{0} (http){1}, data in {2}", httpPort,
                httpsPort > 0 ? string.Format(" and 127.0.0.1:{0} (https)", httpsPort) : "", _dataDir);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, context.Request.Url, ex.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url);

            if (request.HttpMethod == "GET" && path.Contains("/Updates/"))
            {
                string name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
                string file = Directory.GetFiles(Path.Combine(_dataDir, "Updates")).FirstOrDefault(f => Path.GetFileName(f) == name);
                if (file == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = new FileInfo(file).Length;
                using (var stream = File.OpenRead(file))
                {
                    stream.CopyTo(response.OutputStream);
                }
                return;
            }

            string service = Path.GetFileName(path);
            if (request.HttpMethod != "POST" || (service != "IntegrationAgent.asmx" && service != "RegisterMerchant.asmx"))
            {
                response.StatusCode = 404;
                return;
            }

            XElement answer;
            try
            {
                XElement call = XDocument.Load(request.InputStream).Root.Element(Soap + "Body").Elements().First();
                string operation = call.Name.LocalName;
                // The answer is written in the request's namespaces: the wrapper's, and its parameters' (where they differ).
                XNamespace resultNamespace = call.Elements().Select(e => e.Name.Namespace).FirstOrDefault() ?? call.Name.Namespace;
                Func<string, string> parameter = name => (string)call.Elements().FirstOrDefault(e => e.Name.LocalName == name);

                XElement result;
                if (service == "IntegrationAgent.asmx" && operation == "IsProductRegistered")
                {
                    result = new XElement(resultNamespace + "IsProductRegisteredResult", 0);
                }
                else if (service == "IntegrationAgent.asmx" && operation == "GetServiceAppUpdateInfo")
                {
                    result = new XElement(resultNamespace + "GetServiceAppUpdateInfoResult", GetServiceAppUpdateInfo(parameter("serviceAppInfoXml")));
                }
                else if (service == "RegisterMerchant.asmx" && operation == "RegisterCompanies")
                {
                    result = new XElement(resultNamespace + "RegisterCompaniesResult", RegisterCompanies(parameter("CompaniesConfig")));
                }
                else
                {
                    throw new InvalidOperationException(string.Format("{0} has no operation {1}.", service, operation));
                }
                answer = new XElement(call.Name.Namespace + (operation + "Response"), result);
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                answer = new XElement(Soap + "Fault",
                    new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", ex.Message));
            }
            WriteEnvelope(response, answer);
        }

        private static void WriteEnvelope(HttpListenerResponse response, XElement content)
        {
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
                new XElement(Soap + "Body", content));
            response.ContentType = "text/xml; charset=utf-8";
            byte[] body = new System.Text.UTF8Encoding(false).GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static string GetServiceAppUpdateInfo(string serviceAppInfoXml)
        {
            var packages = Directory.GetFiles(Path.Combine(_dataDir, "Updates"), "*.zip")
                .Select(file => new { File = file, App = ManifestAppName(file), Match = Regex.Match(Path.GetFileNameWithoutExtension(file), @"_(\d+(\.\d+){1,3})$") })
                .Where(p => p.App != null && p.Match.Success)
                .Select(p => new { p.File, p.App, Version = new Version(p.Match.Groups[1].Value) })
                .ToList();

            var upgradePackages = new XElement("UpgradePackages");
            foreach (XElement app in XElement.Parse(serviceAppInfoXml).Elements("ServiceAppVersionInfo"))
            {
                var current = new Version((string)app.Element("Version"));
                var newest = packages
                    .Where(p => string.Equals(p.App, (string)app.Element("ServiceAppName"), StringComparison.OrdinalIgnoreCase) && p.Version > current)
                    .OrderByDescending(p => p.Version)
                    .FirstOrDefault();
                if (newest != null)
                {
                    upgradePackages.Add(new XElement("UpgradePackage",
                        new XAttribute("Name", Path.GetFileName(newest.File)),
                        new XAttribute("Checksum", Checksum(newest.File))));
                }
            }
            return upgradePackages.ToString(SaveOptions.DisableFormatting);
        }

        private static string ManifestAppName(string zipFile)
        {
            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
            {
                ZipArchiveEntry manifest = zip.Entries.FirstOrDefault(e => string.Equals(e.FullName, "Manifest.xml", StringComparison.OrdinalIgnoreCase));
                if (manifest == null)
                {
                    return null;
                }
                using (Stream stream = manifest.Open())
                {
                    return (string)XDocument.Load(stream).Root.Attribute("ServiceApplicationName");
                }
            }
        }

        private static string Checksum(string zipFile)
        {
            if (File.Exists(zipFile + ".md5"))
            {
                return File.ReadAllText(zipFile + ".md5").Split(' ')[0].Trim();
            }
            using (MD5 md5 = MD5.Create())
            using (Stream stream = File.OpenRead(zipFile))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }

        private static int RegisterCompanies(string companiesConfig)
        {
            var sites = XElement.Parse(companiesConfig).Elements("TopLevelDir").ToList();
            string file = Path.Combine(_dataDir, "Registrations.xml");
            XElement registrations = File.Exists(file) ? XElement.Load(file) : new XElement("Registrations");
            foreach (XElement site in sites)
            {
                registrations.Elements("TopLevelDir")
                    .Where(r => (string)r.Attribute("SerialNumber") == (string)site.Attribute("SerialNumber"))
                    .Remove();
                registrations.Add(new XElement(site));
            }
            registrations.Save(file);
            return sites.Count;
        }
    }
}
