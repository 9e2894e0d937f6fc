/*
 * Exposes one shared T through Current, built by the nested class's type initializer, which the
 * runtime runs only once.
 */
namespace DataLibrary.Common
{
    public abstract class Singleton<T> where T : class, new()
        {
            private class Nested
            {
                internal static readonly T instance = new T();
            }

            public static T Current
            {
                get
                {
                    return Nested.instance;
                }
            }
        }
}
