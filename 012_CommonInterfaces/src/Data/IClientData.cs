/*
 * Core client fields: Guid and number, names, gender, birth date, SSN, creator and creation date,
 * active flag, physician and comment, plus the inherited address. ClientId and DateOfBirth are
 * nullable to allow serialized records without them.
 */
using Common.Interfaces.Enums;
using System;
using System.ComponentModel;

namespace Common.Interfaces.Data
{
    public interface IClientData : IAddress, INotifyPropertyChanged
    {
        Guid Guid { get; set; }
        int? ClientId { get; set; } // This member can be null when serialized.
        string Number { get; set; }        
        string FirstName { get; set; }
        string LastName { get; set; }
        string MiddleName { get; set; }
        Gender Gender { get; set; }

        /// <summary> This date can be null when serialized. </summary>
        DateTime? DateOfBirth { get; set; }

        string SSN { get; set; }        
        string CreatedBy { get; set; }
     
        DateTime CreatedDate { get; set; }
        bool IsActive { get; set; }
        string Physician { get; set; }		
        string Comment { get; set; }		
        
        /// <summary>
        /// The copy is typed as IClientData, so client-only members need a cast.
        /// </summary>
        IClientData Clone();
    }
}
