using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LorneLix.Data
{
    /// <summary>
    /// An event of delegate type <typeparamref name="T" /> (sender, event args) that holds the
    /// objects whose methods handle it only weakly, so a subscriber that is no longer used elsewhere
    /// can be collected without unsubscribing. Static handlers and lambdas (whose targets are
    /// compiler-generated) are held strongly, as a plain event would.
    /// </summary>
    public sealed class FastSmartWeakEvent<T> where T : Delegate
    {
        private readonly List<Handler> _handlers = new List<Handler>();

        public FastSmartWeakEvent()
        {
            var invoke = typeof(T).GetMethod("Invoke");
            var parameters = invoke.GetParameters();
            if (invoke.ReturnType != typeof(void) || parameters.Length != 2 || !typeof(EventArgs).IsAssignableFrom(parameters[1].ParameterType))
            {
                throw new ArgumentException(string.Format("{0} is not an event handler type (object sender, EventArgs e).", typeof(T)));
            }
        }

        public void Add(T handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (_handlers)
            {
                foreach (var single in handler.GetInvocationList())
                {
                    _handlers.Add(new Handler(single));
                }
            }
        }

        /// <summary>
        /// Removes one subscription of each method in <paramref name="handler" />, the last added first.
        /// </summary>
        public void Remove(T handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (_handlers)
            {
                foreach (var single in handler.GetInvocationList())
                {
                    var index = _handlers.FindLastIndex(h => h.Matches(single));
                    if (index >= 0)
                    {
                        _handlers.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Calls each live handler in the order added; handlers whose subscriber was collected are
        /// dropped.
        /// </summary>
        public void Raise(object sender, EventArgs e)
        {
            Handler[] handlers;
            lock (_handlers)
            {
                _handlers.RemoveAll(h => !h.IsAlive);
                handlers = _handlers.ToArray();
            }

            foreach (var handler in handlers)
            {
                handler.Invoke(sender, e);
            }
        }

        private sealed class Handler
        {
            private readonly object _strongTarget;
            private readonly WeakReference _weakTarget;
            private readonly MethodInfo _method;
            private readonly Action<object, object, EventArgs> _call;

            public Handler(Delegate handler)
            {
                _method = handler.Method;
                var target = handler.Target;
                if (target == null || target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                {
                    _strongTarget = target;
                }
                else
                {
                    _weakTarget = new WeakReference(target);
                }

                _call = Compile(_method);
            }

            public bool IsAlive
            {
                get { return _weakTarget == null || _weakTarget.IsAlive; }
            }

            public bool Matches(Delegate handler)
            {
                var target = _weakTarget != null ? _weakTarget.Target : _strongTarget;
                return handler.Method == _method && ReferenceEquals(handler.Target, target);
            }

            public void Invoke(object sender, EventArgs e)
            {
                var target = _weakTarget != null ? _weakTarget.Target : _strongTarget;
                if (_weakTarget != null && target == null)
                {
                    return;
                }

                _call(target, sender, e);
            }

            /// <summary>
            /// (target, sender, e) => target.Method(sender, e), compiled once per subscription so
            /// that raising needs no reflection.
            /// </summary>
            private static Action<object, object, EventArgs> Compile(MethodInfo method)
            {
                var target = Expression.Parameter(typeof(object), "target");
                var sender = Expression.Parameter(typeof(object), "sender");
                var e = Expression.Parameter(typeof(EventArgs), "e");
                var parameters = method.GetParameters();
                var arguments = new Expression[]
                {
                    Expression.Convert(sender, parameters[0].ParameterType),
                    Expression.Convert(e, parameters[1].ParameterType)
                };

                var call = method.IsStatic
                    ? Expression.Call(method, arguments)
                    : Expression.Call(Expression.Convert(target, method.DeclaringType), method, arguments);

                return Expression.Lambda<Action<object, object, EventArgs>>(call, target, sender, e).Compile();
            }
        }
    }
}
