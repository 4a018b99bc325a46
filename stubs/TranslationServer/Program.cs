// Stand-in for the translation and lookup server that 002's TranslationAPIService(Ex) and
// LookupAPIService call (the real server cannot be had here). Start it with
//   dotnet TranslationServer.dll --urls http://127.0.0.1:PORT
// Every answer is computed from the request: word-by-word en<->fr translation from words.txt
// (unknown words kept and flagged as not found), detection by word-list hits, annotated HTML in
// the fenravo_seg / fenravo_token_* spans that 004's AnnotatedText.Import reads, plain-text files
// translated line by line (at once, or as a job whose status advances at each poll), feedback
// ids and lookup matches.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
// Messages below Warning are dropped from every log provider.
builder.Logging.SetMinimumLevel(LogLevel.Warning);
// A null naming policy writes JSON properties under their C# names, so responses carry
// LanguagePairs, not languagePairs.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

// Loaded once at start from words.txt beside the binary; File.ReadLines throws when the file is
// missing, so the server does not start without it.
var words = new WordList(Path.Combine(AppContext.BaseDirectory, "words.txt"));
// Jobs by id, shared by concurrent requests; a job is complete when created and only its reported
// progress advances.
var jobs = new ConcurrentDictionary<string, Job>();

// Profiles are listed only when withProfiles is true, and the private one only when
// withPrivateProfiles is true as well: withProfiles=true alone gives just general.
app.MapGet("/api/properties", (bool? withProfiles, bool? withPrivateProfiles) => new
{
    Version = "1.0.0",
    LanguagePairs = WordList.Pairs.Select(p => new
    {
        Source = p[0],
        Target = p[1],
        Profiles = withProfiles == true
            ? new[] { new Profile("general", "General", false), new Profile("private", "Private", true) }
                .Where(f => !f.Private || withPrivateProfiles == true).ToArray()
            : new Profile[0]
    })
});

app.MapGet("/api/formats", () => new
{
    CanTranslateFileAsync = true,
    Formats = new[] { new { Format = "text/plain", Extensions = new[] { ".txt" } } }
});

app.MapPost("/api/translate", (TranslateRequest r) =>
{
    var results = new List<object>();
    // The source is resolved per text, so under auto each text may be detected differently; the
    // first refused text fails the whole request with 400, and a null Texts gives an empty
    // Translations list.
    foreach (var text in r.Texts ?? new string[0])
    {
        var source = words.SourceOf(r.Source, r.Target, text);
        // RefusedPair gives null for a supported pair, and the type pattern does not match null,
        // so only a refusal returns here.
        if (RefusedPair(r.Source, source, r.Target) is IResult refused)
        {
            return refused;
        }
        results.Add(new { Text = words.Translate(text, source, r.Target), DetectedLanguage = source });
    }
    return Results.Json(new { Translations = results });
});

app.MapPost("/api/translate/html", (HtmlRequest r) =>
{
    var source = words.SourceOf(r.Source, r.Target, r.Text);
    if (RefusedPair(r.Source, source, r.Target) is IResult refused)
    {
        return refused;
    }
    // Annotate calls Replace on the text, so a missing text becomes an empty one first, which
    // yields one empty segment.
    var (sourceHtml, targetHtml) = words.Annotate(r.Text ?? "", source, r.Target);
    return Results.Json(new
    {
        Source = sourceHtml,
        Target = targetHtml,
        SourceDetectedLanguage = new { DetectedLanguage = source }
    });
});

// Detect gives an empty string when no word of the text is in either list.
app.MapPost("/api/detect", (DetectRequest r) => new { DetectedLanguage = words.Detect(r.Text) });

// Nothing is stored: any non-empty source text gets a fresh id of 32 hex digits.
app.MapPost("/api/feedback", (FeedbackRequest r) => string.IsNullOrEmpty(r.SourceText)
    ? Error(400, "Feedback without source text")
    : Results.Json(new { Id = Guid.NewGuid().ToString("N") }));

app.MapPost("/api/file/translate", (FileRequest r) =>
{
    var error = CheckFile(r);
    // The file is translated at once; the Job only carries the encoded content here.
    return error ?? Results.Json(new { Format = "text/plain", Content = TranslateFile(r).Content });
});

app.MapPost("/api/file/jobs", (FileRequest r) =>
{
    var error = CheckFile(r);
    if (error != null)
    {
        return error;
    }
    var id = Guid.NewGuid().ToString("N");
    // The translation is already finished; the status endpoint only paces how soon the result is
    // released.
    jobs[id] = TranslateFile(r);
    return Results.Json(new { JobId = id });
});

// Each status poll advances the job by 40% until it is done.
app.MapGet("/api/file/jobs/{id}", (string id) =>
{
    if (!jobs.TryGetValue(id, out var job))
    {
        return Error(404, $"Unknown job {id}");
    }
    // Increment is atomic because polls may overlap. Polls 1, 2 and 3 give 40, 80 and min(100,
    // 120) = 100; with 5 lines, 40% reports 5*40/100 = 2 lines through integer division.
    var percent = Math.Min(100, Interlocked.Increment(ref job.Polls) * 40);
    return Results.Json(new
    {
        Done = percent == 100,
        ProgressionInPercent = percent,
        ProgressionMessage = $"{job.Lines * percent / 100} of {job.Lines} lines translated"
    });
});

app.MapGet("/api/file/jobs/{id}/result", (string id) =>
{
    // The result is released once three polls have brought Polls*40 to 100 or more; before that a
    // known job answers 404 just as an unknown id does.
    if (!jobs.TryGetValue(id, out var job) || job.Polls * 40 < 100)
    {
        return Error(404, $"Job {id} is unknown or not done");
    }
    return Results.Json(new { Format = "text/plain", Content = job.Content });
});

app.MapGet("/api/lookup/languages", () => WordList.Pairs.Select(p => new { Source = p[0], Target = p[1] }));

app.MapPost("/api/lookup", (LookupRequest r) =>
{
    var source = words.SourceOf(r.Source, r.Target, r.Term);
    if (RefusedPair(r.Source, source, r.Target) is IResult refused)
    {
        return refused;
    }
    // The target only took part in the pair check; matches come from the source list with their
    // stored translation.
    return Results.Json(words.Lookup(r.Term ?? "", source).Select(e => new { Source = e.Word, Target = e.Translation }));
});

app.Run();

// Every error answer is a JSON object with one Error property and the given status.
IResult Error(int status, string message) => Results.Json(new { Error = message }, statusCode: status);

IResult CheckFile(FileRequest r)
{
    if (r.Format != "text/plain")
    {
        return Error(400, $"Unsupported format {r.Format}");
    }
    // With an empty text Detect finds nothing, so auto resolves to the other language of the
    // target, en for fr and fr for en, and passes the check. TranslateFile later detects each line
    // on its own.
    var source = words.SourceOf(r.Source, r.Target, "");
    return RefusedPair(r.Source, source, r.Target);
}

// Null means supported, which lets callers use ?? or an is pattern.
IResult RefusedPair(string requestedSource, string source, string target) =>
    words.Supports(requestedSource, source, target) ? null : Error(400, $"Unsupported language pair {source}-{target}");

Job TranslateFile(FileRequest r)
{
    // Content is Base64 of UTF-8 text, and invalid Base64 makes FromBase64String throw. Splitting
    // on \n keeps any \r at line ends, where the tokenizer passes it through as whitespace. A
    // trailing newline counts as an extra empty line: a\nb\n gives 3 lines.
    var lines = Encoding.UTF8.GetString(Convert.FromBase64String(r.Content ?? "")).Split('\n');
    // Under auto each line is detected separately.
    var translated = lines.Select(l => words.Translate(l, words.SourceOf(r.Source, r.Target, l), r.Target));
    return new Job
    {
        Lines = lines.Length,
        Content = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("\n", translated)))
    };
}

record Profile(string Id, string Name, bool Private);
record TranslateRequest(string Source, string Target, string ProfileId, string Format, string[] Texts);
record HtmlRequest(string Source, string Target, string ProfileId, string Text);
record DetectRequest(string Text);
record FeedbackRequest(string Source, string Target, string SourceText, string TargetText);
record FileRequest(string Source, string Target, string ProfileId, string Format, string[] Options, string Content);
record LookupRequest(string Source, string Target, string Term);
/// <summary>
/// Lemma belongs with Word and TranslationLemma with Translation; both default to the words
/// themselves.
/// </summary>
record Entry(string Word, string Translation, string Type, string Lemma, string TranslationLemma);

class Job
{
    public int Lines;
    /// <summary>
    /// Polls is a field, not a property, because Interlocked.Increment needs it by ref.
    /// </summary>
    public int Polls;
    public string Content;
}

class WordList
{
    public static readonly string[][] Pairs = { new[] { "en", "fr" }, new[] { "fr", "en" } };

    /// <summary>
    /// Group 1 is letters, 2 digits, 3 a single punctuation mark, 4 a whitespace run and 5 any
    /// other character. Hi, $5 gives Hi(1) ,(3) space(4) $(5) 5(2), since $ is a currency symbol,
    /// not punctuation.
    /// </summary>
    static readonly Regex sTokens = new Regex(@"(\p{L}+)|(\p{N}+)|(\p{P})|(\s+)|(.)");

    /// <summary>
    /// Keyed by language, then by that language's word.
    /// </summary>
    readonly Dictionary<string, Dictionary<string, Entry>> mEntries = new()
    {
        ["en"] = new Dictionary<string, Entry>(),
        ["fr"] = new Dictionary<string, Entry>()
    };

    public WordList(string path)
    {
        // Lines starting with # and blank lines are skipped.
        foreach (var line in File.ReadLines(path).Where(l => !l.StartsWith("#") && l.Trim() != ""))
        {
            // The columns are the English word, the French word, the type, then optional English
            // and French lemmas; fewer than three columns makes c[2] throw.
            var c = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var enLemma = c.Length > 3 ? c[3] : c[0];
            var frLemma = c.Length > 4 ? c[4] : c[1];
            // TryAdd keeps the first entry of a word and ignores later ones; Find lowercases the
            // word it looks for, so only lowercase keys are ever found.
            mEntries["en"].TryAdd(c[0], new Entry(c[0], c[1], c[2], enLemma, frLemma));
            mEntries["fr"].TryAdd(c[1], new Entry(c[1], c[0], c[2], frLemma, enLemma));
        }
    }

    /// <summary>
    /// A listed pair, or a text detected in the target language itself (left as it is).
    /// </summary>
    public bool Supports(string requestedSource, string source, string target) =>
        Pairs.Any(p => p[0] == source && p[1] == target) || requestedSource == "auto" && source == target;

    /// <summary>
    /// "auto" is the detected language, or the other language of the pair when no word is known.
    /// </summary>
    public string SourceOf(string source, string target, string text)
    {
        // An explicit source is returned as given; the caller checks whether it is supported.
        if (source != "auto")
        {
            return source;
        }
        var detected = Detect(text);
        // Example: auto with target en and no known word gives fr.
        return detected != "" ? detected : target == "en" ? "fr" : "en";
    }

    public string Detect(string text)
    {
        // Counts the letter tokens whose lowercased form is in each language's list.
        var hits = mEntries.ToDictionary(l => l.Key,
            l => sTokens.Matches(text ?? "").Count(m => m.Groups[1].Success && l.Value.ContainsKey(m.Value.ToLowerInvariant())));
        if (hits["en"] == 0 && hits["fr"] == 0)
        {
            return "";
        }
        // Ties go to en: one hit in each list gives en.
        return hits["en"] >= hits["fr"] ? "en" : "fr";
    }

    Entry Find(string source, string target, string word)
    {
        if (!mEntries[source].TryGetValue(word.ToLowerInvariant(), out var e))
        {
            return null;
        }
        // Into its own language a word translates to itself; with makes a copy, so the stored
        // entry is unchanged.
        return source == target ? e with { Translation = e.Word, TranslationLemma = e.Lemma } : e;
    }

    static string SameCase(string model, string word)
    {
        if (model.Length > 1 && model == model.ToUpperInvariant())
        {
            return word.ToUpperInvariant();
        }
        return char.IsUpper(model[0]) ? char.ToUpperInvariant(word[0]) + word.Substring(1) : word;
    }

    public string Translate(string text, string source, string target)
    {
        // Only letter runs that Find knows are replaced; everything else, unknown words included,
        // stays as written.
        return sTokens.Replace(text, m =>
            m.Groups[1].Success && Find(source, target, m.Value) is Entry e ? SameCase(m.Value, e.Translation) : m.Value);
    }

    /// <summary>
    /// One fenravo_seg span per line (lines joined by br), one token span per word, number,
    /// punctuation or symbol; a source token and its translation share their id. Known words sit
    /// in a fenravo_lemma span, unknown words in a fenravo_nfw_source span.
    /// </summary>
    public (string Source, string Target) Annotate(string text, string source, string target)
    {
        var src = new StringBuilder("<html><body>");
        var tgt = new StringBuilder("<html><body>");
        // Carriage returns are dropped so that CRLF text splits into clean lines.
        var lines = text.Replace("\r", "").Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            // The br goes between lines, not after the last one.
            if (i > 0)
            {
                src.Append("<br>");
                tgt.Append("<br>");
            }
            src.Append($"<span class=\"fenravo_seg\" id=\"{i + 1}\">");
            tgt.Append($"<span class=\"fenravo_seg\" id=\"{i + 1}\">");
            // Token counter for the line; whitespace gets no id, so a b gives 1_1 and 1_2.
            int k = 0;
            foreach (Match m in sTokens.Matches(lines[i]))
            {
                var t = WebUtility.HtmlEncode(m.Value);
                // Whitespace is copied to both sides without a span.
                if (m.Groups[4].Success)
                {
                    src.Append(t);
                    tgt.Append(t);
                    continue;
                }
                var id = $"{i + 1}_{++k}";
                if (!m.Groups[1].Success)
                {
                    // Group 5 is labelled Symbol, with a capital S, as written.
                    var kind = m.Groups[2].Success ? "numeric" : m.Groups[3].Success ? "punctuation" : "Symbol";
                    var span = $"<span class=\"fenravo_token_{kind}\" id=\"{id}\">{t}</span>";
                    src.Append(span);
                    tgt.Append(span);
                }
                else if (Find(source, target, m.Value) is Entry e)
                {
                    // The translation takes the casing of the source word and is then encoded,
                    // since Word inserts its text as it is.
                    var translation = WebUtility.HtmlEncode(SameCase(m.Value, e.Translation));
                    src.Append(Word(id, e.Type, t, "fenravo_lemma", e.Lemma));
                    tgt.Append(Word(id, e.Type, translation, "fenravo_lemma", e.TranslationLemma));
                }
                else
                {
                    // An unknown word is copied unchanged to the target as well, with no lemma
                    // value.
                    src.Append(Word(id, "unkn", t, "fenravo_nfw_source", null));
                    tgt.Append(Word(id, "unkn", t, "fenravo_nfw_source", null));
                }
            }
            src.Append("</span>");
            tgt.Append("</span>");
        }
        return (src.Append("</body></html>").ToString(), tgt.Append("</body></html>").ToString());
    }

    /// <summary>
    /// Only &amp; and " are escaped in the value attribute; the text is expected to arrive already
    /// encoded.
    /// </summary>
    static string Word(string id, string type, string text, string annotation, string value) =>
        $"<span class=\"{annotation}\"{(value == null ? "" : $" value=\"{value.Replace("&", "&amp;").Replace("\"", "&quot;")}\"")}>" +
        $"<span class=\"fenravo_token_word\" id=\"{id}\" value=\"{type}\">{text}</span></span>";

    /// <summary>
    /// Gives up to 10 entries whose word begins with the trimmed, lowercased term, in word order; a
    /// blank term matches none.
    /// </summary>
    public IEnumerable<Entry> Lookup(string term, string source) =>
        mEntries[source].Values.Where(e => term.Trim() != "" && e.Word.StartsWith(term.Trim().ToLowerInvariant()))
            .OrderBy(e => e.Word).Take(10);
}
