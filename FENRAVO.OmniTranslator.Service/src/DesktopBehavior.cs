/*
 * Extends the shared desktop behavior with an OCR tool path, availability check and version, plus
 * a debug flag, all taken from CurrentSettings. Availability and version both build on the
 * resolved path, and all three OCR values are logged after each successful settings load.
 */
using System;
using System.Diagnostics;
using System.IO;
using FENRAVO.Common.Apps;
using FENRAVO.SerilogAbstraction;

namespace FENRAVO.OmniTranslator.Service
{
   public class DesktopBehavior : DesktopBehaviorBase<CommonSettings>
   {
      public DesktopBehavior(string defaultLocalizationlanguage, string appName) : base(defaultLocalizationlanguage, appName)
      {
      }

      /// <summary>
      /// Empty when no OCR settings are loaded. A relative path is resolved against
      /// RegisteredApps.InstallationPath and normalized by GetFullPath, so "tools\ocr.exe" under
      /// "C:\App" becomes "C:\App\tools\ocr.exe".
      /// </summary>
      public string OCRToolCompleteFileName
      {
         get
         {
            string otCompleteFileName = string.Empty;
            if (CurrentSettings?.OmniTranslator.OCR != null)
            {
               otCompleteFileName = CurrentSettings.OmniTranslator.OCR.ToolCompleteFileName;

               if (!Path.IsPathRooted(otCompleteFileName))
                  otCompleteFileName = Path.GetFullPath(Path.Combine(RegisteredApps.InstallationPath, otCompleteFileName));
            }

            return otCompleteFileName;
         }
      }

      public bool OCRAvailable
      {
         get
         {
            string OCRFileName = OCRToolCompleteFileName;
            if (!string.IsNullOrWhiteSpace(OCRFileName) && File.Exists(OCRFileName))
               return true;

            return false;
         }
      }

      /// <summary>
      /// Reads ProductVersion from the file's version resource. A blank path, a missing file or a
      /// logged read failure each give an empty string instead of an exception.
      /// </summary>
      public string OCRVersion
      {
         get
         {
            string OCRFileName = OCRToolCompleteFileName;
            if (!string.IsNullOrWhiteSpace(OCRFileName) && File.Exists(OCRFileName))
            {
               try
               {
                  return FileVersionInfo.GetVersionInfo(OCRFileName).ProductVersion;
               }
               catch (Exception ex)
               {
                  Logger.Error(ex, "Unable to read OCR version from file {OCRFileName}", OCRFileName);
               }
            }
            return string.Empty;
         }
      }

      /// <summary>
      /// False when settings are not loaded or DebugMode has no value.
      /// </summary>
      public bool IsDebugMode => CurrentSettings?.OmniTranslator.DebugMode.HasValue == true ? CurrentSettings.OmniTranslator.DebugMode.Value : false;

      public override bool LoadSettings()
      {
         // OCR details are logged only after a successful load, because every OCR property reads
         // CurrentSettings.
         if (base.LoadSettings())
         {
            LogOCRAvailability();

            return true;
         }

         return false;
      }

      private void LogOCRAvailability()
      {
         Logger.Information("OCRAvailability:{OCRAvailable} fileName:{OCRFileName} version:{OCRVersion}", OCRAvailable, OCRToolCompleteFileName, OCRVersion);
      }
   }
}
