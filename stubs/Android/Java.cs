// Stand-in for the Android platform: the Java.* types that the app calls, over .NET.
using System.Collections.Concurrent;

namespace Java.Lang
{
    public class Object
    {
    }

    public class Runnable(System.Action action) : Object
    {
        public void Run() => action();
    }

    // A worker thread; the phone counts it as running work, apart from the UI's own.
    public class Thread(System.Action action) : Object
    {
        public void Start()
        {
            Interlocked.Increment(ref Android.App.Device.Tasks);
            new System.Threading.Thread(() =>
            {
                Android.App.Device.OnTask = true;
                try { action(); }
                finally { Interlocked.Decrement(ref Android.App.Device.Tasks); }
            }) { IsBackground = true }.Start();
        }
    }

    public class Exception(string message) : System.Exception(message)
    {
    }

    public class ClassNotFoundException(string name) : Exception(name)
    {
    }

    // No Java classes exist here, so no class is ever found.
    public class Class : Object
    {
        public static Class ForName(string name) => throw new ClassNotFoundException(name);
        public Reflect.Method GetDeclaredMethod(string name, params Class[] types) => null;
    }

    public class Boolean : Object
    {
        /// <summary>
        /// Null here, whereas in Java this is the class of the primitive boolean.
        /// </summary>
        public static Class Type => null;
    }

    public class StringBuilder : Object
    {
        private readonly System.Text.StringBuilder text = new();

        public StringBuilder Insert(int offset, string s)
        {
            text.Insert(offset, s);
            return this;
        }

        public override string ToString() => text.ToString();
    }
}

namespace Java.Lang.Reflect
{
    public class Method : Object
    {
        public bool Accessible { get; set; }
        /// <summary>
        /// Runs nothing and returns null, whereas Java invokes the method and returns its result.
        /// </summary>
        public Object Invoke(Object target, params object[] args) => null;
    }
}

namespace Java.Util.Concurrent
{
    using Java.Lang;

    public class LinkedBlockingDeque : Object
    {
        private readonly List<Object> items = new();

        public void AddFirst(Object o) { lock (items) items.Insert(0, o); }
        public int Size() { lock (items) return items.Count; }
        /// <summary>
        /// On an empty deque these throw ArgumentOutOfRangeException, whereas Java throws
        /// NoSuchElementException.
        /// </summary>
        public Object RemoveFirst() { lock (items) { var o = items[0]; items.RemoveAt(0); return o; } }
        public Object RemoveLast() { lock (items) { var o = items[^1]; items.RemoveAt(items.Count - 1); return o; } }
    }

    public interface IExecutorService
    {
        void Submit(Runnable task);
    }

    public static class Executors
    {
        internal static int Active;

        public static IExecutorService NewFixedThreadPool(int threads) => new Pool(threads);

        private class Pool : IExecutorService
        {
            private readonly BlockingCollection<Runnable> queue = new();

            public Pool(int threads)
            {
                for (int i = 0; i < threads; i++)
                {
                    new System.Threading.Thread(() =>
                    {
                        foreach (Runnable r in queue.GetConsumingEnumerable())
                        {
                            try { r.Run(); }
                            catch (System.Exception e) { Console.Error.WriteLine(e); }
                            finally { Interlocked.Decrement(ref Active); }
                        }
                    }) { IsBackground = true }.Start();
                }
            }

            public void Submit(Runnable task)
            {
                Interlocked.Increment(ref Active);
                queue.Add(task);
            }
        }
    }
}
