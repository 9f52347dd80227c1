/*
 * Holds a grid assistant's settings and converts them to and from a JSON object. ToString writes
 * the JSON and ParseJson reads it back. Flags are stored as the integers 1 or 0, and several JSON
 * keys differ from the property names, such as forbidUpLevel for IsForbidUpLevel. A MaxPosition of
 * -1 stands for "no maximum": the key is left out on writing and restored as -1 on reading.
 */
namespace zaldenex.ui_algo.grid_object {
	using Newtonsoft.Json.Linq;
	public class NGAssistantSetting {
		public double StartLowPrice { get; set; }
		public double StartUpPrice { get; set; }
		public double StopLoseAmount { get; set; }
		public double StopProfitAmount { get; set; }
		public string DayCloseTime { get; set; }
		public string NightCloseTime { get; set; }
		public string DayStartExecTime { get; set; }
		public string DayStopExecTime { get; set; }
		public string NightStartExecTime { get; set; }
		public string NightStopExecTime { get; set; }
		public bool IsOnlyClose { get; set; }
		public bool IsOnlyCloseHistory { get; set; }
		public bool IsOnlyCloseToday { get; set; }
		public bool IsForbidUpLevel { get; set; }
		public bool IsForbidDownLevel { get; set; }
		/// <summary>
		/// A value of -1 is the marker for "not set", as described for ToString and ParseJson.
		/// </summary>
		public int MaxPosition { get; set; }
		public int MinPosition { get; set; }
		/// <summary>
		/// Writes every field, with each bool as 1 or 0. maxPosition is the one key that can be
		/// left out.
		/// </summary>
		public override string ToString() {
			JObject root = new JObject();
			root["dayStartExecTime"] = DayStartExecTime;
			root["dayStopExecTime"] = DayStopExecTime;
			root["nightStartExecTime"] = NightStartExecTime;
			root["nightStopExecTime"] = NightStopExecTime;
			root["isOnlyClose"] = IsOnlyClose ? 1 : 0;
			root["isOnlyCloseHistory"] = IsOnlyCloseHistory ? 1 : 0;
			root["isOnlyCloseToday"] = IsOnlyCloseToday ? 1 : 0;
			root["forbidUpLevel"] = IsForbidUpLevel ? 1 : 0;
			root["forbidDownLevel"] = IsForbidDownLevel ? 1 : 0;
			// For example, a MaxPosition of -1 writes no key, and ParseJson later turns the
			// missing key back into -1, so the value round-trips.
			if (MaxPosition != -1) {
				root["maxPosition"] = MaxPosition;
			}
			root["minPosition"] = MinPosition;
			root["startLowPrice"] = StartLowPrice;
			root["startUpPrice"] = StartUpPrice;
			root["stopLoseAmount"] = StopLoseAmount;
			root["stopProfitAmount"] = StopProfitAmount;
			root["dayCloseTime"] = DayCloseTime;
			root["nightCloseTime"] = NightCloseTime;
			return root.ToString();
		}
		/// <summary>
		/// Only keys present in the JSON overwrite a property, and all others keep their current
		/// values. maxPosition is the exception, because it is reset to -1 when absent. A flag
		/// becomes true only when its value is exactly 1, so 2 reads as false. A non-numeric value
		/// for any int or double key makes Value throw.
		/// </summary>
		public void ParseJson(string jsonString) {
			JObject root = JObject.Parse(jsonString);

			if (root.ContainsKey("dayStartExecTime")) {
				DayStartExecTime = root["dayStartExecTime"].ToString();
			}
			if (root.ContainsKey("dayStopExecTime")) {
				DayStopExecTime = root["dayStopExecTime"].ToString();
			}
			if (root.ContainsKey("nightStartExecTime")) {
				NightStartExecTime = root["nightStartExecTime"].ToString();
			}
			if (root.ContainsKey("nightStopExecTime")) {
				NightStopExecTime = root["nightStopExecTime"].ToString();
			}

			if (root.ContainsKey("isOnlyClose")) {
				IsOnlyClose = root["isOnlyClose"].Value<int>() == 1;
			}
			if (root.ContainsKey("isOnlyCloseHistory")) {
				IsOnlyCloseHistory = root["isOnlyCloseHistory"].Value<int>() == 1;
			}
			if (root.ContainsKey("isOnlyCloseToday")) {
				IsOnlyCloseToday = root["isOnlyCloseToday"].Value<int>() == 1;
			}
			if (root.ContainsKey("forbidUpLevel")) {
				IsForbidUpLevel = root["forbidUpLevel"].Value<int>() == 1;
			}
			if (root.ContainsKey("forbidDownLevel")) {
				IsForbidDownLevel = root["forbidDownLevel"].Value<int>() == 1;
			}
			if (root.ContainsKey("maxPosition")) {
				MaxPosition = root["maxPosition"].Value<int>();
			}
			else { 
				// A missing key means no maximum, which matches what ToString leaves out for -1.
				MaxPosition = -1;
			}
			if (root.ContainsKey("minPosition")) {
				MinPosition = root["minPosition"].Value<int>();
			}
			if (root.ContainsKey("startLowPrice")) {
				StartLowPrice = root["startLowPrice"].Value<double>();
			}
			if (root.ContainsKey("startUpPrice")) {
				StartUpPrice = root["startUpPrice"].Value<double>();
			}
			if (root.ContainsKey("stopLoseAmount")) {
				StopLoseAmount = root["stopLoseAmount"].Value<double>();
			}
			if (root.ContainsKey("stopProfitAmount")) {
				StopProfitAmount = root["stopProfitAmount"].Value<double>();
			}
			if (root.ContainsKey("dayCloseTime")) {
				DayCloseTime = root["dayCloseTime"].ToString();
			}
			if (root.ContainsKey("nightCloseTime")) {
				NightCloseTime = root["nightCloseTime"].ToString();
			}
		}
	}
}
