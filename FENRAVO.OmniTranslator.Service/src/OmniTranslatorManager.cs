/*
 * Keeps one process-wide manager that turns the translator on and off and wires hooks, view model
 * and window together. Init loads automation rules and clears the OCR cache outside debug mode. It
 * then registers the mouse-stop module and hotkey, and builds the view model and window. The
 * hotkey flips OmniTranslatorIsActive, and only a real change raises
 * OmniTranslatorIsActiveChanged. The handler added in the constructor then starts or stops the
 * mouse hook and shows or hides the window. Until Init runs, Window is null and only the mouse
 * hook is toggled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using FENRAVO.Common.Hooks;
using FENRAVO.Common.Hooks.Modules.Keyboard.Shortcut;
using FENRAVO.Common.Hooks.Modules.Mouse.Stop;
using FENRAVO.OmniTranslator.Service.Modules;
using FENRAVO.OmniTranslator.Service.ViewModel;
using FENRAVO.SerilogAbstraction;
using FENRAVO.Common.Apps;

namespace FENRAVO.OmniTranslator.Service
{
   using Events = FENRAVO.Common.Hooks.Events;

   #region ActivationEventArgs
   /// <summary>
   /// Arguments for events related with activation
   /// </summary>
   public class ActivationEventArgs : EventArgs
   {
      #region properties

      /// <summary>
      /// Gets if is active or not
      /// </summary>
      public bool IsActive { get; private set; }
      #endregion

      /// <summary>
      /// Builds the event arguments
      /// </summary>
      /// <param name="isActive">Is active or not</param>
      public ActivationEventArgs(bool isActive)
      {
         IsActive = isActive;
      }
   }
   #endregion







   public class OmniTranslatorManager
   {
      /// <summary>
      /// The rules file sits in the machine-wide settings path. The OCR cache sits in the per-user
      /// local path and is handed to the view model.
      /// </summary>
      private readonly string mAutomationRulesFileName = System.IO.Path.Combine(SettingsPath.GetMachineApplicationSettingsPath(), "FENRAVO.8.OmniTranslator.Automation.Rules.settings");

      private readonly string mCacheOcrPath = System.IO.Path.Combine(SettingsPath.GetUserLocalProductSettingsPath(), "OcrCache");

      private bool mOmniTranslatorIsActive;

      #region Constructor
      private OmniTranslatorManager()
      {
         // As the first subscriber it runs before any handler attached later through Instance.
         OmniTranslatorIsActiveChanged += (sender, args) => TakeIntoAccountOmniTranslatorState(args.IsActive);
      }
      #endregion

      #region events
      /// <summary>
      /// Occurs when use is active changed
      /// </summary>
      public event EventHandler<ActivationEventArgs> OmniTranslatorIsActiveChanged;
      #endregion
      public void Init(DesktopBehavior behavior)
      {
         // Uses the lock taken by Instance, so other threads reading Instance wait until Init
         // finishes.
         lock (sLock)
         {
            Behavior = behavior;

            if (System.IO.File.Exists(mAutomationRulesFileName))
            {
               AutomationRulesManager.Instance.Init(System.IO.File.ReadAllText(mAutomationRulesFileName));
            }

            // An unset DebugMode counts as off. A failure deleting the cache is logged as a
            // warning, and Init continues.
            if(! behavior.CurrentSettings.OmniTranslator.DebugMode.GetValueOrDefault())
            {
               try
               {
                  if (System.IO.Directory.Exists(mCacheOcrPath))
                  {
                     System.IO.Directory.Delete(mCacheOcrPath, true);
                  }
               }
               catch (Exception e) { Logger.Warning(e, "clean orcCache directory"); }
            }

            MouseStopModule = new MouseStopModule();
            // Must precede building the view model, which receives MainHotKey.
            InitMainHotKey(Behavior.CurrentSettings.OmniTranslator.OpenOmniTranslatorHotKey);

            MouseHookManager.Register(MouseStopModule);

            mVm = new MainViewModel(MainHotKey, MouseStopModule, behavior, mCacheOcrPath);
            Window = new MainWindow
            {
               DataContext = mVm
            };
         }
      }


      public MainWindow Window { get; set; }

      private MainViewModel mVm { get; set; }

      public KeyboardHotKeyModule MainHotKey { get; private set; }

      internal MouseStopModule MouseStopModule { get; private set; }

      internal DesktopBehavior Behavior { get; private set; }

      /// <summary>
      /// Unregisters any earlier hotkey first. An empty value, "NA" or a value starting with '!'
      /// registers none, and each press of a registered one toggles activation.
      /// </summary>
      public void InitMainHotKey(string hotkey)
      {
         if (MainHotKey != null)
         {
            KeyboardHookManager.UnRegister(MainHotKey);
         }
         if (!string.IsNullOrWhiteSpace(hotkey) && hotkey != "NA" && hotkey[0] != '!')
         {
            MainHotKey = new KeyboardHotKeyModule(hotkey);
            MainHotKey.HotKeyPressed += (sender, args) => OmniTranslatorIsActive = !OmniTranslatorIsActive;
            KeyboardHookManager.Register(MainHotKey);
         }
      }

      /// <summary>
      /// Gets or sets if use is active or not
      /// </summary>
      public bool OmniTranslatorIsActive
      {
         get
         {
            return mOmniTranslatorIsActive;
         }
         set
         {
            // Setting the current value again raises no event, so the window is not re-shown or
            // re-hidden.
            if (mOmniTranslatorIsActive == value)
               return;

            mOmniTranslatorIsActive = value;
            RaiseOmniTranslatorIsActiveChanged();
         }
      }

      /// <summary>
      /// Raises the OmniTranslatorIsActiveChanged event
      /// </summary>
      private void RaiseOmniTranslatorIsActiveChanged()
      {
         OmniTranslatorIsActiveChanged?.Invoke(this, new ActivationEventArgs(mOmniTranslatorIsActive));
      }

      /// <summary>
      /// Restoring to Normal after Show triggers MainWindow's fade-in and reposition. Disabling
      /// minimizes and collapses the window before hiding it.
      /// </summary>
      private void TakeIntoAccountOmniTranslatorState(bool enable)
      {
         if (enable)
            MouseHookManager.Start();
         else
            MouseHookManager.Stop();

         if (Window != null)
         {
            if (enable)
            {
               Window.Show();
               Window.WindowState = WindowState.Normal;
            }
            else
            {
               Window.WindowState = WindowState.Minimized;
               Window.Visibility = Visibility.Collapsed;
               Window.Hide();
            }
         }
      }

      /// <summary>
      /// Resolve the instance
      /// </summary>
      private static readonly object sLock = new object();
      private static OmniTranslatorManager sInstance;
      public static OmniTranslatorManager Instance
      {
         get
         {
            // Creating the instance under the lock means concurrent first calls share one
            // instance.
            lock (sLock)
            {
               if (sInstance == null)
               {
                  sInstance = new OmniTranslatorManager();
               }
            }
            return sInstance;
         }
      }

   }


}
