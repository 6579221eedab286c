using UnityEngine;

namespace UTNotifications
{
	public static class JSON {

		/// <summary>
		///   Parses the string json into a value
		/// </summary>
		/// <param name="aJSON">A JSON string.</param>
		/// <returns>An instance of JSONNode, based on the input JSON value</returns>
		public static JSONNode Parse(string aJSON) {
			// Thin wrapper; parsing and any error handling happen in JSONNode.Parse.
			return JSONNode.Parse(aJSON);
		}
	}
}
