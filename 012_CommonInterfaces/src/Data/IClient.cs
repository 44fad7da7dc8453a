/*
 * A client record in a database. It joins client data and address with its sessions and journals,
 * and both collections are skipped by JSON and by cloning. The Add and Remove overloads manage the
 * two collections, while Save, Load and RemoveFromDatabase work against storage.
 */
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Common.Interfaces.Data
{
    public interface IClient : IClientData, IAddress, INotifyPropertyChanged, IDatabaseObject
    {
        [JsonIgnore]
        [CloneIgnore]
        IObservableCollection<ISession> Sessions { get; } 
        [JsonIgnore]
        [CloneIgnore]
        IObservableCollection<IJournal> Journals { get; }
        void Add(ISession session);
        void Remove(ISession session);
        void Add(IJournal journal);
        void Remove(IJournal journal);
        bool Save();
        bool Load();
        void RemoveFromDatabase();
    }
}
