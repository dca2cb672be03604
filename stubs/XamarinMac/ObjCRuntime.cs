// Headless stand-in for Xamarin.Mac's ObjCRuntime: selectors, the binding-definition attributes, and the
// message send that the other stand-ins use to reach [Export]/[Action] methods by selector through reflection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
    public class Selector
    {
        static readonly ConcurrentDictionary<string, IntPtr> handles = new ConcurrentDictionary<string, IntPtr>();

        public Selector(string name)
        {
            Name = name;
            Handle = handles.GetOrAdd(name, n => (IntPtr)(handles.Count + 1));
        }

        public string Name { get; }
        public IntPtr Handle { get; }
    }

    public enum ArgumentSemantic { None = -1, Assign = 0, Copy = 1, Retain = 2, Weak = 3, Strong = Retain, UnsafeUnretained = Assign }

    // Attributes of a binding's API definition (read by a binding generator; nothing reads them here).
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = true)]
    public class BaseTypeAttribute : Attribute
    {
        public BaseTypeAttribute(Type type) { BaseType = type; }
        public Type BaseType { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class StaticAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class NullAllowedAttribute : Attribute { }

    // Sends a selector to an object: runs the method marked [Export] or [Action] with that selector, whatever its
    // visibility, converting the arguments to its parameter types. Says whether the object responds to it.
    static class Messaging
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> methods = new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal static bool RespondsTo(object target, string selector) => target != null && Find(target.GetType(), selector) != null;

        internal static bool Send(object target, string selector, out object result, params object[] args)
        {
            result = null;
            var method = target == null ? null : Find(target.GetType(), selector);
            if (method == null)
                return false;
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < values.Length; i++)
                values[i] = Convert(i < args.Length ? args[i] : null, parameters[i].ParameterType);
            try
            {
                result = method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        internal static object Send(object target, string selector, params object[] args)
        {
            Send(target, selector, out object result, args);
            return result;
        }

        static MethodInfo Find(Type type, string selector)
        {
            return methods.GetOrAdd((type, selector), key =>
            {
                for (var t = key.Item1; t != null; t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<ExportAttribute>()?.Selector == key.Item2)
                            return m;
                return null;
            });
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            if (value is IntPtr p)
                value = p.ToInt64();
            if (type == typeof(IntPtr))
                return (IntPtr)System.Convert.ToInt64(value);
            if (type == typeof(UIntPtr))
                return (UIntPtr)System.Convert.ToUInt64(value);
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type);
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        internal static long ToLong(object value) => value is IntPtr p ? p.ToInt64() : System.Convert.ToInt64(value);
    }
}
