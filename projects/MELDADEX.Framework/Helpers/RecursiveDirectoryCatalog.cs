/*
 * Loads every assembly that matches a file pattern (default *.dll) under a folder and all its
 * subfolders into the default load context, and exposes the result through Assemblies. It skips
 * any assembly whose full name contains a name from IgnoredAssembly. All work happens in the
 * constructor: Initialize walks the tree through GetAssemblyRecursive and drops duplicates. A
 * type-load failure becomes one exception that lists every loader error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace MELDADEX.Framework.Helpers
{
    public class RecursiveDirectoryCatalog
    {
        #region Fields

        private readonly string _path;

        /// <summary>
        /// Filtering is a substring test on Assembly.FullName, so an entry also excludes any
        /// assembly whose name merely contains it.
        /// </summary>
        private static List<string> IgnoredAssembly = new List<string>()
                                                            {
                                                                "Microsoft",
																											"Telerik",
                                                                "System",
                                                                "Newtonsoft.Json",
                                                                "RetailHero.POS.Core",
                                                                "RetailHero.POS.Core.Shared",
                                                                "RMS",
                                                                "MELDADEX.APP",
                                                                "RR.ProdLicense",
                                                            };

        public List<Assembly> Assemblies { get; set; }

        #endregion Fields

        #region Constructors

        public RecursiveDirectoryCatalog(string path)
                : this(path, "*.dll")
        {
        }

        public RecursiveDirectoryCatalog(string path, string searchPattern)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            this._path = path;
            this.Initialize(path, searchPattern);
        }

        #endregion Constructors

        #region Methods

        private static IEnumerable<string> GetFoldersRecursive(string path)
        {
            var folders = new List<string>() { path };

            foreach (var subFolder in Directory.GetDirectories(path))
            {
                folders.AddRange(GetFoldersRecursive(subFolder));
            }

            return folders;
        }

        private IEnumerable<Assembly> GetAssemblyRecursive(string path, string searchPattern)
        {
            var assemblies = new List<Assembly>();
            List<Assembly> files = new List<Assembly>();

            try
            {
                // Each file is loaded on its own; a file that fails to load is skipped, and the
                // rest of that folder and its subfolders are still searched.
                foreach (var filePath in Directory.GetFiles(path, searchPattern))
                {
                    try
                    {
                        files.Add(AssemblyLoadContext.Default.LoadFromAssemblyPath(filePath));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            foreach (var file in files)
            {
                if (!IgnoredAssembly.Any(o => file.FullName.Contains(o)))
                {
                    assemblies.Add(file);
                }
            }

            // This call is outside the try, so a missing or unreadable folder throws out of the
            // constructor.
            foreach (var subFolder in Directory.GetDirectories(path))
            {
                assemblies.AddRange(GetAssemblyRecursive(subFolder, searchPattern));
            }

            return assemblies;
        }

        private void Initialize(string path, string searchPattern)
        {
            try
            {
                var assemblies = new List<Assembly>();
                foreach (var assembly in GetAssemblyRecursive(path, searchPattern))
                {
                    try
                    {
                        // List.Contains compares Assembly references, so only the same loaded
                        // object counts as a duplicate.
                        if (!assemblies.Contains(assembly))
                            assemblies.Add(assembly);
                    }
                    catch{
                    }
                }
                
                this.Assemblies = new List<Assembly>(assemblies);
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Each loader exception's full text goes on its own line of the new message, and
                // the new exception has no inner exception.
                var message = string.Empty;
                foreach (var inner in ex.LoaderExceptions)
                {
                    message += inner.ToString();
                    message += Environment.NewLine;
                }
                throw new Exception(message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Used by ToString, for example RecursiveDirectoryCatalog (RecusrivePath="plugins").
        /// </summary>
        private string GetDisplayName() => string.Format(
            CultureInfo.CurrentCulture,
            "{0} (RecusrivePath=\"{1}\")",
            GetType().Name,
            this._path);

        public override string ToString() => this.GetDisplayName();

        #endregion Methods
    }
}
