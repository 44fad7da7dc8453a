/*
 * Collects actions with their parameters under a lock and runs them in the order added, either at
 * process exit or on an earlier Execute call.
 */
using System;
using System.Collections.Generic;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// Runs the added actions, in the order added, when the process exits (or when
    /// <see cref="Execute"/> is called first).
    /// </summary>
    public class OnApplicationExitExecutor : IOnApplicationExitExecutor
    {
        private readonly List<KeyValuePair<Action<object>, object>> m_actions = new List<KeyValuePair<Action<object>, object>>();

        public OnApplicationExitExecutor()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Execute();
        }

        public void Add(Action<object> action, object parameter)
        {
            lock (m_actions)
                m_actions.Add(new KeyValuePair<Action<object>, object>(action, parameter));
        }

        public void Execute()
        {
            KeyValuePair<Action<object>, object>[] actions;
            // The list is copied and emptied under the lock, so each added entry runs at most once
            // even when Execute and ProcessExit both fire, and the actions run outside the lock.
            lock (m_actions)
            {
                actions = m_actions.ToArray();
                m_actions.Clear();
            }
            foreach (var pair in actions)
                pair.Key(pair.Value);
        }
    }
}
