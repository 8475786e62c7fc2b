// Stand-in for Microsoft.Practices.Unity (Unity 4), which no registry serves: the container interface by its Unity 4 name.
// UnityContainer hands every call on to the container of the Unity 5 package.
using System;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer : IDisposable
    {
        /// <summary>
        /// Makes <paramref name="instance"/> the answer for <paramref name="type"/> (optionally under <paramref name="name"/>).
        /// </summary>
        IUnityContainer RegisterInstance(Type type, string name, object instance);

        object Resolve(Type type, string name);
    }
}
