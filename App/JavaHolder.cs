/*
 * Wraps any .NET object in a Java.Lang.Object so it can pass through Android APIs that take only
 * Java objects, and unwraps it again. Null references map to null in both directions. ToNetObject
 * throws for any Java object that is not a JavaHolder and disposes the wrapper after reading its
 * instance.
 */
using System;

namespace App
{
    public class JavaHolder : Java.Lang.Object
    {
        public readonly object Instance;

        public JavaHolder(object instance)
        {
            Instance = instance;
        }
    }

    public static class ObjectExtensions
    {
        public static TObject ToNetObject<TObject>(this Java.Lang.Object value)
        {
            if (value == null)
            {
                return default(TObject);
            }

            var javaHolder = value as JavaHolder;

            if (javaHolder == null)
            {
                throw new InvalidOperationException("Unable to convert to .NET object. Only Java.Lang.Object created with .ToJavaObject() can be converted.");
            }

            try
            {
                return (TObject)javaHolder.Instance;
            }
            finally
            {
                value.Dispose();
            }
        }

        public static Java.Lang.Object ToJavaObject<TObject>(this TObject value)
        {
            // Only a null reference returns null; a value type is always wrapped, even at its
            // default. For example, ToJavaObject(0) still returns a JavaHolder holding 0.
            if (Equals(value, default(TObject)) && !typeof(TObject).IsValueType)
            {
                return null;
            }

            return new JavaHolder(value);
        }
    }
}
