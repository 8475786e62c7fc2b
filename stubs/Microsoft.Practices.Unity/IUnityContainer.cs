// Stand-in for Microsoft.Practices.Unity (Unity 4), which no registry serves: the container interface by its Unity 4 name.
// UnityContainer hands every call on to the container of the Unity 5 package.
using System;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer : IDisposable
    {
        /// <summary>
        /// Maps <paramref name="from"/> (optionally under <paramref name="name"/>) to <paramref name="to"/>; a new
        /// <paramref name="to"/> is built on every resolve.
        /// </summary>
        IUnityContainer RegisterType(Type from, Type to, string name);

        /// <summary>
        /// Makes <paramref name="instance"/> the answer for <paramref name="type"/> (optionally under <paramref name="name"/>).
        /// </summary>
        IUnityContainer RegisterInstance(Type type, string name, object instance);

        object Resolve(Type type, string name);
    }
}
