// A small replacement for the logging library XLog, written for this project: only the members
// that Core calls.
using System.Text;

namespace XLog.Formatters
{
    /// <summary>
    /// A fixed set of reusable <see cref="StringBuilder"/>s, handed out empty.
    /// </summary>
    public static class FixedStringBuilderPool
    {
        const int Size = 8;

        static readonly StringBuilder[] Builders = new StringBuilder[Size];
        static readonly bool[] Taken = new bool[Size];

        /// <summary>
        /// An empty builder and the key to return it with. When all are out, a fresh builder with
        /// key -1, which <see cref="Return"/> does not keep.
        /// </summary>
        public static StringBuilder Get(out int key)
        {
            lock (Builders)
            {
                for (key = 0; key < Size; key++)
                {
                    if (Taken[key]) continue;
                    Taken[key] = true;
                    return Builders[key] ?? (Builders[key] = new StringBuilder());
                }
            }

            key = -1;
            return new StringBuilder();
        }

        /// <summary>
        /// Give back a builder from <see cref="Get"/>. It is cleared for the next caller.
        /// </summary>
        public static void Return(int key, StringBuilder builder)
        {
            if (key < 0 || key >= Size) return;
            builder.Clear();
            lock (Builders)
            {
                Taken[key] = false;
            }
        }
    }
}
