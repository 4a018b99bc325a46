/*
 * Shows source text in one WPF rich text box and its translation in another, translating paragraph
 * by paragraph through an injected translation service. Source edits mark paragraphs New or Dirty
 * and arm a delayed action; when it fires, or on an explicit command, TranslateAsync gathers the
 * paragraphs needing work, rebuilds the target tree when the layout no longer matches, and
 * TranslateByBlockAsync sends them one at a time, swapping each source and target paragraph for an
 * annotated one keyed by the paragraph's Tag id. SrcAnnotatedText and TgtAnnotatedText map
 * paragraph id, then segment or token id, to their pieces, which lets mouse and caret positions
 * highlight matching source and target text and raise lookup events. One cancellation token source
 * and the DuringTranslation flag keep a second run from starting while one is active, and an edit
 * made during a run cancels it. A separate edit mode swaps in an editable copy of the target, used
 * for clipboard copies and feedback.
 */
namespace FENRAVO.TranslationAPI.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    using FENRAVO.Common;
    using FENRAVO.Common.APIService;
    using static FENRAVO.Common.LCSDiff;
    using FENRAVO.TranslationAPI.Controls.AnnonatedText;
    using FENRAVO.TranslationAPI.Controls.Events;
    using FENRAVO.TranslationAPI.Controls.Helpers;
    using FENRAVO.TranslationAPI.Data;
    using FENRAVO.TranslationAPI.Multipart;
    using FENRAVO.WpfApp.Common;

    public partial class TranslationPanel
    {
        /// <summary>
        /// Brushes that RefreshTargetBlock puts on a target paragraph by outcome: Tomato with
        /// translucent black text for Error, light yellow with fainter text for Cancel, and a
        /// transparent background with opaque black text for Success.
        /// </summary>
        private static readonly SolidColorBrush sErrorBackgroundBrush = new SolidColorBrush(Colors.Tomato);

        private static readonly SolidColorBrush sErrorForegroundBrush = new SolidColorBrush(new Color { A = 200, R = 0, G = 0, B = 0 });

        private static readonly SolidColorBrush sCancelBackground = new SolidColorBrush(Colors.LightYellow);

        private static readonly SolidColorBrush sCancelForeground = new SolidColorBrush(new Color { A = 100, R = 0, G = 0, B = 0 });

        private static readonly SolidColorBrush sSuccessBackground = new SolidColorBrush(Colors.Transparent);

        private static readonly SolidColorBrush sSuccessForeground = new SolidColorBrush(new Color { A = 255, R = 0, G = 0, B = 0 });

        /// <summary>
        /// Colours of the two InlineHighlighter instances below: the token under the mouse is shown
        /// in yellow and its enclosing segment in light grey.
        /// </summary>
        private static readonly Color sTokenHighlightedColor = Colors.Yellow;
        private static readonly Color sSegmentHighlightedColor = Color.FromRgb(216, 216, 216); // quite white grey

        /// <summary>
        /// Set by InitializeAsync and read without a null check by TranslateAsync, so
        /// InitializeAsync has to run before any translation is requested.
        /// </summary>
        private ITranslationAPIEx mTranslationService;
        /// <summary>
        /// Delayed call to TranslateWithoutForcingAsync; Register arms it and Cancel stops it. It
        /// stays null when InitializeAsync gets no delay, which is why every use goes through the
        /// null-conditional operator.
        /// </summary>
        private WPFDifferedAction mDifferedTranslation;
        /// <summary>
        /// Raised by RefreshSourceBlock around its own paragraph replacement, so
        /// OnSourceTextChanged takes that change as the panel's own and does not cancel the run as
        /// it would for a user edit.
        /// </summary>
        private bool mSkipTextChanged;
        /// <summary>
        /// Error text of the last failed paragraph; written by the continuation in
        /// TranslateByBlockAsync and read by the UI callback it dispatches.
        /// </summary>
        private AnnotatedText mErrorText;
        /// <summary>
        /// Text written into the target paragraph when a run is cancelled: "Cancelled by user" from
        /// CancelTranslation, an empty string from PostponeTranslation, which makes the cancel
        /// handler write nothing.
        /// </summary>
        private string mCancellationMessage;
        /// <summary>
        /// Replaced by a new source at the start of each TranslateAsync run; cancelling it stops
        /// the paragraph loop in TranslateByBlockAsync.
        /// </summary>
        private CancellationTokenSource mTranslationCancellationTokenSource;
        /// <summary>
        /// Raised when SetTargetText replaces the whole target with one untagged message paragraph,
        /// so the next run rebuilds the target paragraphs to mirror the source before filling them.
        /// </summary>
        private bool mMustRebuildTargetTree;
        /// <summary>
        /// Template scroll viewers found by name at load time, or on first entry to edit mode for
        /// the edited box; when a lookup finds nothing, no scroll handler is attached for that box.
        /// </summary>
        private ScrollViewer mSrcScrollViewer;
        private ScrollViewer mTgtScrollViewer;
        private ScrollViewer mEditedTgtScrollViewer;
        /// <summary>
        /// Set while one viewer is being scrolled to follow another, so the ScrollChanged that this
        /// raises on the other viewer returns at once instead of scrolling back.
        /// </summary>
        private bool mPreventScrollhandlingRecursion;
        private bool mDuringTranslation;
        private bool mShowTranslationCancellationPanel;
        private AnnotatedText mSrcAnnotatedText;
        private AnnotatedText mTgtAnnotatedText;
        /// <summary>
        /// The mouse-driven inline drives highlighting; the caret-driven one drives caret and
        /// lookup events.
        /// </summary>
        private Inline mCursorInline;
        private Inline mCaretInline;
        private bool mInTargetEdition;
        /// <summary>
        /// True once the edited target text changes; cleared when that text is copied or sent as
        /// feedback. While true, leaving edit mode asks the user for confirmation.
        /// </summary>
        private bool mCanLooseTargetModification;

        /// <summary>
        /// When true, spaces become no-break spaces before text goes to the service and are turned
        /// back afterwards.
        /// </summary>
        private bool mReplaceSpaceByNbsp = true;
        private readonly InlineHighlighter mTokenHighlighter = new InlineHighlighter(sTokenHighlightedColor);
        private readonly InlineHighlighter mSegmentHighlighter = new InlineHighlighter(sSegmentHighlightedColor);
        /// <summary>
        /// Hooks the paste filter so only plain text reaches the source box, focuses it, and starts
        /// with empty annotated texts so their maps exist before the first translation. Scroll
        /// viewers are looked up later in the Loaded handler, once the template parts exist.
        /// </summary>
        public TranslationPanel()
            : base()
        {
            this.InitializeComponent();
            RenderOptions.SetEdgeMode(this.mSrcRichTextBox, EdgeMode.Aliased);
            RenderOptions.SetEdgeMode(this.mTgtRichTextBox, EdgeMode.Aliased);
            DataObject.AddPastingHandler(this.mSrcRichTextBox, PasteHandler);
            this.mSrcRichTextBox.Focus();
            this.SrcAnnotatedText = new AnnotatedText();
            this.TgtAnnotatedText = new AnnotatedText();

            this.Loaded += this.TranslationPanel_OnLoaded;
        }

        /// <summary>
        /// Demander une traduction sans que ceci soit forcé à l'avance
        /// </summary>
        private void TranslateWithoutForcingAsync()
        {
            // Passes false, so only paragraphs whose state is Dirty, New, Cancel or Error are
            // sent.
            this.TranslateAsync(false);
        }

        /// <summary>
        /// Mirrors the last CanTranslate answer, which is true only while no run is active.
        /// </summary>
        public bool CanExecuteTranslate { get; private set; }
        /// <summary>
        /// Any previous delayed action is cancelled before being replaced, so an old delay cannot
        /// fire after reconfiguration. A null delay leaves automatic translation off and only
        /// explicit commands translate; a value of 500 builds a delayed action of 500 milliseconds.
        /// isRefresh starts a non-forced translation at once.
        /// </summary>
        public async Task InitializeAsync(
            ITranslationAPIEx translationService,
            int? automaticTranslationDelay,
            bool replaceSpaceByNbsp,
            bool isRefresh = false)
        {
            this.mReplaceSpaceByNbsp = replaceSpaceByNbsp;
            if (this.mDifferedTranslation != null)
            {
                this.mDifferedTranslation.Cancel();
                this.mDifferedTranslation = null;
            }
            this.mTranslationService = translationService;
            if (automaticTranslationDelay.HasValue)
            {
                this.mDifferedTranslation = new WPFDifferedAction(
                    this.TranslateWithoutForcingAsync,
                    TimeSpan.FromMilliseconds(automaticTranslationDelay.Value));
            }

            if (isRefresh)
            {
                this.TranslateAsync(false);
            }
        }

        public void SetSourceText(String text)
        {
            // Null, empty or whitespace-only text is ignored; otherwise the whole source becomes
            // one paragraph and a non-forced translation starts.
            if (!string.IsNullOrWhiteSpace(text))
            {
                this.mSrcRichTextBox.Document.Blocks.Clear();
                this.mSrcRichTextBox.Document.Blocks.Add(new Paragraph(new Run(text)));
                this.TranslateAsync(false);
            }
        }

        private void SetTargetText(string text)
        {
            // Used for whole-document messages such as errors; the new paragraph has no Tag and no
            // longer matches the source layout, hence the rebuild flag.
            this.mTgtRichTextBox.Document.Blocks.Clear();
            this.mTgtRichTextBox.Document.Blocks.Add(new Paragraph(new Run(text)));
            this.mMustRebuildTargetTree = true;
        }

        private void SetTargetText(string message, Exception exception)
        {
            // For example, a message "Translation terminated with error" and an innermost
            // exception message "Timeout" give "Translation terminated with error: Timeout"
            // followed by a newline.
            SetTargetText(string.Format("{0}: {1}{2}", message, exception.GetInnerMostSignificantMessage(), Environment.NewLine));
        }

        public void RefreshLanguageOptions()
        {
            // Forced, so every paragraph is sent again, including those already in Success state.
            TranslateAsync(true);
        }

        /// <summary>
        /// Reporte une traduction lors d'une modif dans interface
        /// </summary>
        private void PostponeTranslation()
        {
            // Only acts while a run is active. The empty message makes the cancel handler in
            // TranslateByBlockAsync leave the target paragraph untouched, and re-arming the
            // delayed action lets translation resume once typing pauses. Paragraphs left Cancel or
            // InProgress become Dirty so the next non-forced run picks them up.
            if (this.mDuringTranslation)
            {
                this.mCancellationMessage = "";
                this.mTranslationCancellationTokenSource?.Cancel();

                this.mDifferedTranslation?.Register();
                // set every block to "dirty" status if cancelled or in progress.
                foreach (var block in this.mSrcRichTextBox.Document.Blocks)
                {
                    if (block.GetTranslationState() == BlockState.Cancel || block.GetTranslationState() == BlockState.InProgress)
                    {
                        block.SetTranslationState(BlockState.Dirty);
                    }
                }

                // Through the setter, so the progress bar is hidden and a later start is seen
                // as a change.
                this.DuringTranslation = false;
            }
        }

        private void TranslationPanel_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Arms the delayed action so a configured automatic translation runs once the panel
            // has loaded.
            this.mDifferedTranslation?.Register();

            // PART_ContentHost is the scroll viewer inside the rich text box template; scroll
            // syncing only works when it is found.
            this.mSrcScrollViewer = this.mSrcRichTextBox.FindChild<ScrollViewer>("PART_ContentHost");
            if (this.mSrcScrollViewer != null)
            {
                this.mSrcScrollViewer.ScrollChanged += new ScrollChangedEventHandler(srcScrollViewer_ScrollChanged);
            }

            this.mTgtScrollViewer = this.mTgtRichTextBox.FindChild<ScrollViewer>("PART_ContentHost");
            if (this.mTgtScrollViewer != null)
            {
                this.mTgtScrollViewer.ScrollChanged += mTgtScrollViewer_ScrollChanged;
            }
        }

        private void srcScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.mPreventScrollhandlingRecursion)
            {
                return;
            }

            try
            {
                this.mPreventScrollhandlingRecursion = true;
                // In edit mode the visible target is the edited box, so source scrolling follows
                // that viewer instead of the hidden one.
                if (this.mInTargetEdition)
                {
                    this.SyncScrollViewers(this.mSrcScrollViewer, this.mEditedTgtScrollViewer);
                }
                else
                {
                    this.SyncScrollViewers(this.mSrcScrollViewer, this.mTgtScrollViewer);
                }
            }
            catch (System.Exception)
            {

            }
            finally
            {
                // Cleared in finally so a failing sync cannot leave every later scroll event
                // ignored.
                this.mPreventScrollhandlingRecursion = false;
            }
        }

        private void mTgtScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.mPreventScrollhandlingRecursion)
            {
                return;
            }

            try
            {
                this.mPreventScrollhandlingRecursion = true;
                // Target to source only; the edited viewer has its own handler below.
                this.SyncScrollViewers(this.mTgtScrollViewer, this.mSrcScrollViewer);
            }
            catch (System.Exception)
            {

            }
            finally
            {
                this.mPreventScrollhandlingRecursion = false;
            }
        }

        private void mEditedTgtScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.mPreventScrollhandlingRecursion)
            {
                return;
            }

            try
            {
                this.mPreventScrollhandlingRecursion = true;
                this.SyncScrollViewers(this.mEditedTgtScrollViewer, this.mSrcScrollViewer);
            }
            catch (System.Exception)
            {

            }
            finally
            {
                this.mPreventScrollhandlingRecursion = false;
            }
        }

        private void SyncScrollViewers(ScrollViewer source, ScrollViewer target)
        {
            // Scrolls proportionally to the content heights: a source extent of 1000 at offset 200
            // against a target extent of 500 gives a ratio of 0.5 and a target offset of 100. A
            // zero source extent uses a ratio of 1 rather than dividing by zero.
            var ratio = source.ExtentHeight == 0 ? 1.0 : (target.ExtentHeight / source.ExtentHeight);
            target.ScrollToVerticalOffset(source.VerticalOffset * ratio);
        }

        private void OnSourceTextChanged(object sender, TextChangedEventArgs e)
        {
            // A change while the skip flag is set and with fewer than two entries is the panel's
            // own paragraph replacement; the flag is consumed and nothing else happens. Any other
            // change cancels a running translation first.
            if (e.Changes.Count > 0)
            {
                if (this.mSkipTextChanged && e.Changes.Count < 2)
                {
                    this.mSkipTextChanged = false;
                    return;
                }
                this.PostponeTranslation();
                var currentCaret = this.mSrcRichTextBox.CaretPosition;

                // Finds the paragraph strictly containing the caret, so a caret exactly on a
                // paragraph boundary matches none and no state changes are made.
                var block = this.mSrcRichTextBox.Document.Blocks.FirstOrDefault(x => x.ContentStart.CompareTo(currentCaret) == -1 && x.ContentEnd.CompareTo(currentCaret) == 1);
                if (block != null)
                {
                    var updateInsertAfter = false;

                    // Two adjacent paragraphs sharing a Tag have lost distinct ids. Walking back,
                    // each duplicate gets a fresh Guid, becomes New, marks its predecessor Dirty
                    // and records the predecessor's id as its insert-after anchor; from the second
                    // step on, the paragraph after it is re-pointed to the new id. With A, B, C
                    // all tagged x and the caret in C: C becomes z after x, then B becomes y after
                    // x and C is re-pointed to y; A has no predecessor and keeps x.
                    while (
                        block.PreviousBlock != null &&
                        block.PreviousBlock.Tag != null &&
                        block.Tag != null && string.Equals(block.PreviousBlock.Tag.ToString(), block.Tag.ToString()))
                    {
                        block.Tag = Guid.NewGuid().ToString();
                        this.UpdateBlockState(block, BlockState.New);
                        this.UpdateBlockState(block.PreviousBlock, BlockState.Dirty);
                        block.SetInsertAfterId(block.PreviousBlock.Tag.ToString());

                        if (updateInsertAfter)
                        {
                            block.NextBlock.SetInsertAfterId(block.Tag.ToString());
                        }

                        block = block.PreviousBlock;
                        updateInsertAfter = true;
                    }

                    // When no duplicate was found the edited paragraph keeps its id: one never
                    // translated stays New, any other becomes Dirty, and both calls refresh its
                    // background.
                    if (!updateInsertAfter)
                    {
                        if (block.GetTranslationState() != BlockState.New)
                        {
                            this.UpdateBlockState(block, BlockState.Dirty);
                        }
                        else
                        {
                            this.UpdateBlockState(block, BlockState.New);
                        }
                    }

                    // Mark as dirty the target blocks that don't exist in source
                    foreach (var targetBlock in this.mTgtRichTextBox.Document.Blocks)
                    {
                        // Matched by Tag, so target paragraphs whose id no longer appears in the
                        // source, such as deleted or renamed ones, get the Dirty look too.
                        if (!this.mSrcRichTextBox.Document.Blocks.Any(b => object.Equals(b.Tag, targetBlock.Tag)))
                        {
                            this.UpdateBlockState(targetBlock, BlockState.Dirty);
                        }
                    }
                }

                if (this.mDuringTranslation == false)
                {
                    // An emptied source clears the target at once without calling the service;
                    // otherwise the delayed action is armed to translate after the pause.
                    if (this.mSrcRichTextBox.IsEmpty())
                    {
                        this.mTgtRichTextBox.Document.Blocks.Clear();
                    }
                    else
                    {
                        this.mDifferedTranslation?.Register();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the state only on the given block, while the visual effect is applied both to it
        /// and to the target paragraph with the same Tag. A null block is ignored.
        /// </summary>
        private void UpdateBlockState(Block block, BlockState state)
        {
            if (block == null)
            {
                return;
            }

            block.SetTranslationState(state);

            this.SetVisualEffectsForBlock(block, state);

            var targetBlock = this.mTgtRichTextBox.Document.Blocks.FirstOrDefault(b => object.Equals(b.Tag, block.Tag));
            if (targetBlock != null)
            {
                this.SetVisualEffectsForBlock(targetBlock, state);
            }
        }

        private void SetVisualEffectsForBlock(Block block, BlockState state)
        {
            if (block == null)
            {
                return;
            }

            // Add visuals effects according to the state of the block
            switch (state)
            {
                case BlockState.New:
                    block.Background = Brushes.AliceBlue;
                    break;
                case BlockState.Dirty:
                    block.Background = Brushes.AliceBlue;
                    break;
                case BlockState.InProgress:
                case BlockState.Cancel:
                case BlockState.Error:
                case BlockState.Success:
                    break;
            }
        }

        public void DebugBlocks(IEnumerable<Block> blocks)
        {
        }

        /// <summary>
        /// True stacks the two panes, source in row 0 and target in row 1, each spanning both
        /// columns; false places them side by side in columns 0 and 1, each spanning both rows.
        /// </summary>
        public void UpdateLayout(Boolean isHorizontal)
        {
            if (isHorizontal)
            {
                this.mSrContentControl.SetValue(Grid.RowProperty, 0);
                this.mSrContentControl.SetValue(Grid.RowSpanProperty, 1);
                this.mSrContentControl.SetValue(Grid.ColumnProperty, 0);
                this.mSrContentControl.SetValue(Grid.ColumnSpanProperty, 2);

                this.mTgtContentControl.SetValue(Grid.RowProperty, 1);
                this.mTgtContentControl.SetValue(Grid.RowSpanProperty, 1);
                this.mTgtContentControl.SetValue(Grid.ColumnProperty, 0);
                this.mTgtContentControl.SetValue(Grid.ColumnSpanProperty, 2);
            }
            else
            {
                this.mSrContentControl.SetValue(Grid.RowProperty, 0);
                this.mSrContentControl.SetValue(Grid.RowSpanProperty, 2);
                this.mSrContentControl.SetValue(Grid.ColumnProperty, 0);
                this.mSrContentControl.SetValue(Grid.ColumnSpanProperty, 1);

                this.mTgtContentControl.SetValue(Grid.RowProperty, 0);
                this.mTgtContentControl.SetValue(Grid.RowSpanProperty, 2);
                this.mTgtContentControl.SetValue(Grid.ColumnProperty, 1);
                this.mTgtContentControl.SetValue(Grid.ColumnSpanProperty, 1);
            }
        }

        public void Translate(
            object sender,
            ExecutedRoutedEventArgs e)
        {
            // Forced, so every paragraph is sent, whatever its state.
            this.TranslateAsync(true);
        }

        public void CanTranslate(
            object sender,
            CanExecuteRoutedEventArgs e)
        {
            // Records the answer and raises the change event on every query, whether or not the
            // value changed.
            e.CanExecute = !this.mDuringTranslation;
            CanExecuteTranslate = e.CanExecute;
            RaiseCanExecuteTranslateChanged();
        }

        public bool DuringTranslation
        {
            get
            {
                return this.mDuringTranslation;
            }
            set
            {
                // Only real transitions run the side effects below.
                if (this.mDuringTranslation == value)
                {
                    return;
                }
                this.mDuringTranslation = value;
                if (this.mDuringTranslation)
                {
                    // Clearing the caret inline makes BindToCaretInline report no caret while the
                    // text is about to be replaced.
                    this.CaretInline = null;

                    // Forbide new translation
                    this.mDifferedTranslation?.Cancel();

                    this.mProgressBar.Visibility = Visibility.Visible;
                }
                else
                {
                    this.mProgressBar.Visibility = Visibility.Hidden;
                    this.mSrcRichTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// Créer les blocks etendus avec leur id associé
        /// </summary>
        /// <param name="blocks"></param>
        /// <returns></returns>
        private IEnumerable<ExtendedBlock> CreateExtendedBlocks(IEnumerable<Block> blocks)
        {
            // Returns one entry per paragraph with its id, its text without the trailing newline,
            // and the paragraph itself, giving untagged paragraphs a new Guid. The annotation maps
            // are rebuilt for the ids still present; a Dirty paragraph gets empty inner maps, so
            // segments and tokens from its old text can no longer be highlighted. Two paragraphs
            // with the same Tag would make the Add calls throw ArgumentException.
            var extendedBlocks = new List<ExtendedBlock>();
            /*
             * Boucle afin d'empêcher la disparition de l'original texte
             * l'utilisateur peut laisser les segments mais quand le texte devient dirty il n'y a plus de segments.
             *
             */
            // The outer maps are copied and then cleared, so only ids of blocks still in the
            // document get their entries back; paragraphs that were removed drop out. The inner
            // per-paragraph maps are shared with the copy, not duplicated.
            var sourceSegmentsByIds = new Dictionary<string, Dictionary<string, Segment>>(this.SrcAnnotatedText.SegmentsById);
            var sourceTokensByParagraphId = new Dictionary<string, Dictionary<string, List<Token>>>(this.SrcAnnotatedText.TokensById);

            var targetSegmentsByIds = new Dictionary<string, Dictionary<string, Segment>>(this.TgtAnnotatedText.SegmentsById);
            var targetTokensByParagraphId = new Dictionary<string, Dictionary<string, List<Token>>>(this.TgtAnnotatedText.TokensById);


            this.SrcAnnotatedText.SegmentsById.Clear();
            this.SrcAnnotatedText.TokensById.Clear();

            this.TgtAnnotatedText.SegmentsById.Clear();
            this.TgtAnnotatedText.TokensById.Clear();

            foreach (var originalBlock in blocks)
            {
                var range = new TextRange(originalBlock.ContentStart, originalBlock.ContentEnd);
                var blockText = range.Text;
                // TextRange.Text ends a paragraph with a newline, which would otherwise be sent to
                // the service: "Hello" followed by Environment.NewLine becomes "Hello".
                if (blockText.EndsWith(Environment.NewLine))
                {
                    blockText = blockText.Remove(blockText.Length - Environment.NewLine.Length);
                }
                // Paragraphs created by typing or pasting have no Tag; the id set here is what
                // ties a source paragraph to its target paragraph and its map entries from now on.
                if (originalBlock.Tag == null)
                {
                    originalBlock.Tag = Guid.NewGuid().ToString();
                }
                extendedBlocks.Add(new ExtendedBlock() { Id = originalBlock.Tag.ToString(), Text = blockText, Item = originalBlock });

                var state = originalBlock.GetTranslationState();

                var paragraphId = originalBlock.Tag.ToString();
                // Only ids that had entries before get them back; new paragraphs receive theirs
                // later from RefreshSourceBlock and RefreshTargetBlock.
                if (sourceSegmentsByIds.ContainsKey(paragraphId))
                {
                    this.SrcAnnotatedText.SegmentsById.Add(paragraphId, state == BlockState.Dirty ? new Dictionary<string, Segment>() : sourceSegmentsByIds[paragraphId]);
                }
                if (sourceTokensByParagraphId.ContainsKey(paragraphId))
                {
                    this.SrcAnnotatedText.TokensById.Add(paragraphId, state == BlockState.Dirty ? new Dictionary<string, List<Token>>() : sourceTokensByParagraphId[paragraphId]);
                }

                if (targetSegmentsByIds.ContainsKey(paragraphId))
                {
                    this.TgtAnnotatedText.SegmentsById.Add(paragraphId, state == BlockState.Dirty ? new Dictionary<string, Segment>() : targetSegmentsByIds[paragraphId]);
                }
                if (targetTokensByParagraphId.ContainsKey(paragraphId))
                {
                    this.TgtAnnotatedText.TokensById.Add(paragraphId, state == BlockState.Dirty ? new Dictionary<string, List<Token>>() : targetTokensByParagraphId[paragraphId]);
                }
            }
            return extendedBlocks;
        }


        private async Task TranslateAsync(bool isForceTranslateAll = false)
        {
            // A second request during a run is dropped rather than queued; edits reach the next
            // run through paragraph states and the delayed action.
            if (this.mDuringTranslation)
            {
                return;
            }
            // Read outside the try block, so a null service throws to the caller here.
            if (!this.mTranslationService.CanTranslate)
            {
                this.mTgtRichTextBox.Document.Blocks.Clear();
                return;
            }
            try
            {
                // Leaving edit mode also empties the edited target box, without the confirmation
                // that CloseTargetEdition shows.
                this.InTargetEdition = false;
                this.mProgressBar.Value = 0;

                // The token source is created before DuringTranslation is raised, since the setter
                // side effects and any cancel during the run use it.
                this.mTranslationCancellationTokenSource = new CancellationTokenSource();
                this.DuringTranslation = true;


                var blocksWithId = CreateExtendedBlocks(this.mSrcRichTextBox.Document.Blocks);
                List<ExtendedBlock> blocksToTranslate = null;
                if (isForceTranslateAll)
                {
                    blocksToTranslate = blocksWithId.ToList();
                }
                else
                {
                    // Paragraphs in InProgress or Success state are skipped by a non-forced run.
                    blocksToTranslate = blocksWithId.Where(
                        b =>
                        {
                            var state = b.Item.GetTranslationState();
                            return state == BlockState.Dirty ||
                                   state == BlockState.New ||
                                   state == BlockState.Cancel ||
                                   state == BlockState.Error;
                        }).ToList();
                }

                if (blocksToTranslate.Any())
                {
                    // The target is rebuilt to mirror the source when a message replaced it, when
                    // the paragraph counts differ, or when any source paragraph is New, so each
                    // source id has a target paragraph for ReplaceAtIndex to find.
                    if (this.mMustRebuildTargetTree ||
                        this.mSrcRichTextBox.Document.Blocks.Count != this.mTgtRichTextBox.Document.Blocks.Count ||
                        this.mSrcRichTextBox.Document.Blocks.Any(b => b.GetTranslationState() == BlockState.New))
                    {
                        this.mTgtRichTextBox.Document.Blocks.RebuildTree(this.mSrcRichTextBox.Document.Blocks);
                        this.mMustRebuildTargetTree = false;
                    }

                    // Perform the translation
                    await TranslateByBlockAsync(blocksToTranslate);

                    // Returning here still runs the finally block, which lowers DuringTranslation;
                    // the line below covers the case with nothing to translate.
                    return;
                }

                this.DuringTranslation = false;
            }
            catch (Exception exception)
            {
                // Replaces the whole target with one message paragraph, which also flags the
                // target tree for rebuilding.
                this.SetTargetText("Translation terminated with error", exception);
            }
            finally
            {
                // Both flags are reset whether the run finished, had nothing to do or failed.
                this.mPreventScrollhandlingRecursion = false;
                this.DuringTranslation = false;
            }
        }


        /// <summary>
        /// Traduction par block utilisant les anotations,
        /// sur bloc apparaissent les erreurs de traductions, les annulations sont en attente
        /// </summary>
        /// <param name="blocksToTranslate"></param>
        /// <returns></returns>
        private async Task TranslateByBlockAsync(IEnumerable<ExtendedBlock> blocksToTranslate)
        {
            // Awaits one paragraph at a time; each result is applied through
            // Dispatcher.BeginInvoke, so paragraph replacements happen on the UI thread after the
            // continuation returns. The continuation is tied to the same token, so a cancel while
            // a request is pending makes the awaited task cancelled and lands in the
            // OperationCanceledException handler.
            ExtendedBlock currentBlock = null;
            try
            {
                // Replacing source paragraphs raises TextChanged; RefreshSourceBlock sets the flag
                // around each replacement. It starts cleared, so a user edit made before then
                // still cancels this translation.
                this.mSkipTextChanged = false;
                this.mTranslationCancellationTokenSource.Token.ThrowIfCancellationRequested();

                var blocks = blocksToTranslate as IList<ExtendedBlock> ?? blocksToTranslate.ToList();
                // With 8 paragraphs each finished paragraph adds 12.5 to the bar; TranslateAsync
                // only calls this with at least one paragraph, so the count is never zero.
                var progressBarBlock = 100.0 / blocks.Count;

                // animation fluctuates if less than 5 parts translated
                if (blocks.Count < 5)
                {
                    progressBarBlock = 0;
                }


                foreach (var block in blocks)
                {
                    currentBlock = block;
                    this.mTranslationCancellationTokenSource.Token.ThrowIfCancellationRequested();
                    // InProgress lets PostponeTranslation turn this paragraph back into Dirty if
                    // an edit cancels the run.
                    currentBlock.Item.SetTranslationState(BlockState.InProgress);

                    await this.TranslateWithAnnotationsAsync(currentBlock, this.SrcAnnotatedText, this.TgtAnnotatedText, this.mTranslationCancellationTokenSource.Token)
                        .ContinueWith(c =>
                            {
                                if (c.Status == TaskStatus.RanToCompletion && c.Result != null)
                                {
                                    this.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        var beforeText = string.Empty;
                                        var afterText = string.Empty;

                                        var caretBlockIndex = 0;
                                        // While set, BindToCaretInline raises no caret or lookup
                                        // events.
                                        this.mBlockLookupRequest = true;
                                        var saveCaret = false;
                                        var currentCaret = this.mSrcRichTextBox.CaretPosition;
                                        // Only when the caret sits in the paragraph being replaced
                                        // are its index and the text before and after it recorded,
                                        // because the replacement is a new paragraph object. With
                                        // the caret in the third paragraph as "Hel|lo", the index
                                        // is 2, before is "Hel" and after is "lo".
                                        var caretBlock = this.mSrcRichTextBox.Document.Blocks.FirstOrDefault(b => b.Contains(currentCaret));
                                        if (caretBlock != null && object.Equals(block.Item, caretBlock))
                                        {
                                            foreach (var sourceBlock in this.mSrcRichTextBox.Document.Blocks)
                                            {
                                                if (sourceBlock.ContentStart.CompareTo(caretBlock.ContentStart) == 0)
                                                {
                                                    break;
                                                }

                                                caretBlockIndex++;
                                            }

                                            beforeText = new TextRange(caretBlock.ContentStart, this.mSrcRichTextBox.CaretPosition).Text;
                                            afterText = new TextRange(this.mSrcRichTextBox.CaretPosition, caretBlock.ContentEnd).Text;
                                            saveCaret = true;
                                        }

                                        this.mBlockLookupRequest = false;
                                        // Index 0 is the source text and index 1 the target, in
                                        // the order passed to Task.WhenAll in
                                        // TranslateWithAnnotationsAsync.
                                        this.RefreshSourceBlock(c.Result.AnnotatedTexts[0], block, BlockState.Success);

                                        if (saveCaret)
                                        {
                                            // Looked up by index because the recorded paragraph
                                            // object is no longer in the document.
                                            this.RestoreCaretPosition(this.mSrcRichTextBox.Document.Blocks.ElementAtOrDefault(caretBlockIndex), beforeText, afterText);
                                        }

                                        // Target replaced after the caret is back, so the scroll
                                        // sync in RestoreCaretPosition sees the source layout
                                        // first.
                                        this.RefreshTargetBlock(c.Result.AnnotatedTexts[1], block, BlockState.Success);

                                        // animation
                                        this.mProgressBar.Value += progressBarBlock;
                                    }));
                                    return;
                                }
                                else if (c.Exception != null)
                                {
                                    // Returning true for every inner exception marks them handled
                                    // so none is rethrown; only the first inner exception's
                                    // message becomes the error text.
                                    c.Exception.Handle(
                                        (exception) =>
                                        {
                                            return true; // this exception is processed.
                                        });

                                    this.mErrorText = AnnotatedText.CreateAnnotatedTextFromText(c.Exception.InnerException.Message);
                                }
                                // The error text goes only to the target paragraph; the source
                                // paragraph keeps its text and is marked Error, so a later
                                // translation retries it.
                                this.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    block.Item.SetTranslationState(BlockState.Error);
                                    this.RefreshTargetBlock(this.mErrorText, block, BlockState.Error);
                                }));
                            }, this.mTranslationCancellationTokenSource.Token);

                    // Checked again after each paragraph so a cancel made while the UI callback
                    // was queued stops before the next request.
                    this.mTranslationCancellationTokenSource.Token.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                // A message is only written when a paragraph was under way and the message is
                // non-empty, which is the case after CancelTranslation. Clearing it means a later
                // cancel has to set a message again. The Cancel state makes the next non-forced
                // run retry that paragraph.
                if (currentBlock != null && !string.IsNullOrEmpty(this.mCancellationMessage))
                {
                    var message = AnnotatedText.CreateAnnotatedTextFromText(this.mCancellationMessage);
                    this.mCancellationMessage = null;
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        currentBlock.Item.SetTranslationState(BlockState.Cancel);
                        this.RefreshTargetBlock(message, currentBlock, BlockState.Cancel);
                    }));
                }
                // Cleared so the next user edit is not taken for the panel's own change.
                this.mSkipTextChanged = false;
            }
            catch (Exception exception)
            {
                this.mSkipTextChanged = false;

                // Any other failure replaces the whole target with one message paragraph.
                this.SetTargetText("Translation terminated with error", exception);
            }
            finally
            {
                this.DuringTranslation = false;
            }
        }



        /// <summary>
        /// Met à jour l'emplacement du curseur
        /// </summary>
        /// <param name="block"></param>
        /// <param name="previousSourceTextBeforeCaret"></param>
        /// <param name="previousSourceTextAfterCaret"></param>
        private void RestoreCaretPosition(Block block, string previousSourceTextBeforeCaret, string previousSourceTextAfterCaret)
        {
            // Places the caret in the new paragraph using the text that was before and after it in
            // the old one. A caret at the old end or start goes to the new end or start; otherwise
            // an unchanged tail or head anchors it from that side, and when neither matches a
            // character diff maps the old offset.
            if (block == null)
            {
                return;
            }

            var newText = block.GetText();

            TextPointer caretPosition;
            if (previousSourceTextAfterCaret.IsNullOrEmpty())
            {
                caretPosition = block.ContentEnd.GetNextInsertionPosition(LogicalDirection.Backward);
            }
            else if (previousSourceTextBeforeCaret.IsNullOrEmpty())
            {
                caretPosition = block.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward);
            }
            else if (newText.EndsWith(previousSourceTextAfterCaret))
            {
                // With the old tail "lo" and a new text ending in "lo", the caret lands two
                // characters before the end.
                caretPosition = block.ContentEnd.GetNextInsertionPosition(LogicalDirection.Backward).MovePrev(previousSourceTextAfterCaret.Length);
            }
            else if (newText.StartsWith(previousSourceTextBeforeCaret))
            {
                caretPosition = block.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward).MoveNext(previousSourceTextBeforeCaret.Length);
            }
            else
            {
                // For old "ab|cd" and new "aXbcdY", neither anchor matches. If Diff returns Equal
                // "a", Add "X", Equal "bcd", Add "Y", then with an old offset of 2: Equal 1 leaves
                // 1 to place and a new index of 1, Add raises it to 2, and Equal 3 holds the rest,
                // so the new index is 3 and the caret lands after "aXb".
                var initialLength = previousSourceTextBeforeCaret.Length;
                var newIndex = 0;
                var previousSourceText = previousSourceTextBeforeCaret + previousSourceTextAfterCaret;
                foreach (var diffSection in Diff(previousSourceText.ToList(), 0, previousSourceText.Length, newText.ToList(), 0, newText.Length, EqualityComparer<char>.Default, 1).ToList())
                {
                    // The caret falls inside this section of old text. In Equal the remaining
                    // count is added. In Delete nothing is added, so a caret inside deleted text
                    // lands where that text was. An Add section holds no old characters, so the
                    // caret is never placed inside it.
                    if (diffSection.Type != DiffSectionType.Add && initialLength <= diffSection.Length)
                    {
                        switch (diffSection.Type)
                        {
                            case DiffSectionType.Equal:
                                newIndex += initialLength;
                                break;
                        }

                        break;
                    }

                    switch (diffSection.Type)
                    {
                        case DiffSectionType.Equal:
                            initialLength -= diffSection.Length;
                            newIndex += diffSection.Length;
                            break;
                        case DiffSectionType.Add:
                            newIndex += diffSection.Length;
                            break;
                        case DiffSectionType.Delete:
                            initialLength -= diffSection.Length;
                            break;
                    }
                }

                caretPosition = block.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward);
                caretPosition = caretPosition.MoveNext(newIndex);
            }

            // A null position leaves the caret where the replacement put it.
            if (caretPosition != null)
            {
                this.mSrcRichTextBox.CaretPosition = caretPosition;
                // Brings the target in line with the source after the caret move.
                this.SyncScrollViewers(this.mSrcScrollViewer, this.mTgtScrollViewer);
            }
        }

        /// <summary>
        /// Replaces the source paragraph with the first paragraph generated from the annotated
        /// text, keeping the old id and insert-after anchor so later lookups by id still match. A
        /// null annotated text becomes an empty one; when nothing is generated the old paragraph
        /// stays.
        /// </summary>
        private void RefreshSourceBlock(AnnotatedText annotatedText, ExtendedBlock block, BlockState state)
        {
            if (block == null)
            {
                return;
            }
            if (annotatedText == null)
            {
                annotatedText = new AnnotatedText();
            }
            var annotatedParagraph = annotatedText.Generate().FirstOrDefault();
            if (annotatedParagraph == null)
            {
                return;
            }

            annotatedParagraph.SetTranslationState(state);

            annotatedParagraph.SetInsertAfterId(block.Item.GetInsertAfterId());
            annotatedParagraph.Tag = block.Id;

            // Raised before the change block, since TextChanged is raised when the outermost
            // change block ends, inside the using; OnSourceTextChanged then takes that single
            // change as the panel's own.
            this.mSkipTextChanged = true;
            // Makes sure the maps hold entries for this id, so later lookups find an inner map
            // even when the import added nothing.
            if (!this.SrcAnnotatedText.SegmentsById.ContainsKey(block.Id))
            {
                this.SrcAnnotatedText.SegmentsById.Add(block.Id, new Dictionary<string, Segment>());
            }
            if (!this.SrcAnnotatedText.TokensById.ContainsKey(block.Id))
            {
                this.SrcAnnotatedText.TokensById.Add(block.Id, new Dictionary<string, List<Token>>());
            }

            using (this.mSrcRichTextBox.DeclareChangeBlock())
            {
                this.mSrcRichTextBox.Document.Blocks.ReplaceAtIndex(new KeyValuePair<string, System.Windows.Documents.Block>(block.Id, annotatedParagraph));
            }

            this.mSkipTextChanged = false;
        }

        /// <summary>
        /// Replaces the target paragraph with the same id by the first generated paragraph, styled
        /// by state: Error, Cancel and Success get their brushes and font style, while New, Dirty
        /// and InProgress keep the generated look. A state outside the enum throws
        /// ArgumentOutOfRangeException; a null text or an empty generation changes nothing.
        /// </summary>
        private void RefreshTargetBlock(AnnotatedText annotatedText, ExtendedBlock block, BlockState state)
        {
            if (block == null)
            {
                return;
            }
            if (annotatedText == null)
            {
                annotatedText = new AnnotatedText();
            }
            var annotatedParagraph = annotatedText.Generate().FirstOrDefault();

            if (annotatedParagraph == null)
            {
                return;
            }

            annotatedParagraph.SetTranslationState(state);

            switch (state)
            {
                case BlockState.Error:
                    annotatedParagraph.Background = sErrorBackgroundBrush;
                    annotatedParagraph.FontStyle = FontStyles.Italic;
                    annotatedParagraph.Foreground = sErrorForegroundBrush;
                    break;
                case BlockState.Cancel:
                    annotatedParagraph.Background = sCancelBackground;
                    annotatedParagraph.FontStyle = FontStyles.Italic;
                    annotatedParagraph.Foreground = sCancelForeground;
                    break;
                case BlockState.Success:
                    annotatedParagraph.Background = sSuccessBackground;
                    annotatedParagraph.FontStyle = FontStyles.Normal;
                    annotatedParagraph.Foreground = sSuccessForeground;

                    break;
                case BlockState.New:
                case BlockState.Dirty:
                case BlockState.InProgress:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            annotatedParagraph.SetInsertAfterId(block.Item.GetInsertAfterId());
            annotatedParagraph.Tag = block.Id;
            if (!this.TgtAnnotatedText.SegmentsById.ContainsKey(block.Id))
            {
                this.TgtAnnotatedText.SegmentsById.Add(block.Id, new Dictionary<string, Segment>());
            }
            if (!this.TgtAnnotatedText.TokensById.ContainsKey(block.Id))
            {
                this.TgtAnnotatedText.TokensById.Add(block.Id, new Dictionary<string, List<Token>>());
            }

            // BeginChange and EndChange group the replacement into one change.
            this.mTgtRichTextBox.BeginChange();
            this.mTgtRichTextBox.Document.Blocks.ReplaceAtIndex(new KeyValuePair<string, System.Windows.Documents.Block>(block.Id, annotatedParagraph));

            this.mTgtRichTextBox.EndChange();
        }

        public event EventHandler<TranslationEventArgs> TranslationOccured;

        private void RaiseTranslationOccured(IReadOnlyList<AnnotatedText> annotatedTexts)
        {
            var handler = this.TranslationOccured;
            // Raised only when there are handlers and exactly two texts, source then target.
            if (handler != null && annotatedTexts != null && annotatedTexts.Count == 2)
            {
                var srcText = annotatedTexts[0]?.Text;
                var tgtText = annotatedTexts[1]?.Text;
                try
                {
                    handler(this, new TranslationEventArgs(srcText, tgtText));
                }
                catch (Exception exception)
                {
                    // A subscriber's exception is written to the debugger output and not rethrown,
                    // so the paragraph result is still returned.
                    Debugger.Log(1, "Error", $"TranslationOccured invocation raized exception:{exception} b{Environment.NewLine}");
                }
            }
        }

        private string TransformeBeforeTranslation(string text)
        {
            if (this.mReplaceSpaceByNbsp)
            {
                // For example "a b" is sent as "a" and "b" joined by a no-break space; the reverse
                // below turns every no-break space in the result back into a plain space,
                // including any that were in the source text.
                return text.Replace(' ', '\u00A0');
            }
            return text;
        }

        private string TransformeAfterTranslation(string text)
        {
            if (this.mReplaceSpaceByNbsp)
            {
                return text.Replace('\u00A0', ' ');
            }
            return text;
        }


        /// <summary>
        /// Gère l'affichage en UI de la traduction Async
        /// </summary>
        /// <param name="block"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        private async Task<BlockTranslationResult> TranslateWithAnnotationsAsync(
            ExtendedBlock block,
            AnnotatedText source,
            AnnotatedText target,
            CancellationToken ct)
        {
            // Hides the cancel panel and arms a 10-second action that shows it if the request is
            // still pending. On a result, it picks the source language, imports source and target
            // text concurrently under the paragraph id into the panel-wide annotated texts, raises
            // TranslationOccured and returns both texts. A null result returns null, and the
            // finally block stops the timer and hides the panel on success, failure or
            // cancellation.
            this.ShowTranslationCancellationPanel = false;
            // Première éxecution : commence dans 10 secondes
            var translationTimeoutDifferedAction = new WPFDifferedAction(() => { this.ShowTranslationCancellationPanel = true; }, TimeSpan.FromSeconds(10));
            translationTimeoutDifferedAction.Register();
            try
            {
                TranslationWithHtmlAnnotatedResult result = await this.mTranslationService.TranslateWithHtmlAnnotationsAsync(this.TransformeBeforeTranslation(block.Text), ct);

                translationTimeoutDifferedAction.Cancel();
                this.ShowTranslationCancellationPanel = false;
                if (result != null)
                {
                    string sourceLanguage;
                    // With the "auto" option the detected language is used, which may be null when
                    // the service reports none.
                    if (string.Equals(this.mTranslationService.TranslationOptions.SourceLanguage, "auto"))
                    {
                        sourceLanguage = result.SourceDetectedLanguage?.DetectedLanguage;
                    }
                    else
                    {
                        sourceLanguage = this.mTranslationService.TranslationOptions.SourceLanguage;
                    }

                    var annotedSourceTask = AnnotatedText.ImportAsync(this.TransformeAfterTranslation(result.Source), sourceLanguage, block.Id, source);
                    var annotedTargetTask = AnnotatedText.ImportAsync(this.TransformeAfterTranslation(result.Target), this.mTranslationService.TranslationOptions.TargetLanguage, block.Id, target);

                    var annotatedTexts = await Task.WhenAll(annotedSourceTask, annotedTargetTask);

                    var ret = new BlockTranslationResult(annotatedTexts, result.SourceDetectedLanguage);
                    this.RaiseTranslationOccured(annotatedTexts);
                    return ret;
                }
            }
            finally
            {
                translationTimeoutDifferedAction.Cancel();
                this.ShowTranslationCancellationPanel = false;
            }
            return null;
        }

        public bool ShowTranslationCancellationPanel
        {
            get
            {
                return this.mShowTranslationCancellationPanel;
            }
            set
            {
                // No equality check, so each assignment updates the panel's visibility.
                this.mShowTranslationCancellationPanel = value;
                this.mCancelTransaltionPanel.Visibility = this.mShowTranslationCancellationPanel ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public void CancelTranslation()
        {
            // The message is set before cancelling so the cancel handler in TranslateByBlockAsync
            // has text to write into the interrupted paragraph. Cancelling a source whose run has
            // already ended only leaves the message set.
            this.mCancellationMessage = "Cancelled by user";
            this.mTranslationCancellationTokenSource?.Cancel();
            this.ShowTranslationCancellationPanel = false;
        }

        private void AbortTranslation(object sender, ExecutedRoutedEventArgs e)
        {
            this.CancelTranslation();
        }


        public AnnotatedText SrcAnnotatedText
        {
            get
            {
                return this.mSrcAnnotatedText;
            }
            set
            {
                // Assigning the same instance does nothing.
                if (this.mSrcAnnotatedText == value)
                {
                    return;
                }

                this.UnbindFromSrcAnnotatedText();
                this.mSrcAnnotatedText = value;
                this.BindToSrcAnnotatedText();
            }
        }

        private void UnbindFromSrcAnnotatedText()
        {
            if (this.mSrcAnnotatedText != null)
            {
            }
        }

        private void BindToSrcAnnotatedText()
        {
            if (this.mSrcAnnotatedText != null)
            {
            }
        }


        public AnnotatedText TgtAnnotatedText
        {
            get
            {
                return this.mTgtAnnotatedText;
            }
            set
            {
                if (this.mTgtAnnotatedText == value)
                {
                    return;
                }

                this.UnbindFromTgtAnnotatedText();
                this.mTgtAnnotatedText = value;
                this.BindToTgtAnnotatedText();
            }
        }

        private void UnbindFromTgtAnnotatedText()
        {
            if (this.mTgtAnnotatedText != null)
            {
            }
        }

        private void BindToTgtAnnotatedText()
        {
            if (this.mTgtAnnotatedText != null)
            {
            }
        }

        private void SetHighlightedToken(Token token)
        {
            // Collects the inlines of every token sharing the id, in source and target, within the
            // same paragraph id; one id can map to several tokens per side. A null token, or an id
            // found on neither side, gives an empty list, which clears the highlight.
            var inlines = new List<Inline>(2);
            if (token != null)
            {
                List<Token> sourceTokens;
                if (this.mSrcAnnotatedText.TokensById.ContainsKey(token.ParagraphId) && this.mSrcAnnotatedText.TokensById[token.ParagraphId].TryGetValue(token.Id, out sourceTokens))
                {
                    inlines.AddRange(sourceTokens.Select(tokenWithSameId => tokenWithSameId.AssociatedInline));
                }

                List<Token> targetTokens;
                if (this.mTgtAnnotatedText.TokensById.ContainsKey(token.ParagraphId) && this.mTgtAnnotatedText.TokensById[token.ParagraphId].TryGetValue(token.Id, out targetTokens))
                {
                    inlines.AddRange(targetTokens.Select(tokenWithSameId => tokenWithSameId.AssociatedInline));
                }
            }
            this.mTokenHighlighter.Inlines = inlines;
        }

        private void SetHighlightedSegment(Segment segment)
        {
            // At most one inline per side; a null segment or an unknown id clears the highlight.
            var inlines = new List<Inline>(2);
            if (segment != null)
            {
                Segment sourceSegment;
                if (this.mSrcAnnotatedText.SegmentsById.ContainsKey(segment.ParagraphId) && this.mSrcAnnotatedText.SegmentsById[segment.ParagraphId].TryGetValue(segment.Id, out sourceSegment))
                {
                    inlines.Add(sourceSegment.AssociatedInline);
                }

                Segment targetSegment;
                if (this.mTgtAnnotatedText.SegmentsById.ContainsKey(segment.ParagraphId) && this.mTgtAnnotatedText.SegmentsById[segment.ParagraphId].TryGetValue(segment.Id, out targetSegment))
                {
                    inlines.Add(targetSegment.AssociatedInline);
                }
            }
            this.mSegmentHighlighter.Inlines = inlines;
        }

        private Inline CursorInline
        {
            get
            {
                return this.mCursorInline;
            }
            set
            {
                // Moving the mouse within the same inline does not redo the highlighting.
                if (this.mCursorInline == value)
                {
                    return;
                }

                this.UnbindFromCursorInline();
                this.mCursorInline = value;
                this.BindToCursorInline();
            }
        }

        private void UnbindFromCursorInline()
        {
        }

        /// <summary>
        /// A token inline highlights the token and the segment from its parent Span's Tag, cleared
        /// when that Tag is no segment. A segment inline highlights only the segment, and any other
        /// inline falls back to its parent Span's segment. No inline clears both highlights.
        /// </summary>
        private void BindToCursorInline()
        {
            if (this.mCursorInline != null)
            {
                var associatedToken = this.mCursorInline.Tag as Token;
                if (associatedToken != null)
                {
                    this.SetHighlightedToken(associatedToken);

                    var parentSpan = this.mCursorInline.Parent as Span;
                    if (parentSpan != null)
                    {
                        var associatedSegment = parentSpan.Tag as Segment;
                        this.SetHighlightedSegment(associatedSegment);
                    }
                    else
                    {
                        this.SetHighlightedSegment(null);
                    }
                }
                else
                {
                    this.SetHighlightedToken(null);
                    var associatedSegment = this.mCursorInline.Tag as Segment;
                    if (associatedSegment != null)
                    {
                        this.SetHighlightedSegment(associatedSegment);
                    }
                    else
                    {
                        var parentSpan = this.mCursorInline.Parent as Span;
                        if (parentSpan != null)
                        {
                            associatedSegment = parentSpan.Tag as Segment;
                            this.SetHighlightedSegment(associatedSegment);
                        }
                        else
                        {
                            this.SetHighlightedSegment(null);
                        }
                    }
                }
            }
            else
            {
                this.SetHighlightedToken(null);
                this.SetHighlightedSegment(null);
            }
        }

        private Inline CaretInline
        {
            get
            {
                return this.mCaretInline;
            }
            set
            {
                // No equality check, so every selection change raises caret events again, even
                // inside the same inline.
                this.UnbindFromCaretInline();
                this.mCaretInline = value;
                this.BindToCaretInline();
            }
        }

        private void UnbindFromCaretInline()
        {
        }
        /// <summary>
        /// Source and target segments sharing a paragraph id and segment id; either side may be
        /// null.
        /// </summary>
        class SegmentPair
        {
            public readonly Segment SourceSegment;

            public readonly Segment TargetSegment;

            public SegmentPair(Segment sourceSegment, Segment targetSegment)
            {
                this.SourceSegment = sourceSegment;
                this.TargetSegment = targetSegment;
            }
        }

        /// <summary>
        /// AnnotatedTexts holds the source text at index 0 and the target at index 1.
        /// </summary>
        public class BlockTranslationResult
        {
            public readonly AnnotatedText[] AnnotatedTexts;

            public readonly LanguageDetection SourceDetectedLanguage;

            public BlockTranslationResult(AnnotatedText[] annotatedTexts, LanguageDetection sourceDetectedLanguage)
            {
                this.AnnotatedTexts = annotatedTexts;
                this.SourceDetectedLanguage = sourceDetectedLanguage;
            }
        }

        private SegmentPair GetCorrespondingSegments(Segment segment)
        {
            // A null segment gives null; otherwise a pair is always returned, possibly with both
            // sides null.
            if (segment == null)
            {
                return null;
            }
            Segment sourceSegment = null;
            if (this.mSrcAnnotatedText.SegmentsById.ContainsKey(segment.ParagraphId))
            {
                this.mSrcAnnotatedText.SegmentsById[segment.ParagraphId].TryGetValue(segment.Id, out sourceSegment);
            }

            Segment targetSegment = null;
            if (this.mTgtAnnotatedText.SegmentsById.ContainsKey(segment.ParagraphId))
            {
                this.mTgtAnnotatedText.SegmentsById[segment.ParagraphId].TryGetValue(segment.Id, out targetSegment);
            }
            return new SegmentPair(sourceSegment, targetSegment);
        }

        /// <summary>
        /// Set by the UI callback in TranslateByBlockAsync while it reads the caret position.
        /// </summary>
        private bool mBlockLookupRequest;

        private void BindToCaretInline()
        {
            // The language pair follows the box that last changed selection: with a source segment
            // in French and a target segment in English, a caret in the target box reports English
            // and asks for a lookup from English to French. Only word tokens start a lookup; any
            // other inline reports no caret.
            if (this.mCaretInline?.Tag is Token)
            {
                var token = (Token)this.mCaretInline.Tag;

                if (this.mBlockLookupRequest)
                {
                    return;
                }
                var correspondingSegments = GetCorrespondingSegments(token.ParentSegment);
                var sourceLanguage = correspondingSegments?.SourceSegment?.Language;
                var targetLanguage = correspondingSegments?.TargetSegment?.Language;

                var realSourceLanguage = this.mIsSourceContextSelected ? sourceLanguage : targetLanguage;
                var realTargetLanguage = this.mIsSourceContextSelected ? targetLanguage : sourceLanguage;

                this.RaiseCaretUpdated(new CaretUpdatedEventArgs(token, realSourceLanguage));
                if (token is WordToken)
                {
                    this.RaiseLaunchLookup(new LookupRequestEventArgs(token.Text, realSourceLanguage, realTargetLanguage));
                }
            }
            else
            {
                if (this.mBlockLookupRequest)
                {
                    return;
                }
                this.RaiseCaretUpdated(new CaretUpdatedEventArgs(null, null));
            }
        }

        public event EventHandler<LookupRequestEventArgs> OnLookupRequest;

        public void RaiseLaunchLookup(LookupRequestEventArgs args)
        {
            this.OnLookupRequest?.Invoke(this, args);
        }

        public event EventHandler<CaretUpdatedEventArgs> OnCaretUpdated;

        public void RaiseCaretUpdated(CaretUpdatedEventArgs args)
        {
            this.OnCaretUpdated?.Invoke(this, args);
        }

        public event EventHandler<EventArgs> OnCanExecuteTranslateChanged;

        public void RaiseCanExecuteTranslateChanged()
        {
            this.OnCanExecuteTranslateChanged?.Invoke(this, EventArgs.Empty);
        }

        private static void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Unicode text is preferred, then plain text; when neither is available, even through
            // conversion, the paste is cancelled, so formatted content never enters the source
            // box.
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                e.FormatToApply = DataFormats.UnicodeText;
            }
            else if (e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
            {
                e.FormatToApply = DataFormats.Text;
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Set by the selection handlers below; decides the language order in BindToCaretInline.
        /// </summary>
        private bool mIsSourceContextSelected;

        private void OnSrcSelectionChanged(
            object sender,
            RoutedEventArgs e)
        {
            var richTextBox = sender as RichTextBox;
            if (richTextBox != null)
            {
                this.mIsSourceContextSelected = true;
                this.OnSelectionChanged(richTextBox);
            }
        }

        private void OnTgtSelectionChanged(
            object sender,
            RoutedEventArgs e)
        {
            var richTextBox = sender as RichTextBox;
            if (richTextBox != null)
            {
                this.mIsSourceContextSelected = false;
                this.OnSelectionChanged(richTextBox);
            }
        }

        private void OnSelectionChanged(RichTextBox richTextBox)
        {
            if (richTextBox != null)
            {
                var caretPosition = richTextBox.CaretPosition;
                if (caretPosition != null)
                {
                    // When the caret sits directly in a paragraph rather than in an inline, the
                    // cast gives null and caret events report no token.
                    this.CaretInline = caretPosition.Parent as Inline;
                }
                else
                {
                    this.CaretInline = null;
                }
            }
        }

        private void OnSourceKeyUp(
            object sender,
            KeyEventArgs e)
        {
        }

        private void OnSourcePreviewTextInput(
            object sender,
            TextCompositionEventArgs e)
        {
        }

        private void OnSourceTextInput(
            object sender,
            TextCompositionEventArgs e)
        {
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var richTextBox = sender as RichTextBox;
            if (richTextBox != null)
            {
                // With snapToText false a point outside any text gives null, which clears both
                // highlights.
                var textPointer = richTextBox.GetPositionFromPoint(e.GetPosition(richTextBox), false);
                if (textPointer != null)
                {
                    this.CursorInline = textPointer.Parent as Inline;
                }
                else
                {
                    this.CursorInline = null;
                }
            }
        }
        private void Clear(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the source pane clears; one empty paragraph is left and edit mode is closed.
            // CanClear blocks this during a run, so the TextChanged it raises is handled by
            // OnSourceTextChanged with no run active.
            if (sender == this.mSrContentControl)
            {
                this.mSrcRichTextBox.Document.Blocks.Clear();
                this.mSrcRichTextBox.Document.Blocks.Add(new Paragraph());
                this.InTargetEdition = false;
            }
        }

        private void CanClear(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.DuringTranslation;
        }

        private void CopyAllToClipboard(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender == this.mSrContentControl)
            {
                // With an input method active, Escape is sent and pending messages are processed
                // before the text is read, so an open composition is closed first.
                if (this.mSrcRichTextBox.IsInputMethodEnabled && InputMethod.Current != null)
                {
                    System.Windows.Forms.SendKeys.SendWait("{ESC}");
                    UI.DoEvents(Application.Current);
                }
                Clipboard.SetText(this.mSrcRichTextBox.GetText());
            }
            else if (sender == this.mTgtContentControl)
            {
                string text;
                if (this.InTargetEdition)
                {
                    if (this.mEditedTgtRichTextBox.IsInputMethodEnabled && InputMethod.Current != null)
                    {
                        System.Windows.Forms.SendKeys.SendWait("{ESC}");
                        UI.DoEvents(Application.Current);
                    }
                    text = this.mEditedTgtRichTextBox.GetText();
                    // Copying the edited text counts as keeping it, so leaving edit mode no longer
                    // asks for confirmation.
                    this.mCanLooseTargetModification = false;
                }
                else
                {
                    text = this.mTgtRichTextBox.GetText();
                }
                Clipboard.SetText(text);
            }
        }

        public TranslationFeedback CreateTranslationFeedback(TranslationOptions translationOptions)
        {
            // The target always comes from the translated box; in edit mode the edited text is
            // added separately as the suggestion.
            var source = this.mSrcRichTextBox.GetText();
            var target = this.mTgtRichTextBox.GetText();

            // checks before creating Translation Feedback
            if (translationOptions != null && !string.IsNullOrEmpty(source))
            {
                var feedback = new TranslationFeedback(source, target) { TranslationOptions = translationOptions };
                if (this.InTargetEdition)
                {
                    feedback.SuggestedTranslation = this.mEditedTgtRichTextBox.GetText();
                }

                // Once the feedback is sent, leaving edit mode no longer asks for confirmation.
                feedback.FeedbackSendt += (s, a) => { this.mCanLooseTargetModification = false; };

                return feedback;
            }

            return null;
        }

        public bool InTargetEdition
        {
            get { return this.mInTargetEdition; }
            private set
            {
                if (this.mInTargetEdition == value)
                {
                    return;
                }

                this.mInTargetEdition = value;

                // Entering makes the source read-only with a visible caret and the read-only
                // brush, hides the translated box behind an editable copy seeded with its text,
                // swaps the buttons and clears caret information. Leaving reverses this and
                // empties the edited box, discarding its text.
                if (this.mInTargetEdition)
                {
                    this.mSrcRichTextBox.IsReadOnly = true;
                    this.mSrcRichTextBox.IsReadOnlyCaretVisible = true;
                    var backBrush = this.Resources["ReadOnlyBackgroundBrush"] as Brush;
                    this.mSrcRichTextBox.Background = backBrush;
                    this.mResizeSourceControl.Background = backBrush;
                    this.mResizeTargetControl.ClearValue(BackgroundProperty);

                    var targetText = this.mTgtRichTextBox.GetText();
                    this.mTgtRichTextBox.Visibility = Visibility.Hidden;

                    this.mEditedTgtRichTextBox.Visibility = Visibility.Visible;
                    this.mEditedTgtRichTextBox.SetText(targetText);
                    this.mOpenTargetEditionButton.Visibility = Visibility.Hidden;
                    this.mCloseTargetEditionButton.Visibility = Visibility.Visible;
                    this.mEditedTgtRichTextBox.Focus();

                    this.RaiseCaretUpdated(new CaretUpdatedEventArgs(null, null));

                    // The edited scroll viewer is looked up once, on first entry. ApplyTemplate is
                    // called first because a box that has stayed hidden may not have built its
                    // template, and PART_ContentHost would not be found.
                    if (this.mEditedTgtScrollViewer == null)
                    {
                        this.mEditedTgtRichTextBox.ApplyTemplate();
                        this.mEditedTgtScrollViewer = this.mEditedTgtRichTextBox.FindChild<ScrollViewer>("PART_ContentHost");
                        if (this.mEditedTgtScrollViewer != null)
                        {
                            this.mEditedTgtScrollViewer.ScrollChanged += this.mEditedTgtScrollViewer_ScrollChanged;
                        }
                    }
                    // Reset after SetText, whose text change has just raised the flag through
                    // OnEditedTgtTextChanged, so a new edit session starts with nothing to lose.
                    this.mCanLooseTargetModification = false;
                }
                else
                {
                    this.mSrcRichTextBox.IsReadOnly = false;
                    this.mSrcRichTextBox.IsReadOnlyCaretVisible = false;
                    var backBrush = this.Resources["ReadOnlyBackgroundBrush"] as Brush;
                    this.mSrcRichTextBox.ClearValue(BackgroundProperty);
                    this.mResizeSourceControl.ClearValue(BackgroundProperty);
                    this.mResizeTargetControl.Background = backBrush;

                    this.mTgtRichTextBox.Visibility = Visibility.Visible;
                    this.mEditedTgtRichTextBox.Visibility = Visibility.Hidden;
                    this.mEditedTgtRichTextBox.SetText("");

                    this.mOpenTargetEditionButton.Visibility = Visibility.Visible;
                    this.mCloseTargetEditionButton.Visibility = Visibility.Hidden;

                    this.mSrcRichTextBox.Focus();
                }
            }
        }

        private void OpenTargetEdition(object sender, ExecutedRoutedEventArgs e)
        {
            this.InTargetEdition = true;
        }

        private void CloseTargetEdition(object sender, ExecutedRoutedEventArgs e)
        {
            // Asks only when there are edits not yet copied or sent; choosing Cancel keeps edit
            // mode open.
            if (this.mCanLooseTargetModification)
            {
                if (MessageBox.Show(Properties.Resources.TranslationPanel_DoYouAcceptToLoseTargetEdition_Message, "FENRAVO", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    this.InTargetEdition = false;
                }
            }
            else
            {
                this.InTargetEdition = false;
            }

        }

        private void OnEditedTgtSelectionChanged(
            object sender,
            RoutedEventArgs e)
        {
            // The edited text carries no annotations, so its selection changes only report that
            // there is no caret token.
            this.RaiseCaretUpdated(new CaretUpdatedEventArgs(null, null));
        }

        private void OnEditedTgtTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change counts, including text set by the panel itself when edit mode opens or
            // closes.
            this.mCanLooseTargetModification = true;
        }

    }
}
