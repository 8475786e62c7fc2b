// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): base of view models.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Microsoft.Practices.Unity;
using Obrotro.Console.Common;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// Base of view models that keep their property values in a <see cref="PropertyBag"/> and get their services from a container.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private readonly IUnityContainer _container;
        private readonly PropertyBag _propertyBag;

        public ViewModelBase(IUnityContainer container)
        {
            this._container = container;
            this._propertyBag = new PropertyBag(this.OnPropertyChanged);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal IUnityContainer Container
        {
            get { return this._container; }
        }

        protected PropertyBag PropertyBag
        {
            get { return this._propertyBag; }
        }

        /// <summary>
        /// Runs <paramref name="handler"/> whenever the object holding the member named by <paramref name="property"/>
        /// (this view model or another object that reports property changes) reports that member as changed.
        /// </summary>
        protected void RegisterOnPropertyChangedHandler<T>(Expression<Func<T>> property, Action handler)
        {
            ReflectionUtilities.RegisterOnPropertyChangedHandler(property, handler);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
