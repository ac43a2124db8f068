/*
 * Keeps a list of value handlers and a separate list of error handlers. Each list is fired over a
 * snapshot, so handlers may add or remove entries while it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvonix.Toolbox.Tools
{
    public class ActionList<T>
    {
        private readonly List<Action<T>> list = new List<Action<T>>();
        private readonly List<Action<Exception>> listError = new List<Action<Exception>>();

        public int Count => list.Count;

        public void Fire(T t)
        {
            foreach (var i in list.ToList())
                i(t);
        }

        public void FireError(Exception e)
        {
            foreach (var i in listError.ToList())
                i(e);
        }

        /// <summary>
        /// The returned action undoes this registration. List.Remove drops one matching entry, so a
        /// delegate added twice needs both removers. Count counts only value handlers.
        /// </summary>
        public Action Add(Action<T> action, Action<Exception> onError = null)
        {
            list.Add(action);
            if (onError != null)
                listError.Add(onError);
            return () =>
            {
                list.Remove(action);
                if (onError != null)
                    listError.Remove(onError);
            };
        }

        public bool Contains(Action<T> action)
        {
            return list.Contains(action);
        }
    }
}
