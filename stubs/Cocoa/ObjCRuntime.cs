// Stands in for Apple's Cocoa bindings (ObjCRuntime, CoreFoundation) so the program can run on Linux.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace ObjCRuntime
{
#pragma warning disable CS8981
    /// <summary>
    /// Always holds a double here, whereas Xamarin's nfloat is only 32 bits wide on 32-bit
    /// platforms.
    /// </summary>
    public struct nfloat
    {
        private readonly double dValue;

        public nfloat(double value)
        {
            dValue = value;
        }

        public static implicit operator nfloat(int value)
        {
            return new nfloat(value);
        }

        public static implicit operator nfloat(double value)
        {
            return new nfloat(value);
        }

        public static explicit operator double(nfloat value)
        {
            return value.dValue;
        }

        public static nfloat operator +(nfloat a, nfloat b)
        {
            return new nfloat(a.dValue + b.dValue);
        }

        public static nfloat operator -(nfloat a, nfloat b)
        {
            return new nfloat(a.dValue - b.dValue);
        }

        public static nfloat operator *(nfloat a, nfloat b)
        {
            return new nfloat(a.dValue * b.dValue);
        }

        public static nfloat operator /(nfloat a, nfloat b)
        {
            return new nfloat(a.dValue / b.dValue);
        }

        public override string ToString()
        {
            return dValue.ToString(CultureInfo.InvariantCulture);
        }
    }
#pragma warning restore CS8981

    public class Class
    {
        /// <summary>
        /// Only keeps the name, whereas Xamarin's Class looks the class up in the Objective-C
        /// runtime.
        /// </summary>
        public Class(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    public static class Runtime
    {
        private static readonly string sStartDirectory = Environment.CurrentDirectory;
        internal static readonly List<Assembly> lAssemblies = new List<Assembly>();
        public static string OriginalWorkingDirectory { get { return sStartDirectory; } }

        public static void RegisterAssembly(Assembly a)
        {
            lock (lAssemblies)
            {
                if (a != null && !lAssemblies.Contains(a))
                    lAssemblies.Add(a);
            }
        }
    }
}

namespace CoreFoundation
{
    internal static class CFNamespace { }
}
