// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): base of view models.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Microsoft.Practices.Unity;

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
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            var body = property.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
            {
                body = ((UnaryExpression)body).Operand;
            }

            var member = body as MemberExpression;
            if (member == null || member.Expression == null)
            {
                throw new ArgumentException("The expression must name an instance property: " + property, "property");
            }

            var owner = Expression.Lambda<Func<object>>(Expression.Convert(member.Expression, typeof(object))).Compile()();
            var notifier = owner as INotifyPropertyChanged;
            if (notifier == null)
            {
                throw new ArgumentException("'" + member.Member.Name + "' belongs to an object that does not report property changes.", "property");
            }

            string name = member.Member.Name;
            notifier.PropertyChanged += (sender, args) =>
            {
                if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == name)
                {
                    handler();
                }
            };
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
