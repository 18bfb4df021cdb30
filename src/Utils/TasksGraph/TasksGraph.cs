/*
 * Wraps a list of built nodes, runs all of them together and gathers the exceptions of those that
 * failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Utils.TasksGraph
{
    public class TasksGraph
    {
        protected IReadOnlyList<TaskNode> Nodes { get; private set; }

        public TasksGraph(IReadOnlyList<TaskNode> nodes)
        {
            Nodes = nodes;
        }

        /// <summary>
        /// ToList reads every node's Task before WhenAll. A Task getter that throws therefore makes
        /// this method throw at once rather than return a faulted task.
        /// </summary>
        public virtual Task RunAllTasks() => Task.WhenAll(Nodes.Select(n => n.Task).ToList());

        public AggregateException GetAggregateException()
        {
            var exceptions = new List<Exception>();
            foreach (var node in Nodes)
            {
                try
                {
                    var task = node.Task;
                    if (task.IsFaulted)
                        exceptions.AddRange(task.Exception.InnerExceptions);
                }
                catch (Exception e) //Not started task
                {
                    exceptions.Add(e);
                }
            }

            return new AggregateException(exceptions);
        }
    }
}
