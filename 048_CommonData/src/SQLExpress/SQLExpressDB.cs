/*
 * Exposes the SQL Server patient store to the rest of the suite as an enumerable, observable list
 * of clients. Connect reads every Patients row into SQLExpressClient objects, raises a Reset
 * notice, and registers this instance as DatabaseManager.Database. AddClient and Remove change the
 * list and raise matching CollectionChanged notices. SelectClient checks the optional
 * CanSwitchClientFunc before changing the selection, and reports the change through
 * PropertyChanged. The methods that touch the database open and dispose their own context, and
 * SaveUser and DeleteUser write user accounts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Interop;
using System.Windows.Threading;
using Common.Data.Common;
using Common.Data.SQLExpress.EF;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Newtonsoft.Json.Linq;
using static System.Windows.SystemParameters;

namespace Common.Data.SQLExpress
{
    public class SQLExpressDB : IDatabase, IEnumerable<IClient>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Any exception, such as an unreachable server or a bad connection string, is reported as
        /// false rather than thrown.
        /// </summary>
        public static bool Exists
        {
            get
            {
                try
                {
                    using (var entities = new SelviTixDBEntities())
                    {
                        return entities.Database.Exists();
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsConnected { get; set; }

        public DatabaseType DatabaseType => DatabaseType.SqlDatabase;
        public Type SessionType => typeof(SQLExpressSession);

        /// <summary>
        /// Filled by Connect and AddClient. The enumerator hands out this list directly, so the
        /// list must not change while it is being enumerated.
        /// </summary>
        readonly List<IClient> clientList = new List<IClient>();
        public IClient SelectedClient { get; set; }

        public bool IsReadOnly => false;

        /// <summary>
        /// Used only by the parameterless SelectClient; while it is null, that overload returns
        /// false.
        /// </summary>
        public Func<bool> SelectClientAction { get; set; }
        /// <summary>
        /// Because this is an event, invoking it with several handlers returns only the last
        /// handler's result.
        /// </summary>
        public event Func<bool> CanSwitchClientFunc;

        public IList<ModuleId> CanLoadSessions { get; set; }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the in-memory list changes here; the client is not saved. Count - 1 is the index of
        /// the item just appended, as the Add notice requires.
        /// </summary>
        public void AddClient(IClient client)
        {
            clientList.Add(client);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, client, clientList.Count - 1));
        }

        public ConnectionResult Connect()
        {
            try
            {
                using (var entities = new SelviTixDBEntities())
                {
                    // Opening the connection explicitly makes a server that cannot be reached fail
                    // here, in the catch below, before the list is cleared.
                    entities.Database.Connection.Open();

                    // Connect replaces the existing list and raises a Reset CollectionChanged
                    // event, so calling it again does not duplicate clients.
                    clientList.Clear();
                    // ToList reads all rows at once, so the mapping below runs in memory after the
                    // query.
                    var patients = entities.Patients.ToList();
                    foreach (var pat in patients)
                    {
                        // A null or malformed createdate falls back to the current time, and a
                        // null, empty or malformed birthdate becomes null, so one such row does not
                        // fail the whole connect. A null active flag becomes false.
                        clientList.Add(new SQLExpressClient()
                        {
                            ClientId = pat.id,
                            FirstName = pat.firstname,
                            LastName = pat.lastname,
                            Gender = (Gender)Enum.ToObject(typeof(Gender), pat.gender),
                            DateOfBirth = DateTime.TryParseExact(pat.birthdate, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dateOfBirth) ? dateOfBirth : (DateTime?)null,
                            SSN = pat.pid,
                            Address1 = pat.address,
                            Address2 = pat.address2,
                            City = pat.city,
                            ZipCode = pat.zipcode,
                            State = pat.state,
                            HomePhone = pat.telephone,
                            MobilePhone = pat.mobile,
                            Email = pat.email,
                            CreatedDate = DateTime.TryParseExact(pat.createdate, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime createdDate) ? createdDate : DateTime.Now,
                            IsActive = pat.active.HasValue? (bool)pat.active:false,
                            Physician = pat.physician,
                            Comment = pat.remarks
                        }); ;
                    }
                }
                // A single Reset tells bound views to re-read the whole list, instead of one Add
                // per patient.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            catch (Exception ex)
            {
                // The list may already be cleared or only partly filled, so views are told to
                // re-read it before the error is logged and shown.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                IsConnected = false;
                ErrorLogger.Log("SqlDatabase", ex);
                SuiteProps.WarningMessageBox(ex.Message);
                return ConnectionResult.CannotConnect;                
            }

            // This instance is registered as the current database, and marked connected, only
            // after a successful load.
            DatabaseManager.Database = this;
            IsConnected = true;
            return ConnectionResult.Success;
        }

        public IClient CreateClient()
        {
            return new SQLExpressClient();
        }

        public IJournal CreateJournal()
        {
            return new SQLExpressJournal();
        }

        /// <summary>
        /// The session is bound to the current SelectedClient, which may be null.
        /// </summary>
        public ISession CreateSession(ModuleId moduleId, Earside earside)
        {
            return new SQLExpressSession(moduleId,earside, SelectedClient);
        }

        public bool Disconnect()
        {
            return true;
        }

        public void Dispose()
        {
        }

        public IEnumerator<IClient> GetEnumerator()
        {
            return clientList.GetEnumerator();
        }

        public IJournal LaunchJournal(IEnumerable<string> args)
        {
            return null;
        }

        public ISession LaunchSession(IEnumerable<string> args)
        {
            return null;
        }

        /// <summary>
        /// The database row is deleted first; if that throws, the list, the selection and the
        /// notices stay untouched. The index is taken before removal so that the Remove notice
        /// carries the item's old position.
        /// </summary>
        public void Remove(IClient client)
        {
            client.RemoveFromDatabase();
            int index = clientList.IndexOf(client);
            clientList.Remove(client);
            if (SelectedClient == client)
            {
                SelectedClient = null;
                OnPropertyChanged(nameof(SelectedClient));
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, client, index));
        }

        /// <summary>
        /// While no handler is attached, switching is always allowed. When the handler returns
        /// false, the selection stays as it was and false is returned.
        /// </summary>
        public bool SelectClient(IClient client)
        {
            if (CanSwitchClientFunc == null || CanSwitchClientFunc())
            {
                SelectedClient = client;
                OnPropertyChanged(nameof(SelectedClient));
                return true;
            }

            return false;
        }

        public bool SelectClient()
        {
            return SelectClientAction?.Invoke() ?? false;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        /// <summary>
        /// CallerMemberName fills in the caller's name when propertyName is omitted; the callers
        /// here pass nameof explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The user is looked up by Guid. A new user gets a User row plus a linked Examiner, saved
        /// together in one SaveChanges. An existing user has its password, access levels and update
        /// time overwritten, while its username is kept. Failures are logged and shown, and return
        /// false.
        /// </summary>
        public bool SaveUser(IUser user)
        {
            try
            {
                using (var entities = new SelviTixDBEntities())
                {
                    var rec = new User();
                    var examiner = new Examiner();
                    var record = entities.Users.Where(x => x.guid == user.Guid).FirstOrDefault();
                    if (record == null)
                    {
                        rec.guid = user.Guid;
                        rec.username = user.Name;
                        rec.password = user.Password;
                        rec.createddate = DateTime.Now;
                        examiner.CreatedDate = DateTime.Now;
                        rec.HighestAccessLevel = (int)user.HighestAccessLevel;
                        rec.DefaultAccessLevel = (int)user.DefaultAccessLevel;
                        rec.active = true;
                        rec.Examiners.Add(examiner);
                        entities.Users.Add(rec);
                        entities.SaveChanges();
                    }
                    else
                    {
                        record.password = user.Password;
                        record.updateddate = DateTime.Now;
                        record.HighestAccessLevel = (int)user.HighestAccessLevel;
                        record.DefaultAccessLevel = (int)user.DefaultAccessLevel;
                        entities.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("SqlDatabase", ex);
                SuiteProps.WarningMessageBox(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A user with no matching record counts as deleted and returns true. Exceptions return
        /// false without being logged.
        /// </summary>
        public bool DeleteUser(IUser user)
        {
            try
            {
                using (var entities = new SelviTixDBEntities())
                {
                    var record = entities.Users.Where(x => x.guid == user.Guid).FirstOrDefault();
                    if (record != null)
                    {
                        entities.Users.Remove(record);
                        entities.SaveChanges();
                    }

                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }

}
