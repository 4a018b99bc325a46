/*
 * Contract for asynchronous text recognition inside a screen rectangle, returning a string and
 * taking a cancellation token.
 */
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace FENRAVO.OmniTranslator.Service.Modules.OCR
{
    interface IOcrManager
    {
       

        Task<string> RecognizeTextAsync(Rectangle bound, Point[] lastPoints, string sourceLang, int delayToKillProcess, bool drawVisualCue, CancellationToken token);
    }
}
