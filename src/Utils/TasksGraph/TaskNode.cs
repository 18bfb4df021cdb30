using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace Core.Utils.TasksGraph
{
    /// <summary>
    /// One node of a <see cref="TasksGraph"/>. It starts on the first read of <see cref="Task"/>
    /// after the graph is built, once its parents have finished, and runs only once.
    /// </summary>
    public class TaskNode
    {
        readonly Func<object[], Task> _task;

        List<KeyValuePair<TaskNode, DependencyIdentity>> _resultParents;
        List<TaskNode> _simpleParents;
        Lazy<Task> _started;
        CancellationToken _cancellationToken;
        Logger _logger;

        public TaskNode(Func<object[], Task> task, TaskNodeData nodeData)
        {
            _task = task;
            NodeData = nodeData;
        }

        public TaskNode(Action<object[]> action, TaskNodeData nodeData)
            : this(objects =>
            {
                action(objects);
                return Task.CompletedTask;
            }, nodeData)
        {
        }

        public TaskNodeData NodeData { get; }

        /// <summary>
        /// The node's task, started on first read. Throws before the graph is built.
        /// </summary>
        public Task Task
        {
            get
            {
                if (_started == null)
                    throw new InvalidOperationException($"Task node '{NodeData.Name}' is not started: build the graph first.");
                return _started.Value;
            }
        }

        /// <summary>
        /// Find the parents in <paramref name="nodes"/>, keyed by identity. Throws for an identity
        /// that no node has.
        /// </summary>
        public void BuildDependencies(IReadOnlyDictionary<string, TaskNode> nodes)
        {
            _resultParents = (NodeData.ResultParents ?? new List<DependencyIdentity>())
                .Select(d => new KeyValuePair<TaskNode, DependencyIdentity>(Find(nodes, d.Id), d)).ToList();
            _simpleParents = (NodeData.SimpleParents ?? new List<string>()).Select(id => Find(nodes, id)).ToList();
            _started = new Lazy<Task>(Start);
        }

        public void AddCancellationToken(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
        }

        public void AddLogger(Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Start the node's run. A typed node returns a <see cref="Task{TResult}"/>.
        /// </summary>
        protected virtual Task Start() => Run(async objects =>
        {
            await _task(objects);
            return (object)null;
        });

        /// <summary>
        /// The value a child gets from this node when it has no result handling.
        /// </summary>
        protected virtual async Task<object> GetResult()
        {
            await Task;
            return null;
        }

        /// <summary>
        /// Waits for the parents, gives <paramref name="body"/> the result parents' values in
        /// DependsOn order, and logs. A parent's failure fails this node too.
        /// </summary>
        protected async Task<TResult> Run<TResult>(Func<object[], Task<TResult>> body)
        {
            foreach (var parent in _simpleParents)
                await parent.Task;

            var objects = new object[_resultParents.Count];
            for (var i = 0; i < objects.Length; i++)
            {
                var parent = _resultParents[i];
                var resultHandling = parent.Value.ResultHandling;
                objects[i] = resultHandling != null ? await resultHandling(parent.Key.Task) : await parent.Key.GetResult();
            }

            _cancellationToken.ThrowIfCancellationRequested();
            _logger?.Info($"Task node '{NodeData.Name}' started.");
            try
            {
                var result = await body(objects);
                _logger?.Info($"Task node '{NodeData.Name}' ended.");
                return result;
            }
            catch (Exception e)
            {
                _logger?.Error($"Task node '{NodeData.Name}' failed.", e);
                throw;
            }
        }

        TaskNode Find(IReadOnlyDictionary<string, TaskNode> nodes, string id)
        {
            if (nodes.TryGetValue(id, out var node))
                return node;
            throw new KeyNotFoundException($"Task node '{NodeData.Name}' depends on '{id}', which no node has.");
        }
    }

    /// <summary>
    /// A node with a result, which its children get. Its <see cref="TaskNode.Task"/> is a
    /// <see cref="Task{TResult}"/>.
    /// </summary>
    public class TaskNode<TResult> : TaskNode
    {
        readonly Func<object[], Task<TResult>> _resultTask;

        public TaskNode(Func<object[], Task<TResult>> resultTask, TaskNodeData nodeData)
            : base(resultTask, nodeData)
        {
            _resultTask = resultTask;
        }

        public TaskNode(Func<object[], TResult> result, TaskNodeData nodeData)
            : this(objects => Task.FromResult(result(objects)), nodeData)
        {
        }

        protected override Task Start() => Run(_resultTask);

        protected override async Task<object> GetResult() => await (Task<TResult>)Task;
    }
}
