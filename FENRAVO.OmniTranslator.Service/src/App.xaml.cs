using System;
using System.Windows;
using FENRAVO.Common.Apps;
using FENRAVO.SerilogAbstraction;
using FENRAVO.WpfApp.Common;

namespace FENRAVO.OmniTranslator.Service
{
    /// <summary>
    /// Starts the service: one instance only, the machine settings shipped beside the program,
    /// logging, the translation server, then the translator, which waits for its hotkey.
    /// </summary>
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MultiAppInstancePreventer.Start(ApplicationInformations.AppName, null);
            UI.CaptureSynchronizationContext();

            var behavior = new DesktopBehavior("en", ApplicationInformations.AppName);
            behavior.ImportMachineSettings(AppDomain.CurrentDomain.BaseDirectory);
            behavior.LoadSettings();
            Logger.Install(behavior.CreateLoggerProvider());
            await behavior.InitializeAsync();

            OmniTranslatorManager.Instance.Init(behavior);
            Autorun.SetSettingForCurrentProcess(behavior.CurrentSettings.Autorun);
        }
    }
}
