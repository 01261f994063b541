namespace Agilent.TMFramework.ResultsManagement
{
	/// <summary>
	/// The id of a start record, which its end record names.
	/// </summary>
	public struct ResultsRecordId
	{
		private int m_value;

		internal ResultsRecordId(int value)
		{
			m_value = value;
		}

		/// <summary> The number of the record in the log. </summary>
		public int Value
		{
			get { return m_value; }
		}
	}
}
