/*
 * Serializable description of a streaming device by name, string id and Guid, sent as a WCF data
 * contract; each property reads and writes a private field set in the constructor.
 */
using Common.Interfaces.Data;
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace AudApi
{
  [DataContract]
  public class StreamingDeviceInfo
  {
    /// <summary>
    /// Values are stored unchanged; a null name or id is accepted.
    /// </summary>
    public StreamingDeviceInfo(string name, string id, Guid guid)
    {
      m_name = name;
      m_id = id;
      m_guid = guid;
    }

    [DataMember]
    public string Name
    {
      [OperationContract]
      get { return m_name; }
      set { m_name = value; }
    }

    [DataMember]
    public string Id
    {
      [OperationContract]
      get { return m_id; }
      set { m_id = value; }
    }

    [DataMember]
    public Guid Guid
    {
      [OperationContract]
      get { return m_guid; }
      set { m_guid = value; }
    }

    private string m_name;
    private string m_id;
    private Guid m_guid;
  }
}
