using System;

namespace Agilent.TMFramework.Configuration
{
	/// <summary>
	/// A policy switch that holds a <see cref="ResultsLevel"/>.
	/// </summary>
	public class ResultsLevelPolicySwitch
	{
		private string m_category;
		private string m_name;

		/// <summary> Initializes a new instance for the switch of that category and name. </summary>
		public ResultsLevelPolicySwitch(string category, string name)
		{
			m_category = category;
			m_name = name;
		}

		/// <summary> The level in force now: publishing is on unless a policy in force sets it. </summary>
		public ResultsLevel Level
		{
			get
			{
				string value = PolicyOverride.ValueInForce(m_category, m_name);
				if (value == null)
					return ResultsLevel.All;
				return (ResultsLevel)Enum.Parse(typeof(ResultsLevel), value);
			}
		}
	}
}
