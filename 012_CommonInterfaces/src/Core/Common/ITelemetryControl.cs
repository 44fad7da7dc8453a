/*
 * Declares a telemetry channel with a start/stop lifecycle, one-off events, traces and exceptions,
 * and timed events built from start, continue, end and cancel calls. Arguments come either as a
 * dictionary or as an ordered list of name-value tuples. Flush, ToDictionary and a per-key hash
 * check complete the surface.
 */
using Common.Interfaces.Setup;
using System;
using System.Collections.Generic;

namespace Common.Interfaces.Core.Common
{
    public interface ITelemetryControl : IDisposable
    {
        void Start();
        void Stop();
        bool IsStarted { get; }

        /// <summary>
        /// Because this is an Action property rather than an event, assigning it replaces any
        /// earlier callback instead of adding one.
        /// </summary>
        Action OnStarted { get; set; }

        void Exception(Exception e, IDictionary<string, object> args =null);
        /// <summary>
        /// The tuple-list overloads keep argument order and allow repeated names, which the
        /// dictionary overloads cannot.
        /// </summary>
        void Exception(Exception e, IList<(string,object)> args);

        void Event(string key, string action, object args);
        void Event(string key, IDictionary<string, object> args = null);
        void Event(string key, IList<(string,object)> args);
        void Event(string key, string action, IDictionary<string, object> args = null);
        void Event(string key, string action, IList<(string,object)> args);

        /// <summary>
        /// EventStart, EventContinue, EventEnd and EventCancel all take a key and an action, the
        /// pair that links the calls of one timed event.
        /// </summary>
        void EventStart(string key, string action = null, IDictionary<string, object> args =null);
        void EventStart(string key, string action, IList<(string,object)> args);
        void EventContinue(string key, string action, IDictionary<string, object> args);
        void EventContinue(string key, string action, IList<(string,object)> args);
        /// <summary>
        /// The optional minDuration is a TimeSpan and defaults to null.
        /// </summary>
        void EventEnd(string key, string action = null, IDictionary<string, object> args = null, TimeSpan? minDuration = null);
        void EventEnd(string key, string action, IList<(string,object)> args, TimeSpan? minDuration = null);
        void EventCancel(string key, string action = null);

        void Trace(string key, string action, object args);
        void Trace(string key, IDictionary<string, object> args = null);
        void Trace(string key, IList<(string, object)> args);
        void Trace(string key, string action, IDictionary<string, object> args = null);
        void Trace(string key, string action, IList<(string, object)> args);

        void Flush();

        string ToDictionary(string key, string value, string dictionaryText = null, bool addToFront = false);

        bool CheckHash(string key, int hash);
        void ClearHash(string key);
    }
}
