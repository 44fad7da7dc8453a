using System;
using System.Collections.Generic;
using System.ComponentModel;
using Seldavex.MvvmTools.Interfaces;
using Common.Interfaces.Enums;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Targets
{
    /// <summary>
    /// The API to a fitting rule set algorithm.
    /// </summary>
    public interface ITargetCalculator : INotifyPropertyChanged, ISuppressable, IDisposable
    {
        /// <summary>
        /// The fitting rule set, or type of prescription implemented.
        /// </summary>
        FittingPrescriptionType FittingType { get; }

        /// <summary>
        /// The name of the provider or product, not necessarily the same as the <see cref="FittingPrescriptionType"/>.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The version number of the module.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// The list of modules programmed into the calculator.
        /// </summary>
        IList<FittingModuleType> SupportedModules { get; }

        /// <summary>
        /// The list of types of targetcurves this prescriptions provides.
        /// </summary>
        IList<FittingCurveType> SupportedCurveTypes { get; }

        /// <summary>
        /// User settings or values that affect the output of the calculator
        /// without necessarily affecting the input data.
        /// </summary>
        ISettings Settings { get; set; }

        /// <summary>
        /// The central client dataset instance.
        /// </summary>
        IDataSet DataSet { get; set; }

        /// <summary>
        /// Validate if the module exists and applies to the client/data/organisation.
        /// </summary>
        /// <param name="moduleType">The module being validated.</param>
        /// <returns>true when the module is valid.</returns>
        bool ValidateModule(FittingModuleType moduleType);

        /// <summary>
        /// Define the REUG when there is a closed feedback (use 'Prediction Type' to remote control post-par-gain insertion vs right earphone) loop path
        /// </summary>
        /// <param name="earside">The earside to set</param>
        /// <param name="reug">Left REUG curve</param>
        /// <param name="predictionType">Required when earside = Both</param>
        /// <returns>Returns false when the value of earside or prediction is undefined</returns>
        bool SetReug(Earside earside, IList<GainPoint> reug, PredictionType predictionType = PredictionType.Undefined);

        /// <summary>
        /// Define the actual recd curve, required because of the implementation of ULD and the influence of important external data
        /// Note that prediction type is required as we need to apply an enhancement curve for post-par gain and since we have
        /// a RECD stored in the database we also need a way of identifying the correct one of which there are two.
        /// </summary>
        /// <param name="earside">The earside to set</param>
        /// <param name="recd">RECD</param>
        /// <param name="recdParams">Parameters that indicate whether to use the measured values or calculate</param>
        /// <param name="predictionType">Set to Client for post-par and Adult for post-full gain insertion response</param>
        /// <returns>False when failed is unsuccessful.</returns>
        bool SetRecd(Earside earside,
            IList<GainPoint> recd,
            IRecdParams recdParams,
            PredictionType predictionType = PredictionType.Undefined);

        /// <summary>
        /// Calculate a fitting target based on the data in the TargetCalculator class.
        /// </summary>
        /// <param name="earside">The Earside for which the target should be calculated.</param>
        /// <param name="fittingCurveType">The type of target to calculate.</param>
        /// <param name="inputLevel">Used for calculating target levels that are a function of input level, such as frequency compression.</param>
        /// <returns>Returns the calculated target data.</returns>
        TargetData CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel = 0);

        /// <summary>
        /// Contains the last exception through which the programmer can debug the data.
        /// </summary>
        Exception LastException { get; }

        /// <summary>
        /// Event to inform the system that the targets have changed and need to 
        /// recreate the UI.
        /// </summary>
        event Action<IList<FittingCurveType>> TargetsUpdated;
    }

    /// <summary>
    /// Defines the source of the data that will be used to predict the gain at the eardrum
    /// in support of an In-Situ measurement context.
    /// </summary>
    public enum PredictionType
    {
        /// <summary>
        /// No prediction: the curve handed over is used as measured
        /// </summary>
        Undefined,

        /// <summary>
        /// Indicates that the prediction will be calculated from the post-par gain measurements for children and adults
        /// </summary>
        Client,

        /// <summary>
        /// Indicates that the prediction will be calculated from the post-full-gain measurements for adults only
        /// </summary>
        Adult,

        /// <summary>
        /// Indicates that the prediction will be calculated for a young child of a fixed age, not the client's age
        /// </summary>
        Child
    }
}
