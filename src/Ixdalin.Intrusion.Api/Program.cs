/*
 * Builds and runs the generic host for the intrusion API. With --console, a console window is
 * allocated first. Under a Windows service the content root becomes the executable's folder;
 * otherwise the console title is set. Startup supplies configuration, Autofac and service
 * registrations and Serilog. The culture from ICultureProvider is then applied to the main thread
 * and as the default for new threads before the host runs until shutdown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Ixdalin.Ace.Hosting.Configuration;
using Ixdalin.Ace.Hosting.Constants;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Hosting.WindowsServices;
using System.Threading;

namespace Ixdalin.Intrusion.Api
{
    [ExcludeFromCodeCoverage]
    public static class Program
    {
        /// <summary>
        /// Win32 call that gives the process a new console window, so console output is visible
        /// when the process was launched without one.
        /// </summary>
        [DllImport("kernel32.dll")]
        extern static bool AllocConsole();

        public static async Task Main(string[] args)
        {
            if (args.Contains("--console"))
            {
                ConfigureConsole();
            }

            var host = CreateHostBuilder(args).Build();
            // Culture is applied after Build because the provider comes from the container, and
            // before RunAsync starts the hosted services.
            ConfigureCulture(host.Services.GetRequiredService<ICultureProvider>());

            await host.RunAsync();
        }

        private static IHostBuilder CreateHostBuilder(string[] args)
        {
            var currentDirectory = Directory.GetCurrentDirectory();
            // A service's working directory is not its install folder, so the folder of the
            // running executable is used as content root instead.
            if (WindowsServiceHelpers.IsWindowsService())
            {
                var pathToContentRoot = Process.GetCurrentProcess().MainModule.FileName;
                currentDirectory = Path.GetDirectoryName(pathToContentRoot);
            }
            else
            {
                try
                {
                    // Reading WindowHeight throws when no console is attached, which sends control
                    // to the catch before the title is set.
                    var height = Console.WindowHeight;
                    Console.Title = "Ixdalin.Intrusion";
                }
                catch
                {
                    Console.WriteLine("Console title cannot be set");
                }
            }

            // UseEnvironment replaces the environment name with ASPNETCORE_ENVIRONMENT, or
            // Production when that variable is unset.
            return Host.CreateDefaultBuilder(args)
                .UseEnvironment(Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production")
                .UseServiceProviderFactory(new AutofacServiceProviderFactory())
                .ConfigureAppConfiguration(Startup.ConfigureConfiguration)
                .ConfigureContainer<ContainerBuilder>(Startup.ConfigureContainer)
                .ConfigureServices(Startup.ConfigureService)
                .UseContentRoot(currentDirectory)
                .UseSerilog(Startup.ConfigureLogging);
        }

        private static void ConfigureCulture(ICultureProvider cultureProvider)
        {
            if (cultureProvider == null)
            {
                throw new ArgumentNullException(nameof(cultureProvider));
            }

            var culture = cultureProvider.GetCulture();

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // The two assignments above cover only the current thread; the Default properties
            // cover threads created afterwards.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        private static void ConfigureConsole()
        {
            AllocConsole();
        }
    }
}
