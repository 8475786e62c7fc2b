/*
 * Reads HKLM through an iterator that opens the key first in the 64-bit view and then in the
 * 32-bit view (or in the default view on a 32-bit OS), and falls back to the process's own view
 * when neither opens. GetRegValue and CheckRegKeyExists consume that iterator lazily and stop at
 * the first hit, so later views are opened only when earlier ones miss. Access errors are logged
 * and treated as a missing key.
 */
namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Win32;

    /// <summary>
    /// Reads values under HKEY_LOCAL_MACHINE, looking in the 64-bit view first and then in the 32-bit view.
    /// </summary>
    public static class RegistryUtilities
    {
        /// <summary>
        /// Gets a value under HKLM, or null when the key or the value does not exist.
        /// </summary>
        public static object GetRegValue(string key, string valueName)
        {
            // If a key exists in a view but lacks the value, the search continues in the next
            // view, and each key is disposed before moving on.
            foreach (var regKey in OpenLocalMachineKeys(key))
            {
                using (regKey)
                {
                    var value = regKey.GetValue(valueName);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            return null;
        }

        public static bool CheckRegKeyRegValueExists(string key, string valueName)
        {
            return GetRegValue(key, valueName) != null;
        }

        public static bool CheckRegKeyExists(string key)
        {
            // Returning after the first key leaves the iterator unfinished, so no further views
            // are opened and only this one key needs disposing.
            foreach (var regKey in OpenLocalMachineKeys(key))
            {
                regKey.Dispose();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens an HKLM key for reading in every registry view where it exists (64-bit view first).
        /// The caller disposes the keys.
        /// </summary>
        internal static IEnumerable<RegistryKey> OpenLocalMachineKeys(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                yield break;
            }

            // Normalises the path; for example, " HKLM\SOFTWARE\Example\ " becomes
            // "SOFTWARE\Example", and a path without either prefix is taken as already relative to
            // HKLM.
            var subKey = key.Trim().TrimEnd('\\');
            if (subKey.StartsWith(@"HKEY_LOCAL_MACHINE\", StringComparison.OrdinalIgnoreCase))
            {
                subKey = subKey.Substring(@"HKEY_LOCAL_MACHINE\".Length);
            }
            else if (subKey.StartsWith(@"HKLM\", StringComparison.OrdinalIgnoreCase))
            {
                subKey = subKey.Substring(@"HKLM\".Length);
            }

            // On 64-bit Windows both views are searched explicitly, so the result does not depend
            // on whether this process is 32-bit or 64-bit.
            var views = Environment.Is64BitOperatingSystem
                ? new[] { RegistryView.Registry64, RegistryView.Registry32 }
                : new[] { RegistryView.Default };

            var found = false;
            foreach (var view in views)
            {
                var opened = TryOpen(view, subKey);
                if (opened != null)
                {
                    found = true;
                    yield return opened;
                }
            }

            // Reached only after every view failed, including views whose opening threw;
            // Registry.LocalMachine uses the process's default view.
            if (!found)
            {
                RegistryKey fallback = null;
                try
                {
                    fallback = Registry.LocalMachine.OpenSubKey(subKey);
                }
                catch (Exception ex)
                {
                    Log.TraceMsg("Cannot read registry key HKLM\\{0}: {1}", subKey, ex.Message);
                }

                if (fallback != null)
                {
                    yield return fallback;
                }
            }
        }

        private static RegistryKey TryOpen(RegistryView view, string subKey)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                {
                    // The returned subkey has its own handle, so it stays open after the base key
                    // is disposed; null means the key does not exist in this view.
                    return baseKey.OpenSubKey(subKey);
                }
            }
            catch (Exception ex)
            {
                // Errors such as denied access are logged and reported as absent, so the remaining
                // views are still tried.
                Log.TraceMsg("Cannot read registry key HKLM\\{0} ({1} view): {2}", subKey, view, ex.Message);
                return null;
            }
        }
    }
}
