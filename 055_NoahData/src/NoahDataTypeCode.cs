using System;

namespace NoahData {
	/// <summary>
	/// Основные типы данных записей в БД NOAH
	/// </summary>
	enum NoahDataTypeCode : Int16 {
		/// <summary>
		/// These values are the codes stored in the database, so existing members must keep their
		/// numbers.
		/// </summary>
		Undefined = 0,
		Audiogram = 1,
		RealEarLeft = 3,
		RealEarRight = 4,
		HitLeft = 5,
		HitRight = 6,
		ImpLeft = 15,
		ImpRight = 16,
		VoLeft = 23,
		VoRight = 24,
		OtherMeasurementLeft = 125,
		OtherMeasurementRight = 126,
		Journal = 256
	}
}
