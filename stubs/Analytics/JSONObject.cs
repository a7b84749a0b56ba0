// Stand-in for GrabAnalytics.JSONObject: a JSON object built from a string or field by field; prints as JSON.
using System.Collections.Generic;
using MiniJSON;

namespace GrabAnalytics
{
	public class JSONObject
	{
		private Dictionary<string, object> m_fields;

		public JSONObject()
		{
			m_fields = new Dictionary<string, object>();
		}

		public JSONObject(string str, bool strict)
		{
			m_fields = Json.Deserialize(str) as Dictionary<string, object>;
		}

		public void AddField(string name, string val)
		{
			m_fields[name] = val;
		}

		public void AddField(string name, int val)
		{
			m_fields[name] = val;
		}

		public void AddField(string name, float val)
		{
			m_fields[name] = val;
		}

		public override string ToString()
		{
			return Json.Serialize(m_fields);
		}
	}
}
