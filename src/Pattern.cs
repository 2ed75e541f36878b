using System;
using System.Collections;
namespace IPHits {
	/// <summary>
	/// A log format read from IPHits.xml: its regex and the regex group number of each named
	/// parameter ("ip", "date").
	/// </summary>
	public class Pattern {
		public string Name;
		// The <raw> text; "true" lists every matching line on its own instead of a tally per IP.
		public string Raw;
		public System.Collections.Hashtable Parameters = new System.Collections.Hashtable();
		public string Regex;
	}
}
