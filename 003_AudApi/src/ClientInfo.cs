/*
 * Copies a client's personal and contact details from an IClient into a WCF data contract that can
 * be sent across the service boundary.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Data;
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace AudApi
{
  [DataContract]
  public class ClientInfo
  {
    /// <summary>
    /// A null client leaves every property at its default: null strings, the default Gender value
    /// and DateTime.MinValue.
    /// </summary>
    public ClientInfo(IClient client)
    {
      if (client != null)
      {
        FirstName = client.FirstName;
        LastName = client.LastName;
        Gender = client.Gender;
        // A missing date of birth becomes DateTime.MinValue rather than null, so receivers must
        // treat that value as "unknown".
        BirthDate = client.DateOfBirth.GetValueOrDefault();
        AddressStreet = client.Address1;
        AddressStreet2 = client.Address2;
        AddressCity = client.City;
        AddressState = client.State;
        AddressZip = client.ZipCode;
        HomePhone = client.HomePhone;
        MobilePhone = client.MobilePhone;
        Email = client.Email;
        // MiddleName, AddressCountry, WorkPhone and Referral are not filled here and stay null
        // until set by a caller.
        Physician = client.Physician;
      }
    }

    [DataMember]
    public string FirstName { [OperationContract] get; set; }

    [DataMember]
    public string MiddleName { [OperationContract] get; set; }

    [DataMember]
    public string LastName { [OperationContract] get; set; }

    [DataMember]
    public Gender Gender { [OperationContract] get; set; }

    [DataMember]
    public DateTime BirthDate { [OperationContract] get; set; }

    [DataMember]
    public string AddressStreet { [OperationContract] get; set; }

    [DataMember]
    public string AddressStreet2 { [OperationContract] get; set; }

    [DataMember]
    public string AddressCity { [OperationContract] get; set; }

    [DataMember]
    public string AddressState { [OperationContract] get; set; }

    [DataMember]
    public string AddressZip { [OperationContract] get; set; }

    [DataMember]
    public string AddressCountry { [OperationContract] get; set; }

    [DataMember]
    public string HomePhone { [OperationContract] get; set; }

    [DataMember]
    public string MobilePhone { [OperationContract] get; set; }

    [DataMember]
    public string WorkPhone { [OperationContract] get; set; }

    [DataMember]
    public string Email { [OperationContract] get; set; }

    [DataMember]
    public string Physician { [OperationContract] get; set; }

    [DataMember]
    public string Referral { [OperationContract] get; set; }
  }
}
