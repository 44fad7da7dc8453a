using System.Collections.Generic;
using System.Linq;


namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// Stores calibrations keyed by transducer id; Add replaces any entry that has the same id.
/// </summary>
public interface IAudiometerCalibrationStorage
{
	/// <summary>
	/// Is this storage read-only, if it is, only output mape id will be filtered
	/// </summary>
	bool IsReadOnly {get; }

	/// <summary>
	/// skip output map id and reset to the given one
	/// </summary>
	ITransducerOutputMap OutputMap {get;set;}

	/// <summary>
	/// calibration manager storage
	/// </summary>
	IEnumerable<ITransducerCalibration> Calibrations {get; }

	/// <summary>
	/// Add calibration, it will be overriden if already exists
	/// </summary>
	/// <param name="calibration"> calibration to add </param>
	void Add(ITransducerCalibration calibration);

	/// <summary>
	/// Remove calibration by key
	/// </summary>
	/// <param name="transducerId">transducer id to remove calibration for </param>
	void Remove(string transducerId);

	/// <summary>
	/// load calibrations from storage
	/// </summary>
	/// <returns> true if successful, false otherwise </returns>
	bool Load();

	/// <summary>
	/// Save currently stored calibrations in the storage
	/// </summary>
	bool Save();

	/// <summary>
	/// clear all calibrations
	/// </summary>
	void Clear();
}
}
