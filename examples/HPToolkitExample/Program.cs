// HPToolkit as a caller uses it: the driver lists of a products folder give the model of a driver,
// the model's definition gives the device's values and objects, and a device object reads its page.
using System;
using System.Collections;
using System.IO;
using System.Net;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;

namespace HPToolkitExample
{
    /// <summary>A device object made from the definition: reads one page of the device.</summary>
    public class StatusPage : IDeviceObject
    {
        private readonly string _url;

        public StatusPage(string url)
        {
            _url = url;
        }

        public string Read()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadString(_url);
                }
            }
            catch (WebException ex)
            {
                return "no answer from " + _url + ": " + ex.Message;
            }
        }

        public void CleanUp()
        {
        }
    }

    class Program
    {
        /// <summary>HPToolkitExample.exe [driver name] [device host]</summary>
        static void Main(string[] args)
        {
            string driver = args.Length > 0 ? args[0] : "Example Driver PCL 6";
            string host = args.Length > 1 ? args[1] : "127.0.0.1";
            string products = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Products");

            ModelFinder finder = new ModelFinder();
            Console.WriteLine("Driver lists loaded: {0}", finder.LoadModels(products));
            DriverListModel model = finder[driver];
            if (model == null)
            {
                Console.WriteLine("No model uses the driver '{0}'.", driver);
                return;
            }

            Hashtable additionalInfo = new Hashtable();
            additionalInfo["Host"] = host;
            ClientDevice device = new ClientDevice(null, Guid.NewGuid().ToString(), null, model, new ArrayList { "Example Printer" },
                "IP_" + host, new ArrayList { host }, 9100, new ArrayList(), null, null, null, products,
                true, true, true, null, finder.Parents, additionalInfo);
            Console.WriteLine("Model: {0}", device.ModelName);
            Console.WriteLine("Status page: {0}", device["StatusUrl"]);
            Console.WriteLine(((StatusPage)device["Status"]).Read());
            device.CleanUp();
        }
    }
}
