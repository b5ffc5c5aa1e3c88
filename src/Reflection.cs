using System;
using System.Linq;
using System.Reflection;

namespace IxviVex
{
    /// <summary>
    /// Reaches members by name, public or not, for the parts of Act! that are not exposed.
    /// </summary>
    public static class Reflection
    {
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The value of a field or property of that name, searching the base classes too; null when
        /// there is none.
        /// </summary>
        public static object getMember(object obj, string name)
        {
            for (Type t = obj?.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(name, AllInstance | BindingFlags.DeclaredOnly);
                if (fi != null) return fi.GetValue(obj);
                PropertyInfo pi = t.GetProperty(name, AllInstance | BindingFlags.DeclaredOnly);
                if (pi != null) return pi.GetValue(obj, null);
            }
            return null;
        }

        public static object getProperty(object obj, string name)
        {
            PropertyInfo pi = obj?.GetType().GetProperty(name, AllInstance);
            return pi?.GetValue(obj, null);
        }

        /// <summary>
        /// Calls the method of that name whose parameters take the arguments given.
        /// </summary>
        public static object invokeMethod(object obj, string name, object[] args)
        {
            MethodInfo mi = obj.GetType().GetMethods(AllInstance).FirstOrDefault(m => m.Name == name && Fits(m.GetParameters(), args));
            if (mi == null)
                throw new MissingMethodException(obj.GetType().FullName, name);
            return mi.Invoke(obj, args);
        }

        private static bool Fits(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length) return false;
            for (int i = 0; i < args.Length; i++)
            {
                Type pt = parameters[i].ParameterType;
                if (args[i] == null ? (pt.IsValueType && Nullable.GetUnderlyingType(pt) == null) : !pt.IsInstanceOfType(args[i]))
                    return false;
            }
            return true;
        }
    }
}
