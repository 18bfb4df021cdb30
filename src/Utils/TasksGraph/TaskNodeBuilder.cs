/*
 * Builds task-graph nodes through a fluent chain. TasksGraphBuilder.Node wraps a new TaskNodeData
 * in the parameterless builder. Each DependsOn<T> records a result parent and returns a builder
 * with one more type argument, and a Result call wraps the user delegate in a TaskNode and passes
 * it to the graph builder's Add. Every builder struct in one chain holds the same TaskNodeData
 * reference, so copying a builder or calling Identity on any step edits one shared record. Result
 * delegates receive an object array and cast element i to the i-th dependency type. A chain that
 * never calls Result adds nothing to the graph.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Utils.TasksGraph
{
    /// <summary>
    /// Mutable settings record for one node, shared by every builder step of its chain and then
    /// handed to the TaskNode. Both parent lists stay null until the first parent of that kind is
    /// added, so readers must treat null as "no parents".
    /// </summary>
    public class TaskNodeData
    {
        public TasksGraphBuilder GraphBuilder { get; private set; }
        /// <summary>
        /// The key Build uses to look this node up. A node whose identity is still null cannot be
        /// referenced by other nodes.
        /// </summary>
        public string Identity { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Kept in the order the DependsOn&lt;T&gt; calls were made. The Result delegates cast
        /// objects[0], objects[1] and so on to the dependency types in that same order.
        /// </summary>
        public List<DependencyIdentity> ResultParents { get; private set; }
        /// <summary>
        /// Filled by DependsOn(string). Unlike result parents, these add no type argument and no
        /// parameter to the Result delegate.
        /// </summary>
        public List<string> SimpleParents { get; private set; }

        public TaskNodeData(TasksGraphBuilder graphBuilder, string name)
        {
            GraphBuilder = graphBuilder;
            Name = name;
        }

        /// <summary>
        /// Keys by Type.FullName, the same key that DependsOn&lt;T&gt;() and the generic Result
        /// overloads fall back to. It therefore matches a node whose result is that type and whose
        /// identity was not overridden.
        /// </summary>
        public void AddResultParent(Type parentType) => AddResultParent(parentType.FullName);

        /// <summary>
        /// Capacity is preallocated only when the list is first created; later calls just append. A
        /// null array throws either way, at types.Length or in the foreach.
        /// </summary>
        public void AddResultParents(Type[] types)
        {
            if (ResultParents == null) ResultParents = new List<DependencyIdentity>(types.Length);
            foreach (var type in types)
            {
                ResultParents.Add(new DependencyIdentity(type.FullName));
            }
        }

        public void AddResultParent(string id) => AddResultParent(new DependencyIdentity(id));

        /// <summary>
        /// Duplicates are not filtered, so adding the same identity twice gives two entries.
        /// </summary>
        public void AddResultParent(DependencyIdentity dependencyIdentity)
        {
            if (ResultParents == null) ResultParents = new List<DependencyIdentity>();
            ResultParents.Add(dependencyIdentity);
        }

        public void AddSimpleParent(string id)
        {
            if (SimpleParents == null) SimpleParents = new List<string>();
            SimpleParents.Add(id);
        }
    }

    /// <summary>
    /// Fluent builder for a node with no parents yet, as TasksGraphBuilder.Node returns it.
    /// </summary>
    public struct TaskNodeBuilder
    {
        readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            // Clears every field first, so any field this constructor does not assign starts at
            // its default.
            this = default;
            _nodeData = nodeData;
        }

        /// <summary>
        /// Writes to the shared record and returns a copy that points at the same record. A later
        /// Identity call on any step overwrites this value.
        /// </summary>
        public TaskNodeBuilder Identity(string identity)
        {
            _nodeData.Identity = identity;
            return this;
        }

        /// <summary>
        /// The key is the given identity or, when it is null, the type's full name; for example,
        /// DependsOn&lt;Config&gt;() with Config in namespace App adds "App.Config". The returned
        /// builder makes Result take one TDependence1 argument.
        /// </summary>
        public TaskNodeBuilder<TDependence1> DependsOn<TDependence1>(string identity = null)
        {
            _nodeData.AddResultParent(identity ?? typeof(TDependence1).FullName);
            return new TaskNodeBuilder<TDependence1>(_nodeData);
        }

        /// <summary>
        /// Explicit type arguments select the generic overload. This non-generic call adds only a
        /// simple parent and keeps the same builder type.
        /// </summary>
        public TaskNodeBuilder DependsOn(string identity)
        {
            _nodeData.AddSimpleParent(identity);
            return this;
        }

        /// <summary>
        /// Wraps resultHandling as Func&lt;Task, Task&lt;object&gt;&gt;: it casts the parent's task
        /// to Task&lt;T&gt;, awaits the handler and boxes the value. The cast throws
        /// InvalidCastException if the task is not a Task&lt;T&gt;. The key is always the type's
        /// full name, since this overload takes no identity.
        /// </summary>
        public TaskNodeBuilder<TDependence1> DependsOn<TDependence1>(
            Func<Task<TDependence1>, Task<TDependence1>> resultHandling)
        {
            Func<Task, Task<object>> func = async (parentTask) => await resultHandling((Task<TDependence1>)parentTask);

            _nodeData.AddResultParent(new DependencyIdentity(typeof(TDependence1).FullName, func));
            return new TaskNodeBuilder<TDependence1>(_nodeData);
        }

        /// <summary>
        /// The identity falls back to TResult's full name only when unset. Two such nodes with the
        /// same TResult and no explicit Identity then share a key, and Build's ToDictionary throws
        /// ArgumentException on the second.
        /// </summary>
        public void Result<TResult>(Func<Task<TResult>> resultTask)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;

            // With no result parents the delegate ignores the objects array.
            var node = new TaskNode<TResult>(
                objects => resultTask(), _nodeData);
            AddResult(node);
        }

        public void Result<TResult>(Func<TResult> result)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;

            var node = new TaskNode<TResult>(
                objects => result(), _nodeData);
            AddResult(node);
        }

        /// <summary>
        /// The non-Task overloads set no default identity. If Identity was never called, Build
        /// leaves this node out of the lookup, so no other node can depend on it by key.
        /// </summary>
        public void Result(Func<Task> task)
        {
            var node = new TaskNode(
                objects => task(), _nodeData);
            AddResult(node);
        }

        public void Result(Action action)
        {
            var node = new TaskNode(
                objects => action(), _nodeData);
            AddResult(node);
        }

        /// <summary>
        /// The node holds the shared record. Identity or DependsOn calls made on a builder copy
        /// after Result still change a node that is already in the graph.
        /// </summary>
        void AddResult(TaskNode node)
        {
            _nodeData.GraphBuilder.Add(node);
        }
    }

    /// <summary>
    /// Fluent builder for a node that takes one parent result.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1>
    {
        readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            this = default;
            _nodeData = nodeData;
        }

        public TaskNodeBuilder<TDependence1> Identity(string identity)
        {
            _nodeData.Identity = identity;
            return this;
        }

        /// <summary>
        /// Appends after the first typed parent. For DependsOn&lt;A&gt;().DependsOn&lt;B&gt;() the
        /// list is [A, B], and the two-argument Result reads objects[0] as A and objects[1] as B.
        /// </summary>
        public TaskNodeBuilder<TDependence1, TDependence2> DependsOn<TDependence2>(string identity = null)
        {
            _nodeData.AddResultParent(identity ?? typeof(TDependence2).FullName);
            return new TaskNodeBuilder<TDependence1, TDependence2>(_nodeData);
        }

        /// <summary>
        /// For DependsOn&lt;A&gt;().DependsOn("x").DependsOn&lt;B&gt;(), ResultParents stays [A, B]
        /// and "x" goes only to SimpleParents, so the delegate indexes are unaffected.
        /// </summary>
        public TaskNodeBuilder<TDependence1> DependsOn(string identity)
        {
            _nodeData.AddSimpleParent(identity);
            return this;
        }

        public TaskNodeBuilder<TDependence1, TDependence2> DependsOn<TDependence2>(
            Func<Task<TDependence2>, Task<TDependence2>> resultHandling)
        {
            Func<Task, Task<object>> func = async (parentTask) => await resultHandling((Task<TDependence2>)parentTask);

            _nodeData.AddResultParent(new DependencyIdentity(typeof(TDependence2).FullName, func));
            return new TaskNodeBuilder<TDependence1, TDependence2>(_nodeData);
        }

        /// <summary>
        /// If objects[0] is null and TDependence1 is a non-nullable value type, the unboxing cast
        /// throws NullReferenceException when the delegate runs.
        /// </summary>
        public void Result<TResult>(Func<TDependence1, Task<TResult>> resultTask)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;

            var node = new TaskNode<TResult>(
                objects => resultTask((TDependence1)objects[0]), _nodeData);
            AddResult(node);
        }

        /// <summary>
        /// Same identity fallback as the Task-returning overload; the delegate's value is produced
        /// directly rather than through a Task.
        /// </summary>
        public void Result<TResult>(Func<TDependence1, TResult> result)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;

            var node = new TaskNode<TResult>(
                objects => result((TDependence1)objects[0]), _nodeData);
            AddResult(node);
        }

        public void Result(Func<TDependence1, Task> task)
        {
            var node = new TaskNode(
                objects => task((TDependence1)objects[0]), _nodeData);
            AddResult(node);
        }

        /// <summary>
        /// Like the Task overload above, this one leaves Identity untouched.
        /// </summary>
        public void Result(Action<TDependence1> action)
        {
            var node = new TaskNode(
                objects => action((TDependence1)objects[0]), _nodeData);
            AddResult(node);
        }

        void AddResult(TaskNode node)
        {
            _nodeData.GraphBuilder.Add(node);
        }
    }

    /// <summary>
    /// Fluent builder for a node that takes two parent results.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1, TDependence2>
    {
        readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            this = default;
            _nodeData = nodeData;
        }

        public TaskNodeBuilder<TDependence1, TDependence2> Identity(string identity)
        {
            _nodeData.Identity = identity;
            return this;
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3> DependsOn<TDependence3>(string identity = null)
        {
            _nodeData.AddResultParent(identity ?? typeof(TDependence3).FullName);
            return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3>(_nodeData);
        }

        public TaskNodeBuilder<TDependence1, TDependence2> DependsOn(string identity)
        {
            _nodeData.AddSimpleParent(identity);
            return this;
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3> DependsOn<TDependence3>(
            Func<Task<TDependence3>, Task<TDependence3>> resultHandling)
        {
            Func<Task, Task<object>> func = async (parentTask) => await resultHandling((Task<TDependence3>)parentTask);

            _nodeData.AddResultParent(new DependencyIdentity(typeof(TDependence3).FullName, func));
            return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3>(_nodeData);
        }

        /// <summary>
        /// Both casts run inside the lambda, so a type mismatch surfaces only when the node
        /// executes, not when it is built.
        /// </summary>
        public void Result<TResult>(Func<TDependence1, TDependence2, Task<TResult>> resultTask)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;

            var node = new TaskNode<TResult>(
                objects => resultTask((TDependence1)objects[0], (TDependence2)objects[1]), _nodeData);
            AddResult(node);
        }

        public void Result<TResult>(Func<TDependence1, TDependence2, TResult> result)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;

            var node = new TaskNode<TResult>(
                objects => result((TDependence1)objects[0], (TDependence2)objects[1]), _nodeData);
            AddResult(node);
        }

        public void Result(Func<TDependence1, TDependence2, Task> task)
        {
            var node = new TaskNode(
                objects => task((TDependence1)objects[0], (TDependence2)objects[1]), _nodeData);
            AddResult(node);
        }

        public void Result(Action<TDependence1, TDependence2> action)
        {
            var node = new TaskNode(
                objects => action((TDependence1)objects[0], (TDependence2)objects[1]), _nodeData);
            AddResult(node);
        }

        void AddResult(TaskNode node)
        {
            _nodeData.GraphBuilder.Add(node);
        }
    }

    /// <summary>
    /// Builder for a node with three typed parents; its typed DependsOn overloads lead to the
    /// four-argument builder.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3>
    {
        readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            this = default;
            _nodeData = nodeData;
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3> Identity(string identity)
        {
            _nodeData.Identity = identity;
            return this;
        }

        /// <summary>
        /// For DependsOn&lt;A&gt;().DependsOn&lt;B&gt;().DependsOn&lt;C&gt;().DependsOn&lt;D&gt;(),
        /// ResultParents ends as [A, B, C, D], matching objects[0] through objects[3].
        /// </summary>
        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4> DependsOn<TDependence4>(string identity = null)
        {
            _nodeData.AddResultParent(identity ?? typeof(TDependence4).FullName);
            return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4>(_nodeData);
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3> DependsOn(string identity)
        {
            _nodeData.AddSimpleParent(identity);
            return this;
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4> DependsOn<TDependence4>(
            Func<Task<TDependence4>, Task<TDependence4>> resultHandling)
        {
            Func<Task, Task<object>> func = async (parentTask) => await resultHandling((Task<TDependence4>)parentTask);

            _nodeData.AddResultParent(new DependencyIdentity(typeof(TDependence4).FullName, func));
            return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4>(_nodeData);
        }

        /// <summary>
        /// Reads objects[0] to objects[2]; an array with fewer than three elements throws
        /// IndexOutOfRangeException when the delegate runs.
        /// </summary>
        public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, Task<TResult>> resultTask)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;

            var node = new TaskNode<TResult>(
                objects => resultTask((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2]), _nodeData);
            AddResult(node);
        }

        public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, TResult> result)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;

            var node = new TaskNode<TResult>(
                objects => result((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2]), _nodeData);
            AddResult(node);
        }

        public void Result(Func<TDependence1, TDependence2, TDependence3, Task> task)
        {
            var node = new TaskNode(
                objects => task((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2]), _nodeData);
            AddResult(node);
        }

        public void Result(Action<TDependence1, TDependence2, TDependence3> action)
        {
            var node = new TaskNode(
                objects => action((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2]), _nodeData);
            AddResult(node);
        }

        void AddResult(TaskNode node)
        {
            _nodeData.GraphBuilder.Add(node);
        }
    }

    /// <summary>
    /// Builder for four typed parents. It has no DependsOn overloads, so a chain that reaches it
    /// can only set Identity or call Result.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4>
    {
        readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            this = default;
            _nodeData = nodeData;
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4> Identity(string identity)
        {
            _nodeData.Identity = identity;
            return this;
        }

        public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, TDependence4, Task<TResult>> resultTask)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;

            var node = new TaskNode<TResult>(
                objects => resultTask((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2], (TDependence4)objects[3]), _nodeData);
            AddResult(node);
        }

        public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, TDependence4, TResult> result)
        {
            if (_nodeData.Identity == null)
                _nodeData.Identity = typeof(TResult).FullName;

            var node = new TaskNode<TResult>(
                objects => result((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2], (TDependence4)objects[3]), _nodeData);
            AddResult(node);
        }

        public void Result(Func<TDependence1, TDependence2, TDependence3, TDependence4, Task> task)
        {
            var node = new TaskNode(
                objects => task((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2], (TDependence4)objects[3]), _nodeData);
            AddResult(node);
        }

        public void Result(Action<TDependence1, TDependence2, TDependence3, TDependence4> action)
        {
            var node = new TaskNode(
                objects => action((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2], (TDependence4)objects[3]), _nodeData);
            AddResult(node);
        }

        void AddResult(TaskNode node)
        {
            _nodeData.GraphBuilder.Add(node);
        }
    }

    /// <summary>
    /// Five-argument builder that offers only the Action overload. A node built here produces no
    /// value and gets no default identity.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5>
    {
        readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            this = default;
            _nodeData = nodeData;
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5> Identity(string identity)
        {
            _nodeData.Identity = identity;
            return this;
        }

        public void Result(Action<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5> action)
        {
            var node = new TaskNode(
                objects => action((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2],
                    (TDependence4)objects[3], (TDependence5)objects[4]), _nodeData);
            AddResult(node);
        }

        void AddResult(TaskNode node)
        {
            _nodeData.GraphBuilder.Add(node);
        }
    }

    /// <summary>
    /// Six-argument builder, limited to an Action result like the five-argument one.
    /// </summary>
    public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6>
    {
        readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            this = default;
            _nodeData = nodeData;
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6> Identity(string identity)
        {
            _nodeData.Identity = identity;
            return this;
        }

        public void Result(Action<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6> action)
        {
            var node = new TaskNode(
                objects => action((TDependence1)objects[0], (TDependence2)objects[1],
                    (TDependence3)objects[2], (TDependence4)objects[3],
                    (TDependence5)objects[4], (TDependence6)objects[5]), _nodeData);
            AddResult(node);
        }

        void AddResult(TaskNode node)
        {
            _nodeData.GraphBuilder.Add(node);
        }
    }

    public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7>
    {
        readonly TaskNodeData _nodeData;

        public TaskNodeBuilder(TaskNodeData nodeData)
        {
            this = default;
            _nodeData = nodeData;
        }

        public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7> Identity(string identity)
        {
            _nodeData.Identity = identity;
            return this;
        }

        /// <summary>
        /// Reads objects[0] through objects[6] in ResultParents order; a shorter array throws
        /// IndexOutOfRangeException when the node runs.
        /// </summary>
        public void Result(Action<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7> action)
        {
            var node = new TaskNode(
                objects => action((TDependence1)objects[0], (TDependence2)objects[1],
                    (TDependence3)objects[2], (TDependence4)objects[3],
                    (TDependence5)objects[4], (TDependence6)objects[5],
                    (TDependence7)objects[6]), _nodeData);
            AddResult(node);
        }

        void AddResult(TaskNode node)
        {
            _nodeData.GraphBuilder.Add(node);
        }
    }
}
