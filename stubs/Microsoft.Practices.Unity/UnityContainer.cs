// Stand-in for Microsoft.Practices.Unity (Unity 4), which no registry serves: the container by its Unity 4 name,
// handing every call on to Unity.UnityContainer of the Unity 5 package.
namespace Microsoft.Practices.Unity
{
    using System;
    using Unity5 = global::Unity;

    public class UnityContainer : IUnityContainer
    {
        private readonly Unity5.IUnityContainer _container;

        public UnityContainer()
        {
            this._container = new Unity5.UnityContainer();
        }

        public IUnityContainer RegisterInstance(Type type, string name, object instance)
        {
            this._container.RegisterInstance(type, name, instance, null);
            return this;
        }

        public object Resolve(Type type, string name)
        {
            return this._container.Resolve(type, name);
        }

        public void Dispose()
        {
            this._container.Dispose();
        }
    }
}
