// Stand-in for Word and the NetOffice wrappers (not served here): the NetOffice core.
// Every wrapper derives from COMObject. As in NetOffice, each property read hands out a new
// wrapper around the same underlying object; == compares the underlying objects, Dispose only
// marks the wrapper as disposed. The invoker reads a property by name (late binding).
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace NetOffice
{
    public abstract class COMObject : IDisposable
    {
        protected COMObject()
        {
        }

        /// <summary>
        /// NetOffice's wrapping constructor. A wrapper of the stand-in passed as comProxy shares
        /// its underlying object.
        /// </summary>
        protected COMObject(COMObject parentObject, object comProxy)
        {
            ParentObject = parentObject;
        }

        public COMObject ParentObject { get; }

        public bool IsDisposed { get; private set; }

        /// <summary>The object this wrapper stands for; wrappers of the same object are equal.</summary>
        internal abstract object Underlying { get; }

        public void Dispose()
        {
            IsDisposed = true;
        }

        public override bool Equals(object obj)
        {
            return obj is COMObject other && ReferenceEquals(Underlying, other.Underlying);
        }

        public override int GetHashCode()
        {
            return Underlying == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Underlying);
        }

        public static bool operator ==(COMObject a, COMObject b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return ReferenceEquals(a, b);
            }

            return a.Equals(b);
        }

        public static bool operator !=(COMObject a, COMObject b)
        {
            return !(a == b);
        }
    }

    public class Core
    {
        public static Core Default { get; } = new Core();

        public Invoker Invoker { get; } = new Invoker();
    }

    public class Invoker
    {
        public object PropertyGet(object comObject, string name)
        {
            return PropertyGet(comObject, name, null);
        }

        /// <summary>
        /// Reads the named property of the object, as late binding would; an unknown name fails
        /// like IDispatch does (DISP_E_UNKNOWNNAME).
        /// </summary>
        public object PropertyGet(object comObject, string name, object[] paramsArray)
        {
            PropertyInfo property = comObject?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
            {
                throw new COMException("Unknown name.", unchecked((int)0x80020006));
            }

            return property.GetValue(comObject, paramsArray != null && paramsArray.Length > 0 ? paramsArray : null);
        }
    }
}

namespace NetOffice.Tools
{
    public enum ext_ConnectMode
    {
        ext_cm_AfterStartup = 0,
        ext_cm_Startup = 1
    }

    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0,
        ext_dm_UserClosed = 1
    }

    [ComVisible(true)]
    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
    }
}

namespace NetOffice.WordApi.Api
{
    /// <summary>The add-in imports this namespace (using) and takes nothing from it.</summary>
    internal static class ImportedNamespace
    {
    }
}
