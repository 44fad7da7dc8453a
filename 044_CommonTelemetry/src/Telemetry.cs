using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.SuiteTools;
using Common.Telemetry.Helpers;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using StackFrame = System.Diagnostics.StackFrame;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows.Threading;
using Windows.Networking.Connectivity;
using Common.Interfaces.Core.Common;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Common.Interfaces.Enums;

namespace Common.Telemetry
{
   /// <summary>
   /// Base Telemetry Class
   /// </summary>
   public class TelemetryBase : IDisposable
   {
      private TelemetryClient m_telemetry;
      private readonly IConfiguration m_configuration;
      private readonly TelemetrySettings m_settings;

      private readonly object m_lock = new();

      public TelemetryBase(IConfiguration configuration, TelemetrySettings settings = null)
      {                 
         m_configuration = configuration;
         m_settings = settings ?? SuiteProps.GetSetting<TelemetrySettings>();
      }

      /// <summary>
      /// Helper to check if telemetry collection is currently enabled
      /// </summary>
      private bool IsEnabled => m_settings.IsEnabled;

      /// <summary>
      /// Creates the application insights client
      /// </summary>
      /// <returns></returns>
      private TelemetryClient CreateAppInsightsClient()
      {
         TelemetryConfiguration telemetryConfiguration = new()
         {
            ConnectionString = $"InstrumentationKey={m_settings.InstrumentationKey};" +
            $"IngestionEndpoint={m_settings.IngestionEndpoint};" +
            $"LiveEndpoint={m_settings.LiveEndpoint};" +
            $"ApplicationId={m_settings.ApplicationId}",
         };

         switch (m_settings.WriteType)
         {
            case TelemetrySettings.TelemetryWriteType.File:
               telemetryConfiguration.TelemetryChannel = new FileChannel(this);
               break;

            case TelemetrySettings.TelemetryWriteType.Cloud:                  
               // The cloud channel batches items and sends them every 60 seconds. Any other
               // WriteType leaves the library's default channel in place.
               telemetryConfiguration.TelemetryChannel = new InMemoryChannel()
               {
                  SendingInterval = TimeSpan.FromSeconds(60)
               };
               break;
         }

         // Turns off the library's debug-output tracing of every item.
         TelemetryDebugWriter.IsTracingDisabled = true;

         TelemetryClient telemetry = new(telemetryConfiguration);

         // User.Id comes from the machine GUID. The user name is only sent as an unsigned hash. On
         // .NET Framework the string hash is stable within a runtime, for example -5 becomes
         // 4294967291.
         telemetry.Context.User.Id = m_configuration.MachineGuid.ToString();
         telemetry.Context.User.AuthenticatedUserId = ((uint)Environment.UserName.GetHashCode()).ToString();
         telemetry.Context.Component.Version = Assembly.GetEntryAssembly().GetName().Version.ToString();

         // The location can be empty, for example for single-file or in-memory hosting, so
         // BuildTime is then omitted.
         if (!string.IsNullOrEmpty(Assembly.GetEntryAssembly()?.Location))
         {
            telemetry.Context.GlobalProperties.Add("BuildTime",
                   File.GetLastWriteTime(Assembly.GetEntryAssembly().Location).ToString());
         }

         // Each client gets a new session id, so every Start begins a new session.
         telemetry.Context.Session.Id = $"{m_configuration.ProgramKey}-{Guid.NewGuid()}";
         telemetry.Context.Cloud.RoleInstance = m_configuration.CompanyName + m_configuration.ProgramKey;

         // The channel is only tagged for non-official releases.
         if (m_configuration.ReleaseChannel != ReleaseChannel.Release)
         {
            telemetry.Context.GlobalProperties.Add("ReleaseChannel", m_configuration.ReleaseChannel.ToString());
         }

         telemetry.Context.Device.OperatingSystem = RuntimeInformation.OSDescription.ToString();
         telemetry.Context.Device.OemName = Environment.MachineName;

         return telemetry;
      }

      /// <summary>
      /// Trackes the telemetry data
      /// </summary>      
      public void Track(TelemetryType type, string key = "",
               IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Exception exception = null)
      {
         lock (m_lock)
         {
            // Calls before Start finishes, after Stop, or while disabled are dropped silently.
            if (m_telemetry == null || !IsEnabled)
            {
               return;
            }

            try
            {
               switch (type)
               {
                  case TelemetryType.Event:
                     m_telemetry.TrackEvent(key, properties, metrics);
                     break;

                  case TelemetryType.Exception:
                  {
                     if (exception != null)
                     {
                        // exception.Data entries are copied into properties and overwrite keys the
                        // caller already set. Null keys are skipped.
                        if (exception.Data?.Count > 0)
                        {
                           properties ??= new Dictionary<string, string>();
                           foreach (DictionaryEntry entry in exception.Data)
                           {
                              if (entry.Key != null)
                              {
                                 properties[entry.Key.ToString()] = TelemetryControl.ArgConversion(entry.Value) ?? string.Empty;
                              }
                           }
                        }
                     }
                     // Exceptions are flushed at once so they are not lost if the process dies
                     // right after. This runs even when exception is null.
                     m_telemetry.TrackException(exception, properties, metrics);
                     Flush();
                  }
                  break;

                  case TelemetryType.Trace:
                     var severityLevel = SeverityLevel.Information;
                     if (metrics != null && metrics.ContainsKey("SeverityLevel"))
                     {
                        // The "SeverityLevel" metric is cast through int, so 2.7 becomes level 2.
                        // The key is still sent as an ordinary metric of the trace call.
                        severityLevel = (SeverityLevel)(int)metrics["SeverityLevel"];
                     }
                     m_telemetry.TrackTrace(key, severityLevel, properties);
                     break;
               }
            }
            catch (Exception e)
            {
               // Failures while tracking are reported through the same client. Any error from that
               // second attempt is swallowed so telemetry never throws into callers.
               try
               {
                  // Log error also to app insight
                  m_telemetry.TrackException(new Exception("Telemetry internal exception: " + e.Message, e), null, null);
               }
               catch
               {
               }
            }
         }
      }

      internal async Task Start()
      {
         await Task.Run(() =>
         {
            var telemetry = CreateAppInsightsClient();
            // The client is built off the lock on a worker thread. Only the assignment is locked,
            // so Track is not blocked during creation.
            lock (m_lock)
            {
               m_telemetry = telemetry;
            }
         });
      }

      /// <summary>
      /// Shutsdown the app insights
      /// </summary>
      internal void Stop()
      {
         lock (m_lock)
         {
            // Flushes before clearing the client, so pending items are sent first, then closes its
            // channel (and with it the log file).
            Flush();
            m_telemetry?.TelemetryConfiguration?.TelemetryChannel?.Dispose();
            m_telemetry = null;
         }
      }

      internal void Flush()
      {
         lock (m_lock)
         {
            m_telemetry?.Flush();
         }
      }

      #region Dispose
      public void Dispose()
      {
         lock (m_lock)
         {
            m_telemetry?.TelemetryConfiguration?.TelemetryChannel?.Dispose();
         }
      }
      #endregion

      #region File Channel

      /// <summary>
      /// An implementation of a telemetry channel to write to a log file
      /// </summary>
      private class FileChannel : ITelemetryChannel
      {
         private readonly TelemetryBase m_telemetryBase;
         private LoggerService m_telemetryLogger;

         public FileChannel(TelemetryBase telemetryBase)
         {
            m_telemetryBase = telemetryBase;
            // Items go to Telemetry.log under the error log path as one JSON line each. Flush has
            // nothing to do because Log writes directly.
            m_telemetryLogger = new LoggerService("Telemetry", false, true, Path.Combine(telemetryBase.m_configuration.ErrorLogPath, "Telemetry.log"));
         }

         public bool? DeveloperMode { get; set; }
         public string EndpointAddress { get; set; }

         public void Dispose()
         {
            if (m_telemetryLogger != null)
            {
               m_telemetryLogger.Dispose();
               m_telemetryLogger = null;
            }
         }

         public void Flush()
         {}

         /// <summary>
         /// After Dispose the logger is null and items are dropped.
         /// </summary>
         public void Send(ITelemetry telemetry) => m_telemetryLogger?.Log(JsonConvert.SerializeObject(telemetry));
      }
      #endregion

      #region WriteType
      private enum WriteType
      {
         File,
         Azure,
      }
      #endregion
   }

   /// <summary>
   /// Control interface towards the telemetry avail anywhere in the solution
   /// Furthermore TelemetryBase is asynchronously started using this class
   /// </summary>
   public class TelemetryControl : ITelemetryControl, IDisposable
   {
      private readonly IConfiguration m_configuration;
      private readonly TelemetrySettings m_settings;
      private readonly TelemetryBase m_telemetryBase;

      private bool m_isStartupDataSent;
      private bool m_isStarted;
      // Captured at construction (on the UI thread), so OnStarted runs there even when Start is
      // reached from a pool thread, such as the network-change handler's.
      private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;

      public TelemetryControl(IConfiguration configuration, TelemetrySettings settings = null)
      {
         m_configuration = configuration;
         m_settings = settings ?? SuiteProps.GetSetting<TelemetrySettings>();
         m_telemetryBase = new TelemetryBase(configuration, m_settings);
         m_settings.PropertyChanged += OnSettingsPropertyChanged;

#pragma warning disable CS4014 // Ausführung des aktuellen Methodenaufrufs wird fortgesetzt, ohne auf Fertigstellung des Aufrufs zu warten
         NetworkInformation.NetworkStatusChanged += (s) =>
         {
            OnConnectionStatusChanged(s);
         };
#pragma warning restore CS4014 // Ausführung des aktuellen Methodenaufrufs wird fortgesetzt, ohne auf Fertigstellung des Aufrufs zu warten

         m_data.Load();
      }

      /// <summary>
      /// Helper class to store top method wrapped in EventStart and EventEnd methods to allow session based processing
      /// </summary>
      private readonly List<TelemetryObject> m_stack = [];

      /// <summary>
      /// Object to store telemetry data to be saved/loaded from file
      /// </summary>
      private readonly TelemetryData m_data = new();

      /// <summary>
      /// Identifies the current metered connection type
      /// </summary>
      private bool IsMeteredConnection
      {
         get
         {
            try
            {
               var profile = NetworkInformation.GetInternetConnectionProfile();
               // No internet profile counts as metered, so telemetry stays off while offline.
               if (profile == null)
               {
                  return true;
               }

               var cost = profile.GetConnectionCost();
               return cost.BackgroundDataUsageRestricted 
                      || cost.ApproachingDataLimit
                      || cost.OverDataLimit || cost.Roaming;
            }
            catch
            {
               // Errors while reading connection cost are treated as metered as well.
               return true;
            }
         }
      }
      
      /// <summary>
      /// Called right after the telemetry services have been started
      /// </summary>
      public Action OnStarted { get; set; }

      /// <summary>
      /// Call to flush any pending telemetry data to all listeners
      /// </summary>
      /// <remarks>In some cases, for example, when crashing, the pending events are not sent
      /// out before the program ends. Call this function to send the telemetry data.</remarks>
      public void Flush()
      {
         m_telemetryBase?.Flush();
      }

      /// <summary>
      /// Called when some property in the config has changed
      /// </summary>
      /// <param name="sender">The settings object</param>
      /// <param name="e">Event args containing the name of the changed property</param>
      private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == nameof(TelemetrySettings.IsEnabled))
         {
            if (m_settings.IsEnabled)
            {
               Start();
            }
            else
            {
               Stop();
            }
         }
      }

      /// <summary>
      /// Handler for network connection change events
      /// </summary>
      private async void OnConnectionStatusChanged(object e)
      {
         // Waits 10 s before checking, so the network is stable, for example after a wake-up. This
         // handler only stops on metered connections. It does not restart a running instance.
         await Task.Delay(10000); // Give system time to initialize LAN connection aftet wake up for example
         if (m_isStarted)
         {
            if (IsMeteredConnection)
            {
               Stop();
            }
         }
         else if (!m_isStarted && m_settings.IsEnabled)
         {
            Start();
         }
      }

      #region Exception

      /// <summary>
      /// Tracks exception
      /// </summary>
      public void Exception(Exception e, IDictionary<string, object> args = null)
      {
         var parameters = new Dictionary<string, string>();
         Dictionary<string, double> metrics = null;

         ArgConversion(args, parameters, ref metrics);

         m_telemetryBase.Track(TelemetryType.Exception, null, parameters, metrics, e);
      }

      public void Exception(Exception e, IList<(string, object)> args)
      {
         Exception(e, ToDictionary(args));
      }
      #endregion

      #region ITelemetryControl

      /// <summary>
      /// Stores and evaluates a single user action
      /// </summary>
      /// <param name="key">Identifies the name of the method or component</param>
      /// <param name="tracking">Type of telemetry</param>
      /// <param name="parameters">Optional parameterst to test if the same call with the same parameters has been called previously</param>
      /// <param name="metrics">Optional metrics that returns the size of the current file</param>
      /// <param name="callerName">The name of the method that calls this function</param>
      /// <param name="timeSpan">Optiona timespan argument for dedicated timestamps instead of the default which is the timestamp when the method is called.</param>
      internal void MethodTrack(string key, TelemetryType tracking = TelemetryType.Event,
               Dictionary<string, string> parameters = null, Dictionary<string, double> metrics = null,
               string callerName = null, TimeSpan? timeSpan = null)
      {
         var parms = new Dictionary<string, string>();
         if (parameters != null)
         {
            foreach (var pair in parameters)
            {
               parms[pair.Key] = pair.Value;
            }
         }

         if (!string.IsNullOrEmpty(callerName))
         {
            parms["Caller"] = callerName;
         }

         var times = (Dictionary<string, double>)null;
         if (timeSpan != null)
         {
            times ??= new Dictionary<string, double>();
            // Duration is sent as whole milliseconds. A span of 1234.9 ms is stored as 1234.
            times["Duration"] = Math.Floor(((TimeSpan)timeSpan).TotalMilliseconds);
         }

         // Caller metrics are merged after Duration, so a metric named "Duration" overwrites the
         // measured time.
         if (metrics?.Any() == true)
         {
            times ??= new Dictionary<string, double>();
            foreach (var pair in metrics)
            {
               times[pair.Key] = pair.Value;
            }
         }

         m_telemetryBase.Track(tracking, key, parms, times);
      }

      /// <summary>
      /// Actually internal telemetry is asynchronously initialize but we provide a property
      /// to track the internal state (true means telemetry is currently active)
      /// </summary>
      public bool IsStarted => m_isStarted;

      /// <summary>
      /// Starts the use of telemetry
      /// </summary>
      public void Start()
      {
         try
         {
            if (m_isStarted)
            {
               return;
            }

            if (IsMeteredConnection)
            {
               return;
            }
            // The continuation runs even if startup faulted, and then sets the started state with
            // no client. Track in TelemetryBase then drops the items.
            m_telemetryBase.Start().ContinueWith((Task task) =>
            {
               m_isStarted = true;
               // Opens the run-long event. Stop closes it with EventEnd, so its duration covers
               // the whole session.
               EventStart(m_configuration.ProgramKey + "Run");

               SendStartupData();

               if (OnStarted != null)
               {
                  m_dispatcher.Invoke(OnStarted);
               }
            });
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Stops the use of telemetry and saves the current data
      /// </summary>
      public void Stop()
      {
         if (!m_isStarted)
         {
            return;
         }

         try
         {
            // Closes the run event first, then sends any other open events, before the client goes
            // away.
            EventEnd(m_configuration.ProgramKey + "Run");
            ClearOpenStacks();

            m_telemetryBase.Stop();
         }
         catch
         {
         }

         // Persists hashes and build info even if stopping failed.
         m_data.Save();

         m_isStarted = false;
      }

      private void SendStartupData()
      {
         // Check if send is allowed
         if (m_isStartupDataSent)
         {
            return;
         }

         // Track if a new build version was fired up
         if (!m_data.BuildId.Equals(m_configuration.BuildId))
         {
            if (m_data.BuildId != default)
            {
               Event(m_configuration.ProgramName + "Updated",
                  new List<(string, object)>(2)
                  {
                     ("From", ToDictionary(m_data.Version, m_data.BuildId.ToString()))!,
                     ("To", ToDictionary(m_configuration.Version.ToString(), m_configuration.BuildId.ToString()))!,
                  });
            }
            m_data.BuildId = m_configuration.BuildId;               
            m_data.Version = m_configuration.Version.ToString();
            // Marks the data dirty so Stop writes the new build to disk.
            m_data.m_isModified = true;
         }

         // Startup data is checked only once per instance, even across Stop and Start.
         m_isStartupDataSent = true;
      }

      /// <summary>
      /// Finds the first caller stack trace frame that is not the telemetry api itself
      /// </summary>
      /// <returns>StackFrame caller method of the first frame not being the telemetry api</returns>
      private StackFrame FindStackFrame()
      {
         StackTrace stackTrace = new();
         // Starts at 1 to skip this method. It returns the first frame outside TelemetryControl,
         // so wrapper overloads do not appear as callers.
         for (int i = 1; i < stackTrace.FrameCount; i++)
         {
            StackFrame stackFrame = stackTrace.GetFrame(i);
            if (stackFrame != null && stackFrame.GetMethod().DeclaringType != typeof(TelemetryControl))
            {
               return stackFrame;
            }
         }

         return null;
      }

      /// <summary>
      /// Builds a caller name from Namespace, Class, and Method name
      /// </summary>
      private string MakeCallerName()
      {
         var frame = FindStackFrame();
         if (frame == null)
         {
            return null;
         }

         var mi = frame.GetMethod();
         return $"{mi.DeclaringType.FullName}.{mi.Name}";
      }

      private void Track(TelemetryType type, string key, string action, IDictionary<string, object> args)
      {
         try
         {
            // Nothing is converted before start, which also saves the stack walk.
            if (!IsStarted)
            {
               return;
            }

            var parameters = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(action))
            {
               parameters["action"] = action;
            }

            Dictionary<string, double> metrics = null;

            ArgConversion(args, parameters, ref metrics);

            MethodTrack(key, type, parameters, metrics, MakeCallerName());
         }
         catch (Exception)
         {
         }
      }

      public void Event(string key, string action, object args)
      {
         Track(TelemetryType.Event, key, null, new Dictionary<string, object> { { action, args } });
      }

      public void Event(string key, IDictionary<string, object> args = null)
      {
         Track(TelemetryType.Event, key, null, args);
      }

      public void Event(string key, IList<(string, object)> args = null)
      {
         Track(TelemetryType.Event, key, null, ToDictionary(args));
      }

      /// <summary>
      /// Fired once telemetry is started, after software update for example
      /// </summary>
      /// <param name="key">Identification of the method or event</param>
      /// <param name="action">Further identifying string</param>
      public void Event(string key, string action, IDictionary<string, object> args = null)
      {
         Track(TelemetryType.Event, key, action, args);
      }

      public void Event(string key, string action, IList<(string, object)> args = null)
      {
         Track(TelemetryType.Event, key, action, ToDictionary(args));
      }

      public void Trace(string key, string action, object args)
      {
         Track(TelemetryType.Trace, key, null, new Dictionary<string, object> { { action, args } });
      }

      public void Trace(string key, IDictionary<string, object> args = null)
      {
         Track(TelemetryType.Trace, key, null, args);
      }

      public void Trace(string key, IList<(string, object)> args = null)
      {
         Track(TelemetryType.Trace, key, null, ToDictionary(args));
      }

      public void Trace(string key, string action, IDictionary<string, object> args = null)
      {
         Track(TelemetryType.Trace, key, action, args);
      }

      public void Trace(string key, string action, IList<(string, object)> args = null)
      {
         Track(TelemetryType.Trace, key, action, ToDictionary(args));
      }

      private void TrackEventStart(string key, string action, IDictionary<string, object> args)
      {
         try
         {
            var parms = new Dictionary<string, string>();         
            Dictionary<string, double> metrics = null;

            ArgConversion(args, parms, ref metrics);
            var telemetryObject = new TelemetryObject(key, action, DateTime.Now, parms, metrics, MakeCallerName());

            lock (m_stack)
            {
               m_stack.Add(telemetryObject);
            }
         }
         catch (Exception)
         {
         }
      }

      public void EventStart(string key, string action = null, IDictionary<string, object> args = null)
      {
         TrackEventStart(key, action, args);
      }

      public void EventStart(string key, string action, IList<(string, object)> args)
      {
         TrackEventStart(key, action, ToDictionary(args));
      }

      /// <summary>
      /// Continues an event and adds new arguments to the event
      /// </summary>
      public void EventContinue(string key, string action, IDictionary<string, object> args)
      {
         try
         {
            if (args == null)
            {
               return; // Nothing to change
            }

            var telemetryObject = FindStackElement(key, action, peek: true);
            if (telemetryObject == null)
            {
               // With no matching EventStart, the args are sent at once as a plain event rather
               // than being dropped.
               Event(key, action, args);
               return; // couldn't find start command on stack, so it is sent as a single event
            }

            var parms = new Dictionary<string, string>();
            Dictionary<string, double> times = null;
            ArgConversion(args, parms, ref times);

            // Merged values overwrite same-named entries from EventStart, including "action" if
            // args carries that key.
            foreach (var pair in parms)
            {
               telemetryObject.Parameters[pair.Key] = pair.Value;
            }

            if (times != null)
            {
               telemetryObject.Metrics ??= new Dictionary<string, double>();
               foreach (var pair in times)
               {
                  telemetryObject.Metrics[pair.Key] = pair.Value;
               }
            }
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Continues an event and adds new arguments to the event
      /// </summary>
      public void EventContinue(string key, string action, IList<(string, object)> args)
      {
         EventContinue(key, action, ToDictionary(args));
      }

      /// <summary>
      /// Cancels the event from the given code stack and removes it from the stack
      /// </summary>
      public void EventCancel(string key, string action = null)
      {
         try
         {
            FindStackElement(key, action, peek: false);
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Sets the end statement for a code wrapped in EventStart
      /// </summary>
      /// <param name="key">Unique key for the method</param>
      /// <param name="action">Action string that can be checked if the method is called with different arguments</param>
      /// <param name="args">Arguments for the method logging</param>
      /// <param name="minDuration">Optional minimum duration of the method logging call</param>
      /// <remarks>
      /// Action and parameters can be used to provide additional means to identify a method for example 
      /// on an Open method use the action string to indicate the content of the file that is opened 
      /// and use parameters to indicated method parameters (empty, user selected, autoload, etc.)
      /// </remarks>
      public void EventEnd(string key, string action = null, IDictionary<string, object> args = null, TimeSpan? minDuration = null)
      {
         try
         {
            var telemetryObject = FindStackElement(key, action, peek: false);
            if (telemetryObject == null)
            {
               return; // couldn't find start command on stack, so we'll just ignore command
            }

            // Duration runs from EventStart to now by the local clock. A minDuration of 500 ms
            // drops any event that took 499 ms or less, and it is already removed from the stack.
            var duration = DateTime.Now - telemetryObject.Time;
            if (minDuration != null && duration < minDuration)
            {
               return;
            }
                  
            // Extra args are merged into the stored object. Numbers go to Metrics and everything
            // else to Parameters, where they overwrite earlier keys.
            if (args != null)
            {
               var metrics = telemetryObject.Metrics;
               ArgConversion(args, telemetryObject.Parameters, ref metrics);
               telemetryObject.Metrics = metrics;
            }

            MethodTrack(telemetryObject.Key, TelemetryType.Event, telemetryObject.Parameters, telemetryObject.Metrics, telemetryObject.CallerName, duration);
         }
         catch (Exception)
         {
         }
      }

      public void EventEnd(string key, string action, IList<(string, object)> args, TimeSpan? minDuration = null)
      {
         EventEnd(key, action, ToDictionary(args), minDuration);
      }
      #endregion

      /// <summary>
      /// Internal conversion helper to convert anything to string representation that cannot be converted into a double value
      /// </summary>
      internal static string ArgConversion(object value)
      {
         if (value == null)
         {
            return null;
         }
         try
         {
            // DateTime uses the universal sortable "u" format, for example 2000-01-02 03:04:05Z.
            // Unknown types fall back to readable JSON.
            return value switch
            {
               string str => str,
               bool or double or float or int or uint or short or ushort or long or ulong or Enum => value.ToString(),
               Guid _ => value.ToString(),
               DateTime dateTime => dateTime.ToString("u"),
               TimeSpan span => span.ToString(),
               _ => JsonTools.SaveText(value, JsonTools.Flags.ReadableText | JsonTools.Flags.Lazy),
            };
         }
         catch
         {
         }
         return null;
      }

      /// <summary>
      /// Internal Arg dictionary to split arguments into parameters and metrics based on bool or double values
      /// </summary>
      internal static void ArgConversion(IDictionary<string, object> args, IDictionary<string, string> parameters, ref Dictionary<string, double> metrics)
      {
         if (args == null)
         {
            return; // Nothing to change
         }

         foreach (var param in args)
         {
            if (param.Value == null)
            {
               continue;
            }

            try
            {
               var value = param.Value;
               // Numeric types become metrics. bool and enums are not numbers here and fall
               // through to string parameters. A null metrics is created lazily, so it stays null
               // when no numeric arg exists.
               if (value is double or float or int or uint or short or ushort or long or ulong)
               {
                  metrics ??= new Dictionary<string, double>();
                  metrics[param.Key] = Convert.ToDouble(param.Value);
               }
               else if (param.Value != null)
               {
                  // Values that cannot be converted, such as a failed JSON serialisation, are
                  // skipped without adding a key.
                  var str = ArgConversion(param.Value);
                  if (str != null)
                  {
                     parameters[param.Key] = str;
                  }
               }
            }
            catch
            {
            }
         }
      }

      /// <summary>
      /// Clears the event of any nested call stacks including cancelling the current call stack.
      /// </summary>
      private void ClearOpenStacks()
      {
         IList<TelemetryObject> list = null;

         // Copy and clear happen under the lock, and the events are sent outside it. Sending does
         // not hold the lock, and an EventStart that races with this call lands on a fresh, empty
         // stack.
         lock (m_stack)
         {
            // Order by origination time to first send inner stack calls before out call stack calls
            list = m_stack.OrderByDescending(o => o.Time).ToList();
            m_stack.Clear();
         }

         if (list == null)
         {
            return;
         }

         foreach (var o in list)
         {
            MethodTrack(o.Key, TelemetryType.Event, o.Parameters,
                        o.Metrics, o.CallerName, timeSpan: DateTime.Now - o.Time);
         }
      }

      /// <summary>
      /// Finds an event on the current stack given key and (optional) action
      /// </summary>
      /// <param name="key"></param>
      /// <param name="action"></param>
      /// <param name="peek">True to leave element on top of the stack otherwise remove it</param>
      /// <returns>Returns the event telemetry object for strings key, action, or null if element doesn't exist, e.g. if EventStart was not called previously</returns>
      private TelemetryObject FindStackElement(string key, string action, bool peek = false)
      {
         TelemetryObject telemetryObject = null;

         lock (m_stack)
         {
            // Searches from the end, so the most recently started matching event wins when the
            // same key is nested. A null action matches any action.
            telemetryObject = m_stack.LastOrDefault(s => s.Key == key && (action == null || s.Action == action));
            if (telemetryObject == null)
            {
               return null;
            }

            // peek keeps the element on the stack. EventContinue uses this to keep editing the
            // live object that EventEnd will later send.
            if (!peek)
            {
               m_stack.Remove(telemetryObject);
            }
         }
         return telemetryObject;
      }

      private TelemetryData.HashData GetHash(string key) => m_data.Hashes.TryGetValue(key, out var hash) ? hash : null;

      /// <summary>
      /// Store and load static hash list for version changes
      /// </summary>
      public bool CheckHash(string key, int hash)
      {
         var hashData = GetHash(key);
         // Returns true when the stored hash for the key is unchanged. Otherwise it stores the new
         // hash with the current time and returns false, so the same hash returns true next time.
         if (hashData != null && hashData.Hash == hash)
         {
            return true;
         }
         m_data.Hashes[key] = new TelemetryData.HashData() { Hash = hash, Time = DateTime.Now };
         m_data.m_isModified = true;

         return false;
      }

      public void ClearHash(string key)
      {
         // Does not set the modified flag, so the removal is only saved alongside another change.
         m_data.Hashes.Remove(key);
      }

      #region ITelemetry
      internal static IDictionary<string, object> ToDictionary(IList<(string, object)> list)
      {
         // Duplicate names in the list throw from ToDictionary. The public callers catch this
         // except for Exception(e, list).
         return list?.ToDictionary(i => i.Item1, i => i.Item2) ?? null;
      }

      public string ToDictionary(string key, string value, string dictionaryText = null, bool addToFront = false)
      {
         // Key and value are inserted without JSON escaping. The existing text must contain braces
         // for the insert positions to work.
         string edit = string.Format("\"{0}\":\"{1}\"", key, value ?? string.Empty);
         if (string.IsNullOrEmpty(dictionaryText))
         {
            dictionaryText = string.Concat("{", edit, "}");
         }
         else if (addToFront)
         {
            // Inserts right after the first '{'. For example, {"a":"1"} becomes {"k":"v","a":"1"}.
            dictionaryText = dictionaryText.Insert(dictionaryText.IndexOf('{') + 1, edit + ",");
         }
         else
         {
            // Inserts before the last '}'. For example, {"a":"1"} becomes {"a":"1","k":"v"}.
            dictionaryText = dictionaryText.Insert(dictionaryText.LastIndexOf('}'), "," + edit);
         }
         return dictionaryText;
      }
      #endregion

      #region IDisposable

      public void Dispose()
      {
         if (m_telemetryBase != null)
         {
            // Stop sends open events and saves data before the channel is disposed.
            Stop();
            m_telemetryBase.Dispose();
         }         
      }
      #endregion
   }

   /// <summary>
   /// Helper tracking telemetry objects (corresponding to method calls by the user)
   /// This allows to create timing information for code snippets
   /// </summary>
   internal class TelemetryObject
   {
      public TelemetryObject()
      {
      }

      public TelemetryObject(string key, string action, DateTime time,
                  Dictionary<string, string> parameters, Dictionary<string, double> metrics, string callerName)
      {
         Key = key;
         Time = time;
         Parameters = parameters;
         Metrics = metrics;
         CallerName = callerName;
         // A null parameters argument is replaced, so Parameters is never null for objects made by
         // this constructor.
         if (Parameters == null)
         {
            Parameters = new Dictionary<string, string>();
         }
         // "action" is always set, even to null. The Action property reads it back, and
         // FindStackElement matches against it.
         Parameters["action"] = action;
      }

      /// <summary>
      /// Method key for tracking
      /// </summary>
      public string Key { get; }

      /// <summary>
      /// Action attribute describing the parameters of the call
      /// </summary>
      public string Action
      {
         get => Parameters.TryGetValue("action", out var action) ? action : null;
      }

      /// <summary>
      /// Method parameters as name value pairs
      /// </summary>
      public Dictionary<string, string> Parameters { get; set; }

      /// <summary>
      /// Optional measurements for timing attributes
      /// </summary>
      public Dictionary<string, double> Metrics { get; set; }

      /// <summary>
      /// Name of the method or class name that calls the telemetry method
      /// </summary>
      public string CallerName { get; }

      /// <summary>
      /// Time track for storing event timings
      /// </summary>
      public DateTime Time { get; }
   }

   /// <summary>
   /// Data object that is saved and loaded from file
   /// </summary>
   internal class TelemetryData
   {
      private const int c_retentionDays = 14;
      private const string c_FileName = "tm.dat";

      internal bool m_isModified;

      #region HashData
      internal class HashData
      {
         public int Hash;
         public DateTime Time;
      }
      #endregion
      
      /// <summary>
      /// Build identifier
      /// </summary>
      public Guid BuildId { get; set; }

      /// <summary>
      /// Primary version identifier
      /// </summary>
      public string Version { get; set; }

      /// <summary>
      /// Cached hash values to avoid sending quality metrics to often.
      /// Old entries are deleted after 14 days
      /// </summary>
      public Dictionary<string, HashData> Hashes { get; } = [];
      
      internal void Load()
      {
         JsonTools.Load(this, 
                        path: Path.Combine(SuiteProps.Resolve<IConfiguration>().DataPath, c_FileName));
         // Just-loaded data counts as clean. Pruning expired hashes below does not mark it dirty.
         m_isModified = false;

         // Hash entries older than 14 days are dropped, so their values get reported again.
         var expiredKeys = Hashes.Where(kvp => (DateTime.Now - kvp.Value.Time).TotalDays > c_retentionDays)
                                 .Select(kvp => kvp.Key).ToList();         
         foreach (var key in expiredKeys)
         {
            Hashes.Remove(key);
         }
      }

      internal void Save()
      {
         if (m_isModified)
         {
            // The flag is cleared before writing, so a failed save is not retried until the next
            // change.
            m_isModified = false;
            JsonTools.Save(this, path: Path.Combine(SuiteProps.Resolve<IConfiguration>().DataPath, c_FileName),
                           flags: JsonTools.Flags.Indent);
         }
      }
   }
}

/// <summary>
/// Helper methods
/// </summary>
namespace Common.Telemetry.Helpers
{
   /// <summary>
   /// Extension method to get a detailed description of an exception including inner exceptions
   /// </summary>
   public static class Extensions
   {
      /// <summary>
      /// Returns full details of the exception including all inner exceptions
      /// </summary>
      public static string GetDescription(this Exception e)
      {
         var stringBuilder = new System.Text.StringBuilder();
         AddException(stringBuilder, e);
         return stringBuilder.ToString();
      }

      /// <summary>
      /// Adds and continues all exception messages to the stringbuilder
      /// </summary>
      private static void AddException(System.Text.StringBuilder builder, Exception e)
      {
         // Recurses down the inner exceptions. Each level adds its message and stack trace after
         // an "Inner Exception" header.
         builder.AppendLine("Message: " + e.Message);
         builder.AppendLine("Stack Trace: " + e.StackTrace);
         if (e.InnerException != null)
         {
            builder.AppendLine("Inner Exception");
            AddException(builder, e.InnerException);
         }
      }
   }
}
