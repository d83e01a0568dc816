using System;
using System.Text;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace LogicSim {
	/// <summary>
	/// Represents a list of TriState values
	/// </summary>
	[Editor(typeof(TriStateListEditor), typeof(UITypeEditor))]
	class TriStateList : Collection<TriState>, ICloneable {
		/// <summary>
		/// Creates an empty TriState list
		/// </summary>
		public TriStateList() {
		}

		public static explicit operator TriStateList(string value) {
			// The result length equals the string length, so every character yields one value.
			return ParseTristateString(value, value.Length);
		}
		/// <summary>
		/// Makes all Z values high
		/// </summary>
		/// <param name="value">List of values to "float" high</param>
		/// <returns>"Pulled up" list of values</returns>
		public static TriStateList FloatHigh(TriStateList value) {
			TriStateList result = new TriStateList();
			foreach (TriState item in value) {
				result.Add(TriState.FloatHigh(item));
			}
			return result;
		}
		/// <summary>
		/// Resizes a TriStateList either by breaking the list at the size boundary or
		/// with extending the size with low values
		/// </summary>
		/// <param name="size">Size to resize the TriStateList to</param>
		/// <returns>Resized TriStateList</returns>
		public TriStateList Resize(int size) {
			// The list starts filled with Z values, but every position is overwritten below. For
			// size 4 from values a, b the result is a, b, Low, Low. Larger lists are cut at size.
			TriStateList result = new TriStateList(size);
			for (int i = 0; i < result.Count; i++) {
				if (i < this.Count) result[i] = this[i];
				else result[i] = TriState.Low;
			}
			return result;
		}
		/// <summary>
		/// Uses the Values in this control to control the values in the parameter list
		/// </summary>
		/// <param name="value">Values to be controlled by this control</param>
		/// <returns>Controlled values</returns>
		public TriStateList ControlValue(TriStateList value) {
			TriStateList result = new TriStateList();
			for (int i = 0; i < value.Count; i++) {
				// The control list repeats across the target. With 2 control values and 5 targets,
				// the control indices are 0, 1, 0, 1, 0. This list must not be empty, or the
				// modulo divides by zero.
				int controlIndex = i % this.Count;
				result.Add(this[controlIndex].ControlValue(value[i]));
			}
			return result;
		}
		/// <summary>
		/// Makes all Z values low
		/// </summary>
		/// <param name="value">List of values to "float" low</param>
		/// <returns>"Pulled down" list of values</returns>
		public static TriStateList FloatLow(TriStateList value) {
			TriStateList result = new TriStateList();
			foreach (TriState item in value) {
				result.Add(TriState.FloatLow(item));
			}
			return result;
		}
		/// <summary>
		/// Makes all Z values Error
		/// </summary>
		/// <param name="value">List of values to "float" error</param>
		/// <returns>List of values with Z values set to error</returns>
		public static TriStateList FloatError(TriStateList value) {
			TriStateList result = new TriStateList();
			foreach (TriState item in value) {
				result.Add(TriState.FloatError(item));
			}
			return result;
		}
		/// <summary>
		/// Makes all Z values (unpulled) low.  All other values are unchanged
		/// </summary>
		/// <param name="value">Values to be converted</param>
		/// <returns>Converted values</returns>
		public static TriStateList OpenCollector(TriStateList value) {
			TriStateList result = new TriStateList();
			foreach (TriState item in value) {
				result.Add(TriState.OpenCollector(item));
			}
			return result;
		}
		public static implicit operator TriStateList(long value) {
			int bits = 64;
			int shiftBits = 0;
			TriStateList result = new TriStateList();
			while (bits > 0) {
				bits--;
				// Index 0 receives bit 0, so the first entry is the least significant bit. All 64
				// bits are always emitted, including leading zeros.
				result.Add(((value >> shiftBits) & 1) == 1 ? TriState.High : TriState.Low);
				shiftBits++;
			}
			return result;
		}
		public static implicit operator TriStateList(ulong value) {
			// The cast keeps all 64 bits, so values above long.MaxValue come out with the top bit
			// High.
			return (TriStateList)(long)value;
		}
		public static implicit operator TriStateList(int value) {
			int bits = 32;
			int shiftBits = 0;
			TriStateList result = new TriStateList();
			while (bits > 0) {
				bits--;
				// Always 32 entries, least significant bit first. For example, 5 gives High, Low,
				// High followed by 29 Low values.
				result.Add(((value >> shiftBits) & 1) == 1 ? TriState.High : TriState.Low);
				shiftBits++;
			}
			return result;
		}
		/// <summary>
		/// Determines a per-bit count of high values in a list of TriStateLists
		/// </summary>
		/// <param name="values">List of values to count</param>
		/// <returns>Per-bit list of high counts</returns>
		public static int[] CountHighValues(TriStateList[] values) {
			// The result length comes from the first list, so the array must not be empty. Later
			// lists must be no longer than the first.
			int[] result = new int[values[0].Count];
			foreach (TriStateList item in values) {
				for (int i = 0; i < item.Count; i++) {
					if (item[i] == TriState.High) {
						result[i]++;
					}
				}
			}
			return result;
		}
		public static implicit operator TriStateList(uint value) {
			// The cast keeps all 32 bits, so values above int.MaxValue come out with the top bit
			// High.
			return (TriStateList)(int)value;
		}
		public static implicit operator TriStateList(short value) {
			int bits = 16;
			int shiftBits = 0;
			TriStateList result = new TriStateList();
			while (bits > 0) {
				bits--;
				// The shift promotes the value to int, but only the low 16 bits are read. A
				// negative short therefore yields its two's-complement pattern.
				result.Add(((value >> shiftBits) & 1) == 1 ? TriState.High : TriState.Low);
				shiftBits++;
			}
			return result;
		}
		public static implicit operator TriStateList(ushort value) {
			// The cast keeps all 16 bits, so the result always has 16 entries.
			return (TriStateList)(short)value;
		}
		public static implicit operator TriStateList(byte value) {
			int bits = 8;
			int shiftBits = 0;
			TriStateList result = new TriStateList();
			while (bits > 0) {
				bits--;
				result.Add(((value >> shiftBits) & 1) == 1 ? TriState.High : TriState.Low);
				shiftBits++;
			}
			return result;
		}
		public static implicit operator TriStateList(sbyte value) {
			// The cast keeps the bit pattern, so -1 becomes 255 and yields eight High values.
			return (TriStateList)(byte)value;
		}

		/// <summary>
		/// Performs a logical AND operation between two lists
		/// </summary>
		/// <param name="a">First list</param>
		/// <param name="b">Second list</param>
		/// <returns>Result values</returns>
		public static TriStateList operator &(TriStateList a, TriStateList b) {
			TriStateList result = new TriStateList();
			int higherLen = (a.Count > b.Count ? a.Count : b.Count);
			for (int i = 0; i < higherLen; i++) {
				// Positions that only the longer list covers become Warning. Lists of 3 and 5
				// values give 5 results, and the last two are Warning.
				if (i >= a.Count || i >= b.Count) result.Add(TriState.Warning);
				else result.Add(a[i] & b[i]);
			}
			return result;
		}
		/// <summary>
		/// Makes a list of the parameter length from the string
		/// </summary>
		/// <param name="value">Value of the string</param>
		/// <param name="len">Length to be filled</param>
		/// <returns>TriState list</returns>
		public static TriStateList ParseTristateString(String value, int len) {
			string tl;
			// The text is uppercased so that 'h', 'l' and 'z' are accepted too.
			tl = value.ToUpper();
			TriStateList result = new TriStateList();

			// The list is pre-filled with Warning, so positions the string does not reach stay
			// Warning. For "1z" and len 4 the result is High, Z, Warning, Warning.
			for (int i = 0; i < len; i++) {
				result.Add(TriState.Warning);
			}

			for (int i = 0; i < tl.Length; i++) {
				// Characters beyond len are ignored, so the result always has exactly len entries.
				if (i >= len) break;
				if (tl[i] == 'Z') result[i] = TriState.Z;
				else if (tl[i] == '1' || tl[i] == 'H') result[i] = TriState.High;
				else if (tl[i] == '0' || tl[i] == 'L') result[i] = TriState.Low;
				else result[i] = TriState.Warning;
			}

			return result;
		}
		/// <summary>
		/// Performs a logical XOR operation between two lists
		/// </summary>
		/// <param name="a">First list</param>
		/// <param name="b">Second list</param>
		/// <returns>Result values</returns>
		public static TriStateList operator ^(TriStateList a, TriStateList b) {
			TriStateList result = new TriStateList();
			int higherLen = (a.Count > b.Count ? a.Count : b.Count);
			for (int i = 0; i < higherLen; i++) {
				if (i >= a.Count || i >= b.Count) result.Add(TriState.Warning);
				else result.Add(a[i] ^ b[i]);
			}
			return result;
		}
		/// <summary>
		/// Performs a logical OR operation between two lists
		/// </summary>
		/// <param name="a">First list</param>
		/// <param name="b">Second list</param>
		/// <returns>Result values</returns>
		public static TriStateList operator |(TriStateList a, TriStateList b) {
			TriStateList result = new TriStateList();
			int higherLen = (a.Count > b.Count ? a.Count : b.Count);
			for (int i = 0; i < higherLen; i++) {
				if (i >= a.Count || i >= b.Count) result.Add(TriState.Warning);
				else result.Add(a[i] | b[i]);
			}
			return result;
		}
		/// <summary>
		/// Performs a logical NOT operation between two lists
		/// </summary>
		/// <param name="a">Source list</param>
		/// <returns>Result values</returns>
		public static TriStateList operator ~(TriStateList a) {
			TriStateList result = new TriStateList();
			for (int i = 0; i < a.Count; i++) {
				result.Add(~a[i]);
			}
			return result;
		}
		/// <summary>
		/// Converts a TriStateList to a string representing TriState values
		/// </summary>
		/// <returns>String representing TriState values</returns>
		public string ToString(int radix) {
			return ToString(radix, true);
		}
		public string ToString(int radix, bool multiLine) {
			StringBuilder result = new StringBuilder();
			// A single value is returned in its own format whatever the radix, and no line break
			// is added.
			if (this.Count == 1) {
				return this[0].ToString();
			}
			if (radix == 2) {
				int upcount = 0;
				foreach (TriState item in this) {
					if (item == TriState.High) result.Append("1");
					else if (item == TriState.Low) result.Append("0");
					else if (item == TriState.Z) result.Append("z");
					else if (item == TriState.Error) result.Append("E");
					else result.Append("?");
					upcount++;
					// When multiLine is set, a line break follows every 8 characters. A list of 8
					// values therefore ends with a break.
					if (upcount == 8 && multiLine) {
						result.AppendLine();
						upcount = 0;
					}
				}
			} else {
				// The checks run in this order, so Z outranks Error and Error outranks Warning
				// when a list holds several of them.
				if (this.Contains(TriState.Z)) {
					return "---";
				} else if (this.Contains(TriState.Error)) {
					return "Err";
				} else if (this.Contains(TriState.Warning)) {
					return "???";
				} else {
					StringBuilder buff = new StringBuilder();
					// Only High, Low and unlisted states reach this loop. Anything not High is
					// written as 0.
					foreach (TriState item in this) {
						if (item == TriState.High) {
							buff.Append("1");
						} else {
							buff.Append("0");
						}
						// Bits are converted in 64-bit chunks. Seventy values give one 64-bit
						// chunk followed by a 6-bit chunk converted at its own width.
						if (buff.Length == 64) {
							if (multiLine) {
								result.AppendLine(TriState.RadixConvert(buff.ToString(), 2, radix, 64));
							} else {
								result.Append(TriState.RadixConvert(buff.ToString(), 2, radix, 64));
							}
							buff = new StringBuilder();
						}
					}
					if (buff.Length > 0) {
						result.Append(TriState.RadixConvert(buff.ToString(), 2, radix, buff.Length));
					}
				}
			}
			return result.ToString();
		}

		public override bool Equals(object obj) {
			// Equality stays reference identity, so two lists holding the same values are not
			// Equal.
			return base.Equals(obj);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override string ToString() {
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < this.Count; i++) {
				result.Append(this[i].StateCharacter);
			}
			return result.ToString();
		}
		/// <summary>
		/// Creates a TriStateList of the specified count using all Z values
		/// </summary>
		/// <param name="valueCount">Value count of the list to be created</param>
		public TriStateList(int valueCount) {
			// New positions start as Z, which means undriven.
			for (int i = 0; i < valueCount; i++) {
				this.Add(TriState.Z);
			}
		}
		/// <summary>
		/// Creates a list of TriState values using the specified state
		/// </summary>
		/// <param name="valueCount">Number of values to use</param>
		/// <param name="state">State to use</param>
		/// <returns>List of values</returns>
		internal static TriStateList GetStateArray(int valueCount, TriState state) {
			// Every Z from the constructor is replaced by state.
			TriStateList result = new TriStateList(valueCount);
			for (int i = 0; i < result.Count; i++) {
				result[i] = state;
			}
			return result;
		}
		internal static TriStateList GetStateArray(int valueCount, Int64 binary) {
			int bits = valueCount;
			int shiftBits = 0;
			// valueCount must not be negative. A negative count gives an empty list, and the loop
			// then never reaches zero.
			TriStateList result = new TriStateList(valueCount);
			while (bits != 0) {
				bits--;
				// The last index receives bit 0, so the first list entry is the most significant
				// bit. For valueCount 3 and binary 6 the result is High, High, Low. The implicit
				// integer conversions use the opposite order.
				result[bits] = ((binary >> shiftBits) & 1) == 1 ? TriState.High : TriState.Low;
				shiftBits++;
			}
			return result;
		}

		public delegate void ListItemAddedEventHandler(object sender, ListItemAddedEventArgs e);
		/// <summary>
		/// An item was added to the collection
		/// </summary>
		public event ListItemAddedEventHandler ItemAdded;
		protected void OnItemAdded(ListItemAddedEventArgs e) {
			if (ItemAdded != null) {
				ItemAdded(this, e);
			}
		}

		/// <summary>
		/// An item is going to be added to the collection
		/// </summary>
		public event ListItemAddedEventHandler ItemAdding;
		protected void OnItemAdding(ListItemAddedEventArgs e) {
			if (ItemAdding != null) {
				ItemAdding(this, e);
			}
		}

		public delegate void ListItemChangedEventHandler(object sender, ListItemChangedEventArgs e);
		/// <summary>
		/// An item was changed in the collection
		/// </summary>
		public event ListItemChangedEventHandler ItemChanged;
		protected void OnItemChanged(ListItemChangedEventArgs e) {
			if (ItemChanged != null) {
				ItemChanged(this, e);
			}
		}

		/// <summary>
		/// An item is going to be changed in the collection
		/// </summary>
		public event ListItemChangedEventHandler ItemChanging;
		protected void OnItemChanging(ListItemChangedEventArgs e) {
			if (ItemChanging != null) {
				ItemChanging(this, e);
			}
		}

		public delegate void ListItemRemovedEventHandler(object sender, ListItemRemovedEventArgs e);
		/// <summary>
		/// An item was removed from the collection
		/// </summary>
		public event ListItemRemovedEventHandler ItemRemoved;
		protected void OnItemRemoved(ListItemRemovedEventArgs e) {
			if (ItemRemoved != null) {
				ItemRemoved(this, e);
			}
		}

		/// <summary>
		/// An item is going to be removed from the collection
		/// </summary>
		public event ListItemRemovedEventHandler ItemRemoving;
		protected void OnItemRemoving(ListItemRemovedEventArgs e) {
			if (ItemRemoving != null) {
				ItemRemoving(this, e);
			}
		}

		/// <summary>
		/// The collection was cleared
		/// </summary>
		public event EventHandler ListCleared;
		protected void OnListCleared() {
			if (ListCleared != null) {
				ListCleared(this, new EventArgs());
			}
		}

		/// <summary>
		/// Clearing cannot be canceled, and it raises no per-item ItemRemoving or ItemRemoved
		/// events.
		/// </summary>
		protected override void ClearItems() {
			base.ClearItems();
			OnListCleared();
		}

		protected override void InsertItem(int index, TriState item) {
			ListItemAddedEventArgs e = new ListItemAddedEventArgs(index, item);
			OnItemAdding(e);
			// An ItemAdding handler can cancel the insert. Add then returns without changing
			// Count, and ItemAdded is not raised.
			if (e.Cancel) return;
			base.InsertItem(index, item);
			OnItemAdded(e);
		}

		protected override void RemoveItem(int index) {
			ListItemRemovedEventArgs e = new ListItemRemovedEventArgs(index);
			OnItemRemoving(e);
			// A canceled removal leaves the list unchanged, and ItemRemoved is not raised.
			if (e.Cancel) return;
			base.RemoveItem(index);
			OnItemRemoved(e);
		}

		protected override void SetItem(int index, TriState item) {
			// The old value is read before the change so that handlers see both the old and the
			// new state.
			ListItemChangedEventArgs e = new ListItemChangedEventArgs(index, this[index], item);
			OnItemChanging(e);
			if (e.Cancel) return;
			base.SetItem(index, item);
			OnItemChanged(e);
		}

		#region ICloneable Members

		object ICloneable.Clone() {
			// The copy starts with no event subscribers. Only the values are carried over.
			TriStateList result = new TriStateList();
			foreach (TriState item in this) {
				result.Add(item);
			}
			return result;
		}
		/// <summary>
		/// Creates a copy of this TriStateList
		/// </summary>
		/// <returns>Copy of this TriStateList</returns>
		public TriStateList Clone() {
			// The copy starts with no event subscribers. Only the values are carried over.
			TriStateList result = new TriStateList();
			foreach (TriState item in this) {
				result.Add(item);
			}
			return result;
		}

		#endregion

		class TriStateListEditor : CollectionEditor {
			public TriStateListEditor() : base(typeof(TriStateList)) { }

			public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) {
				// Returning None means the property grid shows no editor button or drop-down for
				// this type.
				return UITypeEditorEditStyle.None;
			}
			protected override object[] GetItems(object editValue) {
				return base.GetItems(editValue);
			}
		}
	}
}
