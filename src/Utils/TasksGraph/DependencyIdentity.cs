using System;
using System.Threading.Tasks;

namespace Core.Utils.TasksGraph
{
    /// <summary>
    /// A result parent's identity, with an optional function that turns the parent's task into the
    /// value its child gets.
    /// </summary>
    public class DependencyIdentity
    {
        public string Id { get; }

        /// <summary>
        /// Gets the parent's task and returns what the child gets, so it can turn a failure into a
        /// value. Null hands on the parent's own result.
        /// </summary>
        public Func<Task, Task<object>> ResultHandling { get; }

        public DependencyIdentity(string id)
        {
            Id = id;
        }

        public DependencyIdentity(string id, Func<Task, Task<object>> resultHandling)
        {
            Id = id;
            ResultHandling = resultHandling;
        }
    }
}
