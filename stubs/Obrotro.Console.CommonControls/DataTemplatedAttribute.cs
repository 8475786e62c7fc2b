// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): marks a view as the look of a view model.
using System;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// Put on a view (a <c>FrameworkElement</c>) to make it the data template of <see cref="ViewModelType"/>;
    /// <see cref="AutoDataTemplateResourceDictionary.LoadAutoDataTemplates"/> turns the marks of an assembly into templates.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class DataTemplatedAttribute : Attribute
    {
        public DataTemplatedAttribute(Type viewModelType)
        {
            this.ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; private set; }
    }
}
