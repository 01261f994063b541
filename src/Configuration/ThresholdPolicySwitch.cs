namespace Agilent.TMFramework.Configuration
{
	/// <summary>
	/// A policy switch that holds a whole-number threshold, or none.
	/// </summary>
	public class ThresholdPolicySwitch
	{
		private string m_category;
		private string m_name;

		/// <summary> Initializes a new instance for the switch of that category and name. </summary>
		public ThresholdPolicySwitch(string category, string name)
		{
			m_category = category;
			m_name = name;
		}

		/// <summary> The threshold in force now, or null when none is. </summary>
		private int? Value
		{
			get
			{
				int threshold;
				if (int.TryParse(PolicyOverride.ValueInForce(m_category, m_name), out threshold))
					return threshold;
				return null;
			}
		}

		/// <summary> True unless a policy in force sets a threshold. </summary>
		public bool HasNoThreshold
		{
			get { return !Value.HasValue; }
		}

		/// <summary> The threshold in force now. </summary>
		public int Threshold
		{
			get { return Value.GetValueOrDefault(); }
		}
	}
}
