/*
 * Tests that register named nodes on a builder, build them into a TasksGraph, run it and check the
 * captured side effects. Each test declares nodes, calls Build, wraps the result in a TasksGraph
 * and awaits RunAllTasks. Between them they cover result passing, run order, failure gathering,
 * cancellation before start, unknown parents and logging.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Utils.TasksGraph;
using XLog;
using Xunit;

namespace Core.Tests
{
    public class TasksGraphTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with an empty
        /// builder.
        /// </summary>
        readonly TasksGraphBuilder _builder = new TasksGraphBuilder();

        [Fact]
        public async Task Results_FlowToChildrenOnceInDependsOnOrder()
        {
            var rootRuns = 0;
            var order = new ConcurrentQueue<string>();
            string final = null;
            // The first run returns 1 + 1 = 2. rootRuns stays at 1 after both RunAllTasks calls,
            // which shows results are not recomputed.
            _builder.Node("root").Result(() => Interlocked.Increment(ref rootRuns) + 1);
            _builder.Node("text").DependsOn<int>().Result(async n =>
            {
                await Task.Yield();
                return new string('a', n);
            });
            // Here n = 2 from root and s = "aa" from text, so the result is 2 + 2 = 4L. The plain
            // DependsOn("mark") makes pair wait for mark despite mark's 50 ms delay, which is why
            // the queue must read mark then pair.
            _builder.Node("pair").Identity("pair").DependsOn<int>().DependsOn("mark").DependsOn<string>().Result((n, s) =>
            {
                order.Enqueue("pair");
                return (long)(n + s.Length);
            });
            _builder.Node("mark").Identity("mark").Result(async () =>
            {
                await Task.Delay(50);
                order.Enqueue("mark");
            });
            _builder.Node("triple").Identity("triple").DependsOn<int>().DependsOn<string>().DependsOn<long>("pair")
                .Result((n, s, p) => Task.FromResult($"{n}{s}{p}"));
            // The long parent is picked by name ("pair"), giving p = 4 and t = "2aa4", so final
            // becomes "2|aa|4|2aa4".
            _builder.Node("quad").DependsOn<int>().DependsOn<string>().DependsOn<long>("pair").DependsOn<string>("triple")
                .Result((n, s, p, t) => { final = $"{n}|{s}|{p}|{t}"; });
            var graph = new TasksGraph(_builder.Build());

            await graph.RunAllTasks();
            // The second run must leave rootRuns and the order queue unchanged.
            await graph.RunAllTasks();

            Assert.Equal("2|aa|4|2aa4", final);
            Assert.Equal(1, rootRuns);
            Assert.Equal(new[] { "mark", "pair" }, order);
        }

        [Fact]
        public async Task Failures_AreGatheredUnlessResultHandlingTurnsThemIntoValues()
        {
            var handled = 0;
            var childRan = false;
            Func<int> fail = () => throw new InvalidOperationException("root broke");
            _builder.Node("fail").Result(fail);
            // This overload hands the parent's task to the delegate rather than its value, so the
            // InvalidOperationException from "fail" is caught and becomes -1.
            _builder.Node("safe").DependsOn<int>(async t =>
            {
                try
                {
                    return await t;
                }
                catch (InvalidOperationException)
                {
                    return -1;
                }
            }).Result(n => { handled = n; });
            _builder.Node("other").Identity("other").Result(() => throw new ArgumentException("other broke"));
            // The child waits on the throwing "other", so its delegate must never run.
            _builder.Node("child").DependsOn("other").Result(() => { childRan = true; });
            var graph = new TasksGraph(_builder.Build());

            // Two nodes fail, so any exception type is accepted here.
            await Assert.ThrowsAnyAsync<Exception>(() => graph.RunAllTasks());

            Assert.Equal(-1, handled);
            Assert.False(childRan);
            // Both failures must appear together, even though one had a handled dependent.
            var messages = graph.GetAggregateException().InnerExceptions.Select(e => e.Message).ToList();
            Assert.Contains("root broke", messages);
            Assert.Contains("other broke", messages);
        }

        [Fact]
        public void GetAggregateException_ReportsNodesNotStarted()
        {
            // The node is built directly and never run, so the graph should report exactly one
            // InvalidOperationException for it.
            var graph = new TasksGraph(new[] { new TaskNode(_ => { }, new TaskNodeData(_builder, "lonely")) });

            Assert.IsType<InvalidOperationException>(Assert.Single(graph.GetAggregateException().InnerExceptions));
        }

        [Fact]
        public async Task StartCancellation_KeepsDelegatesFromRunning()
        {
            var ran = false;
            _builder.Node("never").Result(() => { ran = true; });
            // The token is already cancelled, so no node may start.
            var nodes = _builder.WithStartCancellation(new CancellationToken(true)).Build();

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new TasksGraph(nodes).RunAllTasks());

            Assert.False(ran);
            // The only node registered is "never", at index 0.
            Assert.True(nodes[0].Task.IsCanceled);
        }

        [Fact]
        public void Build_ThrowsForUnknownParent()
        {
            // No node has identity "missing", so Build must fail while resolving the parent.
            _builder.Node("orphan").DependsOn<int>("missing").Result(n => { });

            Assert.Throws<KeyNotFoundException>(() => _builder.Build());
        }

        [Fact]
        public async Task WithLogger_LogsStartEndAndFailure()
        {
            // stderr is captured to read the log, then restored in finally so later tests write to
            // the real stream.
            var error = Console.Error;
            var output = new StringWriter();
            Console.SetError(output);
            try
            {
                _builder.Node("good").Result(() => 1);
                _builder.Node("bad").Result(() => throw new InvalidOperationException("bad broke"));
                var graph = new TasksGraph(_builder.WithLogger(LogManager.Default.GetLogger("graph")).Build());

                // Only "bad" fails, so its own exception type is expected rather than a wrapper.
                await Assert.ThrowsAsync<InvalidOperationException>(() => graph.RunAllTasks());
            }
            finally
            {
                Console.SetError(error);
            }

            var log = output.ToString();
            Assert.Contains("INFO graph: Task node 'good' started.", log);
            Assert.Contains("INFO graph: Task node 'good' ended.", log);
            Assert.Contains("ERROR graph: Task node 'bad' failed.", log);
            Assert.Contains("bad broke", log);
        }
    }
}
