using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FENRAVO.Common;
using FENRAVO.Common.Apps;
using FENRAVO.Common.Hooks.Events;
using FENRAVO.Common.Hooks.Modules.Keyboard.Shortcut;
using FENRAVO.Common.Hooks.Modules.Mouse.Stop;
using FENRAVO.OmniTranslator.Service.Modules;
using FENRAVO.OmniTranslator.Service.Modules.Automation;
using FENRAVO.OmniTranslator.Service.Modules.OCR;
using FENRAVO.OmniTranslator.Service.Properties;
using FENRAVO.SerilogAbstraction;
using FENRAVO.WpfApp.Common;
using UIAutomationClient;

namespace FENRAVO.OmniTranslator.Service.ViewModel
{
    /// <summary>
    /// While the translator is on, each pointer rest reads the texts under the pointer (UI
    /// Automation and/or the OCR tool, as the automation rules say), shows them as OriginalText
    /// and their translations as TranslatedTexts. A new rest cancels the work of the previous one.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private const int DefaultOcrGracePeriodInSeconds = 5;

        private readonly string mCacheOcrPath;
        private volatile bool mIsActive;
        private CancellationTokenSource mCancellation = new CancellationTokenSource();
        private string mOriginalText = Resources.MainViewModel_DefaultMessage;
        private string[] mTranslatedTexts = new string[0];

        public MainViewModel(KeyboardHotKeyModule mainHotKey, MouseStopModule mouseStopModule, DesktopBehavior behavior, string cacheOcrPath)
        {
            Behavior = behavior;
            mCacheOcrPath = cacheOcrPath;

            // The hotkey switches the translator on and off, as it does for OmniTranslatorManager;
            // without a hotkey it stays off.
            if (mainHotKey != null)
            {
                mainHotKey.HotKeyPressed += (sender, args) => SetActive(!mIsActive);
            }
            mouseStopModule.MouseStopped += OnMouseStopped;
        }

        public DesktopBehavior Behavior { get; }

        public string OriginalText
        {
            get => mOriginalText;
            private set
            {
                mOriginalText = value;
                RaisePropertyChanged(nameof(OriginalText));
            }
        }

        /// <summary>
        /// One translation per text of OriginalText, in the same order.
        /// </summary>
        public string[] TranslatedTexts
        {
            get => mTranslatedTexts;
            private set
            {
                mTranslatedTexts = value;
                RaisePropertyChanged(nameof(TranslatedTexts));
            }
        }

        /// <summary>
        /// Raised when texts were found under the pointer, before they are translated.
        /// </summary>
        public event EventHandler Detected;

        private void SetActive(bool isActive)
        {
            mIsActive = isActive;
            CancelPrevious();
            if (isActive)
            {
                OriginalText = Resources.MainViewModel_DefaultMessage;
                TranslatedTexts = new string[0];
            }
        }

        private CancellationToken CancelPrevious()
        {
            var cancellation = new CancellationTokenSource();
            Interlocked.Exchange(ref mCancellation, cancellation).Cancel();
            return cancellation.Token;
        }

        private async void OnMouseStopped(object sender, MouseStopEventArgs e)
        {
            if (!mIsActive)
            {
                return;
            }

            CancellationToken token = CancelPrevious();
            try
            {
                IUIAutomationElement element = AutomationElementHelpers.GetElementFromPoint(e.Position);
                AutomationDisplayMode mode = AutomationRulesManager.Instance.GetAutomationDisplayMode(element);
                if (mode == AutomationDisplayMode.None)
                {
                    OriginalText = Resources.MainViewModel_NoElementCanBeStranslated;
                    TranslatedTexts = new string[0];
                    return;
                }

                List<string> texts = await ExtractTextsAsync(element, mode, e.LastPositions, token);
                await ShowAndTranslateAsync(texts, token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "MainViewModel: detection failed at {position}", e.Position);
            }
        }

        private async Task<List<string>> ExtractTextsAsync(IUIAutomationElement element, AutomationDisplayMode mode, Point[] lastPositions, CancellationToken token)
        {
            bool drawVisualCue = Behavior.CurrentSettings.OmniTranslator.DrawVisualCue.GetValueOrDefault();

            var datas = new Dictionary<string, string>();
            if (mode != AutomationDisplayMode.OCR)
            {
                datas = AutomationElementHelpers.ExtractDatas(element, drawVisualCue);
                // The id tells elements apart; it is no text to show.
                datas.Remove(AutomationElementPropertiesName.Id);
            }

            bool useOcr = mode == AutomationDisplayMode.OCR || mode == AutomationDisplayMode.UiAutomationAndOCR ||
                          (mode == AutomationDisplayMode.OCRIfUiAutomationIsEmpty && datas.Count == 0);
            if (useOcr && Behavior.OCRAvailable)
            {
                OCRSettings ocr = Behavior.CurrentSettings.OmniTranslator.OCR;
                var engine = new OcrEngine(Behavior.OCRToolCompleteFileName, mCacheOcrPath, ocr.ToolParams, Behavior.IsDebugMode, "OmniTranslator");
                // Without an element the engine captures the window under the pointer.
                Rectangle bound = element == null ? Rectangle.Empty : AutomationElementHelpers.GetBoundingRectangle(element);
                string ocrText = await engine.RecognizeTextAsync(bound, lastPositions, Behavior.TranslationOptions?.SourceLanguage,
                    (ocr.GracePeriod ?? DefaultOcrGracePeriodInSeconds) * 1000, drawVisualCue, token);
                if (!string.IsNullOrWhiteSpace(ocrText))
                {
                    datas[AutomationElementPropertiesName.OcrText] = ocrText;
                }
            }

            return datas.Values.Distinct().ToList();
        }

        /// <summary>
        /// Shows the texts (or the no-data message) and translates them through
        /// Behavior.TranslationAPI; a failed translation shows its error in place of the
        /// translations.
        /// </summary>
        public async Task ShowAndTranslateAsync(IList<string> texts, CancellationToken token)
        {
            TranslatedTexts = new string[0];
            if (texts.Count == 0)
            {
                OriginalText = Resources.MainViewModel_NoDataDectected;
                return;
            }

            OriginalText = string.Join(Environment.NewLine + Environment.NewLine, texts);
            Detected?.Invoke(this, EventArgs.Empty);

            string[] translations;
            try
            {
                translations = await Behavior.TranslationAPI.TranslateAsync(texts.ToArray(), token);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Logger.Error(ex, "MainViewModel: translation failed");
                translations = new[] { ex.GetInnerMostSignificantMessage() };
            }
            token.ThrowIfCancellationRequested();
            TranslatedTexts = translations;
        }
    }
}
