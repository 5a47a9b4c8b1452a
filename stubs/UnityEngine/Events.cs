// Stand-in for the game engine's UnityEngine.Events, which cannot be had here: run-time listeners
// (AddListener, RemoveAllListeners) and persistent listeners (a behaviour, a method name, at most one
// argument: what a scene wires), which survive RemoveAllListeners and are copied by Instantiate.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        class PersistentCall
        {
            public Object target;
            public string methodName;
            public object argument;
            public bool hasArgument;
        }

        List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public void AddPersistentListener(Object target, string methodName)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });
        }

        public abstract void RemoveAllListeners();

        // The wired argument where there is one, else the event's own value, else the parameter's default.
        protected void InvokePersistent(object[] eventArgs)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target == null)
                    continue;
                MethodInfo method = null;
                for (Type t = call.target.GetType(); t != null && method == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == call.methodName && m.GetParameters().Length <= 1)
                            method = m;
                if (method == null)
                    throw new MissingMethodException(call.target.GetType().Name, call.methodName);
                ParameterInfo[] ps = method.GetParameters();
                object[] args = ps.Length == 0 ? new object[0]
                    : call.hasArgument ? new[] { call.argument }
                    : eventArgs.Length == 1 ? eventArgs
                    : new[] { ps[0].HasDefaultValue ? ps[0].DefaultValue : null };
                Engine.Invoke(call.target, method, args);
            }
        }

        internal UnityEventBase Clone(Func<object, object> remap)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (PersistentCall call in persistentCalls)
                copy.persistentCalls.Add(new PersistentCall { target = (Object)remap(call.target), methodName = call.methodName, argument = remap(call.argument), hasArgument = call.hasArgument });
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }
        public override void RemoveAllListeners() { calls.Clear(); }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction call in calls.ToArray())
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public override void RemoveAllListeners() { calls.Clear(); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in calls.ToArray())
                call(arg0);
        }
    }
}
