/*
 * Starts the WPF app as a single instance, routes logging through Serilog, builds the
 * dependency-injection container and shows the main window resolved from it. A named mutex detects
 * a second launch, which shows a warning and shuts down before logging or services are set up.
 * Global handlers for UI-thread and AppDomain exceptions write fatal log entries. On exit, the
 * mutex is released only by the instance that created it, and the log is flushed.
 */
using LockConfigurator.ViewModels;
using LockConfigurator.ViewModels.Navigation;
using LockConfigurator.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;

namespace LockConfigurator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Assigned once in OnStartup; it stays null in an instance that shuts down because another
        /// is already running.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; private set; }

        private bool _createdNew;
        private Mutex _mutex;


        protected override void OnStartup(StartupEventArgs e)
        {
            // The mutex name is shared across processes, so _createdNew is true only for the first
            // running instance; ownership is not requested up front.
            _mutex = new Mutex(false, "LOCKCONFIGURATOR.EXE-A5FC3B5E-B626-46F4-A68E-D451D09EDF16", out _createdNew);

            if (!_createdNew)
            {
                MessageBox.Show(
                    LockConfigurator.Properties.Resources.AppAlreadyRunning,
                    LockConfigurator.Properties.Resources.WarningWindowTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                // The return keeps this second instance from configuring logging or opening a
                // window; OnExit still runs but skips the mutex because _createdNew is false.
                App.Current.Shutdown();
                return;
            }

            // Logs go under the user's LocalApplicationData folder, in a subfolder named after the
            // application.
            string logDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                LockConfigurator.Common.AssemblyHelper.Application,
                "logs");
            string logFile = Path.Combine(logDir, "log.txt");
            string outputTemplate =
                "[{Timestamp:yyyy-MM-dd HH:mm:ss}][{Level:u3}][{SourceContext}] {Message:lj}{NewLine}{Exception}";

            // Files roll daily and also on size, with at most 10 kept; every level from Verbose
            // upward reaches both the file and the console.
            Log.Logger = new LoggerConfiguration()
                .Enrich.FromLogContext()
                .MinimumLevel.Verbose()
                .WriteTo.File(
                    logFile,
                    LogEventLevel.Verbose,
                    outputTemplate,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 10,
                    encoding: Encoding.UTF8,
                    rollOnFileSizeLimit: true
                    )
                .WriteTo.Console(LogEventLevel.Verbose, outputTemplate)
                .CreateLogger();

            // Hooked after Log.Logger is created so fatal errors have somewhere to be written.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Log.Information("Startup");

            var services = new ServiceCollection();
            ConfigureServices(services);
            ServiceProvider = services.BuildServiceProvider();
            // Resolving the window from the container lets its view model and services be
            // injected; ServiceProvider must already be built here.
            var mainWindow = ServiceProvider.GetRequiredService<Views.MainWindow>();
            mainWindow.Show();

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_createdNew && _mutex != null)
            {
                try { _mutex.ReleaseMutex(); } catch { }
                _mutex.Dispose();
            }
            Log.CloseAndFlush();
            base.OnExit(e);
        }

        private void ConfigureServices(IServiceCollection services)
        {
            // With dispose set to true, disposing the container also disposes the Serilog logger.
            services.AddLogging(loggingBuilder => loggingBuilder.AddSerilog(dispose: true));
            TorveRel.DependencyInjection.AddTorveRel(services);

            services.AddSingleton<Lock7001Api.ELock7001>();
            services.AddSingleton<ReaderDetector.Watcher>();
            services.AddSingleton<INavigationService, NavigationService>();

            services.AddSingleton<LockConfigurator.Models.CardWorkerHelper>();

            // Tabs and pages are transient, so each resolution gets a new instance, while
            // singletons are shared for the app's lifetime.
            services.AddTransient<ViewModels.ELock7001LockHistoryTab>();
            services.AddTransient<ELock7001LockInformationTab>();
            services.AddTransient<ELock7001ConfigureLockTab>();
            services.AddTransient<ELock7001ConfigPage>();

            services.AddTransient<ELock7019HistoryTab>();
            services.AddTransient<ELock7019CardCheckTab>();
            services.AddTransient<ELock7019CardEncodingTab>();
            services.AddTransient<ELock7019ConfigureLockTab>();
            services.AddTransient<ELock7019ConfigPage>();

            services.AddSingleton<DeviceSearchPage>();
            services.AddSingleton<LockSelectPage>();
            services.AddSingleton<ViewModels.MainWindow>();

            services.AddSingleton<Views.MainWindow>();
        }

        private void App_DispatcherUnhandledException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is not set, so after logging the exception continues to WPF's default
            // handling.
            Log.Fatal(e.Exception, "UI critical error: {Message}", e.Exception.Message);
        }

        private void CurrentDomain_UnhandledException(object sender,
            UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is not always an Exception, so ex may be null; the flush writes the
            // entry before the process ends.
            var ex = e.ExceptionObject as Exception;
            Log.Fatal(ex, "Domain critial error: {Message}", ex?.Message);
            Log.CloseAndFlush();
        }
    }
}
