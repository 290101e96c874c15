// Does the host's part of loading the plug-in, and no more: sets up the host stand-in, starts the
// back-end replacement where the plug-in's settings (App.config) point, creates the plug-in
// (the host's log goes to the console), disposes the plug-in.
using System;
using System.Configuration;
using System.IO;
using FrontHostStandIn;
using PridaRoBackEnd;

namespace FenviLix.Example
{
    internal static class Program
    {
        private static int Main()
        {
            var host = StandInHost.Install(Path.Combine(Path.GetTempPath(), "FenviLixExample"));
            var coffee = new HostProductCategory { Name = "Кофе" };
            host.AddProduct("Капучино", 180m, "101", coffee, host.AddScale("S", "M", "L"));
            host.AddProduct("Чизкейк", 250m, "201");

            var settings = (ClientSettingsSection)ConfigurationManager.GetSection(
                "applicationSettings/Resto.Front.Api.FenviLix.Properties.Settings");
            var backEndUrl = settings.Settings.Get("ApiGatewayBase").Value.ValueXml.InnerText;

            using (var backEnd = new PridaRoBackEndServer())
            {
                backEnd.LoadSeedFile();
                backEnd.Start(backEndUrl);

                var plugin = new Resto.Front.Api.FenviLix.FenviLix();
                plugin.Dispose();
            }

            Console.WriteLine(host.ShutdownCalled
                ? "The plug-in asked the host to shut it down."
                : "The plug-in is running.");
            return 0;
        }
    }
}
