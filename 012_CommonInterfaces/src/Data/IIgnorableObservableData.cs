/*
 * Lets observable data name properties to ignore for data observation or for UI observation.
 */
namespace Common.Interfaces.Data
{
    public interface IIgnorableObservableData : IObservableData
    {
        bool IgnoreDataObservableProperty(string propertyName);
        bool IgnoreUiObservableProperty(string propertyName);
    }
}
