using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.IO;

namespace FENRAVO.Common.Apps
{
    public static class ApplicationInformations
    {
        static ApplicationInformations()
        {
            var appAssembly = Assembly.GetEntryAssembly();
            // With no managed entry assembly, as inside a host process, the outermost stack frame
            // whose assembly name starts with "FENRAVO" is used instead.
            if (appAssembly == null)
            {
                var trace = new System.Diagnostics.StackTrace();
                // Frames run from the current method outward, so LastOrDefault takes the outermost
                // matching caller; the null-conditional calls leave appAssembly null when no frame
                // matches.
                appAssembly = trace.
                    GetFrames()?.
                    ToList().
                    LastOrDefault(f => f.GetMethod().Module.Assembly.FullName.ToUpper().StartsWith("FENRAVO"))?.
                    GetMethod().Module.Assembly;
            }

            if (appAssembly != null)
            {
                // Only the directory is kept, so an assembly at C:\App\x.dll gives C:\App.
                CommonInstallationPath = System.IO.Path.GetDirectoryName(appAssembly.Location);


                if (Attribute.GetCustomAttribute(appAssembly, typeof(AssemblyProductAttribute)) is AssemblyProductAttribute productAttribute) { ProductName = productAttribute.Product; }

                AppName = appAssembly.GetName().Name;
                AppVersion = appAssembly.GetName().Version.ToString();

                if (Attribute.GetCustomAttribute(appAssembly, typeof(AssemblyFileVersionAttribute)) is AssemblyFileVersionAttribute versionAttribute) { ProductVersion = versionAttribute.Version; }

                if (Attribute.GetCustomAttribute(appAssembly, typeof(AssemblyCompanyAttribute)) is AssemblyCompanyAttribute companyAttribute) { Company = companyAttribute.Company; }

                if (Attribute.GetCustomAttribute(appAssembly, typeof(AssemblyCopyrightAttribute)) is AssemblyCopyrightAttribute copyrightAttribute) { Copyright = copyrightAttribute.Copyright; }

                if (Attribute.GetCustomAttribute(appAssembly, typeof(AssemblyDescriptionAttribute)) is AssemblyDescriptionAttribute descriptionAttribute) { Description = descriptionAttribute.Description; }
            }
        }

        public static string CommonInstallationPath { get; private set; }

        public static string ProductName { get; private set; }

        public static string ProductVersion { get; private set; }

        public static string AppName { get; private set; }

        public static string AppVersion { get; private set; }

        public static string Company { get; private set; }

        public static string Copyright { get; private set; }

        public static string Description { get; private set; }
    }
}
