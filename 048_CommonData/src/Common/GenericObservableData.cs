/*
 * Holds one value of type T as observable IData, raising a change notification through SetProperty
 * when Data is set and cloning itself through CloneHelper.
 */
namespace Common.Data.Common
{
    using Seldavex.MvvmTools.Helpers.Implementations;

    public class GenericObservableData<T> : PropertyChangeHelper, global::Common.Interfaces.Data.IData
    {
        private T m_data;

        public GenericObservableData()
        {
        }

        public GenericObservableData(T data)
        {
            this.m_data = data;
        }

        public T Data
        {
            get => this.m_data;
            set => this.SetProperty(value, ref this.m_data, "Data");
        }

        public virtual object Clone() => CloneHelper.CloneObject(this);
    }
}
