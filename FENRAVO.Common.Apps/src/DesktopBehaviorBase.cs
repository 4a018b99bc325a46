/*
 * Holds the settings and server connections of a desktop translation client, generic over its
 * settings type. LoadSettings reads a machine file and a user file as JSON, marks every machine
 * server read-only, merges the two and deserializes the result into CurrentSettings. SaveSettings
 * writes back only what the user changed on top of the machine values. A FileSystemWatcher on the
 * user file sets ShouldReloadSettings when another writer changes that file's content.
 * InitializeAsync, which needs loaded settings, builds service objects for the default server and
 * hands them to two nested wrappers that add the current TranslationOptions to each translation or
 * lookup call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;
using FENRAVO.Common.Apps.Properties;
using FENRAVO.Common.APIService;
using FENRAVO.Common.JSON.Net;
using FENRAVO.HistoryManagement;
using FENRAVO.LookupAPI;
using FENRAVO.LookupAPI.Data;
using FENRAVO.SerilogAbstraction;
using FENRAVO.SerilogAbstraction.Windows;
using FENRAVO.TranslationAPI;
using FENRAVO.TranslationAPI.Data;
using FENRAVO.TranslationAPI.Multipart;
using ILookupAPI = FENRAVO.LookupAPI.ILookupAPI;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// TSettings must derive from SettingsBase and have a parameterless constructor, because the
    /// merged JSON is turned into it with ToObject&lt;TSettings&gt;.
    /// </summary>
    public class DesktopBehaviorBase<TSettings> where TSettings : SettingsBase, new()
    {
        /// <summary>
        /// Applied only when the loaded settings have a null UILanguage; an empty string is kept as
        /// it is.
        /// </summary>
        private readonly string mDefaultLocalizationlanguage;

        /// <summary>
        /// Read by LoadSettings and replaced by ImportMachineSettings, but SaveSettings never
        /// writes it; its values are subtracted from what gets saved.
        /// </summary>
        readonly string mMachineSettingsFilename = Path.Combine(SettingsPath.GetMachineProductSettingsPath(),
            "FENRAVO.8.Translator.Machine.settings");

        /// <summary>
        /// The only settings file that SaveSettings writes and the one the watcher observes;
        /// ImportOldUserSettings copies into it.
        /// </summary>
        readonly string mUserSettingsFileName = Path.Combine(SettingsPath.GetUserLocalProductSettingsPath(),
            "FENRAVO.8.Translator.User.settings");

        private readonly TranslationAPIWrapper mTranslationAPIWrapper;

        /// <summary>
        /// The wrapper reads TranslationOptions from this object on every call, so a change of
        /// options takes effect without building a new wrapper.
        /// </summary>
        public ITranslationAPIEx TranslationAPI => mTranslationAPIWrapper;

        private readonly LookupAPIWrapper mLookupAPIWrapper;

        public ILookupAPI LookupAPI => mLookupAPIWrapper;

        /// <summary>
        /// Both wrappers start with no service objects; InitializeAsync must assign them before any
        /// translation or lookup call made through TranslationAPI or LookupAPI can reach a server.
        /// </summary>
        public DesktopBehaviorBase(string defaultLocalizationlanguage, string appName)
        {
            mDefaultLocalizationlanguage = defaultLocalizationlanguage;
            mTranslationAPIWrapper = new TranslationAPIWrapper(this);
            mLookupAPIWrapper = new LookupAPIWrapper(this);
        }

        public TranslationFormatCapability[] TranslationFormatCapabilies
        {
            get
            {
                // Capabilities fetched from the server win; they stay null until
                // GetSupportedFormatsAsync has succeeded at least once, and only then is the copy
                // stored with the default server settings skipped.
                var translationFormatCapabilities = mTranslationAPIWrapper?.ServiceTranslationFormatCapabilities;
                if (translationFormatCapabilities == null)
                {
                    var settings = CurrentSettings;
                    // Before LoadSettings, or without a default server, there is nothing to fall
                    // back on and null is returned.
                    if (settings == null)
                    {
                        return null;
                    }

                    var serverSettings = settings.GetDefaultServerSettings();
                    if (serverSettings == null)
                    {
                        return null;
                    }

                    translationFormatCapabilities = serverSettings.TranslationFormatCapabilities;
                }

                return translationFormatCapabilities;
            }
        }

        public Dictionary<string, KnownFileFormat> KnownFileFormats
        {
            get
            {
                // CurrentSettings is read without a null check, so this needs loaded settings; a
                // null list in the settings falls back to SettingsBase.DefaultKnownFileFormats.
                return CurrentSettings.KnownFileFormats ?? SettingsBase.DefaultKnownFileFormats;
            }
        }

        public TranslationFormat GetSupportedTranslationFormat(string inputExtension,
            Dictionary<string, KnownFileFormat> selectedKnownFileFormats = null)
        {
            // A caller-supplied dictionary replaces the configured one entirely, and the answer
            // also depends on whether the server's capabilities have been fetched yet.
            var knownFileFormats = selectedKnownFileFormats ?? KnownFileFormats;
            return FileTranslationPath.GetSupportedTranslationFormat(inputExtension, knownFileFormats,
                TranslationFormatCapabilies);
        }

        /// <summary>
        /// Create a logger provider according to CurrentSettings
        /// Considering LogLevel, logs are written in the user local settings path
        /// </summary>
        public SerilogLoggerProvider CreateLoggerProvider()
        {
            global::Serilog.LoggerConfiguration loggerConfiguration;
            // Each level of the application's own enum maps to the Serilog minimum level of the
            // same name; any other value falls back to Information.
            switch (CurrentSettings.LogLevel)
            {
                case FENRAVO.SerilogAbstraction.LogEventLevel.Verbose:
                    loggerConfiguration = new global::Serilog.LoggerConfiguration().MinimumLevel.Verbose();
                    break;
                case FENRAVO.SerilogAbstraction.LogEventLevel.Debug:
                    loggerConfiguration = new global::Serilog.LoggerConfiguration().MinimumLevel.Debug();
                    break;
                case FENRAVO.SerilogAbstraction.LogEventLevel.Information:
                    loggerConfiguration = new global::Serilog.LoggerConfiguration().MinimumLevel.Information();
                    break;
                case FENRAVO.SerilogAbstraction.LogEventLevel.Warning:
                    loggerConfiguration = new global::Serilog.LoggerConfiguration().MinimumLevel.Warning();
                    break;
                case FENRAVO.SerilogAbstraction.LogEventLevel.Error:
                    loggerConfiguration = new global::Serilog.LoggerConfiguration().MinimumLevel.Error();
                    break;
                case FENRAVO.SerilogAbstraction.LogEventLevel.Fatal:
                    loggerConfiguration = new global::Serilog.LoggerConfiguration().MinimumLevel.Fatal();
                    break;
                default:
                    loggerConfiguration = new global::Serilog.LoggerConfiguration().MinimumLevel.Information();
                    break;
            }

            // The doubled braces survive string.Format as a literal {Date}, which the rolling file
            // sink fills in, so an AppName of X gives one file per day named X.Log- followed by
            // the date under the Logs folder.
            var path = Path.Combine(SettingsPath.GetUserLocalProductSettingsPath(),
                string.Format("Logs\\{0}.Log-{{Date}}.txt", ApplicationInformations.AppName));
            // Each file is limited to 1024 * 1024 * 1024 bytes (1 GiB) and at most 31 files are
            // retained; ThreadId in the template comes from Enrich.WithThreadId.
            loggerConfiguration = loggerConfiguration
                .Enrich.WithThreadId()
                .WriteTo.RollingFile(path, outputTemplate: "{Timestamp:HH:mm:ss.fff} [{ThreadId}]\t {Level}\t{MethodImp}: {Message}{NewLine}{Exception}", fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: 31);
            return new SerilogLoggerProvider().WithDefaultLogger(loggerConfiguration.CreateLogger());
        }

        #region UserSettings and MachineSettings

        /// <summary>
        /// Set to true only by OnSettingsFileChanged and reset to false by LoadSettings and
        /// SaveSettings.
        /// </summary>
        private bool mShouldReloadSettings = false;

        /// <summary>
        /// Is true when User Settings file had changed outside,
        /// and those changes are different of CurrentSettings
        /// </summary>
        public bool ShouldReloadSettings
        {
            get => mShouldReloadSettings;
            set
            {
                // The event fires only on a real change, so repeated watcher notifications with
                // the same outcome stay silent.
                if (mShouldReloadSettings == value) return;

                mShouldReloadSettings = value;
                // When the watcher sets this, FileSystemWatcher invokes the handler on a
                // thread-pool thread, so subscribers may be called off the UI thread.
                RaiseShouldReloadSettingsChanged();
            }
        }

        public event EventHandler ShouldReloadSettingsChanged;

        protected void RaiseShouldReloadSettingsChanged()
        {
            ShouldReloadSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Assigning this raises no event, and LoadSettings assigns it silently too; callers that
        /// need CurrentSettingsChanged call RaiseCurrentSettingsChanged themselves.
        /// </summary>
        public TSettings CurrentSettings { get; set; }


        public event EventHandler CurrentSettingsChanged;

        public void RaiseCurrentSettingsChanged()
        {
            CurrentSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the legacy user settings location under the local application data folder; it is
        /// only ever used as the source of ImportOldUserSettings.
        /// </summary>
        private static string GetOldUserSettingsFileName()
        {
            var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // ReSharper disable once AssignNullToNotNullAttribute
            return Path.Combine(Path.Combine(localAppDataPath, "FENRAVO Desktop"),
                "FENRAVO.Desktop.User.settings");
        }

        /// <summary>
        /// Returns true only when the copy succeeded: an existing target with overwriteTo false, a
        /// missing source or a copy exception each give false. A failed delete after a good copy is
        /// only logged and still returns true.
        /// </summary>
        private static bool CopyFile(string from, string to, bool tryToDeleteFrom, bool overwriteTo)
        {
            if (!overwriteTo && File.Exists(to)) return false;

            if (!File.Exists(from))
            {
                Logger.Warning($"Unable to copy file: from:\"{from}\" doesn't exist");
                return false;
            }

            try
            {
                // The target directory is created first because File.Copy does not create missing
                // folders.
                var dirName = Path.GetDirectoryName(to);
                if (dirName != null)
                    Directory.CreateDirectory(dirName);

                File.Copy(from, to, overwriteTo);
                if (tryToDeleteFrom)
                {
                    try
                    {
                        File.Delete(from);
                    }
                    catch (Exception exception)
                    {
                        Logger.Warning(exception, $"Unable to delete from:\"{from}\"");
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"Unable to copy file (from:\"{@from}\" to:\"{to}\")");
            }

            return false;
        }

        public bool ImportOldUserSettings()
        {
            // Moves the legacy file into the new location but never overwrites an existing user
            // file; it does not reload anything, so LoadSettings must follow for the import to
            // take effect.
            return CopyFile(GetOldUserSettingsFileName(), mUserSettingsFileName, true, false);
        }

        private const string FileNameToImportAsMachineSettings = ".override.FENRAVO.8.Translator.Machine.settings";
        /// <summary>
        /// Succeeds only if the override file in the given folder parses as JSON and converts to
        /// TSettings; any exception, including the one thrown when ReadJObject yields null and
        /// ToObject is called on it, is logged and gives false.
        /// </summary>
        public bool CanImportMachineSettings(string path)
        {
            var fileName = Path.Combine(path, FileNameToImportAsMachineSettings);
            try
            {
                JObject settings = SettingsFile<TSettings>.ReadJObject(fileName);
                settings.ToObject<TSettings>();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error while trying to import {fileName} as machine settings");
                return false;
            }
            return true;
        }

        public bool ImportMachineSettings(string path)
        {
            if (!CanImportMachineSettings(path))
                return false;

            // The file is validated, then copied over the machine settings file with overwrite on,
            // and the source is left in place.
            var fileName = Path.Combine(path, FileNameToImportAsMachineSettings);
            Logger.Information($"Importing external file {fileName} as machine settings");
            return CopyFile(fileName, mMachineSettingsFilename, false, true);
        }

        /// <summary>
        /// Write time of the user file as last read or written by this object;
        /// OnSettingsFileChanged ignores events whose write time still matches it.
        /// </summary>
        private DateTime mUserSettingsLastRead = DateTime.MinValue;

        /// <summary>
        /// Returns false without touching CurrentSettings when the machine file reads as null or
        /// the merged settings cannot be built, and in the first case no watcher is installed. The
        /// watcher and read-only steps log their own failures and let loading continue.
        /// </summary>
        public virtual bool LoadSettings()
        {
            mMachineSettingsJObject = SettingsFile<TSettings>.ReadJObject(mMachineSettingsFilename);
            mUserSettingsJObject = SettingsFile<TSettings>.ReadJObject(mUserSettingsFileName);
            mUserSettingsLastRead = File.GetLastWriteTime(mUserSettingsFileName);
            // Both JObjects were just re-read, so any pending reload flag is out of date.
            ShouldReloadSettings = false;
            if (mMachineSettingsJObject == null)
                return false;
            try
            {
                // A previous watcher is stopped, unhooked and disposed before a new one is
                // created, so calling LoadSettings again does not leave two handlers reacting to
                // the same file, nor the old watcher's handle open.
                if (mSettingsFileWatcher != null)
                {
                    mSettingsFileWatcher.EnableRaisingEvents = false;
                    mSettingsFileWatcher.Changed -= OnSettingsFileChanged;
                    mSettingsFileWatcher.Dispose();
                }

                var localSettingsDirectory = Path.GetDirectoryName(mUserSettingsFileName);
                if (!string.IsNullOrWhiteSpace(localSettingsDirectory))
                {
                    // The directory must exist before FileSystemWatcher is given it as Path.
                    Directory.CreateDirectory(localSettingsDirectory);
                    mSettingsFileWatcher = new FileSystemWatcher()
                    {
                        Path = localSettingsDirectory,
                        Filter = Path.GetFileName(mUserSettingsFileName),
                        EnableRaisingEvents = true,
                    };
                    mSettingsFileWatcher.Changed += OnSettingsFileChanged;
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error while trying to install a FileSystemWatcher to user settings");
            }

            try
            {
                // We must mark every server in machine settings as ReadOnly.
                var serversInMachineSettings = mMachineSettingsJObject.SelectToken("Servers").Cast<JProperty>();
                foreach (var server in serversInMachineSettings)
                {
                    // The flag is added to the cached machine JObject, so it is also present when
                    // SaveSettings later subtracts machine values from the user values.
                    server.Value["IsReadOnly"] = new JValue(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error while trying to set IsReadOnly to true on each server of machine settings");
            }
            // Both the merge result and the deserialization below must succeed for CurrentSettings
            // to be replaced.
            var mergedJObject = SettingsFile<TSettings>.Merge(mMachineSettingsJObject, mUserSettingsJObject);
            if (mergedJObject != null)
            {
                try
                {
                    
                    CurrentSettings = mergedJObject.ToObject<TSettings>();
                }
                catch (Newtonsoft.Json.JsonReaderException ex)
                {
                    // The merged result contains rubbish. I could be due to path as value
                    Logger.Error(ex, "Error while trying to deserialize merged settings (megded json is not a valid setting)");
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error while trying to deserialize merged settings");
                    return false;
                }
            }
            else
            {
                Logger.Error("Merged settings are null");
                return false;
            }

            if (CurrentSettings.UILanguage == null)
            {
                CurrentSettings.UILanguage = mDefaultLocalizationlanguage;
            }

            return true;
        }

        private void OnSettingsFileChanged(object sender, FileSystemEventArgs e)
        {
            // A single save can raise several Changed events; comparing the write time with the
            // last known one drops those already handled.
            var newWriteTime = File.GetLastWriteTime(mUserSettingsFileName);

            if (newWriteTime != mUserSettingsLastRead)
            {
                JObject newUserSettingsJObject;
                try
                {
                    // Events are switched off while reading so that further notifications for the
                    // same write do not re-enter this handler; the finally block turns them back
                    // on even if reading throws.
                    mSettingsFileWatcher.EnableRaisingEvents = false;
                    // The pause gives the writing process time to finish; a null read is retried
                    // once more after another 50 ms.
                    Thread.Sleep(50);
                    newUserSettingsJObject = SettingsFile<TSettings>.ReadJObject(mUserSettingsFileName);
                    if (newUserSettingsJObject == null)
                    {
                        Thread.Sleep(50);
                        newUserSettingsJObject = SettingsFile<TSettings>.ReadJObject(mUserSettingsFileName);
                    }

                    if (newUserSettingsJObject != null)
                    {
                        // Only a real difference in content raises the flag, so a save by another
                        // program that rewrites identical JSON leaves ShouldReloadSettings false.
                        if (!JToken.DeepEquals(newUserSettingsJObject, mUserSettingsJObject))
                        {
                            ShouldReloadSettings = true;
                        }
                        else
                        {
                            ShouldReloadSettings = false;
                        }
                        // The write time is recorded only after a successful read, so if both
                        // reads fail the next event for that write is still examined.
                        mUserSettingsLastRead = newWriteTime;
                    }
                }
                finally
                {
                    mSettingsFileWatcher.EnableRaisingEvents = true;
                }
            }
        }

        /// <summary>
        /// Needs a LoadSettings call that reached the watcher setup, since the watcher is used
        /// directly here. Returns true only when the file was actually written; exceptions from
        /// Save propagate after events are turned back on.
        /// </summary>
        public bool SaveSettings()
        {
            var currentUserSettingsJObject = (JObject)JToken.FromObject(CurrentSettings);
            // Removing machine values and nulls leaves only the user's own overrides, so later
            // machine changes still show through on the next merge.
            SettingsFile<TSettings>.Substract(currentUserSettingsJObject, mMachineSettingsJObject);
            SettingsFile<TSettings>.RemoveNull(currentUserSettingsJObject);

            if (!JToken.DeepEquals(mUserSettingsJObject, currentUserSettingsJObject))
            {
                try
                {
                    // Turning events off keeps this object's own write from being reported as an
                    // outside change.
                    mSettingsFileWatcher.EnableRaisingEvents = false;
                    SettingsFile<TSettings>.Save(mUserSettingsFileName, currentUserSettingsJObject);
                    // The saved JObject becomes the new baseline for both this comparison and the
                    // watcher's.
                    mUserSettingsJObject = currentUserSettingsJObject;
                    ShouldReloadSettings = false;
                    mUserSettingsLastRead = File.GetLastWriteTime(mUserSettingsFileName);
                }
                finally
                {
                    mSettingsFileWatcher.EnableRaisingEvents = true;
                }
                Logger.Debug("User settings file {FileName} updated", mUserSettingsFileName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Kept after loading so SaveSettings can subtract machine values without re-reading the
        /// file.
        /// </summary>
        private JObject mMachineSettingsJObject;
        /// <summary>
        /// The last user JSON read or saved; both SaveSettings and OnSettingsFileChanged compare
        /// new content against it.
        /// </summary>
        private JObject mUserSettingsJObject;
        private FileSystemWatcher mSettingsFileWatcher;
        #endregion

        #region Status
        public event EventHandler<Status> StatusChanged;

        private void RaiseStatusChanged(Status status)
        {
            StatusChanged?.Invoke(this, status);
        }

        /// <summary>
        /// Connects both wrappers to the default server, reads its languages and formats, then
        /// restores the stored TranslationOptions; StatusChanged tells the outcome. Settings must be
        /// loaded first.
        /// </summary>
        public async Task InitializeAsync(CancellationToken ct = default(CancellationToken))
        {
            // CurrentSettings is dereferenced directly, so LoadSettings must have succeeded before
            // this call.
            var serverSettings = CurrentSettings.GetDefaultServerSettings();
            if (serverSettings == null)
            {
                RaiseStatusChanged(Status.FromErrorMessage(Resources.You_must_first_select_a_default_server));
                return;
            }

            try
            {
                // One service instance is shared by both wrappers, so lookup language detection
                // goes to the same server as translation.
                var translationAPIService = new TranslationAPIServiceEx(serverSettings);
                mTranslationAPIWrapper.TranslationAPIService = translationAPIService;
                mLookupAPIWrapper.TranslationAPIService = translationAPIService;
                mLookupAPIWrapper.LookupAPIService = new LookupAPIService(serverSettings);
                // SupportedLanguages is assigned before TranslationOptions so the options setter
                // can check the language pair against the server's list.
                SupportedLanguages = await mTranslationAPIWrapper.GetPropertiesAsync(ct, ProfilesSort.NoSort);
                // This call logs and swallows its own errors, so a failure to fetch formats does
                // not change the reported status.
                await mTranslationAPIWrapper.GetSupportedFormatsAsync(ct);
                // If the stored options equal the ones already held, the setter returns at once
                // and the status on them is not recomputed.
                TranslationOptions = CurrentSettings.TranslationOptions;
                RaiseStatusChanged(Status.Ok);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Unable to initialize with server {Server}", serverSettings.Url);
                RaiseStatusChanged(Status.FromException(exception));
            }
        }
        #endregion

        #region SupportedLanguages
        private LanguagePairWithProfiles[] mSupportedLanguages;

        public LanguagePairWithProfiles[] SupportedLanguages
        {
            get { return mSupportedLanguages; }
            // Raises SupportedLanguagesChanged on every assignment, even when the same array is
            // set again.
            private set
            {
                mSupportedLanguages = value;
                RaiseSupportedLanguagesChanged();
            }
        }

        public event EventHandler<LanguagePairWithProfiles[]> SupportedLanguagesChanged;

        private void RaiseSupportedLanguagesChanged()
        {
            SupportedLanguagesChanged?.Invoke(this, SupportedLanguages);
        }
        #endregion

        #region TranslationOptions
        private TranslationOptions mTranslationOptions;

        public TranslationOptions TranslationOptions
        {
            get { return mTranslationOptions; }
            set
            {
                // Equal options end the setter early, so no event is raised and CurrentSettings is
                // not touched.
                if (Equals(mTranslationOptions, value)) return;

                // With a language list known, a copy of the options is stored carrying a status:
                // if en to fr is among the compatible pairs, en to fr becomes
                // SupportedLanguagesAreSet, while a pair not found gets
                // SupportedLanguagesAreNotInitialized and the wrapper's CanTranslate turns false.
                if (mSupportedLanguages != null && value != null)
                {
                    var pair = mSupportedLanguages.GetCompatiblePair(value.SourceLanguage, value.TargetLanguage);
                    mTranslationOptions = new TranslationOptions(value,
                        pair != null
                            ? TranslationOptionsStatus.SupportedLanguagesAreSet
                            : TranslationOptionsStatus.SupportedLanguagesAreNotInitialized);
                }
                else
                {
                    // Before InitializeAsync has fetched languages, or for null, the value is
                    // stored unchanged with whatever status it already carries.
                    mTranslationOptions = value;
                }
                // The options are copied into CurrentSettings so that the next SaveSettings
                // persists them.
                CurrentSettings.SetTranslationOptions(mTranslationOptions);
                RaiseTranslationOptionsChanged();
            }
        }

        public event EventHandler<TranslationOptions> TranslationOptionsChanged;

        private void RaiseTranslationOptionsChanged()
        {
            TranslationOptionsChanged?.Invoke(this, TranslationOptions);
        }
        #endregion

        public Task TranslationHistoryContainerInitialized { get; private set; }

        public ITranslationHistoryContainer TranslationHistoryContainer { get; private set; }

        /// <summary>
        /// The returned task completes when OpenAsync does; the purge runs as a continuation and
        /// the returned task does not wait for it.
        /// </summary>
        public Task InitializeTranslationHistoryContainerAsync()
        {
            TranslationHistoryContainer =
                new SQLiteAsyncTranslationHistoryContainer(CurrentSettings.DelayBeforeTranslationHistoryPurgeInDays);
            var databaseFileName = Path.Combine(SettingsPath.GetUserLocalProductSettingsPath(),
                "TranslationHistoryItems.db");
            TranslationHistoryContainerInitialized = TranslationHistoryContainer.OpenAsync(databaseFileName);
            // ContinueWith without options runs the purge whether the open succeeded or faulted.
            TranslationHistoryContainerInitialized.ContinueWith(PurgeAsync);
            return TranslationHistoryContainerInitialized;
        }

        /// <summary>
        /// The antecedent task is ignored; the purge uses the delay in days passed to the
        /// container's constructor.
        /// </summary>
        private async Task PurgeAsync(Task task)
        {
            await TranslationHistoryContainer.PurgeAsync();
        }

        /// <summary>
        /// Implements ITranslationAPIEx by forwarding each call to the shared service and supplying
        /// the behavior's current TranslationOptions.
        /// </summary>
        class TranslationAPIWrapper : ITranslationAPIEx
        {
            private readonly DesktopBehaviorBase<TSettings> mBehavior;
            public string[] DefaultFileTranslationOptions { get; set; }

            public TranslationAPIServiceEx TranslationAPIService { get; set; }

            public TranslationAPIWrapper(DesktopBehaviorBase<TSettings> behavior)
            {
                mBehavior = behavior;
            }

            /// <summary>
            /// True only when the options setter found the source and target among the server's
            /// compatible pairs.
            /// </summary>
            public bool CanTranslate =>
                mBehavior?.TranslationOptions?.Status == TranslationOptionsStatus.SupportedLanguagesAreSet;

            public TranslationOptions TranslationOptions => mBehavior?.TranslationOptions;

            /// <summary>
            /// Read from the default server settings on every access, so it follows settings
            /// changes without reinitializing.
            /// </summary>
            public int? RequestMaxRawBodyLengthInKB =>
                mBehavior?.CurrentSettings?.GetDefaultServerSettings()?.RequestMaxRawBodyLengthInKB;

            public TranslationFormatCapability[] ServiceTranslationFormatCapabilities { get; private set; }

            /// <summary>
            /// On failure the error is logged and the previous value is returned, null on a first
            /// failure, which makes TranslationFormatCapabilies fall back to the settings.
            /// </summary>
            public async Task<TranslationFormatCapability[]> GetSupportedFormatsAsync(CancellationToken ct)
            {
                try
                {
                    ServiceTranslationFormatCapabilities = await TranslationAPIService.GetSupportedFormatsAsync(ct);

                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "SupportedFormatsAsync Failed for {@server}", TranslationAPIService);
                }

                return ServiceTranslationFormatCapabilities;
            }


            public async Task<LanguagePairWithProfiles[]> GetPropertiesAsync(CancellationToken ct,
                ProfilesSort sortProfiles)
            {
                return await TranslationAPIService.GetPropertiesAsync(ct, sortProfiles, true, true);
            }

           public async Task<string> TranslateAsync(string textSource, CancellationToken token,
                string format = null)
            {
                // This overload alone refuses to run without a default server name and throws an
                // APIException with the localized message.
                if (string.IsNullOrEmpty(mBehavior.CurrentSettings.DefaultServerName))
                {
                    throw new APIException(Resources.You_must_first_select_a_default_server);
                }

                return await TranslationAPIService.TranslateAsync(mBehavior.TranslationOptions, textSource, token,
                    format);
            }

            public async Task<string[]> TranslateAsync(string[] textSource, CancellationToken token,
                string format = null)
            {
                return await TranslationAPIService.TranslateAsync(mBehavior.TranslationOptions, textSource, token, format);
            }

            public async Task<TranslationResponse> TranslateExAsync(string textSource, CancellationToken token,
                string format = null)
            {
                return await TranslationAPIService.TranslateExAsync(mBehavior.TranslationOptions, textSource, token, format);
            }

            public async Task<TranslationResponse[]> TranslateExAsync(string[] textSource, CancellationToken token,
                string format = null)
            {
                return await TranslationAPIService.TranslateExAsync(mBehavior.TranslationOptions, textSource, token, format);
            }

            public async Task<string> SendFeedbackAsync(TranslationFeedback feedback,
                CancellationToken token = default(CancellationToken))
            {
                return await TranslationAPIService.SendfeedbackAsync(feedback, token);
            }

            public async Task<TranslationWithHtmlAnnotatedResult> TranslateWithHtmlAnnotationsAsync(string sourceText,
                CancellationToken ct)
            {
                return await TranslationAPIService.TranslateWithHtmlAnnotationsAsync(mBehavior.TranslationOptions, sourceText,
                    ct);
            }

            /// <summary>
            /// Passed straight from the service; TranslateFileAsync treats only true as permission
            /// for the asynchronous path.
            /// </summary>
            public bool? CanTranslateFileAsync => TranslationAPIService.CanTranslateFileAsync;

            public async Task<FileTranslationResult> TranslateFileAsync(Stream inputStream, string format,
                CancellationToken ct,
                bool shouldBeAsync = false, IProgress<AsyncFileTranslationProgression> progressionMonitor = null,
                int statusRefreshPeriodicity = 1000, string[] options = null)
            {
                FileTranslationResult fileTranslationResult;

                // The asynchronous server path is taken only when the caller asks for it and the
                // service reports exactly true. Otherwise the synchronous request is used, which
                // does not receive progressionMonitor or statusRefreshPeriodicity.
                if (shouldBeAsync && TranslationAPIService.CanTranslateFileAsync == true)
                {
                    fileTranslationResult =
                        await
                            TranslationAPIService.TranslateFileAsyncroniouslyAsync(mBehavior.TranslationOptions,
                                inputStream, format, ct, progressionMonitor, statusRefreshPeriodicity,
                                options ?? DefaultFileTranslationOptions);
                }
                else
                {
                    fileTranslationResult =
                        await
                            TranslationAPIService.TranslateFileAsync(mBehavior.TranslationOptions, inputStream, format, ct,
                                options ?? DefaultFileTranslationOptions);
                }
                return fileTranslationResult;
            }
            public override string ToString()
            {
                return TranslationAPIService.ToString();
            }
        }

        /// <summary>
        /// Implements ILookupAPI; it also holds the translation service so that an auto source
        /// language can be resolved before the lookup.
        /// </summary>
        class LookupAPIWrapper : ILookupAPI
        {
            private readonly DesktopBehaviorBase<TSettings> mBehavior;

            public TranslationAPIServiceEx TranslationAPIService { get; set; }

            public LookupAPIService LookupAPIService { get; set; }

            public LookupAPIWrapper(DesktopBehaviorBase<TSettings> behavior)
            {
                mBehavior = behavior;
            }

            public async Task<LanguagePair[]> GetSupportedLanguagesAsync()
            {
                return await LookupAPIService.SupportedLanguagesAsync();
            }

            public async Task<LookupMatch[]> LookupAsync(string term, CancellationToken ct)
            {
                // Uses the behavior's current language pair, so TranslationOptions must be set
                // before this overload is called.
                return await LookupAsync(mBehavior.TranslationOptions.SourceLanguage,
                    mBehavior.TranslationOptions.TargetLanguage,
                    term, ct);
            }

            public async Task<LookupMatch[]> LookupAsync(string source, string target, string term, CancellationToken ct)
            {
                // Auto detection is tried only when the translation service is set; without it,
                // auto is sent to the lookup service unchanged.
                if (source == "auto" && TranslationAPIService != null)
                {
                    var languageDetect = await TranslationAPIService.LanguageDetectAsync(term, ct);
                    if (!string.IsNullOrWhiteSpace(languageDetect))
                        source = languageDetect;
                    else
                    {
                        // When direct detection returns blank, a translation request is made just
                        // to read its DetectedLanguage; if that is also blank, source stays auto.
                        var translateEx = await TranslationAPIService.TranslateExAsync(new TranslationOptions(source, target), term, ct);
                        if (translateEx != null && !string.IsNullOrWhiteSpace(translateEx.DetectedLanguage))
                            source = translateEx.DetectedLanguage;
                    }
                }
                return await LookupAPIService.LookupAsync(source, target, term, ct);
            }

            public override string ToString()
            {
                return LookupAPIService.ToString();
            }
        }
        /// <summary>
        /// Checks a server without touching the wrappers or CurrentSettings, using a separate
        /// TranslationAPIService built from the given settings. ServerVersion is read only after
        /// GetPropertiesAsync has completed, and any exception reaches the caller.
        /// </summary>
        public static async Task<ServerProperties> TestParameters(ServerSettings serverSettings, CancellationToken ct)
        {
            TranslationAPIService translationAPI = new TranslationAPIService(serverSettings);

            var supportedLanguages = await translationAPI.GetPropertiesAsync(ct, ProfilesSort.NoSort, false, false);
            return new ServerProperties(translationAPI.ServerVersion, supportedLanguages);
        }
    }
}
