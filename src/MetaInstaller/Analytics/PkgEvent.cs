namespace Obrotro.MetaInstaller.Analytics
{
    using System;

    /// <summary>
    /// One event of the analytics session: opened with a type, a name and a component, closed with a status.
    /// </summary>
    public class PkgEvent
    {
        internal PkgEvent(string type, string name, string component)
        {
            this.Type = type;
            this.Name = name;
            this.Component = component;
            this.Started = DateTime.UtcNow;
        }

        internal string Type { get; private set; }

        internal string Name { get; private set; }

        internal string Component { get; private set; }

        internal DateTime Started { get; private set; }

        internal int Status { get; set; }

        internal string Message { get; set; }

        internal int Count { get; set; }

        internal bool Outcome { get; set; }
    }
}
