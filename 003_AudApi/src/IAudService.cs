/*
 * Defines the WCF contract that AudClient's pipe uses. It covers the link, hardware identity,
 * per-ear output, signal, frequency and level control, audiogram data, raw data and file transfer,
 * and talk-forward and monitor levels. Transducer is the data-contract snapshot of an ITransducer
 * sent across the pipe. IAudServiceContext is the callback contract through which the service
 * notifies the client of patient responses.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace AudApi
{
    //*****************************************************************************
    //*****************************************************************************
    //*****************************************************************************
    [DataContract()]
    public class Transducer
    {
        //*************************************************************************
        public Transducer()
        { }

        //*************************************************************************
        public Transducer(ITransducer transducer)
        {
            // Copies the values at construction. LocalName becomes Name and LongLocalName becomes
            // LongName, and a null transducer throws here.
            Type = transducer.Type;
            SubType = transducer.SubType;
            Name = transducer.LocalName;
            LongName = transducer.LongLocalName;
            Id = transducer.Id;
        }

        /// <summary>
        /// Only members marked DataMember are carried across the pipe.
        /// </summary>
        [DataMember()]
        public TransducerType Type { get; set; }

        [DataMember()]
        public TransducerSubType SubType { get; set; }

        [DataMember()]
        public string Name { get; set; }

        [DataMember()]
        public string LongName { get; set; }

        [DataMember()]
        public string Id { get; set; }
    }

    //*****************************************************************************
    //*****************************************************************************
    //*****************************************************************************
    [ServiceContract(CallbackContract = typeof(IAudServiceContext))]
    public interface IAudService
    {
        /// <summary>
        /// The link is separate from the pipe itself: the pipe can be open while the link is
        /// closed. IsOpen reports the link.
        /// </summary>
        [OperationContract()]
        void OpenLink();

        [OperationContract()]
        void CloseLink();

        /// <summary>
        /// The getter is an operation, so every read of a property in this contract is a round trip
        /// to the service.
        /// </summary>
        [DataMember()]
        bool IsOpen { [OperationContract()]get; }

        [OperationContract()]
        void Ping();

        [DataMember()]
        string HardwareName { [OperationContract()]get; }

        [DataMember()]
        string HardwareSerial { [OperationContract()]get; }

        /// <summary>
        /// The getter and setter are separate operations, so setting and then reading costs two
        /// calls.
        /// </summary>
        [DataMember()]
        AudioMode AudioMode { [OperationContract()]get; [OperationContract()]set; }

        /// <summary>
        /// The list arrives as a deserialized copy, so changing it does not affect the service.
        /// Assign a transducer with SetTransducer.
        /// </summary>
        [DataMember()]
        IList<Transducer> Transducers { [OperationContract()] get; }

        [DataMember()]
        IList<OutputType> Outputs { [OperationContract()] get; }

        /// <summary>
        /// A transducer is assigned per output type, and GetTransducer reads it back for the same
        /// key.
        /// </summary>
        [OperationContract()]
        void SetTransducer(OutputType outputType, Transducer transducer);

        [OperationContract()]
        Transducer GetTransducer(OutputType outputType);

        [DataMember()]
        StreamingDeviceInfo StreamingDeviceInfo { [OperationContract()]get; }

        /// <summary>
        /// Each setter in this group takes an ear side and returns a bool. The paired getter reads
        /// the value for that same ear.
        /// </summary>
        [OperationContract()]
        bool SetOutput(Earside earside, OutputType outputType);

        [OperationContract()]
        OutputType GetOutput(Earside earside);

        [OperationContract()]
        bool SetSignal(Earside earside, SignalType signal);

        [OperationContract()]
        SignalType GetSignal(Earside earside);

        [OperationContract()]
        bool SetFrequency(Earside earside, int freqency);

        [OperationContract()]
        int GetFrequency(Earside earside);

        [OperationContract()]
        bool SetLevel(Earside earside, double level);

        [OperationContract()]
        double GetLevel(Earside earside);

        [OperationContract()]
        bool SetLed(Earside earside);

        [OperationContract()]
        IList<OffsetPoint> GetOffsets(Earside earside);

        /// <summary>
        /// Unlike GetAudiogram, this takes no ear side.
        /// </summary>
        [OperationContract()]
        AudDataPoint GetAudDataPoint();

        [OperationContract()]
        IList<AudDataPoint> GetAudiogram(Earside earside);

        [DataMember()]
        ClientInfo Client { [OperationContract()] get; }

        /// <summary>
        /// The byte array is serialized whole in one request, and ReceiveData returns one array per
        /// call.
        /// </summary>
        [OperationContract()]
        bool SendData(byte[] data);

        [OperationContract()]
        byte[] ReceiveData();

        /// <summary>
        /// Only the path string crosses the pipe. The contract carries no file contents.
        /// </summary>
        [OperationContract()]
        bool SendFile(string path);

        [OperationContract()]
        bool ReceiveFile(string path);

        /// <summary>
        /// Operation names come from the property names, so renaming IsTalkForwardEnalbed changes
        /// the wire contract both sides must share.
        /// </summary>
        [DataMember()]
        bool IsTalkForwardEnalbed { [OperationContract()] get; [OperationContract()] set; }

        /// <summary>
        /// Each Min/Max pair is read-only and accompanies a settable value. The contract itself
        /// does not check the range.
        /// </summary>
        [DataMember()]
        double TalkForwardInputGainMin { [OperationContract()] get; }

        [DataMember()]
        double TalkForwardInputGainMax { [OperationContract()] get; }

        [DataMember()]
        double TalkForwardInputGain { [OperationContract()] get; [OperationContract()] set; }

        [DataMember()]
        double TalkForwardLevelMin { [OperationContract()] get; }

        [DataMember()]
        double TalkForwardLevelMax { [OperationContract()] get; }

        [DataMember()]
        double TalkForwardLevel { [OperationContract()] get; [OperationContract()] set; }

        [DataMember()]
        double MonitorSignalLevelMin { [OperationContract()] get; }

        [DataMember()]
        double MonitorSignalLevelMax { [OperationContract()] get; }

        [DataMember()]
        double MonitorSignalLevel { [OperationContract()] get; [OperationContract()] set; }

        /// <summary>
        /// Unlike the other monitor levels, masking has no Min/Max pair.
        /// </summary>
        [DataMember()]
        double MonitorMaskingLevel { [OperationContract()] get; [OperationContract()] set; }

        [DataMember()]
        double MonitorTalkbackLevelMin { [OperationContract()] get; }

        [DataMember()]
        double MonitorTalkbackLevelMax { [OperationContract()] get; }

        [DataMember()]
        double MonitorTalkbackLevel { [OperationContract()] get; [OperationContract()] set; }

        [DataMember()]
        bool HasDatabase { [OperationContract()] get; }
    }

    //*****************************************************************************
    //*****************************************************************************
    //*****************************************************************************
    public interface IAudServiceContext
    {
        /// <summary>
        /// One-way means the service does not wait for the client. The call runs on the
        /// IAudServiceContext instance that AudClient put in the InstanceContext.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PatientResponseChanged(bool isPushed);
    }
}
