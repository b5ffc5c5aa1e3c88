/*
 * Reads identity and version details for a .NET assembly, either one passed in or the one running
 * this code, or parses a version string given by the caller. Both constructors set Version first
 * and then call SeparateVersion, which splits the dotted string into Major, Minor and Revision.
 * The two static helpers report where the executing assembly was loaded from and need no instance.
 */
using System;
using System.Reflection;

namespace IxviVex
{
    public class Assembly
    {
        /// <summary>
        /// Set only by the reflection constructor; it stays null when the string constructor is
        /// used.
        /// </summary>
        System.Reflection.Assembly myAssembly;

        /// <summary>
        /// Location of the assembly that contains this class, not of whatever assembly called into
        /// it.
        /// </summary>
        public static string GetExecutingFilename()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().Location;
        }

        public static string GetExecutingPath()
        {
            var executingAssemblyFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Strips the file name from that location, leaving only its folder.
            return System.IO.Path.GetDirectoryName(executingAssemblyFileName);
        }

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Revision { get; private set; }
        public string Version { get; private set; }
        public string Name { get; private set; }
        public Guid Id { get; private set; }

        /// <summary>
        /// Non-assembly to translate version to Major.Minor.Revision
        /// </summary>
        public Assembly(string versionStr)
        {
            // Provided version as String
            Version = versionStr;
            // A null versionStr makes the Split calls throw; a non-numeric part among the first
            // three makes Convert.ToInt32 throw.
            SeparateVersion();
        }

        /// <summary>
        /// With no argument, the assembly that contains this class is described.
        /// </summary>
        public Assembly(System.Reflection.Assembly assembly = null)
        {
            // Provided assembly or current executing
            myAssembly = assembly ?? System.Reflection.Assembly.GetExecutingAssembly();

            // Get Guid ID
            Id = getAssemblyGuid(myAssembly);

            // Get name
            Name = getAssemblyName(myAssembly);

            // Get Version
            Version = getFileVersion(myAssembly);

            SeparateVersion();
        }

        void SeparateVersion()
        {
            Major = getVersion_Major(Version);
            Minor = getVersion_Minor(Version);
            Revision  = getVersion_Release(Version);
        }

        /// <summary>
        /// Empty entries are removed, so "1..2" yields parts 1 and 2, and missing parts fall back
        /// to 0.
        /// </summary>
        int getVersion_Major(string versionStr)
        {
            var parts = versionStr.Split(new char[] { Convert.ToChar(".") }, StringSplitOptions.RemoveEmptyEntries);
            if (parts != null && parts.Length > 0) return Convert.ToInt32(parts[0]);
            return 0;
        }

        int getVersion_Minor(string versionStr)
        {
            var parts = versionStr.Split(new char[] { Convert.ToChar(".") }, StringSplitOptions.RemoveEmptyEntries);
            if (parts != null && parts.Length > 1) return Convert.ToInt32(parts[1]);
            return 0;
        }

        int getVersion_Release(string versionStr)
        {
            var parts = versionStr.Split(new char[] { Convert.ToChar(".") }, StringSplitOptions.RemoveEmptyEntries);
            if (parts != null && parts.Length > 2) return Convert.ToInt32(parts[2]);
            return 0;
        }

        string getAssemblyName(System.Reflection.Assembly assembly)
        {
            var name = assembly.GetName();
            return name.Name;
        }

        Guid getAssemblyGuid(System.Reflection.Assembly assembly)
        {
            // Inherited attributes are not searched; only a GuidAttribute declared on this
            // assembly counts.
            var attribs = assembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false);
            // A malformed attribute value makes the Guid constructor throw; with no attribute,
            // Guid.Empty is returned.
            if (attribs.Length > 0) return new Guid(((System.Runtime.InteropServices.GuidAttribute)attribs[0]).Value);
            return Guid.Empty;
        }

        string getFileVersion(System.Reflection.Assembly assembly)
        {
            if (assembly != null)
            {
                var version = assembly.GetName().Version;
                // Always four dotted components, for example 1.0.0.0.
                return version.ToString(4);
            }
            return string.Empty;
        }
    }
}
