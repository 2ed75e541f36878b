using System;
namespace IPHits {
	/// <summary>
	/// One hit in the list: a tallied IP, or in raw mode a single log line (raw holds the line).
	/// </summary>
	public class Results {
		public string ip;
		public string ipStart;
		public string ipEnd;
		public int hits;
		public string badData;
		public string content;
		public string comment;
		public string date;
		public string raw = "";
	}
}
