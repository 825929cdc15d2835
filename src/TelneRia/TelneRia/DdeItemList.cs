/*
 * Maps string keys to DdeChannel.DdeItem values, kept sorted by key.
 */
using System.Collections.Generic;

namespace TelneRia {
	internal class DdeItemList : System.Collections.Generic.SortedList<string, DdeChannel.DdeItem> {
		/// <summary>
		/// Uses the default string comparer, and adding a duplicate key throws.
		/// </summary>
		public DdeItemList() {
		}
	}
}
