using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Text;
using System.Diagnostics;






namespace LogicSim
{
    /// <summary>
    /// Definition of Simulation Items
    /// </summary>
    public abstract class CircuitItem : Component, IDrawable, IEditable, ICloneable
    {
        /// <summary>
        /// List of collection handles
        /// </summary>
        private HandleList _handles = new HandleList();

        /// <summary>
        /// Description property, a text description of this item
        /// </summary>
        private string _Description;

        /// <summary>
        /// Font used to display the item's label
        /// </summary>
        private Font _LabelFont = SystemFonts.IconTitleFont;

        /// <summary>
        /// The orientation of the item
        /// </summary>
        private ItemOrientation _Orientation;

        /// <summary>
        /// List of pins belonging to this item
        /// </summary>
        private PinList _pins;

        /// <summary>
        /// Stores the initial locations of the item's handles as the item is dragged
        /// </summary>
        protected Point[] originalLocations;

        #region Events

        /// <summary>
        /// Occurs when the size of one of the item's pins changes.
        /// </summary>
        public event EventHandler BitWidthChanged;

        /// <summary>
        /// Occurs when the item's description is changed
        /// </summary>
        public event EventHandler DescriptionChanged;

        /// <summary>
        /// Occurs when the item's label is changed
        /// </summary>
        public event EventHandler LabelChanged;

        /// <summary>
        /// Occurs when the item's label font is changed
        /// </summary>
        public event EventHandler LabelFontChanged;

        /// <summary>
        /// Occurs when the label's location is changed
        /// </summary>
        public event EventHandler LabelLocationChanged;

        /// <summary>
        /// Occurs when the label orientation is changed
        /// </summary>
        public event EventHandler LabelOrientationChanged;

        /// <summary>
        /// Occurs when the item's orientation changes
        /// </summary>
        public event EventHandler OrientationChanged;

        /// <summary>
        /// Occurs when the "Show Label" option is changed
        /// </summary>
        public event EventHandler ShowLabelChanged;

        #endregion Events

        #region Cloning Properties

        /// <summary>
        /// Rectangle which encloses all of the far edges of the pin handles.
        /// </summary>
        [Browsable(false)]
        public Rectangle Bounds { get; set; }

        /// <summary>
        /// A description of the item, shown as a tooltip when hovering over the item in design mode
        /// </summary>
        [Category("Appearance")]
        [Browsable(true)]
        [Description("A descriptive string that will appear when the mouse hovers over the item")]
        [DisplayName("Description")]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                this._Description = value;
                // DescriptionChanged is raised on every set, even when the value is unchanged.
                OnDescriptionChanged();
            }
        }

        /// <summary>
        /// Indicates whether there is a line on this item that does not resolve to a single value
        /// </summary>
        [Browsable(false)]
        public bool Error { get; set; }

        /// <summary>
        /// Gets the collection of handles for this item
        /// </summary>
        [Browsable(false)]
        public HandleList Handles
        {
            get { return _handles; }
        }

        /// <summary>
        /// Used to ID the item. Should be unique in a project.
        /// </summary>
        [Category("Appearance")]
        [Description("A label used to identify the item on the simulation screen")]
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the font the item's label will use.
        /// </summary>
        [Category("Appearance")]
        [Description("The font the item's label will use")]
        [DisplayName("Label Font")]
        public Font LabelFont
        {
            get
            {
                return _LabelFont;
            }
            set
            {
                _LabelFont = value;
                OnLabelFontChanged();
            }
        }

        /// <summary>
        /// Gets or sets the location where the label will be drawn, relative to the item.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Label Location")]
        [Description("The location (relative to the item) where the label will appear")]
        [TypeConverter(typeof(LocationConverter))]
        [Editor(typeof(LocationEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Point LabelLocation { get; set; }

        /// <summary>
        /// Gets or sets the which direction the item's label will face.
        /// </summary>
        /// <remarks>
        /// If this property is not set to <code>ItemOrientation.Automatic</code>, this property will
        /// override the item's orientation property in regards to the label
        /// </remarks>
        [Category("Appearance")]
        [DisplayName("Label Orientation")]
        [Description("The direction the item's label will face")]
        public ItemOrientation LabelOrientation { get; set; }

        /// <summary>
        /// Gets the collection of pins comprising this item
        /// </summary>
        [Browsable(false)]
        public PinList Pins
        {
            get
            {
                return _pins;
            }
            private set
            {
                _pins = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the item's label should be visible
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Show Label")]
        [Description("Set to True to display the label")]
        public bool ShowLabel { get; set; }


        /// <summary>
        /// Gets or sets the Tag.
        /// </summary>
        /// <value>An identifier used internally by <see cref="SimulatorControl"/></value>
        /// <remarks>
        /// Primarily used for debugging.
        /// </remarks>
        [Browsable(false)]
        public string Tag {get; set;}

        /// <summary>
        /// Gets whether this CircuitItem can be simulated
        /// </summary>
        [Browsable(false)]
        public bool Valid { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the region enveloping the area of the item
        /// </summary>
        [Browsable(false)]
        public abstract Region HitTestRegion { get;}

        #endregion

        #region Protected Functions


        /// <summary>
        /// Gets the X value of a point along the line <paramref name="p1"/> - <paramref name="p2"/>
        /// at <paramref name="y"/>
        /// </summary>
        /// <param name="y">Y value of point</param>
        /// <param name="p1">One end of a line</param>
        /// <param name="p2">Other end of a line</param>
        /// <returns></returns>
        protected static float GetXCoord(float y, PointF p1, PointF p2)
        {
            // Float division does not throw: a vertical line (b = 0) returns p1.X, and a
            // horizontal one gives infinity or NaN. For p1 (0,0) and p2 (4,2), y = 1 gives x = 2.
            float a = p2.Y - p1.Y;
            float b = p2.X - p1.X;

            float d = a / b;           

            return ((y - p1.Y)/ d + p1.X);
        }

        /// <summary>
        /// Gets the Y value of a point along the line <paramref name="p1"/> - <paramref name="p2"/>
        /// at <paramref name="x"/>
        /// </summary>
        /// <param name="x">X value of point</param>
        /// <param name="p1">One end of a line</param>
        /// <param name="p2">Other end of a line</param>
        /// <returns></returns>
        protected static float GetYCoord(float x, PointF p1, PointF p2)
        {
            // A vertical line (b = 0) gives infinity or NaN instead of an exception. For p1 (0,0)
            // and p2 (4,2), x = 2 gives y = 1.
            float a = p2.Y - p1.Y;
            float b = p2.X - p1.X;

            float d = a/b;



            return d*(x - p1.X) + p1.Y;
        }

        #endregion Protected Functions
        /// <summary>
        /// Initializes a new instance of the <see cref="CircuitItem"/> class.
        /// </summary>
        public CircuitItem()
        {
            // Every handle move recalculates the bounds. The Site is set here so that
            // property-grid queries reach GetService and the pin filter below.
            Handles.ItemChanged += new EventHandler(Handles_ItemChanged);
            Site = new SimulatorSite(this);
            Pins = new PinList(this);
            // X == Int32.MaxValue marks a named label position rather than an offset, and Y then
            // selects which one; (MaxValue, MaxValue) is the "(Automatic)" position, so every new
            // item starts with automatic label placement.
            LabelLocation = new Point(Int32.MaxValue, Int32.MaxValue);
        }

        private class RectangleAndPointComparer : IComparer<RectangleF>
        {

            #region IComparer<Rectangle> Members

            public int Compare(RectangleF x, RectangleF y)
            {
                // Truncating to int makes Tops less than one pixel apart compare equal. A larger
                // Top sorts first.
                return (int)(y.Top - x.Top);
            }


            #endregion
        }

        #region Properties

        /// <summary>
        /// Gets or sets the width of every pin in the item. Must be greater than 0.
        /// </summary>
        /// <value>Number of bits held by this item</value>
        [Category("General")]
        [TypeConverter(typeof(StandardValueProvider<Int32Converter>))]
        [RefreshProperties(RefreshProperties.All)]
        [Description("The number of bits the item will handle")]
        [DisplayName("Bit Width")]
        [Browsable(true)]
        [StandardValueList(typeof(LogicSim.BitWidthValues))]
        virtual public int BitWidth
        {
            get
            {
                // Only the first pin is read and resized here, so an item needs at least one pin.
                // The setter raises BitWidthChanged on every set, even when the width is
                // unchanged.
                return Pins[0].Values.Count;
            }
            set
            {
                this.Pins[0].Resize(value);
                OnBitWidthChanged();
            }
        }

        /// <summary>
        /// The minimum size of the item
        /// </summary>
        [Browsable(false)]
        virtual public Size MinSize
        {
            get
            {
                // Size.Empty means no minimum size.
                return Size.Empty;
            }
        }

        /// <summary>
        /// The direction the item is facing
        /// </summary>
        [Category("Appearance")]
        [Description("The direction the item is facing")]
        virtual public ItemOrientation Orientation
        {
            get
            {
                return _Orientation;
            }
            set
            {
                _Orientation = value;
                Reorient(value);
                // Bounds are recomputed on every set, even when the value is unchanged.
                CalculateBounds();               
            }
        }

        /// <summary>
        /// Gets the Simulation site this component is installed in
        /// </summary>
        [Browsable(false)]
        public override System.ComponentModel.ISite Site
        {
            get
            {
                return base.Site;
            }
            set
            {
                base.Site = value;
            }
        }

        #endregion Properties
        /// <summary>
        /// Moves the item to a new location based on the mouse position. 
        /// </summary>
        /// <param name="x">The X coordinate of the mouse</param>
        /// <param name="y">The Y coordinate of the mouse</param>
        public void DragItem(int x, int y)
        {
            for (int a = 0; a < Handles.Count; a++)
            {
                // originalLocations holds each handle minus the mouse position at StartDrag, so
                // adding the current mouse moves every handle by the same delta before snapping.
                // Handle (100, 50) grabbed at (110, 60) is stored as (-10, -10); with the mouse at
                // (130, 60) it goes to (120, 50). StartDrag must run first, and the handle count
                // must not change in between.
                Handles[a].Location = SimulatorControl.SnapPoint(new Point(originalLocations[a].X + x, originalLocations[a].Y + y));
            }
        }

        /// <summary>
        /// Called when the item is beginning to be dragged. 
        /// </summary>
        /// <param name="x">The x coordinate of the mouse</param>
        /// <param name="y">The y coordinate of the mouse</param>
        public void StartDrag(int x, int y)
        {
            // Records offsets, not absolute positions, so DragItem needs only the current mouse
            // position.
            originalLocations = new Point[Handles.Count];
            for (int a = 0; a < Handles.Count; a++)
            {
                originalLocations[a] = new Point(Handles[a].X - x, Handles[a].Y - y);
            }
        }

        #region Virtual Functions
        /// <summary>
        /// Called to modify the locatins of an item's handles to correspond to changes in size rather than 
        /// position. 
        /// </summary>
        public virtual void AdjustSize()
        {
        }

        /// <summary>
        /// Draws the specified Graphics instance
        /// </summary>
        /// <param name="g">Target for drawing</param>
        /// <param name="region">Clipping region for drawing</param>
        public virtual void Draw(Graphics g, System.Drawing.Rectangle region)
        {
            if (ShowLabel)
            {
                // Needs at least one handle; its location is the base for custom label offsets.
                Point loc = Handles[0].Location;
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Near;
                GetTextLocation(LabelLocation, ref sf, ref loc);
                // Left, Right and Down rotate the label; other orientations draw it unrotated.
                DrawTextRotated(g, Label, Settings.LabelColorBrush, LabelFont, loc, sf, LabelOrientation);
                sf.Dispose();
            }
        }

        /// <summary>
        /// Helper function which takes a LabelLocation and figures out where it
        /// should put it given the bounds of the component
        /// </summary>
        /// <param name="originalLoc"></param>
        /// <param name="sf"></param>
        /// <param name="loc"></param>
        protected void GetTextLocation(Point originalLoc, ref StringFormat sf, ref Point loc)
        {
            // A named position has X == Int32.MaxValue and Y in 0..8, read row by row from
            // top-left (0) to bottom-right (8), or Int32.MaxValue for automatic. Any other Y
            // leaves sf and loc unchanged. These numbers must match the tables in
            // LocationConverter.
            if (originalLoc.X == Int32.MaxValue)
            {
                switch (originalLoc.Y)
                {
                    case 0:           // NW
                        sf.Alignment = StringAlignment.Far;
                        sf.LineAlignment = StringAlignment.Far;
                        loc = new Point(Bounds.Left, Bounds.Top);
                        break;
                    case 1:           // N
                        sf.Alignment = StringAlignment.Center;
                        sf.LineAlignment = StringAlignment.Far;
                        // Sides and the NE corner leave a 4 pixel gap from Bounds. The alignment
                        // is chosen so the text grows away from the item, for example Far line
                        // alignment puts the text above the point.
                        loc = new Point(Bounds.Left + Bounds.Width / 2, Bounds.Top - 4);
                        break;
                    case 2:           // NE
                        sf.Alignment = StringAlignment.Near;
                        sf.LineAlignment = StringAlignment.Far;
                        loc = new Point(Bounds.Right + 4, Bounds.Top);
                        break;
                    case 3:           // Left
                        sf.Alignment = StringAlignment.Far;
                        sf.LineAlignment = StringAlignment.Center;
                        loc = new Point(Bounds.Left - 4, Bounds.Top + Bounds.Height / 2);
                        break;
                    case 4:           // Center
                        sf.Alignment = StringAlignment.Center;
                        sf.LineAlignment = StringAlignment.Center;
                        loc = new Point(Bounds.Left + Bounds.Width / 2, Bounds.Top + Bounds.Height / 2);
                        break;
                    case 5:           // Right
                        sf.Alignment = StringAlignment.Near;
                        sf.LineAlignment = StringAlignment.Center;
                        loc = new Point(Bounds.Right + 4, Bounds.Top + Bounds.Height / 2);
                        break;
                    case 6:           // SW
                        sf.Alignment = StringAlignment.Far;
                        sf.LineAlignment = StringAlignment.Near;
                        loc = new Point(Bounds.Left, Bounds.Bottom);
                        break;
                    case 7:           // S
                        sf.Alignment = StringAlignment.Center;
                        sf.LineAlignment = StringAlignment.Near;
                        loc = new Point(Bounds.Left + Bounds.Width / 2, Bounds.Bottom + 4);
                        break;
                    case 8:           // SE
                        sf.Alignment = StringAlignment.Near;
                        sf.LineAlignment = StringAlignment.Near;
                        loc = new Point(Bounds.Right, Bounds.Bottom);
                        break;
                    case Int32.MaxValue:
                        GetAutomaticTextLocation(ref sf, ref loc);
                        break;
                }
            }
            else
            {
                // For a real offset, loc keeps its incoming value (Handles[0] when called from
                // Draw) and is shifted by LabelLocation. For example, handle (100, 50) and
                // LabelLocation (10, -20) give (110, 30).
                loc.Offset(LabelLocation);
            }
        }

        protected virtual void GetAutomaticTextLocation(ref StringFormat format, ref Point location)
        {


            // By default the label is centred on the incoming location, which is left unchanged.
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
        }


        /// <summary>
        /// Draws the pin either as a normal or inverted item
        /// </summary>
        /// <param name="g">Graphics object</param>
        /// <param name="p">
        /// Pen to be used for the normal portion of the line
        /// </param>
        /// <param name="bubblePen">Pen used to draw the bubble</param>
        /// <param name="point1">Start point for the pin</param>
        /// <param name="point2">End of the pin</param>
        /// <param name="drawBubble">
        /// Used to determine if the line should be inverted
        /// </param>
        protected void DrawPin(System.Drawing.Graphics g, System.Drawing.Pen p, System.Drawing.Pen bubblePen, System.Drawing.Point point1, System.Drawing.Point point2, bool drawBubble)
        {
            if (drawBubble)
            {
                // The bubble diameter is two thirds of the grid spacing; a spacing of 12 gives 8
                // pixels.
                float gs = Settings.GridSpacing / 1.5f;

                float x1, y1, x2, y2;
                PointF p3 = point1;
                // Pins are taken to be axis-aligned: equal Y means horizontal, and anything else
                // is drawn as vertical.
                if (point1.Y == point2.Y)               //Horiz
                {
                    if (point1.X < point2.X)            //Right
                    {
                        x1 = point1.X;
                        x2 = point1.X + gs;
                        // p3 is the far edge of the bubble, so the line starts there and does not
                        // cross the circle.
                        p3 = new PointF(point1.X + gs, point1.Y);
                    }
                    else                                //Left
                    {
                        x1 = point1.X - gs;
                        x2 = point1. X;
                        p3 = new PointF(point1.X - gs, point1.Y);
                    }
                    y1 = point1.Y - gs / 2f;
                    y2 = point1.Y + gs / 2f;

                }
                else                                   //Vert
                {
                    if (point1.Y < point2.Y)           //Down
                    {
                        y1 = point1.Y;
                        y2 = point1.Y + gs;
                        p3 = new PointF(point1.X, point1.Y + gs);
                    }
                    else                                //Up
                    {
                        y1 = point1.Y - gs;
                        y2 = point1.Y;
                        p3 = new PointF(point1.X, point1.Y - gs);
                    }
                    x1 = point1.X - gs / 2f;
                    x2 = point1.X + gs / 2f;

                }
                RectangleF r3 = RectangleF.FromLTRB(x1, y1, x2, y2);
                g.DrawEllipse(bubblePen, r3); //Draw bubble
                g.DrawLine(p, p3, point2);  //Draw line after bubble             
            }
            else
            {
                g.DrawLine(p, point1, point2);
            }
        }

        #region Simulation Community Functions

        /// <summary>
        /// Returns the Handle at the specified location
        /// </summary>
        /// <param name="location">The cursor location</param>
        /// <returns>Handle at the specifed location or null</returns>
        public virtual Handle GetHandleAtCursor(System.Drawing.Point location)
        {
            Rectangle r;
            foreach (Handle h in Handles)
            {
                // The grab area is ±6 pixels around each handle. When handles overlap, the first
                // in list order wins, and null means no handle is in range.
                r = System.Drawing.Rectangle.FromLTRB(h.Location.X - 6, h.Location.Y - 6, h.Location.X + 6, h.Location.Y + 6);
                if (r.Contains(location))
                    return h;
            }
            return null;
        }

        /// <summary>
        /// Determines if <paramref name="location"/> is waithin the bounds of the item
        /// </summary>

        /// <param name="location">Mouse location</param>
        /// <param name="g">Graphics object to test on</param>
        /// <returns>Where in an item the point falls</returns>
        /// <remarks>
        /// A point located within the bounds of an invisible object, such as <see cref="Connection"/>
        /// will return Nothing
        /// </remarks>
        public virtual HitTestResult HitTest(System.Drawing.Point location, System.Drawing.Graphics g)
        {
            HitTestResult result = HitTestResult.Nothing;

            // Intersect changes a region in place, so the test works on a copy built from the
            // region data and HitTestRegion itself stays unchanged.
            Region region = new Region(HitTestRegion.GetRegionData());

            // The bounding box rejects far points quickly. Intersecting with a 1x1 rectangle then
            // tests the exact shape, so points in gaps inside the box are not hits.
            if (region.GetBounds(g).Contains(location))
            {
                region.Intersect(new Rectangle(location, new Size(1, 1)));
                if (!region.IsEmpty(g))
                {
                    result = HitTestResult.Bounds;
                }
            }
            region.Dispose();

            // Handles are tested after the body and return at once, so a handle outranks Bounds.
            // The hit box here is 16x16 (±8), larger than the ±6 box GetHandleAtCursor uses.
            Rectangle r;
            foreach (Handle h in Handles)
            {
                r = new Rectangle(h.Location.X - 8, h.Location.Y - 8, 16, 16);
                if (r.Contains(location))
                    return HitTestResult.Handle;
            }
            return result;
        }

        /// <summary>
        /// Handles the event triggered when the item is clicked
        /// </summary>
        virtual public void OnClick()
        {

        }

        /// <summary>
        /// Called when the item changes orientation
        /// </summary>
        /// <param name="newDirection">The new direction of the Item</param>
        virtual public void Reorient(ItemOrientation newDirection)
        {
        }

        /// <summary>
        /// Gets the pin data direction for Pin p.
        /// </summary>
        /// <param name="p"></param>
        /// <returns>The direction for the Pin's data.</returns>
        public abstract Direction GetPinDataDirection(Pin p);
        
        /// <summary>
        /// Sets the default handle locations for a newly created item
        /// </summary>
        virtual public void SetDefaultHandleLocations()
        {
        }

        /// <summary>
        /// Used to make item specific changes in order to update the item's pin locations.
        /// </summary>
        public abstract void SetPinLocations();

        /// <summary>
        /// Returns an easily readable identifier for the item and its pin values
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder r = new StringBuilder();
            // Produces "<type name>; <pin> = "<value>"" with one pair for each pin.
            r.Append(this.GetType().Name);
            r.Append(";");
            foreach (Pin p in Pins)
            {
                r.AppendFormat(" {0} = \"{1}\"", p.Name, p.ValueAsString);
            }
            return r.ToString();
        }

        #endregion Simulation Community Functions

        #endregion Virtual Functions

        #region Utility Functions

        /// <summary>
        /// Gets the pen best suited to draw a wire with the specified list of states
        /// </summary>
        /// <param name="states">States to test</param>
        /// <returns>
        /// Custom <see cref="Pen"/> object for <paramref name="states"/>
        /// </returns>
        internal static System.Drawing.Pen GetStatePen(TriStateList states)
        {
            // Pens are compared by reference to the shared Settings pens. Across all bits, the
            // priority is Error > Warning > High > Low > Float, whatever order the states come in.
            // An empty list gives the float pen.
            Pen r = Settings.FloatColorPen;
            foreach (TriState s in states)
            {
                if ((r == Settings.FloatColorPen || r == Settings.LowColorPen) && s == TriState.High)
                    r = Settings.HighColorPen;
                if ((r == Settings.FloatColorPen) && s == TriState.Low)
                    r = Settings.LowColorPen;
                if (s == TriState.Error)
                    r = Settings.ErrorColorPen;
                if (s == TriState.Warning && r != Settings.ErrorColorPen)
                    r = Settings.WarningColorPen;
            }
            // Buses draw wider: 2 + log2(bit count) pixels, so 2 bits give 3 and 8 bits give 5. A
            // bus gets a new Pen, while a single bit gets the shared Settings pen itself, so
            // callers must not dispose the single-bit result.
            if (states.Count > 1)
            {
                r = new Pen(r.Color, 2 + (float)Math.Log(states.Count, 2.0));
            }
            return r;
        }

        /// <summary>
        /// Calculates the size of a word put through the simulator's standard font
        /// </summary>
        /// <param name="g">Graphics object for measuring the text</param>
        /// <param name="text">The text to measure</param>
        /// <returns>The measured size of the text</returns>
        protected static Size CalcTextSize(Graphics g, string text, ItemOrientation orientation, Font font, StringFormat sf)
        {
            // Width 0 turns off wrapping. For Left and Right the text is drawn rotated 90°, so
            // width and height are swapped.
            Size s =Size.Truncate(g.MeasureString(text, font, 0, sf));
            if (orientation == ItemOrientation.Left || orientation == ItemOrientation.Right)
            {
                int temp = s.Height;
                s.Height = s.Width;
                s.Width = temp;
            }
            return s;
        }

        /// <summary>
        /// Calculates the size of a word put through the simulator's standard font
        /// </summary>
        /// <param name="text">The text to measure</param>
        /// <returns>The measured size of the text</returns>
        protected static Size CalcTextSize(string text, Font font, ItemOrientation orientation)
        {
            // TextRenderer measures with GDI, which can differ from Graphics.MeasureString in the
            // other overload.
            Size s = System.Windows.Forms.TextRenderer.MeasureText(text, font);
            if (orientation == ItemOrientation.Left || orientation == ItemOrientation.Right)
            {
                int temp = s.Height;
                s.Height = s.Width;
                s.Width = temp;
            }
            return s;
        }




        /// <summary>
        /// Parses the string <paramref name="str"/> taken to be a number in
        /// base <paramref name="radix"/> into a <c>ulong</c> value
        /// </summary>
        /// <param name="str">String to parse</param>
        /// <param name="radix">Radix of <paramref name="str"/></param>
        /// <returns><c>ulong</c> value of <paramref name="str"/></returns>
        /// <remarks><paramref name="str"/> is case-insensitive</remarks>
        /// <exception cref="ArgumentException">
        /// Thrown if value of <paramref name="str"/> has digits larger than <paramref name="radix"/>
        /// </exception>
        protected static ulong ParseInt(string str, int radix)
        {
            // An empty string returns 0. Letters are mapped to the characters after '9', so c -
            // '0' gives the digit value: "1F" in radix 16 is 1·16 + 15 = 31.
            str = str.ToUpper(); // Make case insensitive
            ulong r = 0;

            // Go over every digit in str from most to least significant
            for (int i = 0; i < str.Length; i++)
            {
                // Adjust A-F to ‘:’-‘?’
                char c = (str[i] > '9') ? (char)(str[i] - 'A' + '9' + 1) : str[i];

                // Check if digit is in desired base
                if (c < '0' || c - '0' >= radix) throw new ArgumentException("Character must fit within radix of string");

                // Add value of digit to result
                r += (ulong)Math.Pow(radix, str.Length - i - 1) * (ulong)(c - '0');
            }
            return r;
        }


        /// <summary>
        /// Converts the value in string <paramref name="str"/> from radix <paramref name="radixFrom"/>
        /// to radix <paramref name="radixTo"/>
        /// </summary>
        /// <param name="str">Number to be converted</param>
        /// <param name="radixFrom">Radix of <paramref name="str"/></param>
        /// <param name="radixTo">Desired radix of <paramref name="str"/></param>
        /// <param name="bits">Number of bits returned string must hold</param>
        /// <returns>
        /// String value of <paramref name="str"/> in radix <paramref name="radixTo"/>
        /// </returns>
        protected static string RadixConvert(string str, int radixFrom, int radixTo, int bits)
        {
            ulong temp = ParseInt(str, radixFrom);
            // The digit count is the number of radixTo digits needed for 2^bits values. 8 bits
            // give 2 hex digits (log16 256 = 2), 3 decimal digits (log10 256 ≈ 2.41) or 8 binary
            // digits.
            return RadixIntStr(temp, radixTo, (int)Math.Ceiling(Math.Log(Math.Pow(2d, bits), radixTo)));
        }

        /// <summary>
        /// Converts the value in string <paramref name="str"/> from radix <paramref name="radixFrom"/>
        /// to radix <paramref name="radixTo"/>
        /// </summary>
        /// <param name="str">Number to be converted</param>
        /// <param name="radixFrom">Radix of <paramref name="str"/></param>
        /// <param name="radixTo">Desired radix of <paramref name="str"/></param>
        /// <returns>
        /// String value of <paramref name="str"/> in radix <paramref name="radixTo"/>
        /// </returns>
        protected static string RadixConvert(string str, int radixFrom, int radixTo)
        {
            ulong temp = ParseInt(str, radixFrom);
            return RadixIntStr(temp, radixTo);
        }

        /// <summary>
        /// Converts <paramref name="n"/> to a string in radix, <paramref name="radix"/>
        /// </summary>
        /// <param name="n">Number to be convertend</param>
        /// <param name="radix">Destination radix</param>
        /// <returns>String value of <paramref name="n"/> in radix <paramref name="radix"/></returns>
        protected static string RadixIntStr(ulong n, int radix)
        {
            StringBuilder sb = new StringBuilder();

            // Make at lease one loop executation
            do
            {
                char c = (char)('0' + n % (ulong)radix); // Get ones position digit

                // Convert values 10 and up
                c = (c > '9') ? (char)(c - '9' - 1 + 'A') : c;

                // Insert new digit before already created digits
                sb.Insert(0, c);

                // Go down an order of magnitude
                n /= (ulong)radix;
            } while (n != 0);

            return sb.ToString();
        }

        /// <summary>
        /// Converts <paramref name="n"/> to a string in radix, <paramref name="radix"/>
        /// with at least <paramref name="digits"/> digits
        /// </summary>
        /// <param name="n">Number to be convertend</param>
        /// <param name="radix">Destination radix</param>
        /// <param name="digits">Minimum number of digits result should have</param>
        /// <returns>String value of <paramref name="n"/> in radix <paramref name="radix"/></returns>
        protected static string RadixIntStr(ulong n, int radix, int digits)
        {
            StringBuilder sb = new StringBuilder();

            // Writes exactly `digits` digits. Smaller values are padded with leading zeros (5 in
            // radix 2 with 4 digits is "0101"). Higher digits are dropped (300 = 0x12C with 2
            // digits is "2C"). A count of zero or less gives an empty string.
            while (digits-- > 0)
            {
                char c = (char)('0' + n % (ulong)radix); // Get ones position digit

                // Convert values 10 and up
                c = (c > '9') ? (char)(c - '9' - 1 + 'A') : c;

                // Insert new digit before already created digits
                sb.Insert(0, c);

                // Go down an order of magnitude
                n /= (ulong)radix;
            }

            return sb.ToString();
        }


        /// <summary>
        /// Draws the text <paramref name="text"/> rotated according to <paramref name="orientation"/>
        /// </summary>
        /// <param name="g">Graphics object</param>
        /// <param name="text">Text to draw</param>
        /// <param name="brush">Brash to color text with</param>
        /// <param name="font">Font to be used for drawing operation</param>
        /// <param name="loc">Intended location</param>
        /// <param name="orientation">Desired <see cref="ItemOrientation"/> of <paramref name="text"/></param>
        /// <remarks>
        /// For example, if the <paramref name="text"/> is meant to be centered at ( 30, 40 ), the 
        /// text string will be centered at the desired spot
        /// </remarks>
        protected void DrawTextRotated(Graphics g, string text, Brush brush, Font font, Point loc, StringFormat stringFormat, ItemOrientation orientation)
        {
            // Clone the format so the alignment swaps below never change the caller's
            // StringFormat.
            StringFormat sf = (StringFormat)stringFormat.Clone();
            System.Drawing.Drawing2D.GraphicsState gs = g.Save();
            System.Drawing.Drawing2D.Matrix m = new System.Drawing.Drawing2D.Matrix();
            StringAlignment temp;
            // Once the graphics are rotated, the format's horizontal axis runs along another
            // screen axis. Alignment and line alignment are swapped or mirrored so the same side
            // of the text stays anchored at loc on screen. Up, and any other value, leaves the
            // format and matrix unchanged.
            switch (orientation)
            {
                case ItemOrientation.Left:
                    temp = sf.LineAlignment;
                    sf.LineAlignment = sf.Alignment;
                    if (temp == StringAlignment.Near)
                        temp = StringAlignment.Far;
                    else if (temp == StringAlignment.Far)
                        temp = StringAlignment.Near;
                    sf.Alignment = temp;

                    m.Rotate(270);
                    break;
                case ItemOrientation.Right:
                    temp = sf.Alignment;
                    sf.Alignment = sf.LineAlignment;
                    if (temp == StringAlignment.Near)
                        temp = StringAlignment.Far;
                    else if (temp == StringAlignment.Far)
                        temp = StringAlignment.Near;
                    sf.LineAlignment = temp;


                    m.Rotate(90);
                    break;
                case ItemOrientation.Down:
                    if (sf.LineAlignment == StringAlignment.Far)
                        sf.LineAlignment = StringAlignment.Near;
                    else if (sf.LineAlignment == StringAlignment.Near)
                        sf.LineAlignment = StringAlignment.Far;

                    if (sf.Alignment == StringAlignment.Far)
                        sf.Alignment = StringAlignment.Near;
                    else if (sf.Alignment == StringAlignment.Near)
                        sf.Alignment = StringAlignment.Far;

                    m.Rotate(180);
                    break;
            }
            Point[] p = new Point[] { loc };
            g.MultiplyTransform(m);
            // The rotation turns about the origin, so loc is moved by the inverse rotation first;
            // applying the rotation then returns it to loc. With Right (90°), (30, 40) becomes
            // (40, -30), which the rotated graphics draw at (30, 40). VectorTransformPoints is
            // enough because the matrix holds no translation.
            m.Invert();
            m.VectorTransformPoints(p);

            g.DrawString(text, font, brush, p[0], sf);
            sf.Dispose();
            m.Dispose();

            // Restoring the saved state undoes the rotation for later drawing on g.
            g.Restore(gs);
        }

        #endregion Utility Functions

        #region Event Raising Methods

        /// <summary>
        ///  This event is triggered when the item changes bit width
        /// </summary>
        protected void OnBitWidthChanged()
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a NullReferenceException.
            EventHandler h = BitWidthChanged;
            if (h != null)
            {
                h(this, new EventArgs());
            }
        }

        /// <summary>
        /// This Event is triggered if the description is changed
        /// </summary>
        protected void OnDescriptionChanged()
        {
            EventHandler h = DescriptionChanged;
            if (h != null)
            {
                h(this, new EventArgs());
            }
        }



        /// <summary>
        /// Raises the <see cref="LabelChanged"/> event
        /// </summary>
        protected void OnLabelChanged()
        {
            EventHandler h = LabelChanged;
            if (h != null)
            {
                h(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="LabelFontChanged"/> event
        /// </summary>
        protected void OnLabelFontChanged()
        {
            EventHandler h = LabelFontChanged;
            if (h != null)
            {
                h(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="LabelLocationChanged"/> event
        /// </summary>
        protected void OnLabelLocationChanged()
        {
            EventHandler h = LabelLocationChanged;
            if (h != null)
            {
                h(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="LabelOrientationChanged"/> event
        /// </summary>
        protected void OnLabelOrientationChanged()
        {
            EventHandler h = LabelOrientationChanged;
            if (h != null)
            {
                h(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="OrientationChanged"/> event
        /// </summary>
        protected void OnOrientationChanged()
        {
            EventHandler h = OrientationChanged;
            if (h != null)
            {
                h(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="ShowLabelChanged"/> event
        /// </summary>
        protected void OnShowLabelChanged()
        {
            EventHandler h = ShowLabelChanged;
            if (h != null)
            {
                h(this, new EventArgs());
            }
        }

        #endregion Event Raising Methods

        #region Abstract Methods
        /// <summary>
        /// Defines the bounds of the item
        /// </summary>
        public abstract void CalculateBounds();

        /// <summary>
        /// Creates a deep copy of the CircuitItem inherited object
        /// </summary>
        /// <returns>A deep copy of the item</returns>
        public abstract object Clone();

        /// <summary>
        /// Handles the manipulation of the Pin's input and output values as the state of 
        /// the simulation changes
        /// </summary>
        public abstract void Evaluate();
        #endregion Abstract Methods

        /// <summary>
        /// Gets the angle of a line through points <paramref name="p1"/> and <paramref name="p2"/>
        /// </summary>
        /// <param name="p1">One point on the line</param>
        /// <param name="p2">Another point on the line</param>
        /// <returns>Angle of slope given points</returns>
        protected double GetAngle(Point p1, Point p2)
        {
            int m = p2.X - p1.X;    // Δx
            int n = p2.Y - p1.Y;    // Δy

            // The result is in radians in (-π, π]. Screen Y grows downward, so positive angles
            // turn clockwise; (0,0) to (0,5) gives π/2, and coincident points give 0.
            return Math.Atan2(n, m);
        }

        /// <summary>
        /// Clones the values of properties all CircuitItems should have set in cloning
        /// </summary>
        /// <param name="ret">Newly created object</param>
        /// <remarks>
        /// Sets:
        ///  * BitWidth
        ///  * Description
        ///  * Label
        ///  * LabelFont
        ///  * LabelLocation
        ///  * LabelOrientation
        ///  *  Orientation
        /// </remarks>
        protected virtual void CloneTo(CircuitItem ret)
        {
            // BitWidth is copied first, through the setter, so the clone's first pin is resized
            // and BitWidthChanged is raised on the clone. Setting Orientation also recalculates
            // the clone's bounds.
            ret.BitWidth = BitWidth;
            ret.Description = Description;
            ret.Label = Label;
            ret.LabelFont = LabelFont;
            ret.LabelLocation = LabelLocation;
            ret.LabelOrientation = LabelOrientation;
            ret.Orientation = Orientation;
            ret.ShowLabel = ShowLabel;

            // Handle locations are copied relative to Handles[1], so the clone's second handle
            // sits at the origin. This needs at least two handles on this item and at least
            // ret.Handles.Count handles in all.
            Point offset = Handles[1].Location; // Offset origin to handle1
            for (int i = 0; i < ret.Handles.Count; ++i)
            {
                ret.Handles[i].Location = new Point(Handles[i].X - offset.X,
                                                    Handles[i].Y - offset.Y);
            }
        }

        /// <summary>
        /// Calls CalculateBounds on all the CircuitItem's Handles' ItemChanged events
        /// </summary>
        private void Handles_ItemChanged(object sender, EventArgs e)
        {
            CalculateBounds();
        }

        protected override object GetService(Type serviceType)
        {
            // Only the filter service is provided, as a new instance on each call; every other
            // service request returns null.
            if (serviceType == typeof(ITypeDescriptorFilterService))
            {
                return new ExpandPinsFilterService(this);
            }
            else
                return null;
        }

        /// <summary>
        /// A minimal site that gives each item a Name (mapped to Tag) and a service provider
        /// outside any designer. It has no container and never reports design mode.
        /// </summary>
        private class SimulatorSite : ISite, IServiceProvider
        {
            private CircuitItem _component;

            /// <summary>
            /// Initializes a new instance of the <see cref="SimulatorSite"/> class.
            /// </summary>
            public SimulatorSite(CircuitItem component)
            {
                _component = component;
            }

            #region ISite Members
            public System.ComponentModel.IComponent Component
            {
                get
                {
                    return _component;
                }
            }

            public System.ComponentModel.IContainer Container
            {
                get
                {
                    return null;
                }
            }

            public bool DesignMode
            {
                get
                {
                    return false;
                }
            }

            public string Name
            {
                get
                {
                    return _component.Tag;
                }
                set
                {
                    _component.Tag = value;
                }
            }
            #endregion ISite Members
            #region IServiceProvider Members

            object IServiceProvider.GetService(Type serviceType)
            {
                return _component.GetService(serviceType);
            }

            #endregion IServiceProvider Members
        }

        /// <summary>
        /// Converter allowing user to specify labelLocation via location
        /// </summary>
        private class LocationConverter : PointConverter
        {

            public const string SpecialBottomCenter = "[Bottom Center]";
            public const string SpecialBottomLeft = "[Bottom Left]";
            public const string SpecialBottomRight = "[Bottom Right]";
            public const string SpecialMiddleCenter = "[Middle Center]";
            public const string SpecialMiddleLeft = "[Middle Left]";
            public const string SpecialMiddleRight = "[Middle Right]";
            public const string SpecialTopCenter = "[Top Center]";
            public const string SpecialTopLeft = "[Top Left]";
            public const string SpecialTopRight = "[Top Right]";
            public const string SpecialAuto = "(Automatic)";

            /// <summary>
            /// Keys are the names shown in the property grid; values are the sentinel points
            /// GetTextLocation understands.
            /// </summary>
            private Dictionary<string, Point> SpecialValues = new Dictionary<string, Point>
            {
            {SpecialTopLeft, new Point(Int32.MaxValue, 0)},
            {SpecialTopCenter, new Point(Int32.MaxValue, 1)},
            {SpecialTopRight, new Point(Int32.MaxValue, 2)},

            {SpecialMiddleLeft, new Point(Int32.MaxValue, 3)},
            {SpecialMiddleCenter, new Point(Int32.MaxValue, 4)},
            {SpecialMiddleRight, new Point(Int32.MaxValue, 5)},

            {SpecialBottomLeft, new Point(Int32.MaxValue, 6)},
            {SpecialBottomCenter, new Point(Int32.MaxValue, 7)},
            {SpecialBottomRight, new Point(Int32.MaxValue, 8)},
            {SpecialAuto, new Point(Int32.MaxValue, Int32.MaxValue)},
            };

            /// <summary>
            /// Keyed by the Y of a sentinel point and used to turn it back into its name.
            /// </summary>
            private Dictionary<int, string> SpecialNames = new Dictionary<int, string>
            {
            {0, SpecialTopLeft},
            {1, SpecialTopCenter},
            {2, SpecialTopRight},

            {3 , SpecialMiddleLeft},
            {4, SpecialMiddleCenter},
            {5, SpecialMiddleRight},

            {6, SpecialBottomLeft},
            {7, SpecialBottomCenter},
            {8, SpecialBottomRight},
            {Int32.MaxValue, SpecialAuto},
            };


            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                //Convert from string values in the strings list
                if (sourceType == typeof(string))
                    return true;
                return base.CanConvertFrom(context, sourceType);
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(string))
                    return true;
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                if (value is string)
                {
                    if (SpecialValues.ContainsKey(value as string))
                        return SpecialValues[value as string];
                }
                // Any other string is parsed by PointConverter as an ordinary "x, y" point.
                return base.ConvertFrom(context, culture, value);
            }

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    Point p = (Point)value;
                    if (p.X == Int32.MaxValue)
                    {
                        // A sentinel point whose Y is not in the table throws
                        // KeyNotFoundException.
                        return SpecialNames[p.Y];
                    }
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }

            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                // If this is a special point, don't show its subordinates
                if (((Point)value).X == Int32.MaxValue)
                    return null;

                return base.GetProperties(context, value, attributes);
            }

            /// <summary>
            /// With several items selected, the X and Y sub-properties appear if at least one item
            /// has a real offset.
            /// </summary>
            public override bool GetPropertiesSupported(ITypeDescriptorContext context)
            {
                if (context.Instance is CircuitItem) //Single Selection
                {
                    if ((context.Instance as CircuitItem).LabelLocation.X == Int32.MaxValue)//If special values, no properties
                        return false;
                }
                else if (context.Instance is Array)  //Multiple selection
                {
                    CircuitItem[] items = context.Instance as CircuitItem[];
                    foreach (CircuitItem c in items)
                    {
                        if (c.LabelLocation.X != Int32.MaxValue) //At least one is an actual Location
                            return base.GetPropertiesSupported(context);
                    }
                    //None are actual locations
                    return false;
                }
                return base.GetPropertiesSupported(context);
            }

        }

        private class LocationEditor : System.Drawing.Design.UITypeEditor
        {
            public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                LabelLocationEditor c = new LabelLocationEditor();
                c.Service = service;
                c.Value = (Point)value;

                // DropDownControl blocks until the drop-down closes, so c.Value holds the user's
                // choice afterwards.
                service.DropDownControl(c);

                return c.Value;
            }

            public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
            {
                return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
            }
        }

        public class ExpandPinsFilterService : ITypeDescriptorFilterService
        {
            protected CircuitItem _component;
            /// <summary>
            /// Read from the application's diagnostics switch configuration; the default is off.
            /// </summary>
            private BooleanSwitch showPinValues = new BooleanSwitch("ShowPinValues", "Set to true if pin values should be displayed", "false");

            public ExpandPinsFilterService( CircuitItem component)
            {
                _component = component;
            }
            #region ITypeDescriptorFilterService Members

            public virtual bool FilterAttributes(System.ComponentModel.IComponent component, System.Collections.IDictionary attributes)
            {
                return true;
            }

            public virtual bool FilterEvents(System.ComponentModel.IComponent component, System.Collections.IDictionary events)
            {
                return true;
            }

            public virtual bool FilterProperties(System.ComponentModel.IComponent component, System.Collections.IDictionary properties)
            {
                // With the ShowPinValues switch off, properties pass through unchanged. With it
                // on, each pin gets a "Pin <name>" entry and Tag is shown under Debugging.
                // Returning false tells the type descriptor not to cache the filtered set, so it
                // asks again each time.
                if (showPinValues.Enabled)
                {
                    foreach (Pin p in _component.Pins)
                    {
                        // IDictionary.Add throws on a duplicate key, so two pins with the same
                        // name make this fail.
                        properties.Add("Pin " + p.Name, new PinDescriptor(p, p.Name));
                    }

                    // Tag is hidden by [Browsable(false)] on the class; this replaces its
                    // descriptor with a browsable one only while debugging is on.
                    properties["Tag"] = TypeDescriptor.CreateProperty(typeof(CircuitItem), "Tag", typeof(string),
                                                                new Attribute[] {new BrowsableAttribute(true),
                                                                                 new CategoryAttribute("Debugging"),
                                                                                 new DescriptionAttribute("An identifier used to aid in debugging the simulation")});

                    return false;
                }
                else
                    return true;
            }

            #endregion ITypeDescriptorFilterService Members
            private class PinDescriptor : PropertyDescriptor
            {
                private Pin _pin;


                public PinDescriptor(Pin pin, string name)
                    : base(name, new Attribute[] { new CategoryAttribute("Debugging"), new DescriptionAttribute("Values held by Pin " + pin.Name) })
                {
                    _pin = pin;
                }

                #region Overridden PropertyDescriptor Methods
                public override Type ComponentType
                {
                    get
                    {
                        return typeof(CircuitItem);
                    }
                }

                public override bool IsReadOnly
                {
                    get
                    {
                        return false;
                    }
                }

                public override Type PropertyType
                {
                    get
                    {
                        return typeof(long);
                    }
                }

                public override bool CanResetValue(object component)
                {
                    return true;
                }

                public override object GetValue(object component)
                {
                    return _pin.ValueAsString;
                }

                public override void ResetValue(object component)
                {
                    // Clears every bit to zero and keeps the pin's current width.
                    _pin.Values = TriStateList.GetStateArray(_pin.Values.Count, 0);
                }

                public override void SetValue(object component, object value)
                {
                    // The value must be a boxed long, or the unboxing cast throws
                    // InvalidCastException.
                    _pin.Values = TriStateList.GetStateArray(_pin.Values.Count, (long)value);
                }

                public override bool ShouldSerializeValue(object component)
                {
                    // Pin values are never written out by component serialization.
                    return false;
                }
                #endregion Overridden PropertyDescriptor Methods
            }
        }
    }
}
