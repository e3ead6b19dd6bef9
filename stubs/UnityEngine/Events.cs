// Stand-in for UnityEngine.Events: UnityAction and UnityEvent with listeners added in code and
// persistent calls that a scene would hold (a target object, a method name and a fixed argument,
// or the event's own argument). Persistent calls are copied by Instantiate with their target
// remapped into the copy; listeners added in code are not, as in the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// One call a scene wires into an event: target.method(argument), or target.method(event's
    /// argument) when dynamic.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool dynamic;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> runtime;
        List<Delegate> Runtime => runtime ?? (runtime = new List<Delegate>());

        /// The host wires a scene's call: target.methodName(argument), or with the event's own
        /// argument when dynamic is true.
        public void AddPersistentListener(Object target, string methodName, object argument = null, bool dynamic = false)
        {
            if (persistentCalls == null) persistentCalls = new List<PersistentCall>();
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, dynamic = dynamic });
        }

        protected void Add(Delegate d) { if (d != null) Runtime.Add(d); }
        protected void Remove(Delegate d) => Runtime.Remove(d);
        public void RemoveAllListeners() => Runtime.Clear();

        protected void Raise(object[] args)
        {
            foreach (var call in (persistentCalls ?? new List<PersistentCall>()).ToList())
            {
                if (!call.target) continue;
                var m = FindMethod(call.target.GetType(), call.methodName);
                if (m == null) { Debug.LogError("Missing method " + call.methodName + " on " + call.target.name); continue; }
                var ps = m.GetParameters();
                object[] callArgs = ps.Length == 0 ? null : call.dynamic && args.Length == 1 ? args : new[] { call.argument };
                try { m.Invoke(call.target, callArgs); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            foreach (var d in Runtime.ToList()) d.DynamicInvoke(args);
        }

        static MethodInfo FindMethod(Type t, string name)
        {
            for (var ty = t; ty != null; ty = ty.BaseType)
            {
                var m = ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                if (m != null) return m;
            }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Raise(new object[0]);
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Raise(new object[] { arg0 });
    }
}
