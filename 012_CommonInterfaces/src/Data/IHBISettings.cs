/*
 * Observable settings: server path, API key, entity id and a sync switch.
 */
namespace Common.Interfaces.Data
{
    public interface IHBISettings : System.ComponentModel.INotifyPropertyChanged
    {
        string ServerPath { get; set; }
        string APIKey { get; set; }
        int EntityID { get; set; }
        bool SyncActive { get; set; }
    }
}
