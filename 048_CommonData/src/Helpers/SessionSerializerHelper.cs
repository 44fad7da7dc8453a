#region Using

using Common.Interfaces.Data;
using Common.Interfaces.JsonConverters;
using Common.SuiteTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using Common.Data.Common;
using Newtonsoft.Json.Serialization;

#endregion

namespace Common.Data.Helpers
{
  /// <summary>
  /// Builds the settings, converters and binders once and shares them across all session
  /// serializers.
  /// </summary>
  public static class SessionSerializerHelper
  {
    /// <summary>
    /// Create a session serializer
    /// </summary>
    /// <returns>A session serializer</returns>
    public static JsonSerializer GetSerializer()
    {
      return JsonSerializer.Create(SerializerSettings);
    }

    private static JsonSerializerSettings m_serializerSettings;

    /// <summary>
    /// Default serializer settings used by the main session serializer
    /// </summary>
    public static JsonSerializerSettings SerializerSettings
    {
      get
      {
        if (m_serializerSettings == null)
        {
          // The lazy setup is not locked, so two threads on first access may each build settings.
          m_serializerSettings = JsonTools.DefaultSerializerSettings();
          m_serializerSettings.Converters = Converters;
          // The session binder wraps the shared compatibility binder, so mappings registered on
          // CompatibilityBinder also apply here.
          m_serializerSettings.SerializationBinder = m_sessionSerializationBinder ?? (m_sessionSerializationBinder = new SessionSerializationBinder(CompatibilityBinder));
        }

        return m_serializerSettings;
      }
    }

    private static IList<JsonConverter> m_converters;
    private static CompatibilitySerializationBinder m_compatibilityBinder;
    private static SessionSerializationBinder m_sessionSerializationBinder;

    /// <summary>
    /// Compatibility binder used by the session serializer
    /// </summary>
    public static CompatibilitySerializationBinder CompatibilityBinder
    {
      get { return m_compatibilityBinder ?? (m_compatibilityBinder = new CompatibilitySerializationBinder()); }
    }

    /// <summary>
    /// Session serializer attributes convertes
    /// </summary>
    public static IList<JsonConverter> Converters
    {
      get
      {
        if (m_converters == null)
        {
          // JPEG quality 90 is set here rather than read from the settings, unlike JpegConverter's
          // default constructor.
          m_converters = new List<JsonConverter>
          {
            new StringEnumConverter(),
            new TransducerIdConverter(),
            new JpegConverter(90)
          };
          // Lets the interfaces IClientData and IJournalData be deserialized as the concrete
          // ClientData and JournalData.
          m_converters.Add(new JsonTypeConverter( // Type converter for the client data and journal
            (typeof(IClientData), typeof(ClientData)), 
            (typeof(IJournalData), typeof(JournalData))
          ));
        }

        return m_converters;
      }
    }

    /// <summary>
    /// Add a converter to the list of converters used for serialization
    /// </summary>
    public static void AddConverter(JsonConverter converter)
    {
      // Contains compares references, so a second instance of the same converter type is still
      // added.
      if (!Converters.Contains(converter))
      {
        Converters.Add(converter);
        if (m_serializerSettings != null)
        {
          // Settings built before this call get the list again. Serializers already created by
          // GetSerializer may not see the new converter.
          m_serializerSettings.Converters = Converters;
        }
      }
    }

  }
}
