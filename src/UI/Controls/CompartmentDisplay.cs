/*
 * Draws one compartment as a circle with its exported name and a smaller sink circle at one of
 * four positions, joined to it by an arrow. Presses on those shapes become Click, SinkClick and
 * ArrowClick. AdjustRegion lays the shapes out around the origin, shifts them by MiddleOffset,
 * sizes the control to their bounds and clips it to them. Painting and GetZone both rely on that
 * MiddleOffset and on the sizes in effect when the region was last rebuilt. The background pass
 * paints the circles and arrow, and the paint pass draws the label, focus cue and selection ring
 * over them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
    public sealed class CompartmentDisplay : UserControl
    {
        /// <summary>
        /// Raised when a press and its release both land on the sink circle, or when S is typed.
        /// </summary>
        public event EventHandler SinkClick;

        /// <summary>
        /// Raised when a press and its release both land inside the region but on neither circle,
        /// that is on the arrow band.
        /// </summary>
        public event EventHandler ArrowClick;

        /// <summary>
        /// Zone that GetZone returned at the last mouse press. OnMouseUp compares it with the
        /// release zone and clears it after a match, so a drag from one shape to another raises
        /// nothing.
        /// </summary>
        private int? mouseDownZone;

        /// <summary>
        /// Distance from the compartment centre to the sink centre. It runs along the axis for
        /// Right, Left and Top, and along the diagonal, scaled by 0.707 per axis, for LowerRight.
        /// The CompartmentSize setter overwrites the initial 44.
        /// </summary>
        private int sinkOffset = 44, compartmentSize;

        private bool selected, active = true;

        [Browsable(false)]
        private Compartment myCompartment = null;

        private SinkLocation sinkLocation;

        /// <summary>
        /// The shapes in control coordinates as built by AdjustRegion. It is null until
        /// AdjustRegion first runs, and until then the mouse-move handler leaves the cursor alone.
        /// </summary>
        private GraphicsPath path;

        /// <summary>
        /// Each property is given the value of its own DefaultValue attribute, so designer defaults
        /// and start values agree. CompartmentSize comes last because its setter rebuilds the
        /// region, which then uses the sink location already set.
        /// </summary>
        public CompartmentDisplay()
        {
            ActiveColor = (Color)(typeof(CompartmentDisplay).GetProperty("ActiveColor").GetCustomAttributes(typeof(DefaultValueAttribute), false)[0] as DefaultValueAttribute).Value;
            ActiveSinkColor = (Color)(typeof(CompartmentDisplay).GetProperty("ActiveSinkColor").GetCustomAttributes(typeof(DefaultValueAttribute), false)[0] as DefaultValueAttribute).Value;
            InactiveColor = (Color)(typeof(CompartmentDisplay).GetProperty("InactiveColor").GetCustomAttributes(typeof(DefaultValueAttribute), false)[0] as DefaultValueAttribute).Value;
            ActiveSinkInactiveColor = (Color)(typeof(CompartmentDisplay).GetProperty("ActiveSinkInactiveColor").GetCustomAttributes(typeof(DefaultValueAttribute), false)[0] as DefaultValueAttribute).Value;
            BorderColor = (Color)(typeof(CompartmentDisplay).GetProperty("BorderColor").GetCustomAttributes(typeof(DefaultValueAttribute), false)[0] as DefaultValueAttribute).Value;
            SelectionBorderColor = (Color)(typeof(CompartmentDisplay).GetProperty("SelectionBorderColor").GetCustomAttributes(typeof(DefaultValueAttribute), false)[0] as DefaultValueAttribute).Value;
            SinkLocation = (SinkLocation)(typeof(CompartmentDisplay).GetProperty("SinkLocation").GetCustomAttributes(typeof(DefaultValueAttribute), false)[0] as DefaultValueAttribute).Value;
            CompartmentSize = (int)(typeof(CompartmentDisplay).GetProperty("CompartmentSize").GetCustomAttributes(typeof(DefaultValueAttribute), false)[0] as DefaultValueAttribute).Value;
            DoubleBuffered = true;

            // With the standard click off, the base class raises no Click on release, and
            // OnMouseUp raises it for the compartment circle only. Selectable lets the control
            // take focus for the keyboard handling below.
            SetStyle(ControlStyles.StandardClick, false);
            SetStyle(ControlStyles.FixedWidth | ControlStyles.FixedHeight | ControlStyles.Selectable, true);
            MouseMove += CompartmentDisplay_MouseMove;
        }

        /// <summary>
        /// The sink location is written to the field, which skips the setter's rebuild, and the
        /// region is then rebuilt once explicitly.
        /// </summary>
        public CompartmentDisplay(Compartment c, SinkLocation sinkLocation) : this()
        {
            this.sinkLocation = sinkLocation;
            Compartment = c;
            AdjustRegion();
        }

        private void CompartmentDisplay_MouseMove(object sender, MouseEventArgs e)
        {
            // The path is already shifted into control coordinates, so the mouse location is
            // tested directly. Its winding fill keeps the overlaps of band and circles inside.
            if (path != null)
                Cursor = path.IsVisible(e.Location) ? Cursors.Hand : Cursors.Default;
        }

        [DefaultValue(typeof(Color), "130, 200, 220")]
        public Color ActiveColor { get; set; }

        [DefaultValue(typeof(Color), "Control")]
        public Color InactiveColor { get; set; }

        [DefaultValue(typeof(Color), "0, 160, 190")]
        public Color ActiveSinkColor { get; set; }

        [DefaultValue(typeof(Color), "98, 100, 105")]
        public Color ActiveSinkInactiveColor { get; set; }

        [DefaultValue(typeof(Color), "98, 100, 105")]
        public Color BorderColor { get; set; }

        [DefaultValue(typeof(Color), "0, 0, 128")]
        public Color SelectionBorderColor { get; set; }

        [DefaultValue(false)]
        public bool IsRootNode { get; set; }

        /// <summary>
        /// Setting only repaints; the selection ring itself is drawn in OnPaint.
        /// </summary>
        [Browsable(false)]
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Setting the size also sets SinkOffset to the same value and resizes the control to its
        /// shapes. For 64: SinkSize 32, a circle 68 px across with its margin and the sink 64 px
        /// from its centre.
        /// </summary>
        [DefaultValue(64)]
        public int CompartmentSize
        {
            get
            {
                return compartmentSize;
            }
            set
            {
                compartmentSize = value;
                // The backing field is written directly so the SinkOffset setter does not rebuild
                // the region twice.
                sinkOffset = value;
                AdjustRegion();
                Invalidate();
            }
        }

        public Compartment Compartment
        {
            get => myCompartment;
            set
            {
                // The handler is moved from the previous compartment, so a replaced compartment no
                // longer invalidates this control and a reassigned one holds it once.
                if (myCompartment != null)
                    myCompartment.PropertyChanged -= MyCompartment_PropertyChanged;
                myCompartment = value;
                if (value != null)
                    value.PropertyChanged += MyCompartment_PropertyChanged;
            }
        }

        private void MyCompartment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of ExportedName, the label text, triggers a repaint; other property
            // changes on the compartment do not.
            if (e.PropertyName.Equals("ExportedName", StringComparison.InvariantCulture))
                Invalidate();
        }

        [DefaultValue(SinkLocation.LowerRight)]
        public SinkLocation SinkLocation
        {
            get
            {
                return sinkLocation;
            }
            set
            {
                // An unchanged value skips the rebuild and repaint.
                if (value != sinkLocation)
                {
                    sinkLocation = value;
                    AdjustRegion();
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool SinkEnabled
        {
            get
            {
                // With no compartment the sink counts as enabled, but the setter needs a
                // compartment assigned.
                return Compartment?.HasSink ?? true;
            }
            set
            {
                if (value != Compartment.HasSink)
                {
                    Compartment.HasSink = value;
                    AdjustRegion();
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public int SinkOffset
        {
            get
            {
                return sinkOffset;
            }
            // A change rebuilds the region and the control size; an equal value is ignored.
            set
            {
                if (value != sinkOffset)
                {
                    sinkOffset = value;
                    AdjustRegion();
                    Invalidate();
                }
            }
        }


        [DefaultValue(true)]
        public bool Active
        {
            get
            {
                return active;
            }
            // Picks between the active and inactive colour sets in OnPaintBackground; only a real
            // change repaints.
            set
            {
                if (value != active)
                {
                    active = value;
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public float SinkSize
        {
            // Not stored: always half of CompartmentSize, so the sink diameter follows every size
            // change.
            get
            {
                return CompartmentSize / 2f;
            }
        }

        /// <summary>
        /// The compartment centre in control coordinates, set by AdjustRegion to minus the top-left
        /// corner of the shapes' bounds. Every drawing call and hit test is offset by it.
        /// </summary>
        [Browsable(false)]
        public PointF MiddleOffset { get; private set; }

        public override string ToString()
        {
            // Falls back to the base text when there is no compartment or its name is blank.
            return (Compartment != null && !string.IsNullOrWhiteSpace(Compartment.Name)) ? Compartment.Name : base.ToString();
        }

        /// <summary>
        /// Rebuilds the centre point, the size and the clipping region from the sink position and
        /// offset. The region is the compartment, sink and arrow shapes, each padded by 2 px, so the
        /// control is not clickable or painted outside them. Mono uses the region only to clip the
        /// painting and keeps the control's window rectangular, hiding what lies below it, so the
        /// control is also sized to the bounds of the shapes.
        /// </summary>
        private void AdjustRegion()
        {
            // The shapes are laid out around the origin first, then moved into the control.
            MiddleOffset = PointF.Empty;
            // The winding rule makes overlapping figures count as inside when the path itself is
            // hit-tested for the cursor.
            path = new GraphicsPath { FillMode = FillMode.Winding };
            switch (SinkLocation)
            {
                case SinkLocation.LowerRight:
                    // A diagonal band runs from the centre towards the sink. The sink circle
                    // around its centre, at 0.707 × SinkOffset on each axis, gets 2 px of margin
                    // on every side.
                    path.AddPolygon(new PointF[] { new PointF(MiddleOffset.X - 6, MiddleOffset.Y), new PointF(MiddleOffset.X, MiddleOffset.Y - 6), new PointF(MiddleOffset.X + SinkOffset * 0.7f, MiddleOffset.Y + SinkOffset * 0.707F - 6), new PointF(MiddleOffset.X + SinkOffset * 0.7f - 6, MiddleOffset.Y + SinkOffset * 0.707F) });
                    path.AddEllipse(MiddleOffset.X + 0.707F * SinkOffset - SinkSize * 0.5F - 2, MiddleOffset.Y + 0.707F * SinkOffset - SinkSize * 0.5F - 2, SinkSize + 4, SinkSize + 4);
                    break;
                case SinkLocation.Top:
                    // For size 64 and offset 64, SinkSize is 32. The gap between the compartment
                    // edge at 32 and the sink edge at 48 is 16, so the 10 px wide band fills y
                    // from −48 to −32.
                    float distanceRectToCompartment = SinkOffset - 0.5f * (CompartmentSize + SinkSize), distanceCenterToEdgeOfCompartment = 0.5F * CompartmentSize;
                    path.AddRectangle(new RectangleF(MiddleOffset.X - 5, MiddleOffset.Y - distanceCenterToEdgeOfCompartment - distanceRectToCompartment, 10, distanceRectToCompartment));
                    path.AddEllipse(MiddleOffset.X - SinkSize * 0.5F - 2, MiddleOffset.Y - SinkOffset - SinkSize * 0.5F - 2, SinkSize + 4, SinkSize + 4);
                    break;
                case SinkLocation.Right:
                    distanceRectToCompartment = SinkOffset - 0.5f * (CompartmentSize + SinkSize);
                    distanceCenterToEdgeOfCompartment = 0.5F * CompartmentSize;
                    // The band starts at the compartment's right edge and spans the gap up to the
                    // sink's left edge.
                    path.AddRectangle(new RectangleF(MiddleOffset.X + distanceCenterToEdgeOfCompartment, MiddleOffset.Y - 5, distanceRectToCompartment, 10));
                    path.AddEllipse(MiddleOffset.X + SinkOffset - SinkSize * 0.5F - 2, MiddleOffset.Y - SinkSize * 0.5F - 2, SinkSize + 4, SinkSize + 4);
                    break;
                case SinkLocation.Left:
                    distanceRectToCompartment = SinkOffset - 0.5f * (CompartmentSize + SinkSize);
                    // The band's left edge is −(CompartmentSize/2 + gap), so it ends at the
                    // compartment's left edge; for size 64 that is −48 with a width of 16.
                    float rectangleX = -0.5f * (CompartmentSize + 2 * distanceRectToCompartment);
                    path.AddRectangle(new RectangleF(MiddleOffset.X + rectangleX, MiddleOffset.Y - 5, distanceRectToCompartment, 10));
                    path.AddEllipse(MiddleOffset.X - SinkOffset - SinkSize * 0.5F - 2, MiddleOffset.Y - SinkSize * 0.5F - 2, SinkSize + 4, SinkSize + 4);
                    break;
            }
            // The compartment circle is added last for every sink location, with the same 2 px
            // margin.
            path.AddEllipse(MiddleOffset.X - CompartmentSize * 0.5F - 2, MiddleOffset.Y - CompartmentSize * 0.5F - 2, CompartmentSize + 4, CompartmentSize + 4);
            var bounds = path.GetBounds();
            // For Right at size 64 the bounds run from −34 to 82 in x and from −34 to 34 in y.
            // MiddleOffset becomes (34, 34) and the control 116 × 68.
            MiddleOffset = new PointF(-bounds.X, -bounds.Y);
            using (var shift = new Matrix())
            {
                shift.Translate(MiddleOffset.X, MiddleOffset.Y);
                path.Transform(shift);
            }

            // Ceiling keeps fractional bounds, such as those from the 0.707 diagonal, from being
            // cut off.
            Size = Size.Ceiling(bounds.Size);
            // The figures are joined one by one: libgdiplus fills a region from several figures
            // by the alternate rule whatever the fill mode, which would cut the band out of the
            // circle.
            var region = new Region();
            // A new Region starts out infinite, so it is emptied before the figures are added.
            region.MakeEmpty();
            using (var figures = new GraphicsPathIterator(path))
            {
                var figure = new GraphicsPath();
                // NextSubpath copies the next figure into the given path and returns 0 once none
                // are left; a fresh path is taken for each figure.
                while (figures.NextSubpath(figure, out _) > 0)
                {
                    region.Union(figure);
                    figure = new GraphicsPath();
                }
            }

            Region = region;
        }

        /// <summary>
        /// Returns 0 for the compartment circle, 1 for the sink circle, 2 for anything else
        /// inside the region, which in practice is the arrow, and 3 outside the region, where Mono
        /// still reports the mouse. The sink is tested at its drawn position for each SinkLocation.
        /// </summary>
        private int GetZone(float x, float y)
        {
            // The region is in control coordinates, so this test runs before the shift to the
            // centre. A point outside it is zone 3, which OnMouseUp ignores.
            if (!Region.IsVisible(x, y))
                return 3;
            x -= MiddleOffset.X;
            y -= MiddleOffset.Y;
            // The point is in the compartment circle when its squared distance is at most the
            // squared radius; for size 64 that is within 32 px of the centre. The compartment wins
            // where it overlaps the sink or band.
            if (x * x + y * y <= 0.25F * compartmentSize * compartmentSize)
                return 0;
            // The sink centre is subtracted per location: (offset, 0) for Right, (−offset, 0) for
            // Left, (0.707, 0.707) × offset for LowerRight and (0, −offset) for Top. For Right at
            // size 64, a point 64 px right of the centre gives (0, 0) and so zone 1.
            float sinkX = x - (SinkLocation == SinkLocation.Right ? 1 : SinkLocation == SinkLocation.Left ? -1 : SinkLocation == SinkLocation.LowerRight ? 0.707F : 0) * sinkOffset;
            float sinkY = y - (SinkLocation == SinkLocation.LowerRight ? 0.707F : SinkLocation == SinkLocation.Top ? -1 : 0) * sinkOffset;
            // SinkSize is a diameter, so 0.25 × SinkSize² is the squared radius; the 2 px region
            // margin around the sink falls into zone 2.
            if (sinkX * sinkX + sinkY * sinkY <= 0.25 * Math.Pow(SinkSize, 2))
                return 1;
            return 2;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // An active compartment's colour goes through UIUtils.Greyify with the disabled state;
            // an inactive one uses InactiveColor as it is.
            SolidBrush brush = new SolidBrush(Active ? UIUtils.Greyify(ActiveColor, !Enabled) : InactiveColor);
            Pen pen = new Pen(BorderColor, 1);
            g.FillEllipse(brush, MiddleOffset.X - CompartmentSize * 0.5F, MiddleOffset.Y - CompartmentSize * 0.5F, CompartmentSize, CompartmentSize);
            g.DrawEllipse(pen, MiddleOffset.X - CompartmentSize * 0.5F, MiddleOffset.Y - CompartmentSize * 0.5F, CompartmentSize, CompartmentSize);
            brush.Dispose();
            // A disabled sink is filled with InactiveColor whatever Active is; otherwise Active
            // picks between the two sink colours.
            SolidBrush sinkBrush = new SolidBrush(SinkEnabled ? UIUtils.Greyify(Active ? ActiveSinkColor : ActiveSinkInactiveColor, !Enabled) : InactiveColor);
            switch (SinkLocation)
            {
                case SinkLocation.LowerRight:
                    g.FillEllipse(sinkBrush, MiddleOffset.X + 0.707F * SinkOffset - SinkSize * 0.5F, MiddleOffset.Y + 0.707F * SinkOffset - SinkSize * 0.5F, SinkSize, SinkSize);
                    g.DrawEllipse(pen, MiddleOffset.X + 0.707F * SinkOffset - SinkSize * 0.5F, MiddleOffset.Y + 0.707F * SinkOffset - SinkSize * 0.5F, SinkSize, SinkSize);
                    float lineX, lineY, originX, originY;
                    // The arrow ends on the sink's rim at 45°, which is the sink centre minus its
                    // radius times 0.707, or 0.3536 × SinkSize on each axis. The origin is found
                    // on the compartment rim the same way.
                    lineX = MiddleOffset.X + 0.707F * SinkOffset - 0.3536F * SinkSize;
                    lineY = MiddleOffset.Y + 0.707F * (SinkOffset - 0.5F * SinkSize);
                    originX = MiddleOffset.X + 0.3536F * CompartmentSize;
                    originY = MiddleOffset.Y + 0.3536F * CompartmentSize;
                    g.DrawLine(pen, originX, originY, lineX, lineY);
                    // Two 6 px strokes, back to the left and upwards, form the arrowhead at that
                    // rim point.
                    g.DrawLines(pen, new PointF[] { new PointF(lineX - 6, lineY), new PointF(lineX, lineY), new PointF(lineX, lineY - 6) });
                    break;
                case SinkLocation.Right:
                    g.FillEllipse(sinkBrush, MiddleOffset.X + SinkOffset - SinkSize * 0.5F, MiddleOffset.Y - SinkSize * 0.5F, SinkSize, SinkSize);
                    g.DrawEllipse(pen, MiddleOffset.X + SinkOffset - SinkSize * 0.5F, MiddleOffset.Y - SinkSize * 0.5F, SinkSize, SinkSize);
                    // The line runs from the compartment's right edge to the sink's left edge, and
                    // the 4 px strokes open back towards the compartment.
                    lineX = MiddleOffset.X + SinkOffset - 0.5F * SinkSize;
                    lineY = MiddleOffset.Y;
                    originX = MiddleOffset.X + 0.5F * CompartmentSize;
                    originY = MiddleOffset.Y;
                    g.DrawLine(pen, originX, originY, lineX, lineY);
                    g.DrawLines(pen, new PointF[] { new PointF(lineX - 4, lineY - 4), new PointF(lineX, lineY), new PointF(lineX - 4, lineY + 4) });
                    break;
                case SinkLocation.Top:
                    g.FillEllipse(sinkBrush, MiddleOffset.X - SinkSize * 0.5F, MiddleOffset.Y - SinkOffset - SinkSize * 0.5F, SinkSize, SinkSize);
                    g.DrawEllipse(pen, MiddleOffset.X - SinkSize * 0.5F, MiddleOffset.Y - SinkOffset - SinkSize * 0.5F, SinkSize, SinkSize);
                    lineX = MiddleOffset.X;
                    // The Right case turned upwards: the line ends at the sink's lower edge and
                    // the head opens downwards.
                    lineY = MiddleOffset.Y - SinkOffset + 0.5F * SinkSize;
                    originX = MiddleOffset.X;
                    originY = MiddleOffset.Y - 0.5F * CompartmentSize;
                    g.DrawLine(pen, originX, originY, lineX, lineY);
                    g.DrawLines(pen, new PointF[] { new PointF(lineX - 4, lineY + 4), new PointF(lineX, lineY), new PointF(lineX + 4, lineY + 4) });
                    break;
                case SinkLocation.Left:
                    g.FillEllipse(sinkBrush, MiddleOffset.X - SinkOffset - SinkSize * 0.5F, MiddleOffset.Y - SinkSize * 0.5F, SinkSize, SinkSize);
                    g.DrawEllipse(pen, MiddleOffset.X - SinkOffset - SinkSize * 0.5F, MiddleOffset.Y - SinkSize * 0.5F, SinkSize, SinkSize);
                    // The Right case mirrored: the line ends at the sink's right edge and the head
                    // opens to the right.
                    lineX = MiddleOffset.X - SinkOffset + 0.5F * SinkSize;
                    lineY = MiddleOffset.Y;
                    originX = MiddleOffset.X - 0.5F * CompartmentSize;
                    originY = MiddleOffset.Y;
                    g.DrawLine(pen, originX, originY, lineX, lineY);
                    g.DrawLines(pen, new PointF[] { new PointF(lineX + 4, lineY - 4), new PointF(lineX, lineY), new PointF(lineX + 4, lineY + 4) });
                    break;
            }
            sinkBrush.Dispose();
            pen.Dispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Without a compartment the label, focus cue, selection ring and Paint event are all
            // skipped, while the background shapes are still drawn.
            if (Compartment == null) return;
            Graphics g = e.Graphics;
            string toDisplay = Compartment.ExportedName;
            // before holds the part of the name that is kept; toDisplay is what is measured and
            // drawn.
            string before = toDisplay;
            SizeF dimensions = g.MeasureString(toDisplay, Font);
            // Drops one character at a time and appends "..." until the label fits within the
            // circle less 4 px. A name that never fits shrinks to "..." alone.
            while (dimensions.Width > CompartmentSize - 4 && before.Length > 0)
            {
                before = before.Substring(0, before.Length - 1);
                toDisplay = before + "...";
                dimensions = g.MeasureString(toDisplay, Font);
            }
            SolidBrush brush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText);
            // The text is centred on the compartment centre using the last measured size.
            g.DrawString(toDisplay, Font, brush, MiddleOffset.X - 0.5F * dimensions.Width, MiddleOffset.Y - 0.5F * dimensions.Height);
            brush.Dispose();

            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (Focused && ShowFocusCues)
            {
                Pen p = new Pen(Color.Black)
                {
                    DashStyle = DashStyle.Dot
                };
                // The dotted focus circle is inset 4 px so it sits inside the border.
                g.DrawEllipse(p, MiddleOffset.X - CompartmentSize * 0.5F + 4, MiddleOffset.Y - CompartmentSize * 0.5F + 4, CompartmentSize - 8, CompartmentSize - 8);
                p.Dispose();
            }
            if (Selected)
            {
                // The 2 px ring is drawn over the 1 px border from the background pass.
                Pen p = new Pen(SelectionBorderColor, 2);
                g.DrawEllipse(p, MiddleOffset.X - CompartmentSize * 0.5F, MiddleOffset.Y - CompartmentSize * 0.5F, CompartmentSize, CompartmentSize);
                p.Dispose();
            }
            base.OnPaint(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Repaints so the focus cue appears or disappears.
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            mouseDownZone = GetZone(e.X, e.Y);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            int zone = GetZone(e.X, e.Y);
            // A release in another zone keeps the recorded zone and raises nothing.
            if (mouseDownZone == zone)
            {
                mouseDownZone = null;
                // Zone 0 raises both Click and MouseClick here, since the standard click is off.
                // Zone 3 has no case and raises nothing.
                switch (zone)
                {
                    case 0:
                        OnClick(EventArgs.Empty);
                        OnMouseClick(e);
                        break;
                    case 1:
                        SinkClick?.Invoke(this, new EventArgs());
                        break;
                    case 2:
                        ArrowClick?.Invoke(this, new EventArgs());
                        break;
                }
            }
        }

        protected override bool IsInputChar(char charCode)
        {
            // Claiming these characters sends them to OnKeyPress as input for this control instead
            // of leaving them to the form.
            return charCode == 'S' || charCode == 's' || charCode == ' ' || charCode == '\r' || base.IsInputChar(charCode);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // The Enter key press reaches the form's default button before IsInputChar is asked,
            // so it is claimed here too.
            return keyData == Keys.Enter || base.IsInputKey(keyData);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // S raises SinkClick and passes the key-press arguments as its event data. Space and
            // Enter act like a click on the compartment.
            if (e.KeyChar == 'S' || e.KeyChar == 's')
            {
                SinkClick?.Invoke(this, e);
            }
            else if (e.KeyChar == ' ' || e.KeyChar == '\r')
                OnClick(e);
            base.OnKeyPress(e);
        }
    }
}
