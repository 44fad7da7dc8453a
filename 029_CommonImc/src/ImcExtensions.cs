/*
 * Handles custom JSON-RPC 2.0 commands that arrive as a JSON string through the IMC2 interface and
 * writes replies back into the same by-reference data argument. ProcessExtensionCommand checks the
 * header, dispatches on the lower-cased method name and refuses some methods depending on
 * ImcControl.IsUiMode. Target requests build a calculator from the selected client, the first
 * audiometry data set and each ear's latest REUG curve, then apply the request's options before
 * computing REIG targets. The probe-guide commands are meant to run as Prepare, Start, Stop,
 * Close. Outbound RequestTarget and ProbeGuideValue messages are serialized and pushed through
 * ImcControl.SendExternalData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Common;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Common;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.SuiteTools;
using Common.TargetCalculator;
using Seldavex.MvvmTools.Extensions;
using Himsa.IMC2.DataDefinitions;
using Newtonsoft.Json;

namespace Common.Imc
{
    internal static class ImcExtensions
    {
        /// <summary>
        /// Read through ImcControl.Current on every access, so these always reach whichever
        /// controller instance is current at call time.
        /// </summary>
        internal static ImcControl ImcControl => ImcControl.Current;
        internal static ImcData ImcData => ImcControl.Current.ImcData;

        public static IRemCore RemCore => ImcControl.RemCore;

        /// <summary>
        /// Method names reported by Discovery, in this order. Dispatch compares lower-cased names,
        /// so a new command needs both an entry here and a lower-case case in the switch below.
        /// </summary>
        private static readonly string[] c_SupportedCommands =
        {
            "Discovery",
            "GetCalibration",
            "GetTargetInfo",
            "GetTarget",
            "SetPrescription",
            "SetTarget",
            "PrepareProbeGuide",
            "CloseProbeGuide",
            "StartProbeGuide",
            "StopProbeGuide"
        };

        /// <summary>
        /// On input data holds the request JSON. On output it holds the reply JSON for handled
        /// methods and for errors when the request had an id. A non-string payload, an unparsable
        /// header or a jsonrpc value other than "2.0" returns ERR_INVALID_PARAMETER with data
        /// untouched. An unmatched method name breaks out of the switch and returns SUCCESS with
        /// data unchanged.
        /// </summary>
        public static IMC2RetParam ProcessExtensionCommand(ref object data)
        {
            string json = data as string;
            if (json == null)
                return IMC2RetParam.ERR_INVALID_PARAMETER;

            // Declared outside the try block so both catch blocks can read the request id.
            ImcRpcRequestHeader header = null;
            ImcControl.Log("Custom Command:\n" + (json ?? "json is null"), "ProcessExtensionCommand");

            try
            {
                header = new ImcRpcRequestHeader();
                if (!JsonTools.LoadText(header, json))
                    return IMC2RetParam.ERR_INVALID_PARAMETER;

                if (header.jsonrpc != ImcRpcHeader.RpcVersion)
                    return IMC2RetParam.ERR_INVALID_PARAMETER;

                // Matching is case-insensitive, so "GetTarget" and "gettarget" reach the same
                // handler.
                switch (header.method.ToLowerInvariant())
                {
                    case "discovery":
                        return ProcessDiscovery(header, ref data);
                    case "gettargetinfo":
                        // GetTargetInfo, GetTarget and the four probe-guide methods are refused in
                        // UI mode. SetTarget is accepted only in UI mode. Discovery,
                        // GetCalibration and SetPrescription run in either mode.
                        if (ImcControl.IsUiMode)
                            return IMC2RetParam.ERR_OPERATION_FAIL;

                        return ProcessGetTargetInfo(header, ref data);
                    case "gettarget":
                        if (ImcControl.IsUiMode)
                            return IMC2RetParam.ERR_OPERATION_FAIL;

                        return ProcessGetTarget(ref data);
                    case "getcalibration":
                        return ProcessGetCalibration(header, ref data);
                    case "setprescription":
                        return ProcessSetExternalPrescription(header, ref data);
                    case "settarget":
                        if (!ImcControl.IsUiMode)
                            return IMC2RetParam.ERR_OPERATION_FAIL;

                        return ProcessSetExternalTarget(header, ref data);
                    case "prepareprobeguide":
                        if (ImcControl.IsUiMode)
                            return IMC2RetParam.ERR_OPERATION_FAIL;

                        return PrepareProbeGuide(header, ref data);
                    case "startprobeguide":
                        if (ImcControl.IsUiMode)
                            return IMC2RetParam.ERR_OPERATION_FAIL;

                        return StartProbeGuide(ref data);
                    case "stopprobeguide":
                        if (ImcControl.IsUiMode)
                            return IMC2RetParam.ERR_OPERATION_FAIL;

                        return StopProbeGuide(header, ref data);
                    case "closeprobeguide":
                        if (ImcControl.IsUiMode)
                            return IMC2RetParam.ERR_OPERATION_FAIL;

                        return CloseProbeGuide(header, ref data);
                    default:
                        break;
                }
            }
            catch (ImcRpcException iex)
            {
                // An ImcRpcException becomes a JSON-RPC error reply carrying its code and message,
                // and the method then returns SUCCESS. Without an id the exception is rethrown
                // instead.
                if (!string.IsNullOrEmpty(header?.id))
                    data = JsonTools.SaveText(new ImcRpcError(header.id, iex.Code, iex.Message, null));
                else
                    throw iex;
            }
            catch(Exception ex)
            {
                // Any other exception writes an InternalError reply when an id exists and is then
                // rethrown in every case. The caller therefore gets both the exception and the
                // altered data.
                if (!string.IsNullOrEmpty(header?.id))
                    data = JsonTools.SaveText(new ImcRpcError(header.id, ImcRpcErrorCode.InternalError, ex.Message, null));

                throw ex;
            }

            return IMC2RetParam.SUCCESS;
        }

        /// <summary>
        /// Lists the rationale names that ProcessGetTarget accepts. NAL_NL3_MHL is appended only
        /// when the NAL-NL3 calculator validates the minimal-hearing-loss module, which gives six
        /// entries instead of five.
        /// </summary>
        public static IMC2RetParam ProcessGetTargetInfo(ImcRpcRequestHeader requestHeader, ref object data)
        {
            List<string> targetInfoRationales = new List<string>(5)
            {
                "DSLv5",
                "NAL_NL1",
                "NAL_NL2",
                "NAL_NL3",
                "NAL_NL3_CIN"
            };

            // CreateTargetCalculator reads the selected client's date of birth and gender without
            // a null check, so this check has to come first.
            if (DatabaseManager.Database?.SelectedClient == null)
                throw new ImcRpcException(ImcRpcErrorCode.InternalError, "Client not selected");

            // Only here to validate if MHL is supported;
            ITargetCalculator targetCalc = CreateTargetCalculator(FittingPrescriptionType.NalNl3, true);
            // This calculator is created suppressed, is used only for this module check, and is
            // disposed once the reply has been serialized.
            if (targetCalc.ValidateModule(FittingModuleType.MinimalHearingLoss))
                targetInfoRationales.Add("NAL_NL3_MHL");

            var responseHeader = new ImcRpcResult<ImcRpcTargetInfoResult>
            {
                id = requestHeader.id,
                result = new ImcRpcTargetInfoResult
                {
                    targetInfo = targetInfoRationales.Select(r => new ImcRpcTargetInfo { rationale = r }).ToArray()
                }
            };

            data = JsonTools.SaveText(responseHeader);
            targetCalc.Dispose();
            return IMC2RetParam.SUCCESS;
        }

        /// <summary>
        /// Always returns two entries, index 0 labelled left and index 1 right. A side with no
        /// probe calibration keeps only its label and a curve whose points stay unset. A
        /// calibration without points gets an empty points array.
        /// </summary>
        public static IMC2RetParam ProcessGetCalibration(ImcRpcRequestHeader requestHeader, ref object data)
        {
            var responseHeader = new ImcRpcResult<ImcRpcCalibrationResult>
            {
                id = requestHeader.id,
                result = new ImcRpcCalibrationResult
                {
                    calibration = new ImcRpcCalibration[2]
                }
            };

            for(int i = 0; i < 2; i++)
            {
                responseHeader.result.calibration[i] = new ImcRpcCalibration();
                var calibration = responseHeader.result.calibration[i];
                calibration.side = i == 0 ? "left" : "right";
                calibration.curve = new ImcRpcCurve();

                IProbeResponseCalibration probeCal = RemCore.GetProbeResponseCalibration(i.ToEarside());
                if(probeCal != null)
                {
                    calibration.measurementDate = probeCal.Time;
                    if (probeCal.Points != null && probeCal.Points.Length > 0)
                    {
                        // FftRecalulations turns the raw calibration points into frequency/gain
                        // pairs. Each gain is rounded to one decimal away from zero, so 12.25
                        // becomes 12.3 and -12.25 becomes -12.3.
                        var gainPoints = new FftRecalulations().Calc(probeCal.Points);
                        calibration.curve.points = gainPoints.Select(p => new ImcRpcPoint
                        {
                            frequency = p.Frequency,
                            output = Math.Round(p.Gain, 1, MidpointRounding.AwayFromZero)
                        }).ToArray();
                    }
                    else
                    {
                        calibration.curve.points = Array.Empty<ImcRpcPoint>();
                    }
                }
            }

            data = JsonTools.SaveText(responseHeader);
            return IMC2RetParam.SUCCESS;
        }

        /// <summary>
        /// Creates a target calculator of the specified type and sets its REUG data for left and right ears.
        /// </summary>
        /// <param name="type">The fitting prescription type to use for target calculation.</param>
        /// <param name="suppressed">Indicates whether the target calculator should operate in suppressed mode.</param>
        /// <returns>An initialized <see cref="ITargetCalculator"/> instance, or <c>null</c> if the calculator could not be created.</returns>
        private static ITargetCalculator CreateTargetCalculator(FittingPrescriptionType type, bool suppressed = false)
        {
            // Returns null when the manager cannot build the requested type. ProcessGetTarget
            // turns that into an InvalidRequest error.
            ITargetCalculator targetCalc = TargetCalculatorManager.CreateTargetCalculator(type);
            if (targetCalc == null)
                return null;

            if(suppressed)
                targetCalc.Suppress(true);

            // The audiometry data set comes from the first Aud session. When there is no such
            // session or test, null is assigned.
            targetCalc.DataSet = DatabaseManager.Sessions?.FirstOrDefault(s => s.ModuleId == ModuleId.Aud)?.FirstOrDefault(d => d.TestId == TestId.Audiometry);

            for (int i = 0; i < 2; i++)
            {
                Earside earside = i.ToEarside();
                // For each ear, the REUG data set is found by comparing data set ids, and its last
                // curve with at least one point is used. When none exists, SetReug receives null
                // for that ear.
                var reugSession = ImcData.GetSession(earside, ModuleId.Rem);
                var reugDataset = reugSession?.FirstOrDefault(d => d?.TestId.ToDataSetId() == TestId.REUG.ToDataSetId()) as ReXrDataSet;
                var reug = reugDataset?.LastOrDefault(c => c.Points?.Any() == true);

                targetCalc.SetReug(earside, reug?.CalcGain());
            }

            var fittingSettings = new FittingSettings();
            var client = DatabaseManager.Database;
            // Requires a selected client; both callers check for one before calling here. A known
            // date of birth is copied into the settings, otherwise the fitting age falls back to
            // Adult.
            if (client.SelectedClient.DateOfBirth.HasValue)
            {
                fittingSettings.FittingClientSettings.DateOfBirth = client.SelectedClient.DateOfBirth.Value;
            }
            else
            {
                fittingSettings.FittingClientSettings.FittingAge = FittingAge.Adult;
            }

            // ClientType is derived from FittingAge after the branch above has run. Language and
            // experience get fixed defaults that ProcessGetTarget later overrides.
            fittingSettings.FittingClientSettings.ClientType = fittingSettings.FittingClientSettings.FittingAge.ToClientType();
            fittingSettings.FittingClientSettings.Gender = client.SelectedClient.Gender;
            fittingSettings.FittingClientSettings.LanguageType = FittingLanguage.NonTonal;
            fittingSettings.FittingClientSettings.HearingAidExperience = HearingAidExperience.Experienced;

            targetCalc.Settings = fittingSettings;
            return targetCalc;
        }

        /// <summary>
        /// Calculates and returns target values for the specified side and level.
        /// </summary>
        public static IMC2RetParam ProcessGetTarget(ref object data)
        {
            // Re-parses the whole request with typed params. Only params version "1.0.0" is
            // accepted, and the reply id comes from this parse.
            var responseHeader = new ImcRpcRequest<ImcRpcTargetRequest>();
            JsonTools.LoadText(responseHeader, data as string);
            if (responseHeader.@params.version != "1.0.0")
                throw new ImcRpcException(ImcRpcErrorCode.VersionUnsupported);

            var client = DatabaseManager.Database;
            if (client?.SelectedClient == null)
                throw new ImcRpcException(ImcRpcErrorCode.InternalError, "Client not selected");

            var dataParams = responseHeader.@params.data;

            ITargetCalculator targetCalc = null;
            FittingSettings fittingSettings;
            Earside earside;
            // Rationale matching is case-sensitive. The three NAL-NL3 names build the same
            // calculator type and differ only by the ModuleType set further down. An unknown name
            // leaves targetCalc null.
            switch(dataParams.rationale)
            {
                case "DSLv5":
                    targetCalc = CreateTargetCalculator(FittingPrescriptionType.Dsl);
                    break;
                case "NAL_NL1":
                    targetCalc = CreateTargetCalculator(FittingPrescriptionType.NalNl1);
                    break;
                case "NAL_NL2":
                    targetCalc = CreateTargetCalculator(FittingPrescriptionType.NalNl2);
                    break;
                case "NAL_NL3":
                    targetCalc = CreateTargetCalculator(FittingPrescriptionType.NalNl3);
                    break;
                case "NAL_NL3_CIN":
                    targetCalc = CreateTargetCalculator(FittingPrescriptionType.NalNl3);
                    break;
                case "NAL_NL3_MHL":
                    targetCalc = CreateTargetCalculator(FittingPrescriptionType.NalNl3);
                    break;
            }

            if (targetCalc == null)
                throw new ImcRpcException(ImcRpcErrorCode.InvalidRequest, "Target rationale not supported");

            // The settings built in CreateTargetCalculator are adjusted here, before
            // CalculateTarget runs.
            fittingSettings = (FittingSettings)targetCalc.Settings;

            switch (dataParams.rationale)
            {
                case "NAL_NL3_CIN":
                    fittingSettings.ModuleType = FittingModuleType.ComfortInNoise;
                    break;
                case "NAL_NL3_MHL":
                    fittingSettings.ModuleType = FittingModuleType.MinimalHearingLoss;
                    break;
            }

            // Side is matched case-insensitively. Only left and right are accepted and anything
            // else is an InvalidRequest.
            switch (dataParams.side.ToLowerInvariant())
            {
                case "left":
                    earside = Earside.Left;
                    break;
                case "right":
                    earside = Earside.Right;
                    break;
                default:
                    throw new ImcRpcException(ImcRpcErrorCode.InvalidRequest, "Invalid Side");
            }

            // Replaces the age-derived client type: only "Pediatric" gives Pediatric, and every
            // other value gives Adult.
            fittingSettings.FittingClientSettings.ClientType = dataParams.clientType.EqualsNoCase("Pediatric") ? ClientType.Pediatric : ClientType.Adult;
            // A "Tonal" language tonality maps to the tonal language setting, and anything else
            // maps to non-tonal.
            fittingSettings.FittingClientSettings.LanguageType = dataParams.languageTonality.EqualsNoCase("Tonal") ? FittingLanguage.Tonal : FittingLanguage.NonTonal;
            // Only "NewUser" gives NewUser. Any other value, including a misspelling, gives
            // Experienced.
            fittingSettings.FittingClientSettings.HearingAidExperience = dataParams.hearingAidExperience.EqualsNoCase("NewUser") ? HearingAidExperience.NewUser : HearingAidExperience.Experienced;
            
            fittingSettings.FittingOutputSettings.UseBone = dataParams.useBC;
            // Only the value 45 selects Loudspeaker45. Any other number, such as 0 or 90, gives
            // Loudspeaker0.
            fittingSettings.FittingOutputSettings.FittingTransducer = dataParams.referenceOrientation == 45 ? FittingTransducer.Loudspeaker45 : FittingTransducer.Loudspeaker0;

            // Hearing aid settings are changed only for the requested ear. The other ear keeps its
            // values.
            var hearingAidSettings = fittingSettings.GetHearingAidSettings(earside);
            hearingAidSettings.IsBinaural = dataParams.binauralFitting;
            // Only "NonLinear" selects WDRC, and every other value gives Linear.
            hearingAidSettings.CircuitType = dataParams.circuitType.EqualsNoCase("NonLinear") ? HiCircuitType.WDRC : HiCircuitType.Linear;
            // Default shares a branch with "fast", so an unknown speed becomes Fast.
            // "intermediate" maps to Dual.
            switch(dataParams.wideBandCompressionSpeed.ToLowerInvariant())
            {
                default:
                case "fast":
                    hearingAidSettings.CompressionSpeed = HiCompressionSpeed.Fast;
                    break;
                case "slow":
                    hearingAidSettings.CompressionSpeed = HiCompressionSpeed.Slow;
                    break;
                case "intermediate":
                    hearingAidSettings.CompressionSpeed = HiCompressionSpeed.Dual;
                    break;
            }
            fittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold = dataParams.widebandCompressionThreshold;
            // Default shares a branch with "off", so an unrecognised limiting value turns limiting
            // off.
            switch(dataParams.limiting.ToLowerInvariant())
            {
                default:
                case "off":
                    fittingSettings.FittingNalSettings.Limiting = NalLimiting.Off;
                    break;
                case "wideband":
                    fittingSettings.FittingNalSettings.Limiting = NalLimiting.WideBand;
                    break;
                case "multichannel":
                    fittingSettings.FittingNalSettings.Limiting = NalLimiting.MultiChannel;
                    break;
            }

            // Only "freefield" selects the undisturbed-field reference. Every other value,
            // including the default, gives HeadSurface.
            switch(dataParams.referencePosition.ToLowerInvariant())
            {
                case "freefield":
                    fittingSettings.FittingNalSettings.ReferencePosition = NalReferencePosition.UnditurbedField;
                    break;
                default:
                case "head":
                    fittingSettings.FittingNalSettings.ReferencePosition = NalReferencePosition.HeadSurface;
                    break;
            }

            // A "Quiet" program maps to the quiet environment, and anything else maps to noise.
            fittingSettings.FittingDslSettings.EnvironmentType = dataParams.programType.EqualsNoCase("Quiet") ? FittingEnvironmentType.Quiet : FittingEnvironmentType.Noise;

            // Tone-type signals map to the pure tone and speech-type signals map to the speech
            // signal. Any other name is treated as speech noise.
            switch (dataParams.verificationSignal.ToLowerInvariant())
            {
                case "twotone":
                case "tone":
                case "warble":
                    fittingSettings.FittingDslSettings.VerificationSignal = FittingVerificationSignal.Puretone;
                    break;
                case "patient":
                case "ownvoice":
                case "normalspeech":
                case "loudspeech":
                case "ists":
                case "rainbowpassage":
                    fittingSettings.FittingDslSettings.VerificationSignal = FittingVerificationSignal.Speech;
                    break;
                default:
                    fittingSettings.FittingDslSettings.VerificationSignal = FittingVerificationSignal.SpeechNoise;
                    break;
            }

            // The target is always computed as REIG for the requested ear at dataParams.level,
            // whatever the rest of the request holds.
            var calc = targetCalc.CalculateTarget(earside, FittingCurveType.REIG, dataParams.level);

            var responseResult = new ImcRpcResult<ImcRpcTargetResult>()
            {
                id = responseHeader.id,
                result = new ImcRpcTargetResult()
                {
                    curve = new ImcRpcCurve()
                }
            };

            // A null result or an empty target list gives an empty points array. Gains are rounded
            // to one decimal away from zero, for example 7.45 becomes 7.5.
            var targets = calc?.Target;
            if (targets != null && targets.Count > 0)
            {
                responseResult.result.curve.points = targets.Select(p => new ImcRpcPoint
                {
                    frequency = p.Frequency,
                    output = Math.Round(p.Gain, 1, MidpointRounding.AwayFromZero)
                }).ToArray();
            }
            else
            {
                responseResult.result.curve.points = Array.Empty<ImcRpcPoint>();
            }

            data = JsonTools.SaveText(responseResult);
            // Disposed only after the reply has been serialized.
            targetCalc.Dispose();
            return IMC2RetParam.SUCCESS;
        }

        /// <summary>
        /// Registers targets that will be enabled in the Remote Fitting test. This will then be combined with a TargetRequest message.
        /// </summary>
        public static IMC2RetParam ProcessSetExternalPrescription(ImcRpcRequestHeader requestHeader, ref object data)
        {
            // The parsed body is registered with ImcExternalTargetCalculator before the reply is
            // built. The reply echoes its supported rationales, levels and target types under the
            // dispatcher's request id.
            var responseHeader = new ImcRpcRequest<ImcRpcExternalPrescriptionRequest>();
            JsonTools.LoadText(responseHeader, data as string);
            if (responseHeader.@params.version != "1.0.0")
                throw new ImcRpcException(ImcRpcErrorCode.VersionUnsupported);

            var body = responseHeader.@params.data;
            ImcExternalTargetCalculator.Register(body);

            var returnMessage = new ImcRpcResult<ImcRpcExternalPrescriptionRequest>
            {
                id = requestHeader.id,
                result = new ImcRpcExternalPrescriptionRequest
                {
                    supportedRationales = body.supportedRationales,
                    supportedLevels = body.supportedLevels,
                    supportedTargetTypes = body.supportedTargetTypes
                }
            };

            data = JsonTools.SaveText(returnMessage);
            return IMC2RetParam.SUCCESS;
        }

        /// <summary>
        /// Builds an outbound RequestTarget call with a fresh GUID id and params version "1.0.0",
        /// then sends it through ImcControl.SendExternalData. Nothing is returned or awaited here.
        /// </summary>
        public static void RequestExternalTarget(ImcRpcRequestExternalTarget target)
        {
            var request = new ImcNonCompliantRpcRequest<ImcRpcRequestExternalTarget>
            {
                id = Guid.NewGuid().ToString(),
                method = "RequestTarget",
                @params = new ImcRpcParam<ImcRpcRequestExternalTarget>
                {
                    version = "1.0.0",
                    data = target
                }
            };

            var json = JsonTools.SaveText(request);
            ImcControl.SendExternalData(json);
        }

        public static IMC2RetParam ProcessSetExternalTarget(ImcRpcRequestHeader requestHeader, ref object data)
        {
            var responseHeader = new ImcRpcRequest<ImcRpcExternalTarget>();
            JsonTools.LoadText(responseHeader, data as string);
            if (responseHeader.@params.version != "1.0.0")
                throw new ImcRpcException(ImcRpcErrorCode.VersionUnsupported);

            var targets = responseHeader.@params.data;
            // Processing is queued on the dispatcher with BeginInvoke, so the "OK" reply is
            // written before the targets are handled. Errors during processing cannot reach this
            // reply.
            ImcControl.Dispatcher.BeginInvoke(new Action(() =>
            {
                ImcExternalTargetCalculator.ProcessImcTargets(targets);
            }));

            data = JsonTools.SaveText(new ImcRpcResult<string>() { id = requestHeader.id, result = "OK"});
            return IMC2RetParam.SUCCESS;
        }

        /// <summary>
        /// Replies with one entry per name in c_SupportedCommands, in declared order.
        /// </summary>
        public static IMC2RetParam ProcessDiscovery(ImcRpcRequestHeader requestHeader, ref object data)
        {
            var responseHeader = new ImcRpcResult<ImcRpcDiscoveryResult>(requestHeader.id, new ImcRpcDiscoveryResult
            {
                methods = c_SupportedCommands.Select(s => new ImcRpcDiscovery { methodName = s }).ToArray()
            });

            data = JsonTools.SaveText(responseHeader);
            return IMC2RetParam.SUCCESS;
        }

        public static IMC2RetParam PrepareProbeGuide(ImcRpcRequestHeader requestHeader, ref object data)
        {
            // Prepares the probe guide before reading it. The reply gives its distance range
            // (Item1 as minimum, Item2 as maximum) and the valid-placement threshold, each rounded
            // to one decimal away from zero.
            ImcControl.PrepareProbeGuide();
            var distanceRange = ImcControl.ProbeGuide.DistanceRange;
            var min = distanceRange.Item1;
            var max = distanceRange.Item2;

            var responseHeader = new ImcRpcResult<ImcRpcStartProbeGuideResult>(requestHeader.id, new ImcRpcStartProbeGuideResult
            {
                minDist = Math.Round(min, 1, MidpointRounding.AwayFromZero),
                maxDist = Math.Round(max, 1, MidpointRounding.AwayFromZero),
                properPlacementDistThreshold = Math.Round(ImcControl.ProbeGuide.ValidDistance, 1, MidpointRounding.AwayFromZero)
            });

            data = JsonTools.SaveText(responseHeader);
            return IMC2RetParam.SUCCESS;
        }

        /// <summary>
        /// Fails with InternalServerError when no probe guide exists. The reply is an empty result
        /// carrying the request id.
        /// </summary>
        public static IMC2RetParam StartProbeGuide(ref object data)
        {
            var responseHeader = new ImcRpcRequest<ImcRpcStartProbeGuideRequest>();
            JsonTools.LoadText(responseHeader, data as string);
            if (responseHeader.@params.version != "1.0.0")
                throw new ImcRpcException(ImcRpcErrorCode.VersionUnsupported);

            if(ImcControl.ProbeGuide == null)
                throw new ImcRpcException(ImcRpcErrorCode.InternalServerError, "StartProbeGuide is called without PrepareProbeGuide");

            // The side is parsed case-insensitively against Earside names, so "left" and "LEFT"
            // both work. An unknown name throws, and the dispatcher reports it as InternalError
            // and rethrows it.
            var earside = (Earside)Enum.Parse(typeof(Earside), responseHeader.@params.data.side, true);
            ImcControl.ProbeGuide.Start(earside);

            var contents = new ImcRpcResult<object>(responseHeader.id);
            data = JsonTools.SaveText(contents);
            return IMC2RetParam.SUCCESS;
        }

        public static IMC2RetParam StopProbeGuide(ImcRpcRequestHeader requestHeader, ref object data)
        {
            // Side and running state are read before Stop. A running guide reports its ear,
            // otherwise the result is null. Left is only a placeholder for when no guide exists,
            // where the result is also null.
            var earside = ImcControl.ProbeGuide?.Earside ?? Earside.Left;
            var responseHeader = new ImcRpcResult<ImcRpcStopProbeGuideResult>(requestHeader.id, ImcControl.ProbeGuide?.IsRunning == true ? new ImcRpcStopProbeGuideResult { side = earside.ToString() } : null);
            ImcControl.ProbeGuide?.Stop();

            data = JsonTools.SaveText(responseHeader);
            return IMC2RetParam.SUCCESS;
        }

        public static IMC2RetParam CloseProbeGuide(ImcRpcRequestHeader requestHeader, ref object data)
        {
            // The reply is serialized before the guide is closed.
            data = JsonTools.SaveText(new ImcRpcResult<object>(requestHeader.id));
            ImcControl.CloseProbeGuide();
            return IMC2RetParam.SUCCESS;
        }

        /// <summary>
        /// Extension on a distance value. It sends a ProbeGuideValue message with a fresh GUID id,
        /// the distance rounded to one decimal away from zero (3.25 gives 3.3) and the correctness
        /// flag. The params version comes from ImcRpcParam's "1.0.0" default.
        /// </summary>
        public static void SendProbeGuideValue(this double distance, bool isCorrect)
        {
            var body = new ImcNonCompliantRpcRequest<ImcRpcProbeGuideValue>
            {
                id = Guid.NewGuid().ToString(),
                method = "ProbeGuideValue",
                @params = new ImcRpcParam<ImcRpcProbeGuideValue>
                {
                    data = new ImcRpcProbeGuideValue
                    {
                        placementDist = Math.Round(distance, 1, MidpointRounding.AwayFromZero),
                        placementCorrect = isCorrect
                    }
                }
            };

            var json = JsonTools.SaveText(body);
            ImcControl.SendExternalData(json);
        }
    }
}
