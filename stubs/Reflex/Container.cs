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

    public sealed class UnknownContractException : Exception
    {
        public UnknownContractException(Type contract, string container)
            : base("Cannot resolve contract '" + contract.FullName + "' in container '" + container + "'.") { }
    }

    /// <summary>One lazy singleton: built on first resolve by the container it was declared in.</summary>
    internal sealed class Binding
    {
        public Type Concrete;
        public object Instance;
        public bool Built;
        public bool Owned;
        public bool Building;
    }

    public sealed class ContainerBuilder
    {
        internal readonly List<(Type contract, Binding binding)> Bindings = new List<(Type, Binding)>();

        public string Name { get; private set; } = "Container";
        public Container Parent { get; private set; }

        public ContainerBuilder SetName(string name)
        {
            Name = name;
            return this;
        }

        public ContainerBuilder SetParent(Container parent)
        {
            Parent = parent;
            return this;
        }

        /// <summary>A lazy singleton of <paramref name="concrete"/>, resolved by each contract (by itself if none).</summary>
        public ContainerBuilder AddSingleton(Type concrete, params Type[] contracts)
        {
            if (concrete.IsAbstract || concrete.IsInterface)
            {
                throw new ArgumentException("Type '" + concrete.FullName + "' cannot be built: it is abstract.");
            }
            return Add(new Binding { Concrete = concrete, Owned = true }, concrete, contracts);
        }

        /// <summary>An existing object, resolved by each contract (by its own type if none); not disposed by the container.</summary>
        public ContainerBuilder AddSingleton(object instance, params Type[] contracts)
        {
            return Add(new Binding { Concrete = instance.GetType(), Instance = instance, Built = true }, instance.GetType(), contracts);
        }

        private ContainerBuilder Add(Binding b, Type concrete, Type[] contracts)
        {
            if (contracts == null || contracts.Length == 0)
            {
                contracts = new[] { concrete };
            }
            foreach (Type c in contracts)
            {
                if (!c.IsAssignableFrom(concrete))
                {
                    throw new ArgumentException("Type '" + concrete.FullName + "' does not implement contract '" + c.FullName + "'.");
                }
                Bindings.Add((c, b));
            }
            return this;
        }

        public Container Build() => new Container(this);
    }

    public sealed class Container : IDisposable
    {
        private readonly Dictionary<Type, Binding> bindings = new Dictionary<Type, Binding>();
        private readonly List<object> built = new List<object>();
        private readonly List<Container> children = new List<Container>();
        private readonly object gate = new object();
        private bool disposed;

        internal Container(ContainerBuilder builder)
        {
            Name = builder.Name;
            Parent = builder.Parent;
            Parent?.children.Add(this);
            foreach (var (contract, binding) in builder.Bindings)
            {
                bindings[contract] = binding;
            }
        }

        public string Name { get; }
        public Container Parent { get; }

        public bool HasBinding(Type type) => type == typeof(Container) || bindings.ContainsKey(type) || (Parent?.HasBinding(type) ?? false);
        public bool HasBinding<T>() => HasBinding(typeof(T));

        public T Resolve<T>() => (T)Resolve(typeof(T));

        /// <summary>Container resolves to this container; otherwise the binding here or in a parent.</summary>
        public object Resolve(Type type)
        {
            if (type == typeof(Container))
            {
                return this;
            }
            for (Container c = this; c != null; c = c.Parent)
            {
                if (c.bindings.TryGetValue(type, out Binding b))
                {
                    return c.Get(b);
                }
            }
            throw new UnknownContractException(type, Name);
        }

        private object Get(Binding b)
        {
            lock (gate)
            {
                if (b.Built)
                {
                    return b.Instance;
                }
                if (b.Building)
                {
                    throw new InvalidOperationException("Circular dependency while building '" + b.Concrete.FullName + "'.");
                }
                b.Building = true;
                try
                {
                    b.Instance = Construct(b.Concrete);
                    b.Built = true;
                    built.Add(b.Instance);
                    return b.Instance;
                }
                finally
                {
                    b.Building = false;
                }
            }
        }

        /// <summary>Builds through the constructor with the most parameters (each resolved), then fills [Inject] members.</summary>
        public object Construct(Type concrete)
        {
            ConstructorInfo ctor = concrete.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderByDescending(c => c.IsPublic).ThenByDescending(c => c.GetParameters().Length).FirstOrDefault();
            object instance;
            if (ctor == null)
            {
                instance = Activator.CreateInstance(concrete);
            }
            else
            {
                object[] args = ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
                try
                {
                    instance = ctor.Invoke(args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
            AttributeInjector.Inject(instance, this);
            return instance;
        }

        public T Construct<T>() => (T)Construct(typeof(T));

        /// <summary>Disposes the child containers, then the IDisposable singletons this container built (newest first).</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            foreach (Container c in children.ToArray())
            {
                c.Dispose();
            }
            Parent?.children.Remove(this);
            for (int i = built.Count - 1; i >= 0; i--)
            {
                if (built[i] is IDisposable d)
                {
                    try
                    {
                        d.Dispose();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            built.Clear();
        }
    }

    /// <summary>The project container and the per-scene containers (stand-in for Reflex's ProjectScope/SceneScope).</summary>
    public static class ProjectScope
    {
        public static Container Container { get; private set; }

        /// <summary>Builds the project container from <paramref name="installer"/> (a second call replaces and disposes the first).</summary>
        public static Container Build(IInstaller installer)
        {
            SceneScopes.Hook();
            Container?.Dispose();
            var builder = new ContainerBuilder().SetName("ProjectContainer");
            installer?.InstallBindings(builder);
            Container built = builder.Build();
            Container = built;
            Application.quitting += () => built.Dispose();
            return built;
        }
    }
}
