// Stand-in for Mono.Android's Android.Runtime: ResourceIdManager, ResourceDesignerAttribute, RegisterAttribute, JniHandleOwnership.
using System;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Xamarin merges library resource ids here; the stand-in's ids are the designer's own, so nothing to do.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>Names the app's Resource class (Resource.designer.cs carries it), so the stand-in finds layouts, ids and strings.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
        }

        public string Name { get; }

        public bool DoNotGenerateAcw { get; set; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }
}
