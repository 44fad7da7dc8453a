/*
 * Lets Json.NET read and write sessions, clients and journals under their interface names,
 * independent of the concrete types. On write, any type assignable to ISession, IClient or
 * IJournal is stored as that interface, checked in that order. On read, those interface names map
 * back to the concrete types the current DatabaseManager database supplies. All other types go to
 * the optional compatibility binder, or else to the default binder.
 */
#region Using Directives

using Common.Data.Common;
using Common.Interfaces.Data;

using Newtonsoft.Json.Serialization;

#endregion

namespace Common.Data.Helpers
{
	public class SessionSerializationBinder : DefaultSerializationBinder
	{
		#region Private Members

		private System.Type SessionType { get; }
		private System.Type ClientType { get; }
		private System.Type JournalType { get; }

		private readonly IDatabase m_database;
		private readonly ISerializationBinder m_compatibilityBinder;

		#endregion

		#region Constructors

		public SessionSerializationBinder(ISerializationBinder compatibilityBinder)
		{
			m_compatibilityBinder = compatibilityBinder;

			// Without a database the three types stay null, so reading never maps the interface
			// names.
			m_database = DatabaseManager.Database;
			if (m_database != null)
			{
				SessionType = m_database.SessionType;
				ClientType = m_database.ClientType;
				JournalType = m_database.JournalType;
			}
		}

		#endregion

		#region ISerializationBinder Interface

		public override System.Type BindToType(string assemblyName, string typeName)
		{
			// The check passes when the interface assembly's full name starts with the given name,
			// so a short assembly name also matches.
			if (SessionType != null && typeName == typeof(ISession).FullName &&
				typeof(ISession).Assembly.FullName.StartsWith(assemblyName))
				return SessionType;
			if (ClientType != null && typeName == typeof(IClient).FullName && typeof(IClient).Assembly.FullName.StartsWith(assemblyName))
				return ClientType;
			if (JournalType != null && typeName == typeof(IJournal).FullName &&
				typeof(IJournal).Assembly.FullName.StartsWith(assemblyName))
				return JournalType;

			if (m_compatibilityBinder != null)
			{
				return m_compatibilityBinder.BindToType(assemblyName, typeName);
			}

			return base.BindToType(assemblyName, typeName);
		}

		/// <summary>
		/// A type implementing more than one of these interfaces is written as the first match,
		/// ISession before IClient before IJournal.
		/// </summary>
		public override void BindToName(System.Type serializedType, out string assemblyName, out string typeName)
		{
			if (typeof(ISession).IsAssignableFrom(serializedType))
			{
				assemblyName = typeof(ISession).Assembly.FullName;
				typeName = typeof(ISession).FullName;
			}
			else if (typeof(IClient).IsAssignableFrom(serializedType))
			{
				assemblyName = typeof(IClient).Assembly.FullName;
				typeName = typeof(IClient).FullName;
			}
			else if (typeof(IJournal).IsAssignableFrom(serializedType))
			{
				assemblyName = typeof(IJournal).Assembly.FullName;
				typeName = typeof(IJournal).FullName;
			}
			else if (m_compatibilityBinder != null)
			{
				m_compatibilityBinder.BindToName(serializedType, out assemblyName, out typeName);
			}
			else
			{
				base.BindToName(serializedType, out assemblyName, out typeName);
			}
		}

		#endregion
	}
}
