/*
 * Defines the JSON message shapes for an RPC channel: a request envelope, result and error
 * replies, and payload classes for discovery, calibration, targets, external prescriptions, probe
 * guidance and SII values. Newtonsoft.Json writes each property under its own name, so the
 * lowercase names are the wire field names. JsonProperty Order fixes field order in the envelopes,
 * and NullValueHandling.Ignore leaves optional fields out when they are null. The result and error
 * replies set id, a member inherited from ImcRpcHeader. ImcSII is the only class with logic: it
 * builds its result step by step, one ear side per call.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Imc
{

    #region Non compliant JSON RPC object (at best :( )


    /// <summary>
    /// Request envelope that serializes method, then params, then id; the params value is wrapped
    /// in ImcRpcParam rather than written as a raw TParams.
    /// </summary>
    class ImcNonCompliantRpcRequest<TParams>
    {
        /// <summary>
        /// Final field: method
        /// </summary>
        [JsonProperty(Order = 1)]
        public string method { get; set; }
        /// <summary>
        /// Final field: params
        /// </summary>
        [JsonProperty(Order = 2)]
        public ImcRpcParam<TParams> @params { get; set; }
        /// <summary>
        /// The request id is a string, and the reply constructors below copy it back into their id.
        /// </summary>
        [JsonProperty(Order = 3)]
        public string id { get; set; }
    }
    #endregion
    #region Definitions following the standard JSON RPC
    class ImcRpcResult<TResult> : ImcRpcHeader
    {
        /// <summary>
        /// Parameterless constructor, so the deserializer can create the object before setting its
        /// properties.
        /// </summary>
        public ImcRpcResult() : base()
        {
        }
        /// <summary>
        /// For replies with no payload: result keeps the default value of TResult, which is null
        /// for reference types.
        /// </summary>
        public ImcRpcResult(string _id): base()
        {
            id = _id;
        }
        public ImcRpcResult(string _id, TResult _result) : base()
        {
            id = _id;
            result = _result;
        }
        /// <summary>
        /// Order 3 puts result after any properties with a lower Order value.
        /// </summary>
        [JsonProperty(Order = 3)]
        public TResult result { get; set; }
    }

    class ImcRpcError : ImcRpcHeader
    {
        /// <summary>
        /// The enum code is cast to int for the wire; msg and d are optional and default to null.
        /// </summary>
        public ImcRpcError(string requestId, ImcRpcErrorCode code, string msg = null, object d = null) : base()
        {
            id = requestId;
            // The nested Error object is built in full here, so a constructed ImcRpcError always
            // has a non-null error.
            error = new Error() { code = (int)code, message = msg, data = d };
        }
        public Error error { get; set; }
        internal class Error
        {
            public int code { get; set; }
            public string message { get; set; }
            public object data { get; set; }
        }
    }
    #endregion
    #region Discovery
    class ImcRpcDiscovery
    {
        public string methodName { get; set; }
        /// <summary>
        /// Every new instance starts with the single version "1.0.0" unless the caller replaces the
        /// array.
        /// </summary>
        public string[] versions { get; set; } = new string[] { "1.0.0" };
    }
    class ImcRpcDiscoveryResult
    {
        public ImcRpcDiscovery[] methods { get; set; }
    }
    #endregion
    #region Calibration
    /// <summary>
    /// One frequency/output pair; a curve is an array of these.
    /// </summary>
    class ImcRpcPoint
    {
        public double frequency { get; set; }
        public double output { get; set; }
    }
    class ImcRpcCurve
    {
        public ImcRpcPoint[] points { get; set; }
    }
    class ImcRpcCalibration
    {
        public string side { get; set; }
        public DateTime measurementDate { get; set; }
        public ImcRpcCurve curve { get; set; }
    }
    class ImcRpcCalibrationResult
    {
        public ImcRpcCalibration[] calibration { get; set; }
    }
    #endregion
    #region TargetNames

    class ImcRpcTargetInfo
    {
        public string rationale { get; set; }
    }
    class ImcRpcTargetInfoResult
    {
        public ImcRpcTargetInfo[] targetInfo { get; set; }
    }

    #endregion
    #region Target

    /// <summary>
    /// A flat request for one target curve; all of its options travel as plain strings, ints and
    /// bools.
    /// </summary>
    class ImcRpcTargetRequest
    {
        public string rationale { get; set; }
        public string clientType { get; set; }
        public int level { get; set; }
        public string languageTonality { get; set; }
        public string hearingAidExperience { get; set; }
        public bool useBC { get; set; }
        public string side { get; set; }
        public bool binauralFitting { get; set; }
        public string circuitType { get; set; }
        public int widebandCompressionThreshold { get; set; }
        public string wideBandCompressionSpeed { get; set; }
        public string limiting { get; set; }
        public string programType { get; set; }
        public string verificationSignal { get; set; }
        public string referencePosition { get; set; }
        public int referenceOrientation { get; set; }
    }
    class ImcRpcTargetResult
    {
        public ImcRpcCurve curve { get; set; }
    }

    #endregion
    #region External Target/Prescription

    /// <summary>
    /// The request received from the IMC server when an authoring tool is requested to display an alternative REUG / Target
    /// </summary>
    class ImcRpcExternalPrescriptionRequest
    {
        public string[] supportedRationales { get; set; }
        public int[] supportedLevels { get; set; }
        public string[] supportedTargetTypes { get; set; }
        public string clientType { get; set; }
        public string rationale { get; set; }
    }
    /// <summary>
    /// The properties are PascalCase, unlike ImcRpcPoint, so by default the JSON keys are
    /// "Frequency" and "Output", not lowercase.
    /// </summary>
    class IpcRemPoint
    {
        public Double Frequency { get; set; }
        public Double Output { get; set; }
    }
    class ImcRpcRemCurve
    {
        public List<IpcRemPoint> points { get; set; }
    }
    /// <summary>
    /// levels and sides are arrays, so a single request can cover several level and side
    /// combinations.
    /// </summary>
    class ImcRpcRequestExternalTarget
    {
        public string rationale { get; set; }
        public int[] levels { get; set; }
        public string[] sides { get; set; }
        public string targetType { get; set; }

        //Can be null if not a REM request
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ImcRpcRemCurve reug { get; set; }
        public int reugReferenceOrientation { get; set; }
    }
    class ImcRpcAudiogram
    {
        public string side { get; set; }
        public ImcRpcRemCurve ac { get; set; }
        public ImcRpcRemCurve bc { get; set; }
        public ImcRpcRemCurve ucl { get; set; }
        public ImcRpcRemCurve HLSPLConversion { get; set; }

    }
    class ImcRpcTarget
    {
        public int level { get; set; }
        public string side { get; set; }
        public ImcRpcRemCurve curve { get; set; }
    }
    /// <summary>
    /// Holds the reply for an external target: audiograms per side and target curves per level and
    /// side.
    /// </summary>
    class ImcRpcExternalTarget
    {
        public string targetType { get; set; }

        public string rationale { get; set; }
        public ImcRpcAudiogram[] audiograms { get; set; }
        public ImcRpcTarget[] targets { get; set; }

    }


    #endregion

    #region Start / stop probe
    /// <summary>
    /// A class implementing the ProbeState of the IMC interface.
    /// </summary>
    class ImcRpcProbeState
    {
        /// <summary>Sides that we come from.</summary>
        public string side { get; set; }

        /// <summary>The probe state. Should map to one of the possible ProbeState values.</summary>
        public string state { get; set; }

        /// <summary>The battery level in percent, <c>null</c> if unknown.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? battery { get; set; }

    }

    /// <summary>
    /// Distance settings returned when probe guidance starts, in whatever unit the peer uses.
    /// </summary>
    class ImcRpcStartProbeGuideResult
    {
        public double minDist { get; set; }
        public double maxDist { get; set; }
        public double properPlacementDistThreshold { get; set; }
    }
    class ImcRpcStartProbeGuideRequest
    {
        public string side { get; set; }

    }
    class ImcRpcStopProbeGuideResult
    {
        public string side { get; set; }

    }
    class ImcRpcProbeGuideValue
    {
        public double placementDist { get; set; }
        public bool placementCorrect { get; set; }
    }
    #endregion
    #region SIIs
    /// <summary>
    /// The nesting gives JSON of the form
    /// {"side":{"left":{"sii":{"aided":n,"unaided":n}},"right":{...}}}.
    /// </summary>
    class ImcSIIdata
    {
        internal class SIIvalues
        {
            public int aided { get; set; }
            public int unaided { get; set; }
        }
        internal class SIIside
        {
            public SIIvalues sii { get; set; }
        }
        internal class SII
        {
            public SIIside left { get; set; }
            public SIIside right { get; set; }

        }
        public SII side { get; set; }
    }

    class ImcSII : ImcRpcResult<ImcSIIdata>
    {
        /// <summary>
        /// Stores the SII values for one ear, scaled to integers; repeated calls fill both sides of
        /// the same result.
        /// </summary>
        public void Set(Earside e, double? vaided, double? vunaided)
        {
            // If both values are null, nothing changes, and result is not created.
            if (!vaided.HasValue && !vunaided.HasValue) return;
            // Each value is multiplied by 100 and rounded with Math.Round's default to-even mode,
            // so 0.125 becomes 12 and 0.456 becomes 46; a missing value is written as -100.
            ImcSIIdata.SIIvalues val = new ImcSIIdata.SIIvalues()
            {
                aided = vaided == null ? -100 : (int)Math.Round(vaided.Value * 100),
                unaided = vunaided == null ? -100 : (int)Math.Round(vunaided.Value * 100)
            };
            ImcSIIdata.SIIside si = new ImcSIIdata.SIIside() { sii = val };
            // The result and its side container are created only on the first call; later calls
            // reuse them, so left and right build up across calls.
            if (result == null)
            {
                ImcSIIdata d = new ImcSIIdata();
                result = d;
                d.side = new ImcSIIdata.SII();
            }
            // Any side for which IsRight returns false is stored as left.
            if (e.IsRight())
            {
                // A second call for the same side replaces the earlier values for that side.
                result.side.right = si;
            }
            else
            {
                result.side.left = si;
            }
        }

    }
    #endregion
}
