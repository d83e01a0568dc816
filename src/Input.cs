/*
 * A circuit signal source whose single output pin Q carries a user-set list of tri-state values.
 * Handles[0] holds the pin and Handles[1] holds the arrow end with the value label. Draw,
 * HitTestRegion and the text-box editor all take the label's direction from the vector between the
 * two handles, and they share CalcInputShape for the outline around the text. The value changes
 * through clicks, mouse press and release for the momentary type, a temporary text box, or the
 * property grid. StateConverter turns typed text into a TriStateList using the input's width and
 * radix, and Evaluate copies State onto pin Q.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LogicSim {
	/// <summary>
	/// Each constructor adds the two handles and the Q pin before anything else, because the
	/// geometry and Evaluate index Handles[0], Handles[1] and Pins["Q"] directly.
	/// </summary>
	class Input : IOItem, IInteractable {
		private TriStateList _state;
		private Types _Type;

		[TypeConverter(typeof(EnumConverterEx))]
		public enum Types {
			Binary,
			TriState,
			[EnumDisplayName("Momentary Switch")]
				Momentary
		}

		public Input(Types type, int bits, TriState value) {
			Handles.Add(new Handle());
			Handles.Add(new Handle());
			Pins.Add(new Pin("Q", "Q", bits, Direction.Out));

			// Type is assigned before State so that the State setter checks Z against the
			// requested type rather than the default Binary.
			Type = type;
			State = TriStateList.GetStateArray(bits, value);
		}

		public Input(Types type, int bits, TriStateList values) {
			Handles.Add(new Handle());
			Handles.Add(new Handle());
			Pins.Add(new Pin("Q", "Q", bits, Direction.Out));

			Type = type;
			State = values;
		}

		public Input(Types type, int bits, long binary) {
			Handles.Add(new Handle());
			Handles.Add(new Handle());
			Pins.Add(new Pin("Q", "Q", bits, Direction.Out));

			Type = type;
			State = TriStateList.GetStateArray(bits, binary);
		}

		/// <summary>
		/// For interaction and drawing. The state that this signal source
		/// is providing.
		/// </summary>
		[Description("Edit values directly. Useful for setting the floating value when the radix is higher than 2"),
		DisplayName("State"),
		Category("General"),
		TypeConverterAttribute(typeof(StateConverter))]
		public TriStateList State {
			get {
				return _state;
			}
			set {
				// Z is rejected for Binary and Momentary inputs. For example, Momentary is 2, and
				// 2 & 1 is 0. Writes made through the indexer (State[i] = ...) skip this setter
				// and so skip this check.
				if ((Type & Types.TriState) == 0 && value.Contains(TriState.Z)) {
					throw new InvalidOperationException("Binary Input cannot be set to High-Z, input must be high or low");
				}
				_state = value;
			}
		}

		/// <summary>
		/// Whether to output tristate or not
		/// </summary>
		[Browsable(true),
		Category("Behavior"),
		Description("Input type. Either Binary, or tristate (which allows floating values) or momentary (stays high while mouse button is pressed)"),
		DisplayName("Type")]
		public Types Type {
			get {
				return _Type;
			}
			set {
				_Type = value;
				// Every assignment raises TypeChanged, including the assignments made in the
				// constructors and in Clone.
				OnTypeChanged();
			}
		}

		public event EventHandler TypeChanged;

		protected void OnTypeChanged() {
			EventHandler h = TypeChanged;
			if (h != null) {
				h(this, new EventArgs());
			}
		}

		#region Properties
		public override int BitWidth {
			get {
				return base.BitWidth;
			}
			set {
				// The state is resized first and stored through the State setter, so a resize that
				// introduces Z on a non-TriState input throws before the base width changes.
				this.State = this.State.Resize(value);

				base.BitWidth = value;
			}
		}

		public override Region HitTestRegion {
			get {
				// create the arrow
				GraphicsPath gp = new GraphicsPath();
				// The stem band is the segment between the handles widened by 4 pixels on each
				// side. The sine and cosine of the angle give the perpendicular offset. A
				// horizontal stem gives xOff 0 and yOff ±4.
				double angle = Handles[0].Location.angleFrom(Handles[1].Location);

				// first create the rectangle for the end point of the arrow
				int xOff = (int)(Math.Sin(angle) * 4);
				int yOff = -(int)(Math.Cos(angle) * 4);

				gp.AddLine(Handles[0].X + xOff, Handles[0].Y + yOff, Handles[1].X + xOff, Handles[1].Y + yOff);
				gp.AddLine(Handles[1].X + xOff, Handles[1].Y + yOff, Handles[1].X - xOff, Handles[1].Y - yOff);
				gp.AddLine(Handles[1].X - xOff, Handles[1].Y - yOff, Handles[0].X - xOff, Handles[0].Y - yOff);
				gp.AddLine(Handles[0].X - xOff, Handles[0].Y - yOff, Handles[0].X + xOff, Handles[0].Y + yOff);

				// The direction points from the pin end to the label end. A nonzero dirX means a
				// horizontal label; otherwise the label is treated as vertical.
				int dirX = Handles[1].X - Handles[0].X;
				int dirY = Handles[1].Y - Handles[0].Y;

				// create the string format
				StringFormat sf = new StringFormat();
				if (dirX != 0) {
					sf.Alignment = (dirX < 0) ? StringAlignment.Far : StringAlignment.Near;
					sf.LineAlignment = StringAlignment.Center;
				}
				else {
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = (dirY < 0) ? StringAlignment.Far : StringAlignment.Near;
				}

				// Add the arrow
				string data = State.ToString(Radix);
				// This overload measures the text without a Graphics. The same label text and 18
				// px bold font as in Draw keep the clickable area aligned with what is drawn.
				Rectangle strRect = CalcTextRect(dirX, dirY, data, new Font(FontFamily.GenericSansSerif, 18f, FontStyle.Bold, GraphicsUnit.Pixel), Orientation);

				// create a pointy arrow, put it somewhere
				Point[] pts = CalcInputShape(dirX, dirY, ref strRect, Handles[1].X, Handles[1].Y);

				// add the lines to the gpath
				gp.AddLines(pts);

				// Closed, so that libgdiplus (Mono) fills the region as GDI+ does an open figure.
				gp.CloseFigure();
				return new Region(gp);


			}


		}
		#endregion

		#region IInteractable Members
		public void OnClick(MouseButtons buttons, Keys modifierKeys) {
			// A momentary input reacts only to press and release, so clicks are ignored for it.
			if (Type == Types.Momentary) return;
			if (buttons == MouseButtons.Left) {
				// A single bit cycles on left click. Binary goes Low, High, Low. TriState goes
				// Low, High, Z, Low. Z always moves to Low.
				if (this.State.Count == 1) {
					if (this.State[0] == TriState.Z) this.State[0] = TriState.Low;
					else if (this.State[0] == TriState.Low) this.State[0] = TriState.High;
					else if ((this.Type == Types.TriState) && (this.State[0] == TriState.High)) this.State[0] = TriState.Z;
					else if (this.State[0] == TriState.High) this.State[0] = TriState.Low;
				}
				else {
					// add a textbox to edit this thing

					TextBox tb = new TextBox();
					// find the simulator control
					SimulatorControl simulator = (SimulatorControl)Form.ActiveForm.Controls.Find("simulatorControl1", true)[0];
					simulator.InInteractiveBox = true;

					tb.Text = State.ToString(Radix);
					tb.BackColor = Color.Black;
					tb.Font = new Font(FontFamily.GenericSansSerif, 18f, FontStyle.Bold, GraphicsUnit.Pixel);
					tb.ForeColor = Color.White;

					int dirX = Handles[1].X - Handles[0].X;
					int dirY = Handles[1].Y - Handles[0].Y;

					// The box uses the same font and text rectangle as the drawn label, so it
					// covers the label. Its Size is set last from strRect.
					Rectangle strRect = CalcTextRect(dirX, dirY, tb.Text, new Font(FontFamily.GenericSansSerif, 18f, FontStyle.Bold, GraphicsUnit.Pixel), Orientation);

					tb.Location = strRect.Location;
					tb.Top += 1;
					tb.Left -= 1;
					tb.Width += 1;
					tb.Size = strRect.Size;

					// LostFocus closes the box. PreviewKeyDown parses the text on Return and
					// discards the box on Escape.
					tb.LostFocus += new EventHandler(tb_LostFocus);
					tb.PreviewKeyDown += new PreviewKeyDownEventHandler(tb_PreviewKeyDown);
					tb.KeyUp += new KeyEventHandler(tb_KeyUp);
					tb.AcceptsReturn = true;

					simulator.Controls.Add(tb);

					tb.BorderStyle = BorderStyle.None;
					tb.Show();
					tb.Focus();
				}
			}
		}

		public void OnMouseDown(MouseButtons buttons, Keys modifierKeys) {
			if (Type == Types.Momentary) {
				// A momentary input drives High only while the mouse is held. Multi-bit momentary
				// inputs are left unchanged.
				if (this.State.Count == 1) {
					this.State[0] = TriState.High;
				}
			}
		}

		public void OnMouseUp(MouseButtons buttons, Keys modifierKeys) {
			if (Type == Types.Momentary) {
				if (this.State.Count == 1) {
					this.State[0] = TriState.Low;
				}
			}
		}
		#endregion

		#region Methods

		public override void CalculateBounds() {
			// The hit region is flattened into its scan rectangles under an identity matrix. Their
			// combined extent, truncated to integers, becomes Bounds, so Bounds covers the stem
			// band, the label and the outline.
			GraphicsPath gp = new GraphicsPath();
			gp.AddRectangles(this.HitTestRegion.GetRegionScans(new Matrix()));

			Bounds = Rectangle.Truncate(gp.GetBounds());
		}

		public override object Clone() {
			// The clone starts from this type, width and State. Type is assigned again after
			// CloneTo, so the clone ends up with this input's type whatever CloneTo set, and
			// TypeChanged fires on the clone.
			Input result = new Input(this.Type, this.BitWidth, this.State);
			CloneTo(result);

			// override with our own settings

			result.Type = this.Type;

			return result;
		}

		public override void Draw(Graphics g, Rectangle region) {
			// The pen colour comes from the current state, or the error pen when Error is set. A
			// new Pen is built so that setting EndCap does not change the shared pen.
			var statePen = GetStatePen(this.State);

			if (base.Error)
				statePen = Settings.ErrorColorPen;

			// make a copy so we don't screw up the global pen
			statePen = new Pen(statePen.Color, statePen.Width) {
				EndCap = LineCap.Custom
			};

			// create the arrow
			GraphicsPath capPath = new System.Drawing.Drawing2D.GraphicsPath();
			capPath.AddLine(0, -6, 3, 0);
			capPath.AddLine(0, -6, -3, 0);

			#region determine text orientation
			int dirX = Handles[1].X - Handles[0].X;
			int dirY = Handles[1].Y - Handles[0].Y;

			// create the string format
			StringFormat sf = new StringFormat();
			if (dirX != 0) {
				sf.Alignment = (dirX < 0) ? StringAlignment.Far : StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
			}
			else {
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = (dirY < 0) ? StringAlignment.Far : StringAlignment.Near;
			}

			#endregion

			#region Determine text location

			string data = State.ToString(Radix);
			// Unlike HitTestRegion, this overload measures the text with the live Graphics and the
			// computed alignment.
			Rectangle strRect = CalcTextRect(g, data, new Font(FontFamily.GenericSansSerif, 18f, FontStyle.Bold, GraphicsUnit.Pixel), Handles[1].Location, Orientation, sf);

			int endx = Handles[1].X;
			int endy = Handles[1].Y;
			#endregion

			// create a pointy arrow, put it somewhere
			Point[] pts = CalcInputShape(dirX, dirY, ref strRect, endx, endy);

			// create the "string location format"
			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Near;

			// draw it all

			DrawTextRotated(g, data, Settings.TextColorBrush, new Font(FontFamily.GenericSansSerif, 18f, FontStyle.Bold, GraphicsUnit.Pixel), strRect.Location, sf, Orientation);

			// The outline uses a 2-pixel pen of the state colour. The stem is drawn from the pin
			// handle to the arrow tip.
			if (pts.Length > 0)
				g.DrawLines(new Pen(statePen.Color, 2), pts);

			g.DrawLine(statePen, Handles[0].X, Handles[0].Y, endx, endy);

			base.Draw(g, region);
		}

		/// <summary>
		/// Shift the text rectangle off the arrow end and calculate the outline around it
		/// </summary>
		/// <param name="dirX"></param>
		/// <param name="dirY"></param>
		/// <param name="strRect"></param>
		/// <param name="endx"></param>
		/// <param name="endy"></param>
		/// <returns></returns>
		private static Point[] CalcInputShape(int dirX, int dirY, ref Rectangle strRect, int endx, int endy) {
			// The text rectangle is pushed half a grid step away from the tip. The far side is
			// padded out to the next grid line. The returned closed polygon runs from the far
			// edge, through the near corners, to the tip at (endx, endy).
			Point[] pts = new Point[0];
			int endsize;
			if (dirX != 0) {
				//they are horizontal to one another
				// so make this rectangle start at x = 0
				strRect.X = strRect.X - (dirX < 0 ? Settings.GridSpacing / 2 : -(Settings.GridSpacing / 2));

				// now make the input "triangle" hang off the edge

				if (dirX > 0) {
					// This pads the right edge up to a grid line. With GridSpacing 10 and Right
					// 37, endsize is 3 and the edge lands on 40. When Right is already on a line,
					// the full 10 is added.
					endsize = Settings.GridSpacing - (strRect.Right % Settings.GridSpacing);
					pts = new Point[] {
							new Point(strRect.Right + endsize, strRect.Top),
							new Point(strRect.Left, strRect.Top),
							new Point(endx, endy),
							new Point(strRect.Left, strRect.Bottom),
							new Point(strRect.Right + endsize, strRect.Bottom),
							new Point(strRect.Right + endsize, strRect.Top)
						};
				}
				else {
					// This pads the left edge down to a grid line. With GridSpacing 10 and Left
					// 23, endsize is 3 and the edge lands on 20.
					endsize = strRect.Left % Settings.GridSpacing;
					pts = new Point[] {
							new Point(strRect.Left - endsize, strRect.Top),
							new Point(strRect.Right, strRect.Top),
							new Point(endx, endy),
							new Point(strRect.Right, strRect.Bottom),
							new Point(strRect.Left - endsize, strRect.Bottom),
							new Point(strRect.Left - endsize, strRect.Top)
					};
				}
			}
			else {
				//they are vertical
				strRect.Y = strRect.Y - (dirY < 0 ? Settings.GridSpacing / 2 : -(Settings.GridSpacing / 2));

				// Vertical labels are handled the same way on the Y axis: the tip sits on the top
				// edge when the label hangs below, and on the bottom edge when it sits above.
				if (dirY > 0) {
					endsize = Settings.GridSpacing - (strRect.Bottom % Settings.GridSpacing);

					pts = new Point[] {
						new Point(strRect.Left, strRect.Top),
						new Point(endx, endy),
						new Point(strRect.Right, strRect.Top),
						new Point(strRect.Right, strRect.Bottom + endsize),
						new Point(strRect.Left, strRect.Bottom + endsize),
						new Point(strRect.Left, strRect.Top)
						};
				}
				else {
					// When dirX and dirY are both 0, this branch is taken and the text is moved
					// down by half a grid step.
					endsize = strRect.Top % Settings.GridSpacing;

					pts = new Point[] {
						new Point(strRect.Left, strRect.Top - endsize),
						new Point(strRect.Right, strRect.Top - endsize),
						new Point(strRect.Right, strRect.Bottom),
						new Point(endx, endy),
						new Point(strRect.Left, strRect.Bottom),
						new Point(strRect.Left, strRect.Top - endsize),

						};
				}
			}
			return pts;
		}

		public override void Evaluate() {
			// The pin is given the State list itself each evaluation, so a later edit of State is
			// seen on the pin after the next Evaluate.
			Pins["Q"].Values = State;
		}

		public override Direction GetPinDataDirection(Pin p) {
			return Direction.Out;
		}

		public override void Reorient(ItemOrientation newDirection) {
			// The label end is kept as the anchor. The shape is rebuilt around the origin with
			// Handles[0] one grid step in the new direction. StartDrag at the origin followed by
			// DragItem to the saved point carries it back to where Handles[1] was.
			Point originalLocation = Handles[1].Location;

			Handles[1].Location = new Point(0, 0);

			switch (newDirection) {
				case ItemOrientation.Up:
					// Up places the pin above the label. For example, Handles[0] is at (0, -G), so
					// dirY = G and the label hangs below the pin.
					Handles[0].Location = new Point(0, -Settings.GridSpacing);
					break;
				case ItemOrientation.Down:
					Handles[0].Location = new Point(0, Settings.GridSpacing);
					break;
				case ItemOrientation.Left:
					Handles[0].Location = new Point(-Settings.GridSpacing, 0);
					break;
				case ItemOrientation.Right:
					Handles[0].Location = new Point(Settings.GridSpacing, 0);
					break;
			}

			this.StartDrag(0, 0);
			DragItem(originalLocation.X, originalLocation.Y);
		}

		public override void SetDefaultHandleLocations() {
			// By default the pin is one grid step to the right of the label end, so dirX is
			// negative and the text sits to the left.
			Handles[0].Location = new Point(Settings.GridSpacing, 0);
			Handles[1].Location = new Point(0, 0);
		}

		public override void SetPinLocations() {
			// The output pin always sits on Handles[0], the end opposite the label.
			Pins["Q"].Location = Handles[0].Location;
		}

		#endregion

		#region event handlers

		void tb_KeyUp(object sender, KeyEventArgs e) {
			// Escape and Return are marked as suppressed on key up as well as being handled in
			// PreviewKeyDown.
			if (e.KeyCode == Keys.Escape) {
				e.SuppressKeyPress = true;
			}
			else if (e.KeyCode == Keys.Return) {
				e.SuppressKeyPress = true;
			}
		}

		void tb_LostFocus(object sender, EventArgs e) {
			// The box is removed from its parent and the interactive flag is cleared, so the
			// simulator leaves text-entry mode whenever focus moves away.
			Control tb = sender as Control;

			tb.Hide();

			((SimulatorControl)tb.Parent).InInteractiveBox = false;
			tb.Parent.Controls.Remove(tb);
		}

		void tb_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
			if (e.KeyCode == Keys.Delete) {
				TextBox tb = sender as TextBox;
				if (tb.SelectionStart < tb.Text.Length)
					tb.Text.Remove(tb.SelectionStart);
			}

			if (e.KeyCode == Keys.Escape) {
				// Escape discards the typed text without touching State.
				Control tb = sender as Control;
				tb.Hide();
				tb.Dispose();
			}
			else if (e.KeyCode == Keys.Return) {
				Control tb = sender as Control;

				// The converter is called with an InputContext so that ConvertFrom can reach this
				// input's BitWidth and Radix.
				Input.StateConverter sc = new Input.StateConverter();

				// Parsing goes through the converter with this input as context, so the current
				// width and radix apply. A Z here throws for non-TriState types, a digit outside the
				// radix throws too: the text is refused, the old state stays and the box stays open.
				try {
					this.State = (TriStateList)sc.ConvertFrom(new InputContext(this), System.Globalization.CultureInfo.CurrentUICulture, tb.Text);
				}
				catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException) {
					return;
				}

				((SimulatorControl)tb.Parent).InInteractiveBox = false;

				tb.Parent.Refresh();
				tb.Hide();
				tb.Dispose();
			}
		}
		#endregion

		/// <summary>
		/// Useful for aiding data entry
		/// </summary>
		public int[] Numbers {
			// A fresh fixed array of 1 to 12 is returned on each read.
			get {
				return new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
			}
		}

		/// <summary>
		/// Exposes State as a plain TriState array. SetValue copies the array into a new list and
		/// assigns it through the State setter, so the Z rule still applies. It cannot be reset and
		/// is not serialized.
		/// </summary>
		private class StatePropertyDescriptor : PropertyDescriptor {
			public StatePropertyDescriptor(string name, Attribute[] attrs) : base(name, attrs) { }

			public override bool CanResetValue(object component) {
				return false;
			}

			public override Type ComponentType {
				get { return typeof(Input); }
			}

			public override object GetValue(object component) {
				return (((Input)component).State).ToArray();
			}

			public override bool IsReadOnly {
				get { return false; }
			}

			public override Type PropertyType {
				get { return typeof(Array); }
			}

			public override void ResetValue(object component) {

			}

			public override void SetValue(object component, object value) {
				// The value must be a TriState[]; any other type fails the cast.
				TriState[] tslist = (TriState[])value;
				TriStateList actualList = new TriStateList();

				foreach (TriState ts in tslist) {
					actualList.Add(ts);
				}

				((Input)component).State = actualList;
			}

			public override bool ShouldSerializeValue(object component) {
				return false;
			}
		}



		/// <summary>
		/// A minimal descriptor context that only carries the Input as Instance. That is all
		/// StateConverter.ConvertFrom reads; the other members return null or do nothing.
		/// </summary>
		private class InputContext : ITypeDescriptorContext {
			Input _item;

			public InputContext(Input item) {
				_item = item;
			}

			public System.ComponentModel.IContainer Container {
				get { return null; }
			}

			public object Instance {
				get { return _item; }
			}
			public System.ComponentModel.PropertyDescriptor PropertyDescriptor {
				get { return null; }
			}

			public object GetService(Type serviceType) {
				return null;
			}

			public void OnComponentChanged() {

			}

			public bool OnComponentChanging() {
				return true;
			}
		}

		class StateConverter : TypeConverter {
			/// <summary>
			/// Only strings are accepted beyond what the base converter supports.
			/// </summary>
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
				if (sourceType == typeof(string)) return true;

				return base.CanConvertFrom(context, sourceType);
			}

			public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
				if (value is string) {
					Input input = (context.Instance as Input);

					// When several items are selected, Instance is an array of CircuitItem, and
					// the first one supplies the width and radix for parsing.
					if (context.Instance is Array) {
						input = (Input)((CircuitItem[])context.Instance)[0];
					}

					if (input != null) {
						return ConvertValue(value, input);
					}
				}

				// A non-string value, or a context without an Input, falls back to the base
				// converter.
				return base.ConvertFrom(context, culture, value);
			}

			public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
				if (destinationType == typeof(string)) {
					if (context.Instance is Input) {
						Input input = (context.Instance as Input);
						if (input != null) {
							return input.State.ToString(input.Radix, false);
						}
					}
					else if (context.Instance is Array) {
						// For a multi-selection, the shared text is shown only if every input
						// renders the same string. For example, "5" and "5" show "5", while "5"
						// and "3" show an empty string.
						string retValue = string.Empty;

						foreach (CircuitItem citem in (CircuitItem[])context.Instance) {
							Input input = (Input)citem;

							if (retValue == string.Empty)
								retValue = input.State.ToString(input.Radix, false);
							else {
								string str = input.State.ToString(input.Radix, false);
								if (str != retValue)
									return string.Empty;
							}
						}

						return retValue;
					}
				}

				return base.ConvertTo(context, culture, value, destinationType);
			}

			public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
				return true;
			}

			public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
				TriStateList tss = value as TriStateList;

				if (tss == null) return null;

				// One child entry is made per element, named "[0]", "[1]" and so on, so the grid
				// can expand the state into individual values.
				TristateListItemDescriptor[] properties = new TristateListItemDescriptor[tss.Count];

				for (int i = 0; i < tss.Count; i++) {
					properties[i] = new TristateListItemDescriptor(i);
				}

				return new TristatePropertyDescriptorCollection(properties);
			}

			private class TristatePropertyDescriptorCollection : PropertyDescriptorCollection {
				public TristatePropertyDescriptorCollection(PropertyDescriptor[] properties) : base(properties) { }

				public override PropertyDescriptorCollection Sort(System.Collections.IComparer comparer) {
					// The caller's comparer is ignored and the entries are sorted by index. With
					// this sort, "[10]" follows "[9]" instead of following "[1]" as a text sort
					// would place it.
					return base.Sort(new TristateListItemDescriptor.Comparer());
				}
			}

			private class TristateListItemDescriptor : TypeConverter.SimplePropertyDescriptor {
				int _index;
				public TristateListItemDescriptor(int index) : base(typeof(Array), "[" + index.ToString() + "]", typeof(TriState)) {
					_index = index;
				}

				internal class Comparer : System.Collections.IComparer {
					public int Compare(object x, object y) {
						TristateListItemDescriptor tx = (TristateListItemDescriptor)x;
						TristateListItemDescriptor ty = (TristateListItemDescriptor)y;

						return tx._index - ty._index;
					}
				}

				public override object GetValue(object component) {
					TriStateList tss = component as TriStateList;

					if (tss == null)
						throw new ArgumentException("component is not a tristate list");

					// Child descriptors read and write list elements in place through the indexer.
					// They never pass through Input.State, so the Z check does not run.
					return tss[_index];
				}

				public override void SetValue(object component, object value) {
					TriStateList tss = component as TriStateList;

					if (tss == null)
						throw new ArgumentException("component is not a tristate list");

					tss[_index] = (TriState)value;
				}
			}

			private TriStateList ConvertValue(object value, Input input) {
				// A single bit accepts Z, 1 or H, and 0 or L in any case. Any other text gives a
				// Warning bit rather than an error.
				if (input.BitWidth == 1) {
					string t = ((string)value).ToUpper();
					if (t == "Z") return TriStateList.GetStateArray(1, TriState.Z);
					if (t == "1" || t == "H") return TriStateList.GetStateArray(1, TriState.High);
					if (t == "0" || t == "L") return TriStateList.GetStateArray(1, TriState.Low);
					else return TriStateList.GetStateArray(1, TriState.Warning);
				}
				else {
					if (input.Radix == 2) {
						// Binary text is parsed as a tri-state string at the input's width.
						return TriStateList.ParseTristateString(value as string, input.BitWidth);
					}
					else {
						// Other radixes are parsed as an integer and expanded to BitWidth bits.
						// For example, "1F" in radix 16 gives 31. Per the comment in
						// tb_PreviewKeyDown, a digit outside the radix throws.
						return TriStateList.GetStateArray(input.BitWidth, (long)CircuitItem.ParseInt(value as string, input.Radix));
					}
				}
			}
		}
	}
}
