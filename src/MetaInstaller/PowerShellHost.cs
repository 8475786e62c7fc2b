namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Runs Windows PowerShell scripts against the Delivery Controller's PowerShell snap-ins in one runspace.
    /// Results come back as plain .NET values (strings, numbers, <see cref="IDictionary{TKey,TValue}"/> for hashtables,
    /// <see cref="IList{T}"/> for arrays) so that callers need no PowerShell types.
    /// Where Windows PowerShell cannot be loaded (e.g. not Windows) the call fails with <see cref="InvalidOperationException"/>,
    /// which the callers treat as "the controller's services are not available".
    /// </summary>
    internal static class PowerShellHost
    {
        /// <summary>
        /// A snap-in to load: its registered name and, when known, the path of its assembly.
        /// </summary>
        internal sealed class SnapIn
        {
            public SnapIn(string name, string modulePath)
            {
                this.Name = name;
                this.ModulePath = modulePath;
            }

            public string Name { get; private set; }

            public string ModulePath { get; private set; }
        }

        /// <summary>
        /// Loads the snap-ins, then hands <paramref name="body"/> a function that runs one script and returns its output.
        /// </summary>
        public static T Run<T>(IEnumerable<SnapIn> snapIns, Func<Func<string, IList<object>>, T> body)
        {
            try
            {
                if (!IsPowerShellRuntime())
                {
                    throw new PlatformNotSupportedException("Windows PowerShell is not installed.");
                }

                return RunInRunspace(snapIns, body);
            }
            catch (Exception ex) when (ex is FileNotFoundException
                                       || ex is FileLoadException
                                       || ex is BadImageFormatException
                                       || ex is TypeLoadException
                                       || ex is MissingMethodException
                                       || ex is PlatformNotSupportedException
                                       || ex is TypeInitializationException)
            {
                Log.TraceException(ex);
                throw new InvalidOperationException("Windows PowerShell is not available on this machine.", ex);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the loaded System.Management.Automation is Windows PowerShell's (installed in
        /// the global assembly cache) and not the reference copy beside the program, which has no working code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsPowerShellRuntime()
        {
            return typeof(PowerShell).Assembly.GlobalAssemblyCache;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static T RunInRunspace<T>(IEnumerable<SnapIn> snapIns, Func<Func<string, IList<object>>, T> body)
        {
            using (var ps = PowerShell.Create())
            {
                ps.Runspace.SessionStateProxy.SetVariable("ErrorActionPreference", "Stop");

                foreach (var snapIn in snapIns)
                {
                    ps.Commands.Clear();
                    if (!string.IsNullOrEmpty(snapIn.ModulePath) && File.Exists(snapIn.ModulePath))
                    {
                        ps.AddCommand("Import-Module").AddParameter("Name", snapIn.ModulePath);
                    }
                    else
                    {
                        ps.AddCommand("Add-PSSnapin").AddParameter("Name", snapIn.Name);
                    }

                    try
                    {
                        ps.Invoke();
                    }
                    catch (RuntimeException ex)
                    {
                        throw new InvalidOperationException("The PowerShell snap-in " + snapIn.Name + " cannot be loaded: " + ex.Message, ex);
                    }
                }

                Func<string, IList<object>> invoke = script =>
                {
                    ps.Commands.Clear();
                    ps.Streams.Error.Clear();
                    ps.AddScript(script);
                    var output = ps.Invoke();
                    foreach (var error in ps.Streams.Error)
                    {
                        Log.TraceErr("PowerShell: {0}", error);
                    }

                    return output.Select(o => ToPlainValue(o)).ToList();
                };

                return body(invoke);
            }
        }

        private static object ToPlainValue(object value)
        {
            var psObject = value as PSObject;
            if (psObject != null)
            {
                value = psObject.BaseObject;
            }

            if (value == null || value is string)
            {
                return value;
            }

            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (DictionaryEntry entry in dictionary)
                {
                    result[Convert.ToString(entry.Key, System.Globalization.CultureInfo.InvariantCulture)] = ToPlainValue(entry.Value);
                }

                return result;
            }

            var enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                return enumerable.Cast<object>().Select(o => ToPlainValue(o)).ToList();
            }

            return value;
        }
    }
}
