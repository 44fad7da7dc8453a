/*
 * Data that has a parent. GetDataParent returns an observable holder whose DataParent can be read
 * or reassigned.
 */
using System;
using System.ComponentModel;

namespace Common.Interfaces.Data
{
    public interface IChildData : IData, INotifyPropertyChanged, ICloneable
    {
        IDataParentSource GetDataParent();

        public interface IDataParentSource : INotifyPropertyChanged
        {
            object DataParent { get; set; }
        }
    }
}
