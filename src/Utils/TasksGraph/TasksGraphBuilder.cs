/*
 * Collects TaskNodes, links them by identity in Build, and applies an optional start cancellation
 * token and logger to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using XLog;

namespace Core.Utils.TasksGraph
{
    /// <summary>
    /// Implementing IEnumerable alongside a public Add enables C# collection-initializer syntax;
    /// actually enumerating the builder throws.
    /// </summary>
    public class TasksGraphBuilder : System.Collections.IEnumerable
    {
        readonly List<TaskNode> _nodes;
        CancellationToken? _cancellationToken;

        public TasksGraphBuilder()
        {
            _nodes = new List<TaskNode>();
        }

        public TaskNodeBuilder Node(string name)
        {
            return new TaskNodeBuilder(new TaskNodeData(this, name));
        }

        public TasksGraphBuilder Add(TaskNode node)
        {
            _nodes.Add(node);
            return this;
        }

        public TasksGraphBuilder WithStartCancellation(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            return this;
        }

        /// <summary>
        /// Applied only to nodes added so far. Nodes added after this call get no logger, whereas
        /// the cancellation token is stored and applied in Build.
        /// </summary>
        public TasksGraphBuilder WithLogger(Logger logger)
        {
            foreach (var node in _nodes)
            {
                node.AddLogger(logger);
            }

            return this;
        }

        public List<TaskNode> Build()
        {
            // Nodes with a null identity are left out. Two nodes with the same identity make
            // ToDictionary throw ArgumentException.
            var identifiableNodes = _nodes.Where(n => n.NodeData.Identity != null).ToDictionary(n => n.NodeData.Identity, n => n);
            foreach (var node in _nodes)
            {
                node.BuildDependencies(identifiableNodes);
                if (_cancellationToken != null)
                    node.AddCancellationToken(_cancellationToken.Value);
            }

            // Returns the builder's own list, not a copy, so later Add calls also appear in it.
            return _nodes;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException("It's builder not collection.");
        }
    }
}
