// Stand-in for Mono.Android's Java.Lang: Object (the peer base), ICharSequence, String, Math, IRunnable, Runnable.
using System;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Always IntPtr.Zero here because no JNI reference exists, whereas a live Mono.Android
        /// peer has a nonzero handle.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        /// <summary>
        /// Wraps the items in a private ArrayObject instead of creating a Java array; ToArray
        /// accepts only such a wrapper and casts each item to T.
        /// </summary>
        public static Object FromArray<T>(T[] value)
        {
            return value == null ? null : new ArrayObject(value.Cast<object>().ToArray());
        }

        public T[] ToArray<T>()
        {
            var array = this as ArrayObject ?? throw new InvalidCastException("Not a Java array: " + GetType().Name);
            return array.Items.Cast<T>().ToArray();
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        private sealed class ArrayObject : Object
        {
            public readonly object[] Items;

            public ArrayObject(object[] items)
            {
                Items = items;
            }
        }
    }

    public interface ICharSequence : IDisposable
    {
        int Length();

        char CharAt(int index);

        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _Value;

        public String(string value)
        {
            _Value = value ?? "";
        }

        public int Length() => _Value.Length;

        public char CharAt(int index) => _Value[index];

        public override string ToString() => _Value;
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action _Action;

        public Runnable(Action action)
        {
            _Action = action;
        }

        public virtual void Run()
        {
            _Action?.Invoke();
        }
    }

    public static class Math
    {
        public static int Max(int a, int b) => System.Math.Max(a, b);
        public static long Max(long a, long b) => System.Math.Max(a, b);
        public static float Max(float a, float b) => System.Math.Max(a, b);
        public static double Max(double a, double b) => System.Math.Max(a, b);
        public static int Min(int a, int b) => System.Math.Min(a, b);
        public static long Min(long a, long b) => System.Math.Min(a, b);
        public static float Min(float a, float b) => System.Math.Min(a, b);
        public static double Min(double a, double b) => System.Math.Min(a, b);
    }
}
