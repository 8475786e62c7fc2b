using System;
using System.Collections.Generic;

namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// What the wizard stores in the user preferences when the installation starts, so that a resumed
    /// installation (after a reboot) shows the same pages and prerequisites.
    /// </summary>
    [Serializable]
    public class WizardState
    {
        private readonly List<string> _pages = new List<string>();
        private readonly List<string> _prerequisites = new List<string>();

        /// <summary>
        /// Gets the assembly-qualified type names of the enabled pages.
        /// </summary>
        public ICollection<string> Pages
        {
            get { return _pages; }
        }

        /// <summary>
        /// Gets the assembly-qualified type names of the prerequisite components shown on the progress page.
        /// </summary>
        public ICollection<string> Prerequisites
        {
            get { return _prerequisites; }
        }
    }
}
