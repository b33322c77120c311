// Stand-in for Reflex.Core (IInstaller, ContainerBuilder, Container, ProjectScope) (Reflex DI replacement, not Reflex).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Reflex.Injectors;
using UnityEngine;

namespace Reflex.Core
{
    public interface IInstaller
    {
        void InstallBindings(ContainerBuilder builder);
    }

    /// <summary>One lazy singleton: built on first resolve by the container it was declared in.</summary>
    internal sealed class Binding
    {
        public Type Concrete;
        public object Instance;
    }

    public sealed class ContainerBuilder
    {
        private readonly List<(Type contract, Binding binding)> bindings = new List<(Type, Binding)>();

        /// <summary>A lazy singleton of <paramref name="concrete"/>, resolved by each contract (by itself if none).</summary>
        public ContainerBuilder AddSingleton(Type concrete, params Type[] contracts)
        {
            var binding = new Binding { Concrete = concrete };
            foreach (Type c in contracts.Length == 0 ? new[] { concrete } : contracts)
            {
                if (!c.IsAssignableFrom(concrete))
                {
                    throw new ArgumentException("Type '" + concrete.FullName + "' does not implement contract '" + c.FullName + "'.");
                }
                bindings.Add((c, binding));
            }
            return this;
        }

        internal Container Build(string name, Container parent) => new Container(name, parent, bindings);
    }

    public sealed class Container : IDisposable
    {
        private readonly Dictionary<Type, Binding> bindings = new Dictionary<Type, Binding>();
        private readonly List<object> built = new List<object>();
        private readonly string name;
        private readonly Container parent;

        internal Container(string name, Container parent, List<(Type contract, Binding binding)> list)
        {
            this.name = name;
            this.parent = parent;
            foreach (var (contract, binding) in list)
            {
                bindings[contract] = binding;
            }
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        /// <summary>Container resolves to this container; otherwise the binding here or in a parent.</summary>
        public object Resolve(Type type)
        {
            if (type == typeof(Container))
            {
                return this;
            }
            for (Container c = this; c != null; c = c.parent)
            {
                if (c.bindings.TryGetValue(type, out Binding b))
                {
                    if (b.Instance == null)
                    {
                        b.Instance = c.Construct(b.Concrete);
                        c.built.Add(b.Instance);
                    }
                    return b.Instance;
                }
            }
            throw new InvalidOperationException("Cannot resolve contract '" + type.FullName + "' in container '" + name + "'.");
        }

        /// <summary>Builds through the public constructor with the most parameters (each resolved), then fills [Inject] fields.</summary>
        private object Construct(Type concrete)
        {
            ConstructorInfo ctor = concrete.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            object[] args = ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            object instance = ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
            AttributeInjector.Inject(instance, this);
            return instance;
        }

        /// <summary>Disposes the IDisposable singletons this container built (newest first).</summary>
        public void Dispose()
        {
            for (int i = built.Count - 1; i >= 0; i--)
            {
                try
                {
                    (built[i] as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            built.Clear();
        }
    }

    /// <summary>The project container (stand-in for Reflex's ProjectScope).</summary>
    public static class ProjectScope
    {
        public static Container Container { get; private set; }

        static ProjectScope()
        {
            Application.quitting += () => Container?.Dispose();
        }

        /// <summary>Builds the project container from <paramref name="installer"/> (a second call replaces and disposes the first).</summary>
        public static Container Build(IInstaller installer)
        {
            Container?.Dispose();
            var builder = new ContainerBuilder();
            installer.InstallBindings(builder);
            Container built = builder.Build("ProjectContainer", null);
            Container = built;
            return built;
        }
    }
}
