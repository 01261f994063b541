using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Agilent.TMFramework.Configuration
{
	/// <summary>
	/// Puts a policy of the policies file in force until <see cref="Reset"/>. Overrides nest: the
	/// newest lies over the older ones, for the whole process.
	/// </summary>
	public class PolicyOverride
	{
		/// <summary> The settings file, beside the library, that holds the policies by name. </summary>
		private const string s_policiesFileName = "Policies.xml";

		private static readonly object s_lock = new object();

		// key is the policy name, value maps "category/name" of a switch to its value.
		private static Dictionary<string, Dictionary<string, string>> s_policies = null;

		// the overrides in force, oldest first.
		private static List<PolicyOverride> s_overrides = new List<PolicyOverride>();

		private Dictionary<string, string> m_settings;
		private bool m_inherit;

		/// <summary>
		/// Puts the named policy in force. With inherit, the switches it leaves unset keep the values
		/// in force; without, they take their defaults. A name no policy has is an ArgumentException.
		/// </summary>
		public PolicyOverride(string policyName, bool inherit)
		{
			lock (s_lock)
			{
				if (!Policies.TryGetValue(policyName, out m_settings))
					throw new ArgumentException("There is no policy named '" + policyName + "'.", "policyName");
				m_inherit = inherit;
				s_overrides.Add(this);
			}
		}

		/// <summary> Takes this policy out of force. </summary>
		public void Reset()
		{
			lock (s_lock)
				s_overrides.Remove(this);
		}

		/// <summary>
		/// The value of a switch from the newest override that sets it, or null for its default.
		/// </summary>
		internal static string ValueInForce(string category, string name)
		{
			lock (s_lock)
			{
				string value;
				for (int i = s_overrides.Count - 1; i >= 0; --i)
				{
					if (s_overrides[i].m_settings.TryGetValue(Key(category, name), out value))
						return value;
					if (!s_overrides[i].m_inherit)
						break;
				}
				return null;
			}
		}

		private static string Key(string category, string name)
		{
			return category + "/" + name;
		}

		private static Dictionary<string, Dictionary<string, string>> Policies
		{
			get
			{
				if (s_policies == null)
				{
					XmlDocument document = new XmlDocument();
					document.Load(Path.Combine(Path.GetDirectoryName(typeof(PolicyOverride).Assembly.Location), s_policiesFileName));

					s_policies = new Dictionary<string, Dictionary<string, string>>();
					foreach (XmlElement policy in document.DocumentElement.SelectNodes("Policy"))
					{
						Dictionary<string, string> settings = new Dictionary<string, string>();
						foreach (XmlElement setting in policy.SelectNodes("Setting"))
							settings[Key(setting.GetAttribute("Category"), setting.GetAttribute("Name"))] = setting.GetAttribute("Value");
						s_policies[policy.GetAttribute("Name")] = settings;
					}
				}
				return s_policies;
			}
		}
	}
}
