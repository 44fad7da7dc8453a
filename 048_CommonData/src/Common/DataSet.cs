/*
 * Wraps one IData payload in a data set whose HasData is true exactly when that payload is not
 * null; Json serialization writes Data with Order 1000 and skips HasData.
 */
using Newtonsoft.Json;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Common
{
	[JsonObject]
	public abstract class DataSet<T> : BaseDataSet, IDataSet<T>
		where T : class, IData
	{
		#region Fields

		protected T m_data = null;

		#endregion

		#region Con-/Destructors

		public DataSet(TestId testId = TestId.None, object dbKey = null)
			: base(testId, dbKey)
		{
		}

		public DataSet(ISession session, object dbKey = null)
			: base(session, dbKey)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the data
		/// </summary>
		[JsonProperty(Order = 1000)]
		public virtual T Data 
		{ 
			get 
			{ 
				return m_data; 
			}
			set 
			{
				// HasData is read before the assignment so that a switch between null and non-null
				// raises its own HasData notification; setting Data from null to an object raises
				// Data, then HasData, then marks the set modified.
				bool hasDataPrior = this.HasData;
				if (this.SetProperty(value, ref m_data, nameof(this.Data)))
				{
					if(hasDataPrior != this.HasData)
						this.OnPropertyChanged(nameof(this.HasData));
					this.IsModified = true;
				}
			}
		}

		/// <summary>
		/// Gets whether data of the set exists (not null) or not
		/// </summary>
		[JsonIgnore]
		public override bool HasData
		{
			get 
			{
				return m_data != null;
			}
		}

		#endregion
	}
}
