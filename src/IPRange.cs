using System;
using System.Net;
namespace IPHits {
	/// <summary>
	/// One line of rangetest.txt: a comment and the first and last address of a test range.
	/// </summary>
	public class IPRange {
		public string Comment;
		public string IPStart;
		public string IPEnd;
		public byte[] IPStartBytes;
		public byte[] IPEndBytes;

		public IPRange(string comment, string start, string end) {
			Comment = comment;
			IPStart = start;
			IPEnd = end;
			IPStartBytes = IPAddress.Parse(start).GetAddressBytes();
			IPEndBytes = IPAddress.Parse(end).GetAddressBytes();
		}
	}
}
