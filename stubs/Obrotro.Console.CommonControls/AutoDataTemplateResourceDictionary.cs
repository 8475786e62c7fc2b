// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): data templates from [DataTemplated] views.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Obrotro.Console.CommonControls
{
    public static class AutoDataTemplateResourceDictionary
    {
        /// <summary>
        /// For every <see cref="FrameworkElement"/> type of <paramref name="assembly"/> that carries
        /// <see cref="DataTemplatedAttribute"/>, puts a <see cref="DataTemplate"/> that shows a new instance of that type
        /// for its view model type into the application resources (keyed by <see cref="DataTemplateKey"/>).
        /// Types carrying the attribute that are no <see cref="FrameworkElement"/> are skipped.
        /// Loading the same assembly again replaces the templates.
        /// </summary>
        public static void LoadAutoDataTemplates(Assembly assembly)
        {
            var application = Application.Current;
            if (application == null)
            {
                return;
            }

            foreach (var viewType in GetTypes(assembly))
            {
                if (viewType.IsAbstract || !typeof(FrameworkElement).IsAssignableFrom(viewType))
                {
                    continue;
                }

                foreach (DataTemplatedAttribute attribute in viewType.GetCustomAttributes(typeof(DataTemplatedAttribute), false))
                {
                    var template = new DataTemplate(attribute.ViewModelType)
                    {
                        VisualTree = new FrameworkElementFactory(viewType)
                    };
                    template.Seal();
                    application.Resources[new DataTemplateKey(attribute.ViewModelType)] = template;
                }
            }
        }

        private static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
