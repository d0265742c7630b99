/*
 * Uses reflection to check that both COM interface classes forward each interface method to the
 * static ExecFunctionEvent as its name plus argument array, and throw InvalidOperationException
 * when no handler is attached. A parallel add/remove test sums what 200 handlers record, so a lost
 * subscription changes the total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using COMPluginInterface;
using Xunit;

namespace RegisterTools.Tests
{
    public class InterfaceTests
    {
        /// <summary>
        /// Delegate.CreateDelegate binds this to a list, so it matches the event's (name, args)
        /// signature and records each call as [name, args].
        /// </summary>
        static void Record(List<object[]> calls, string name, object[] args) => calls.Add(new object[] { name, args });

        // A distinct value per parameter position, so a swapped or dropped argument shows.
        static object Arg(Type type, int i) =>
            type == typeof(double) ? i + 0.5 : type == typeof(uint) ? (uint)i : type == typeof(int[]) ? new[] { i, -i } : (object)new[] { i, i + 0.25, -i };

        [Theory]
        [InlineData(typeof(TalverioInterface2016))]
        [InlineData(typeof(TalverioInterface2020))]
        public void EveryMethodForwardsNameAndArgumentsOrThrowsWithoutHandler(Type type)
        {
            object com = Activator.CreateInstance(type);
            EventInfo ev = type.GetEvent("ExecFunctionEvent");
            var calls = new List<object[]>();
            Delegate handler = Delegate.CreateDelegate(ev.EventHandlerType, calls, typeof(InterfaceTests).GetMethod(nameof(Record), BindingFlags.Static | BindingFlags.NonPublic));
            MethodInfo[] methods = type.GetInterfaces().Single().GetMethods();
            foreach (MethodInfo m in methods)
            {
                object[] args = m.GetParameters().Select(p => Arg(p.ParameterType, p.Position + 1)).ToArray();
                // Reflection wraps the thrown exception. The handler is added only after this
                // check and is removed in finally, so each method's no-handler case meets an empty
                // event.
                var ex = Assert.Throws<TargetInvocationException>(() => m.Invoke(com, args));
                Assert.IsType<InvalidOperationException>(ex.InnerException);
                ev.AddEventHandler(null, handler);
                try { m.Invoke(com, args); }
                finally { ev.RemoveEventHandler(null, handler); }
                Assert.Equal(new object[] { m.Name, args }, calls.Last());
            }
            // Expects 15 recorded calls in all, one for each interface method.
            Assert.Equal(15, calls.Count);
        }

        [Fact]
        public void Interface2016KeepsEveryHandlerOnConcurrentAddAndRemove()
        {
            int calls = 0;
            var handlers = Enumerable.Range(0, 200).Select(i => new TalverioInterface2016.ExecFunctionHandler((name, args) => Interlocked.Add(ref calls, i + 1))).ToArray();
            Parallel.ForEach(handlers, h => TalverioInterface2016.ExecFunctionEvent += h);
            new TalverioInterface2016().redraw_scene();
            // Handler i adds i + 1, so all 200 firing once gives 1 + 2 + … + 200 = 20100.
            Assert.Equal(200 * 201 / 2, calls);
            Parallel.ForEach(handlers.Skip(1), h => TalverioInterface2016.ExecFunctionEvent -= h);
            new TalverioInterface2016().redraw_scene();
            // Only handlers[0] survives the removals, so it adds 1 more, for 20101.
            Assert.Equal(200 * 201 / 2 + 1, calls);
            TalverioInterface2016.ExecFunctionEvent -= handlers[0];
            // With the last handler removed, the event is empty and the call throws.
            Assert.Throws<InvalidOperationException>(() => new TalverioInterface2016().redraw_scene());
        }
    }
}
