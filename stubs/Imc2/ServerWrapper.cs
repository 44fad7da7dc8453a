// Stand-in for the IMC2 server wrapper (Seldavex.Imc.ServerWrapper) that registers with the HIMSA IMC2 COM
// server, turns the fitting software's IMC2 commands into calls on an IImcControlServer and passes its
// events back. The COM server is not rebuilt: the wrapper links its server to the client it is given
// (ImcClient) and connects to nothing else, so no fitting software calls in unless a test calls the server
// itself or through the client.
using System;
using System.Collections.Generic;
using Himsa.IMC2.DataDefinitions;

namespace Seldavex.Imc.ServerWrapper
{
    /// <summary>Kind of error reported to the fitting software.</summary>
    public enum IMCErrorType { Internal, HardStop, NotReady, Calibration, Regulation, MaxOutputExceeded, Media }

    /// <summary>The commands and events of an IMC2 measurement server.</summary>
    public interface IImcControlServer
    {
        IMC2RetParam SetProtocolNo(IMC2CmdParamProtocolNo protocolNo);
        IMC2RetParam SetShowModule(ShowModuleEX data, out ShowModule returnValue);
        IMC2RetParam GetCouplerCodes(out CouplerCodes couplerCodes);
        IMC2RetParam GetMeasurementTypes(out MeasurementTypes measurementTypes);
        IMC2RetParam GetUnaveragedData(out IEnumerable<IEnumerable<MeasurementPoint>> unaveragedData);
        IMC2RetParam GetTargetCurve(out TargetCurve targetCurve);
        IMC2RetParam SetTargetCurve(TargetCurve targetCurve);
        IMC2RetParam SetMaxSoundLevel(SoundLevel data, out string returnValue);
        IMC2RetParam SetMeasurementConditions(ref MeasurementConditions mc);
        IMC2RetParam SetComment(string comment);
        IMC2RetParam MeasurementMode(TMeasurementCalibrationMode measurementCalibrationMode);
        IMC2RetParam ClearCurve(ClearCurves clearCurves);
        IMC2RetParam ShowSide(TSide earSide);
        IMC2RetParam StartTubeCalibration(ProbeCalibration probeCalibration);
        IMC2RetParam PerformInSituCalibration(int enabled);
        IMC2RetParam SuppressInSituCalibration(int suppress);
        IMC2RetParam PrepareSystem(PrepareSystem prepareSystem);
        IMC2RetParam StartMeasurement(int index);
        IMC2RetParam StopMeasurement(int index);
        IMC2RetParam StoreData();
        IMC2RetParam CustomCommand(ref object data);
        IMC2RetParam GetSignalTypes(out SignalProperties signalProperties);
        IMC2RetParam GetSignalProperties(out SignalProperties signalProperties);
        void UnhandledByWrapperCommand(int commandId, int info, ref object data, ref int result);
        void HandleDataSendError();
        void Stop();

        event Action<string> InSituCalibrationEnded;
        event Action Heartbeat;
        event Action<IEnumerable<MeasurementPoint>, MeasurementConditions, string> NewCurveReady;
        event Action<string> MeasurementEnded;
        event Action<TSide, string> TubeCalibrationEnded;
        event Action<IMCErrorType, string> ErrorOccurred;
        event Action<string> ExternalEventOccured;
        event Action PrepareSystemEnded;
    }

    /// <summary>
    /// Links a server to the IMC2 client that the practice software opened, or stands alone (a local
    /// fitting program) when there is no client.
    /// </summary>
    public class ServerWrapper
    {
        public ServerWrapper(object imcClient, IImcControlServer server)
        {
            ImcClient = imcClient;
            Server = server;
            if (imcClient is ImcClient client)
                client.Server = server;
        }

        public object ImcClient { get; }

        public IImcControlServer Server { get; }
    }

    /// <summary>
    /// The IMC2 client link that the practice software opens to the measurement program: the fitting
    /// software's commands come in through it to the server linked to it.
    /// </summary>
    public class ImcClient
    {
        public IImcControlServer Server { get; internal set; }
    }
}
