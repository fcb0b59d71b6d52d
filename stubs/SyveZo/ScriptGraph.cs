// Replaces the ScriptGraph framework (not to be had here), written from its callers: nodes with
// attribute-declared ports, a graph that joins them and runs them in dependency order, and the
// runner component that processes a graph and hands on its named outputs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SyveZo.Services;
using UnityEngine;

namespace SyveZo.ScriptGraph
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptNodeAttribute : Attribute
    {
        public ScriptNodeAttribute(string name, string category, bool userDefined = false)
        {
            Name = name;
            Category = category;
            UserDefined = userDefined;
        }

        public string Name { get; }
        public string Category { get; }
        public bool UserDefined { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InPortAttribute : Attribute
    {
        public InPortAttribute(string name, Type type, bool required = false)
        {
            Name = name;
            Type = type;
            Required = required;
        }

        public string Name { get; }
        public Type Type { get; }
        public bool Required { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class OutPortAttribute : Attribute
    {
        public OutPortAttribute(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public Type Type { get; }
    }

    public sealed class InPort
    {
        internal OutPort source;
        internal object value;
        internal bool hasValue;

        internal InPort(ProcessorNode owner, InPortAttribute declaration)
        {
            Owner = owner;
            Name = declaration.Name;
            Type = declaration.Type;
            Required = declaration.Required;
        }

        public ProcessorNode Owner { get; }
        public string Name { get; }
        public Type Type { get; }
        public bool Required { get; }

        /// <summary>
        /// True when an out-port or a fixed value feeds this port.
        /// </summary>
        public bool IsConnected => source != null || hasValue;

        /// <summary>
        /// Reads the connected out-port, or the fixed value; default when nothing feeds the port.
        /// </summary>
        public T Get<T>()
        {
            object result = source != null ? source.Read() : value;
            return result == null ? default : (T)result;
        }
    }

    public sealed class OutPort
    {
        private Func<object> getter;

        internal OutPort(ProcessorNode owner, OutPortAttribute declaration)
        {
            Owner = owner;
            Name = declaration.Name;
            Type = declaration.Type;
        }

        public ProcessorNode Owner { get; }
        public string Name { get; }
        public Type Type { get; }

        /// <summary>
        /// Keeps the getter; it is called each time a connected port reads this one.
        /// </summary>
        public void Set<T>(Func<T> get) => getter = () => get();

        internal object Read() => getter?.Invoke();
    }

    public abstract class ProcessorNode
    {
        internal readonly Dictionary<string, InPort> inPorts = new Dictionary<string, InPort>();
        internal readonly Dictionary<string, OutPort> outPorts = new Dictionary<string, OutPort>();
        internal Graph graph;

        protected abstract void OnProcess();

        /// <summary>
        /// The graph's services: IInstanceProvider and Rng.
        /// </summary>
        protected T Get<T>() => (T)graph.services[typeof(T)];

        internal void Process() => OnProcess();

        internal void CreatePorts()
        {
            for (Type t = GetType(); t != typeof(ProcessorNode); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetCustomAttribute<InPortAttribute>() is InPortAttribute input)
                    {
                        var port = new InPort(this, input);
                        inPorts[input.Name] = port;
                        field.SetValue(this, port);
                    }
                    else if (field.GetCustomAttribute<OutPortAttribute>() is OutPortAttribute output)
                    {
                        var port = new OutPort(this, output);
                        outPorts[output.Name] = port;
                        field.SetValue(this, port);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Nodes, the connections between their named ports, fixed values on in-ports (what the editor's
    /// value and parameter nodes give) and the named outputs.
    /// </summary>
    public sealed class Graph
    {
        private readonly List<ProcessorNode> nodes = new List<ProcessorNode>();
        private readonly List<KeyValuePair<string, Func<object>>> outputs = new List<KeyValuePair<string, Func<object>>>();
        internal Dictionary<Type, object> services;

        public T Add<T>(T node) where T : ProcessorNode
        {
            node.graph = this;
            node.CreatePorts();
            nodes.Add(node);
            return node;
        }

        public void Connect(ProcessorNode from, string outPort, ProcessorNode to, string inPort)
        {
            to.inPorts[inPort].source = from.outPorts[outPort];
        }

        public void SetValue(ProcessorNode node, string inPort, object value)
        {
            InPort port = node.inPorts[inPort];
            port.value = value;
            port.hasValue = true;
        }

        public void Output(string name, ProcessorNode node, string outPort)
        {
            OutPort port = node.outPorts[outPort];
            outputs.Add(new KeyValuePair<string, Func<object>>(name, port.Read));
        }

        public void Output(string name, object value)
        {
            outputs.Add(new KeyValuePair<string, Func<object>>(name, () => value));
        }

        /// <summary>
        /// Processes every node after the nodes that feed it, then reads the named outputs.
        /// </summary>
        internal IReadOnlyDictionary<string, object> Process(Dictionary<Type, object> services)
        {
            this.services = services;
            var done = new HashSet<ProcessorNode>();
            foreach (var node in nodes)
            {
                Visit(node, done, new HashSet<ProcessorNode>());
            }
            return outputs.ToDictionary(o => o.Key, o => o.Value());
        }

        private static void Visit(ProcessorNode node, HashSet<ProcessorNode> done, HashSet<ProcessorNode> visiting)
        {
            if (done.Contains(node))
            {
                return;
            }
            if (!visiting.Add(node))
            {
                throw new InvalidOperationException("The graph has a cycle through " + node.GetType().Name);
            }
            foreach (var port in node.inPorts.Values.Where(p => p.source != null))
            {
                Visit(port.source.Owner, done, visiting);
            }
            done.Add(node);
            node.Process();
        }
    }

    public interface IInstanceProvider
    {
        T Get<T>();
    }

    internal sealed class InstanceProvider : IInstanceProvider
    {
        public T Get<T>() => Activator.CreateInstance<T>();
    }

    /// <summary>
    /// Holds a graph and processes it on request, once the frame's Start calls are done.
    /// </summary>
    public class ScriptGraphRunner : MonoBehaviour
    {
        public Graph graph;
        private int? staticSeed;

        public event Action<IReadOnlyDictionary<string, object>> OnProcessed;

        /// <summary>
        /// Makes every later run repeatable: the graph's Rng and UnityEngine.Random start from this seed.
        /// </summary>
        public void SetStaticSeed(int seed)
        {
            staticSeed = seed;
        }

        public void RunAsync()
        {
            Engine.AfterStarts(Run);
        }

        private void Run()
        {
            int seed = staticSeed ?? Environment.TickCount;
            if (staticSeed.HasValue)
            {
                UnityEngine.Random.InitState(seed);
            }
            var services = new Dictionary<Type, object>
            {
                [typeof(IInstanceProvider)] = new InstanceProvider(),
                [typeof(Rng)] = new Rng(seed)
            };
            var result = graph.Process(services);
            OnProcessed?.Invoke(result);
        }
    }
}
