/*
 * Models a five-valued digital signal, TriState (Z, Low, High, Error, Warning), with gate
 * operators, helpers that resolve or gate an undriven line, int casts, string conversion for a
 * property grid, and radix-string utilities. It also holds cancellable argument classes for list
 * item add, change and remove, and a key event type carrying extra keystroke fields. The TriState
 * static constructor fills one shared value-to-character map by reflection. ToString, the
 * int-to-TriState cast and the converter all read that map, so a state is only known to them if it
 * is a public static property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;

namespace LogicSim {
	/// <summary>
	/// Carries the position and value of an item being added; Cancel starts false and is the only
	/// member a handler can set.
	/// </summary>
	class ListItemAddedEventArgs {
		public ListItemAddedEventArgs(int index, TriState newValue) {
			Index = index;
			NewValue = newValue;
			Cancel = false;
		}
		public bool Cancel { get; set; }
		public int Index { get; private set; }
		public TriState NewValue { get; private set; }
	}
	/// <summary>
	/// Same pattern as the add case, but carries both the value before and the value after the
	/// change.
	/// </summary>
	class ListItemChangedEventArgs {
		public ListItemChangedEventArgs(int index, TriState oldValue, TriState newValue) {
			Index = index;
			OldValue = oldValue;
			NewValue = newValue;
			Cancel = false;
		}
		public bool Cancel { get; set; }
		public int Index { get; private set; }
		public TriState NewValue { get; private set; }
		public TriState OldValue { get; private set; }
	}
	class ListItemRemovedEventArgs {
		public ListItemRemovedEventArgs(int index) {
			Index = index;
			Cancel = false;
		}
		public bool Cancel { get; set; }
		public int Index { get; private set; }
	}
	[TypeConverter(typeof(TriState.TriStateConverter))]
	struct TriState {
		/// <summary>
		/// Only _value decides equality, hashing and every operator; _StateCharacter is display
		/// text alone, so two states with the same number but different characters compare equal.
		/// </summary>
		private int _value;
		private string _StateCharacter;

		/// <summary>
		/// Filled once by the static constructor with the named states; it is also the source for
		/// the int-to-TriState cast and for the converter's string table.
		/// </summary>
		private static Dictionary<TriState, string> _valueMap;

		private TriState(int value, string stateCharacter) {
			_StateCharacter = stateCharacter;
			_value = value;
		}
		public override bool Equals(Object obj) {
			if (!(obj is TriState)) return false;
			TriState o = (TriState)obj;
			return o._value.Equals(_value);
		}
		public override int GetHashCode() {
			return _value.GetHashCode();
		}
		public override string ToString() {
			// Goes through the map rather than _StateCharacter, so default(TriState), whose _value
			// is 0, still prints "Z". A number the map does not hold prints its own "?".
			string character;
			return _valueMap.TryGetValue(this, out character) ? character : _StateCharacter;
		}
		static TriState() {
			_valueMap = new Dictionary<TriState, string>();
			TriState state;
			// Only the five static state properties match, since StateCharacter is an instance
			// property. Each getter builds a fresh struct, so dictionary keys are matched by
			// _value through Equals and GetHashCode.
			foreach (PropertyInfo prop in typeof(TriState).GetProperties(BindingFlags.Public | BindingFlags.Static)) {
				state = (TriState)prop.GetValue(null, null);
				_valueMap.Add(state, state.StateCharacter);
			}
		}
		#region Static Properties
		public string StateCharacter { get { return _StateCharacter; } }
		/// <summary>
		/// High impedance
		/// </summary>
		public static TriState Z { get { return new TriState(0, "Z"); } }
		/// <summary>
		/// Low Logic
		/// </summary>
		public static TriState Low { get { return new TriState(1, "L"); } }
		/// <summary>
		/// High logic
		/// </summary>
		public static TriState High { get { return new TriState(2, "H"); } }
		/// <summary>
		/// Logic Error, such as output shorted to power
		/// </summary>
		public static TriState Error { get { return new TriState(3, "E"); } }
		/// <summary>
		/// Undefined, only useful for debugging. A well designed simulation will ALWAYS
		/// avoid all 'undefined' states.
		/// </summary>
		public static TriState Warning { get { return new TriState(4, "?"); } }
		#endregion

		#region Operator Overloading
		public static bool operator ==(TriState a, TriState b) {
			return a._value == b._value;
		}
		public static bool operator !=(TriState a, TriState b) {
			return !(a._value == b._value);
		}
		/// <summary>
		/// Low wins over anything except Error and Warning, so Low &amp; Z is Low, while High &amp;
		/// Z falls through to Z.
		/// </summary>
		public static TriState operator &(TriState a, TriState b) {
			if (a == TriState.Error || b == TriState.Error) return TriState.Error;
			if (a == TriState.Warning || b == TriState.Warning) return TriState.Warning;
			if (a == TriState.Low || b == TriState.Low) return TriState.Low;
			if (a == TriState.High && b == TriState.High) return TriState.High;
			return TriState.Z;
		}
		/// <summary>
		/// Mirror of AND with High dominant: High | Z is High, but Low | Z falls through to Z.
		/// </summary>
		public static TriState operator |(TriState a, TriState b) {
			if (a == TriState.Error || b == TriState.Error) return TriState.Error;
			if (a == TriState.Warning || b == TriState.Warning) return TriState.Warning;
			if (a == TriState.High || b == TriState.High) return TriState.High;
			if (a == TriState.Low && b == TriState.Low) return TriState.Low;
			return TriState.Z;
		}
		/// <summary>
		/// Two equal driven inputs give Low. One High with Low or Z gives High, and Low ^ Z or Z ^
		/// Z give Z.
		/// </summary>
		public static TriState operator ^(TriState a, TriState b) {
			if (a == TriState.Error || b == TriState.Error) return TriState.Error;
			if (a == TriState.Warning || b == TriState.Warning) return TriState.Warning;
			if (a == TriState.Low && b == TriState.Low) return TriState.Low;
			if (a == TriState.High && b == TriState.High) return TriState.Low;
			if (a == TriState.High || b == TriState.High) return TriState.High;
			return TriState.Z;
		}
		/// <summary>
		/// Swaps High and Low; Z and any unnamed number both come back as Z.
		/// </summary>
		public static TriState operator ~(TriState a) {
			if (a == TriState.Error) return TriState.Error;
			if (a == TriState.Warning) return TriState.Warning;
			if (a == TriState.High) return TriState.Low;
			if (a == TriState.Low) return TriState.High;
			return TriState.Z;
		}
		#endregion
		/// <summary>
		/// These replace only Z, acting like a pull-up, pull-down or fault on an undriven line;
		/// every other value passes through unchanged.
		/// </summary>
		public static TriState FloatHigh(TriState value) {
			if (value == TriState.Z) return TriState.High;
			return value;
		}
		public static TriState FloatLow(TriState value) {
			if (value == TriState.Z) return TriState.Low;
			return value;
		}
		public static TriState FloatError(TriState value) {
			if (value == TriState.Z) return TriState.Error;
			return value;
		}
		/// <summary>
		/// For tri-state outputs: passes value if this value equals High, Z if Low, Error otherwise
		/// </summary>
		public TriState ControlValue(TriState value) {
			// Here this is the enable line: High.ControlValue(x) is x, Low.ControlValue(High) is
			// Z, and a Z, Error or Warning enable gives Error.
			if (this == High) return value;
			if (this == Low) return Z;
			return TriState.Error;
		}
		/// <summary>
		/// Wire appears as HighZ if attempting to assert high value (for open collector outputs)
		/// </summary>
		public static TriState OpenCollector(TriState value) {
			if (value == High) return Z;
			return value;
		}
		/// <summary>
		/// Counts exact High entries only; a null array throws as soon as foreach starts.
		/// </summary>
		public static int CountHighValues(TriState[] values) {
			int count = 0;
			foreach (TriState state in values) {
				if (state == TriState.High) count++;
			}
			return count;
		}
		public static explicit operator int(TriState value) {
			return value._value;
		}
		/// <summary>
		/// Returns the canonical named state for 0 to 4. Any other number yields a new state with
		/// character "?" that equals none of them, so (TriState)7 != Warning even though both print
		/// "?".
		/// </summary>
		public static explicit operator TriState(int n) {
			IEnumerable<TriState> states = from i in _valueMap
										   where i.Key._value == n
										   select i.Key;

			if (states.Count() > 0) return states.First();
			return new TriState(n, "?");
		}
		/// <summary>
		/// Lets designers and property grids show a TriState as its character and pick it from a
		/// fixed list; the attribute on the struct attaches it.
		/// </summary>
		private class TriStateConverter : TypeConverter {
			private static Dictionary<String, TriState> _values;

			public TriStateConverter() {
				// The reversed map is built on the first construction and shared by all converter
				// instances after that.
				if (_values == null) {
					_values = new Dictionary<String, TriState>();
					foreach (KeyValuePair<TriState, string> pair in _valueMap) {
						_values.Add(pair.Value, pair.Key);
					}
				}
			}
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
				if (sourceType == typeof(String)) {
					return true;
				} else {
					return false;
				}
			}
			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
				if (destinationType == typeof(String)) {
					return true;
				} else {
					return false;
				}
			}
			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,
			   object value) {

				if (value is String) {
					// The lookup is exact and case-sensitive: "H" gives High, but "h" or any other
					// text throws KeyNotFoundException.
					return _values[value.ToString()];
				} else {
					return null;
				}
			}
			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
								object value, Type destinationType) {
				if (destinationType == typeof(string)) {
					// An empty string is returned only for a null element inside an array being
					// edited; any other null value throws on ToString.
					if (context != null && context.Instance is Array && value == null) {
						return "";
					} else {
						return value.ToString();
					}
				} else {
					return null;
				}
			}
			public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
				return new StandardValuesCollection(_values.Values);
			}
			/// <summary>
			/// Returning true limits editing to the five states from GetStandardValues, shown as a
			/// drop-down list.
			/// </summary>
			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
				return true;
			}
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
				return true;
			}
		}
		/// <summary>
		/// Parses an unsigned integer string written in the given radix
		/// </summary>
		public static ulong ParseInt(string str, int radix) {
			str = str.ToUpper();
			ulong acc = 0;
			for (int i = 0; i < str.Length; i++) {
				// Letters are shifted to sit right after '9', so 'A' maps to digit 10, and ToUpper
				// makes lowercase letters work the same way. For example, "1F" in radix 16 is 1*16
				// + 15 = 31.
				char chr = (str[i] > '9' ? (char)(str[i] - 'A' + '9' + 1) : str[i]);
				if (chr < '0' || !(chr - '0' < radix))
					throw new ArgumentException("Character must fit within radix of string");
				// Each digit is weighted by radix raised to its place power; an empty string
				// leaves acc at 0.
				acc += (ulong)Math.Pow(radix, str.Length - i - 1) * (ulong)(chr - '0');
			}
			return acc;
		}
		/// <summary>
		/// Converts an unsigned integer string in a radix to another radix
		/// </summary>
		public static string RadixConvert(string str, int radixFrom, int radixTo, int bits) {
			ulong n = ParseInt(str, radixFrom);
			// The digit count is the number needed for the largest bits-wide value. For example, 8
			// bits in radix 10 gives ceil(log10 256) = ceil(2.41) = 3, so 5 prints as "005".
			return RadixIntStr(n, radixTo, (int)Math.Ceiling(Math.Log(Math.Pow(2, bits), radixTo)));
		}
		/// <summary>
		/// Converts an unsigned integer string in a radix to another radix
		/// </summary>
		public static string RadixConvert(string str, int radixFrom, int radixTo) {
			ulong n = ParseInt(str, radixFrom);
			return RadixIntStr(n, radixTo);
		}
		/// <summary>
		/// Converts an unsigned integer n to a string in the given radix
		/// </summary>
		public static string RadixIntStr(ulong n, int radix) {
			StringBuilder str = new StringBuilder();
			// The do-while makes 0 produce "0" rather than an empty string. For example, 31 in
			// radix 16 gives 'F' and then '1', each inserted at the front, so the result is "1F".
			do {
				char chr = (char)('0' + (n % (ulong)radix));
				// A remainder of 10 lands on ':', just past '9', and is shifted to 'A'.
				chr = (chr > '9' ? (char)(chr - '9' - 1 + 'A') : chr);
				str.Insert(0, chr);
				n /= (ulong)radix;
			} while (n != 0);
			return str.ToString();
		}
		/// <summary>
		/// Converts an unsigned integer n to a string in the given radix with exactly 'digits' digits, padding with zeroes if necessary
		/// </summary>
		public static string RadixIntStr(ulong n, int radix, int digits) {
			StringBuilder str = new StringBuilder();
			// Exactly digits characters come out: zeros pad a short value, and higher digits are
			// dropped. So 300 in radix 16 with 2 digits gives "2C", and zero or fewer digits gives
			// an empty string.
			while ((digits--) > 0) {
				char chr = (char)('0' + (n % (ulong)radix));
				chr = (chr > '9' ? (char)(chr - '9' - 1 + 'A') : chr);
				str.Insert(0, chr);
				n /= (ulong)radix;
			}
			return str.ToString();
		}
	}
	/// <summary>
	/// Adds raw keystroke fields (repeat count, scan code, context code, previous key state and
	/// transition state) to the WinForms key event; the constructor sets each one once.
	/// </summary>
	public class KeyEventArgsEx : KeyEventArgs {
		public KeyEventArgsEx(Keys keyData, int reps, int scanCode, bool IsExtended, int contextCode, bool prevState, int transitionState)
			: base(keyData) {

			Repetitions = reps;
			ScanCode = scanCode;
			ContextCode = contextCode;
			PreviousState = prevState;
			TransitionState = transitionState;
		}
		public int ContextCode { get; protected set; }
		public bool PreviousState { get; protected set; }
		public int Repetitions { get; protected set; }
		public int ScanCode { get; protected set; }
		public int TransitionState { get; protected set; }
	}
}
