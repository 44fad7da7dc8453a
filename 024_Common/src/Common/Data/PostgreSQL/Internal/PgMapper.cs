/*
 * Converts between the PgDb* entity classes and the in-app patient, session and journal models,
 * and maps CLR types to PostgreSQL type names. Dates are kept as text in the entities:
 * FromDateTime writes the round-trip "o" format and ToDateTime reads it back, returning null for
 * blank or unparseable text. The ToDB* methods fill a supplied or new entity from a model. The To*
 * methods fill a supplied model, and ToSession can also build one. Null inputs make most mapping
 * methods return early.
 */
using Common.Config.Suite;
using Common.Data.Common;
using Common.Data.PostgreSQL.Entities;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Common.Data.PostgreSQL.Internal
{
    internal static class PgMapper
    {
        /// <summary>
        /// uint maps to Integer, the same as int. A type missing from the map, such as decimal,
        /// makes the dictionary lookup throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<Type, NpgsqlDbType> m_typeMap = new()
        {
            { typeof(int), NpgsqlDbType.Integer },
            { typeof(long), NpgsqlDbType.Bigint },
            { typeof(uint), NpgsqlDbType.Integer },
            { typeof(short), NpgsqlDbType.Smallint },
            { typeof(char), NpgsqlDbType.Char },
            { typeof(double), NpgsqlDbType.Double },
            { typeof(float), NpgsqlDbType.Real },
            { typeof(bool), NpgsqlDbType.Boolean },
            { typeof(Guid), NpgsqlDbType.Uuid },
            { typeof(string), NpgsqlDbType.Text },
            { typeof(DateTime), NpgsqlDbType.Timestamp },
            { typeof(TimeSpan), NpgsqlDbType.Interval },
            { typeof(byte[]), NpgsqlDbType.Bytea }
        };

        public static string GetPgTypeName(NpgsqlDbType type)
        {
            // The enum name lowercased, e.g. Bigint gives "bigint"; Double gives "double precision".
            return type == NpgsqlDbType.Double ? "double precision" : type.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Nullable types are unwrapped first: int? becomes int, which maps to Integer and yields
        /// "integer". The catch only rethrows, so lookup failures reach the caller unchanged.
        /// </summary>
        public static string GetPgTypeName(Type type)
        {
            try
            {
                return GetPgTypeName(m_typeMap[Nullable.GetUnderlyingType(type) ?? type]);
            }
            catch
            {
                throw;
            }
        }

        public static PgDbPatient? ToDBPatient(PgPatient? source, PgDbPatient? target = null)
        {
            if (source is null)
            {
                return null;
            }

            var patient = target ?? new PgDbPatient();

            patient.Guid = source.Guid;
            patient.Address1 = source.Address1;
            patient.Address2 = source.Address2;
            patient.City = source.City;
            patient.Comment = source.Comment;
            patient.CreatedBy = source.CreatedBy;
            patient.DateOfBirth = source.DateOfBirth;
            patient.Email = source.Email;
            patient.FirstName = source.FirstName;
            // Gender is stored as its integer value. ToPatient turns it back with Enum.ToObject,
            // which accepts numbers that have no named member without throwing.
            patient.Gender = (int)source.Gender;
            patient.HomePhone = source.HomePhone;
            patient.LastName = source.LastName;
            patient.MiddleName = source.MiddleName;
            patient.MobilePhone = source.MobilePhone;
            patient.PatientNo = source.Number;
            patient.Physician = source.Physician;
            patient.SSN = source.SSN;
            patient.State = source.State;
            patient.ZipCode = source.ZipCode;
            patient.Municipal = source.Municipal;
            patient.Country = source.Country;

            // An Id of 0 marks an entity not yet saved, which gets CreatedDate; a saved one gets
            // UpdatedDate. On every call, the chosen field is stamped with the current local time
            // in the "o" format.
            if (patient.Id == 0)
            {
                patient.CreatedDate = FromDateTime(DateTime.Now);
            }
            else
            {
                patient.UpdatedDate = FromDateTime(DateTime.Now);
            }
            patient.Active = source.IsActive;

            return patient;
        }

        public static PgDbSession? ToDBSession(PgSession? source, PgDbSession? target = null)
        {
            if (source is null)
            {
                return null;
            }

            var session = target ?? new PgDbSession();

            session.Earside = (int)source.Earside;
            // The module is stored twice, as the enum name and as its GUID. ToSession tries the
            // name first and falls back on the GUID.
            session.PatientId = (int)source.Client.DatabaseKey;
            session.ModuleId = source.ModuleId.ToString();
            session.ModuleGuid = source.ModuleId.GetGuidFromEnum();
            session.CreatedDate = FromDateTime(source.DatabaseDate);
            session.Description = source.Description;

            return session;
        }

        public static void ToJournal(PgDbJournal? source, PgJournal? target)
        {
            if (source is null || target is null)
            {
                return;
            }

            target.CreateDate = ToDateTime(source.CreatedDate) ?? default;
            // A journal becomes read-only once its creation date is not today's local date; for
            // example, one written yesterday opens read-only. A missing date parses to default, so
            // that journal is read-only too.
            target.IsReadOnly = target.CreateDate.Date != DateTime.Today;
            target.TextData = source.Data;
            target.HasNewData = false;
            target.IsModified = false;
        }

        public static void ToPatient(PgDbPatient? source, PgPatient? target)
        {
            if (source is null || target is null)
            {
                return;
            }

            try
            {
                target.Guid = source.Guid;
                target.Address1 = source.Address1;
                target.Address2 = source.Address2;
                target.City = source.City;
                target.Comment = source.Comment;
                target.CreatedBy = source.CreatedBy;
                // A missing or unparseable creation date falls back to the current time.
                target.CreatedDate = ToDateTime(source.CreatedDate) ?? DateTime.Now;
                target.DateOfBirth = source.DateOfBirth;
                target.Email = source.Email;
                target.FirstName = source.FirstName;
                target.Gender = (Gender)Enum.ToObject(typeof(Gender), source.Gender);
                target.HomePhone = source.HomePhone;
                target.IsActive = source.Active;
                target.LastName = source.LastName;
                target.MiddleName = source.MiddleName;
                target.MobilePhone = source.MobilePhone;
                target.Number = source.PatientNo;
                target.Physician = source.Physician;
                target.SSN = source.SSN;
                target.State = source.State;
                target.ZipCode = source.ZipCode;
                target.Municipal = source.Municipal;
                target.Country = source.Country;
            }
            catch (Exception e)
            {
                // Failures are logged and shown as a warning rather than rethrown, so the target
                // may be left partly filled.
                ErrorLogger.Log(e.Source, e);
                SuiteProps.WarningMessageBox(ExceptionHelper.GetFullMessage(e, "\n\n"), null);
            }
        }

        public static PgSession ToSession(PgDbSession source, PgPatient? patient, PgSession? target = null)
        {
            // Enum.TryParse also accepts numeric text, so the GUID fallback runs only when the
            // stored text is neither a member name nor a number.
            if (!Enum.TryParse(source.ModuleId, out ModuleId mid))
            {
                mid = source.ModuleGuid.GetEnumFromGUID();
            }

            // Modules for which IsSingleSessionPerEarside is true always get Both. Otherwise, a
            // null stored earside becomes the enum default.
            Earside earside = mid.IsSingleSessionPerEarside()
                ? Earside.Both
                : source.Earside is null ? default : source.Earside.Value.ToEarside();

            // A supplied target is reused without changing its module, earside, patient or id.
            var session = target
                ?? new(mid, earside, patient!, source.Id);

            // migrating data to the database can mess up the dates
            // so, use the updated date first, then created date
            var updatedDate = ToDateTime(source.UpdatedDate);
            // If both dates are missing or unparseable, the session keeps whatever date it already
            // had.
            if (updatedDate != null)
            {
                var data = (DateTime)updatedDate;

                session.SetDatabaseDate(data);
                session.CreationDate = data;
            }
            else
            {
                var createdDate = ToDateTime(source.CreatedDate);

                if (createdDate != null)
                {
                    var data = (DateTime)createdDate;

                    session.SetDatabaseDate(data);
                    session.CreationDate = data;
                }
            }

            session.Description = source.Description;

            return session;
        }

        internal static void ToDBJournal(PgJournal? source, PgDbJournal? target)
        {
            if (source is null || target is null)
            {
                return;
            }

            // Every journal written through here is marked active, and an unset CreateDate is
            // replaced by the current time.
            target.Active = 1;
            target.CreatedDate = FromDateTime(source.CreateDate == default
                ? DateTime.Now
                : source.CreateDate);
            target.Data = source.TextData;
            target.PatientId = (int)source.Client.DatabaseKey;
        }

        internal static DateTime? ToDateTime(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // RoundtripKind keeps the kind encoded in the text: a trailing Z gives Utc, an offset
            // gives Local, and neither gives Unspecified, matching what FromDateTime writes.
            if (DateTime.TryParse(
                value,
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out var parsed))
            {
                return parsed;
            }

            // The second attempt reads text without a zone as UTC and returns it converted to
            // local time.
            if (DateTime.TryParse(
                value,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal,
                out parsed))
            {
                return parsed;
            }

            return null;
        }

        internal static string? FromDateTime(DateTime? value)
        {
            // A null value yields null rather than an empty string.
            return value?.ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
