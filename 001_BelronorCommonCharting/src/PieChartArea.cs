/*
 * Draws a pie chart of the first series in the settings, either flat or with a 3D side wall. The
 * constructor turns each point's absolute value into a start and sweep angle, beginning at -90
 * degrees and running clockwise in screen coordinates; a zero total marks the chart empty. On each
 * draw, DoDraw sizes the pie, builds the label text, places the labels and shrinks the face to
 * leave room for them, fills every sector, and then draws the labels with optional leader lines.
 * The angle array, the label text array and the label list are all read by point index, so these
 * steps must run in that order.
 */
namespace Belronor.Common.Charting
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// Area for drawing chart as pie shape. Represents logic for drawing.

    internal partial class PieChartArea : ChartAreaBase
    {
        /// Pie chart settings provider.
        private PieChartSettings settings;

        /// Pie area bounding rectangle.
        private RectangleF pieBounds = RectangleF.Empty;

        /// Up face area bounding rectangle.
        private RectangleF upFaceBounds = RectangleF.Empty;

        /// Contains start angle and sweep angle values of the pie data.
        private float[] startSweepAnglesArray;

        /// Contains pie data string labels.
        private string[] labelsTextArray;

        /// Contains information for pie labels - bounds, start angle.
        private ArrayList labelDataPoints;

        /// Flag indicates that there is not data to draw.
        private bool isEmpty = false;

        /// Default color for DataPoint 
        private Color dataPointColor = Color.Gray;

        /// Default font size for pie labels.
        private float dataPointFontSize = 9f;

        /// Constructs an instance of the class.

        public PieChartArea(PieChartSettings settingsIn)
        {
            this.settings = settingsIn;
            // Angles are computed at construction. DoDraw can rely on startSweepAnglesArray except
            // when the total is zero; then isEmpty stops DoDraw before the array is read.
            this.CalculateDataAnglesHelper();
        }

        /// Calculates angles of every data point in the data set.

        private void CalculateDataAnglesHelper()
        {
            // Only the first series in the collection is drawn. The collection must hold at least
            // one ChartSeries, or the ArrayList index throws.
            ArrayList dataMembers = this.settings.ChartSeriesCollection;
            ChartSeries currentSeries = (ChartSeries)dataMembers[0];
            // The total of absolute values gives negative points a positive share. A zero total
            // leaves nothing to split into sectors, so the array stays unset and DoDraw prints a
            // message instead.
            float total = currentSeries.TotalAbsX;
            if (total == 0)
            {
                this.isEmpty = true;
                return;
            }
            // Two floats are stored per point: the start angle at the even index and the sweep at
            // the next odd index, read back by GetDataAnglesHelper.
            this.startSweepAnglesArray = new float[2 * currentSeries.DataPoints.Count];

            // In GDI+ coordinates -90 degrees points straight up and angles grow clockwise. The
            // first sector therefore begins at twelve o'clock, and the last one ends at 270.
            float prevPoint = -90;
            float sweepAngle = 0f;
            for (int i = 0; i < currentSeries.DataPoints.Count; i++)
            {
                ChartDataPoint item = (ChartDataPoint)currentSeries.DataPoints[i];
                float abs = Math.Abs(item.X);
                // Example: values 1 and 3 give a total of 4. The first sector gets start -90 and
                // sweep 90; the second gets start 0 and sweep 270.
                sweepAngle = abs / total * 360;
                this.startSweepAnglesArray[i * 2] = prevPoint;
                this.startSweepAnglesArray[i * 2 + 1] = sweepAngle;
                prevPoint = prevPoint + sweepAngle;
                sweepAngle = 0f;
            }
        }

        /// Gets start and sweep angles of a data points by index.

        private void GetDataAnglesHelper(int indexIn, out float startAngleOut, out float sweepAngleOut)
        {
            // indexIn must be below the point count used in the constructor, or the array read
            // throws.
            startAngleOut = this.startSweepAnglesArray[indexIn * 2];
            sweepAngleOut = this.startSweepAnglesArray[indexIn * 2 + 1];
        }

        /// Create values for data point labels.

        private void CollectLabelsTextHelper()
        {
            ArrayList dataMembers = this.settings.ChartSeriesCollection;
            ChartSeries currentSeries = (ChartSeries)dataMembers[0];
            ArrayList categoryLabels = this.settings.CategoryLabels;
            this.labelsTextArray = new string[currentSeries.DataPoints.Count];
            string delimiter = currentSeries.DisplayDelimiter;
            // Percentages use the signed TotalX, while the angles use the absolute total.
            float total = currentSeries.TotalX;
            for (int i = 0; i < currentSeries.DataPoints.Count; i++)
            {
                string resultString = string.Empty;
                ChartDataPoint dataPointItem = (ChartDataPoint)currentSeries.DataPoints[i];
                // Parts are appended in a fixed order: category name, value, percentage. Each of
                // the first two is followed by the delimiter. CategoryLabels is read by the same
                // index as the points, so it must be at least as long as the point list.
                if (currentSeries.IsDisplayCategoryName)
                {
                    resultString += (string)categoryLabels[i] + delimiter;
                }
                if (currentSeries.IsDisplayValue)
                {
                    float value = dataPointItem.X;
                    // The value is rounded to two decimals, so 2.456 becomes 2.46.
                    float roundValue = (float)Math.Round(value, 2);
                    resultString += roundValue.ToString() + delimiter;
                }
                if (currentSeries.IsDisplayValuePercentage)
                {
                    float value = dataPointItem.X;
                    // Example: X of 1 with a total of 4 gives 25, so the text ends with 25% and no
                    // delimiter.
                    float roundValue = (float)Math.Round(value / total * 100, 2);
                    resultString += roundValue.ToString() + "%";
                }
                // When percentage display is off, the text ends with the delimiter left by the
                // previous part. Removing its last occurrence turns "A, 1, " into "A, 1" for a
                // delimiter of ", ".
                if (resultString.EndsWith(delimiter))
                {
                    resultString = resultString.Remove(resultString.LastIndexOf(delimiter), delimiter.Length);
                }
                this.labelsTextArray[i] = resultString;
            }
        }

        /// Calculates positions of the labels.

        private void CalculateLabelsBoundsHelper(Graphics grfxIn)
        {
            ArrayList dataMembers = this.settings.ChartSeriesCollection;
            ChartSeries currentSeries = (ChartSeries)dataMembers[0];
            // Each label is capped at half the pie's width and half its height, so long text
            // cannot extend further than that.
            SizeF maxSize = new SizeF(this.pieBounds.Width * 0.5f, this.pieBounds.Height * 0.5f);
            SizeF indentSize = SizeF.Empty;

            // One ChartLabel serves only for measuring. Its position and size are reset before
            // each measurement.
            ChartLabel label = new ChartLabel();
            this.labelDataPoints = new ArrayList();
            for (int i = 0; i < currentSeries.DataPoints.Count; i++)
            {
                ChartDataPoint item = (ChartDataPoint)currentSeries.DataPoints[i];
                RectangleF bounds = RectangleF.Empty;
                string resultString = this.labelsTextArray[i];

                label.Text = resultString;

                label.SetBoundsPosition(PointF.Empty);
                label.SetBoundsSize(SizeF.Empty);
                label.FontFamily = this.settings.DataPointFontFamily;
                label.FontSize = this.GetFontSizeForDataPoint(item);
                label.FontStyle = this.settings.DataPointFontStyle;
                label.Color = this.GetColorForDataPoint(item);

                SizeF labelSize = new SizeF(label.Width(grfxIn), label.Height(grfxIn));

                labelSize.Width = Math.Min(labelSize.Width, maxSize.Width);
                labelSize.Height = Math.Min(labelSize.Height, maxSize.Height);

                label.SetBoundsSize(labelSize);

                bounds.Size = labelSize;
                float startAngle, sweepAngle;
                this.GetDataAnglesHelper(i, out startAngle, out sweepAngle);
                float midAngle = startAngle + sweepAngle / 2;
                // The label is centred on the point of the pie ellipse at the sector's middle
                // angle.
                PointF sectorMidPoint = ConvertPolarToOrthHelper(midAngle, this.pieBounds, true);

                // The branches cover the quadrants from -90 to 270. A centred label that sticks
                // out of pieBounds is shifted inward by the part lying outside: left and down for
                // -90..0 (upper right), left and up for 0..90 (lower right), right and up for
                // 90..180 (lower left), right and down for 180..270 (upper left).
                if (midAngle >= -90 && midAngle < 0)
                {
                    bounds.X = sectorMidPoint.X - bounds.Width / 2;
                    bounds.Y = sectorMidPoint.Y - bounds.Height / 2;

                    if (!this.pieBounds.Contains(bounds))
                    {
                        RectangleF intersection = this.pieBounds;
                        intersection.Intersect(bounds);
                        // Example: a label 40 wide with only 30 inside the pie moves by 30 - 40 =
                        // -10 horizontally.
                        bounds.Offset(intersection.Width - bounds.Width, bounds.Height - intersection.Height);
                    }
                }
                else if (midAngle >= 0 && midAngle < 90)
                {
                    bounds.X = sectorMidPoint.X - bounds.Width / 2;
                    bounds.Y = sectorMidPoint.Y - bounds.Height / 2;

                    if (!this.pieBounds.Contains(bounds))
                    {
                        RectangleF intersection = this.pieBounds;
                        intersection.Intersect(bounds);
                        bounds.Offset(intersection.Width - bounds.Width, intersection.Height - bounds.Height);
                    }
                }

                if (midAngle >= 90 && midAngle < 180)
                {
                    bounds.X = sectorMidPoint.X - bounds.Width / 2;
                    bounds.Y = sectorMidPoint.Y - bounds.Height / 2;

                    if (!this.pieBounds.Contains(bounds))
                    {
                        RectangleF intersection = this.pieBounds;
                        intersection.Intersect(bounds);
                        bounds.Offset(bounds.Width - intersection.Width, intersection.Height - bounds.Height);
                    }
                }
                if (midAngle >= 180 && midAngle <= 270)
                {
                    bounds.X = sectorMidPoint.X - bounds.Width / 2;
                    bounds.Y = sectorMidPoint.Y - bounds.Height / 2;

                    if (!this.pieBounds.Contains(bounds))
                    {
                        RectangleF intersection = this.pieBounds;
                        intersection.Intersect(bounds);
                        bounds.Offset(bounds.Width - intersection.Width, bounds.Height - intersection.Height);
                    }
                }
                // Entries are stored in point order, so DoDraw can match each one to its sector by
                // index.
                this.labelDataPoints.Add(new LabelDataPointOutput(bounds, midAngle));
                indentSize.Width = Math.Max(indentSize.Width, bounds.Width);
                indentSize.Height = Math.Max(indentSize.Height, bounds.Height);
            }
            // This is the largest label size plus a margin of 2, negated so that Inflate shrinks
            // the face. A largest label of 40 by 12 gives -42 and -14.
            indentSize.Width = -indentSize.Width - 2;
            indentSize.Height = -indentSize.Height - 2;

            // This relies on upFaceBounds having been set by CalculateInitPieBoundsHelper, which
            // DoDraw calls first.
            if (!this.settings.Is3D)
            {
                if (this.settings.FixedIndent != 0f)
                {
                    // A non-zero FixedIndent is applied as given on both axes, replacing the
                    // label-based indent.
                    this.upFaceBounds.Inflate(this.settings.FixedIndent, this.settings.FixedIndent);
                }
                else
                {
                    float maxIndent = Math.Max(indentSize.Width, indentSize.Height);
                    float minIndent = Math.Min(indentSize.Width, indentSize.Height);
                    // The flat pie shrinks evenly on both axes by the mean of the two indents. For
                    // -42 and -14 the mean is -28, which cuts 56 from both width and height.
                    this.upFaceBounds.Inflate((maxIndent + minIndent) / 2, (maxIndent + minIndent) / 2);
                }
            }
            else
            {
                // The 3D pie shrinks each axis by its own indent: -42 horizontally and -14
                // vertically in the example above.
                this.upFaceBounds.Inflate(indentSize.Width, indentSize.Height);
            }

            // A face inflated to zero or negative size is clamped to 0.001, so the arc math later
            // still has a positive ellipse.
            this.upFaceBounds.Width = this.upFaceBounds.Width <= 0 ? 0.001f : this.upFaceBounds.Width;
            this.upFaceBounds.Height = this.upFaceBounds.Height <= 0 ? 0.001f : this.upFaceBounds.Height;
        }

        protected override void DoDraw(Graphics grfxIn, RectangleF boundsIn)
        {
            // With a zero absolute total the angle array was never built, so only a centred
            // message in the title font is drawn.
            if (this.isEmpty)
            {
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;

                Font font = new Font(this.settings.ChartTitle.FontFamily, this.settings.ChartTitle.FontSize, this.settings.ChartTitle.FontStyle, GraphicsUnit.Pixel);
                grfxIn.DrawString("No data to display", font, Brushes.Black, boundsIn, sf);
                return;
            }

            // Order matters here. Label text must exist before label bounds are measured, and the
            // bounds step also shrinks upFaceBounds, which the sector loop below draws into.
            this.CalculateInitPieBoundsHelper(boundsIn);
            this.CollectLabelsTextHelper();
            this.CalculateLabelsBoundsHelper(grfxIn);

            ArrayList dataMembers = this.settings.ChartSeriesCollection;
            ChartSeries currentSeries = (ChartSeries)dataMembers[0];
            float total = currentSeries.TotalX;
            float startAngle = 0;
            float sweepAngle = 0;
            Pen pen = new Pen(Color.Black);
            SolidBrush brush = new SolidBrush(Color.Black);
            for (int i = 0; i < currentSeries.DataPoints.Count; i++)
            {
                ChartDataPoint item = (ChartDataPoint)currentSeries.DataPoints[i];
                brush.Color = item.Color;
                pen.Color = item.OutlineColor;
                this.GetDataAnglesHelper(i, out startAngle, out sweepAngle);
                PointF startPoint = new PointF();
                // Each sector is drawn on the shrunken face. The returned point, near the middle
                // of the sector's arc, is saved as the start of that sector's leader line.
                this.Fill3DPieHelper(grfxIn, item.Color, item.OutlineColor, this.upFaceBounds, startAngle, sweepAngle, this.settings.Depth3D, out startPoint);
                LabelDataPointOutput labelOutput = (LabelDataPointOutput)this.labelDataPoints[i];
                labelOutput.SectorStartX = startPoint.X;
                labelOutput.SectorStartY = startPoint.Y;
            }

            // Labels are drawn in a second pass after all sectors, so no sector paints over them.
            for (int i = 0; i < currentSeries.DataPoints.Count; i++)
            {
                string resultString = this.labelsTextArray[i];
                ChartLabel label = new ChartLabel();
                label.Text = resultString;
                label.FontFamily = this.settings.DataPointFontFamily;
                label.FontSize = this.GetFontSizeForDataPoint(currentSeries.DataPoints[0]);
                label.Color = this.GetColorForDataPoint(currentSeries.DataPoints[0]);
                label.FontStyle = this.settings.DataPointFontStyle;
                label.BorderColor = Color.Gray;
                label.BorderWidth = 0.5f;

                LabelDataPointOutput labelOutput = (LabelDataPointOutput)this.labelDataPoints[i];
                float dy = labelOutput.LabelBounds.Y;
                // If the previous label's box holds this label's top-left corner, this label is
                // pushed down by the previous label's height less 2. Only the immediately
                // preceding label is checked.
                if (i > 0)
                {
                    LabelDataPointOutput prevLabelOutput = (LabelDataPointOutput)this.labelDataPoints[i - 1];
                    if (prevLabelOutput.LabelBounds.Contains(labelOutput.LabelBounds.X, labelOutput.LabelBounds.Y))
                    {
                        dy += (prevLabelOutput.LabelBounds.Height - 2);
                    }
                }
                // Upper-half labels (stored angle -90..0 or 180..270) get a line ending at the
                // bottom centre of the label. Lower-half labels get a line ending at the top
                // centre, at the shifted dy.
                if (this.settings.DrawLiderLine)
                {
                    Pen lineLabelPen = new Pen(this.settings.DrawLiderLineColor);
                    PointF endPoint = new PointF(0, 0);
                    if (labelOutput.StartAngle >= -90 && labelOutput.StartAngle < 0)
                    {
                        endPoint.X = labelOutput.LabelBounds.X + labelOutput.LabelBounds.Width / 2;
                        endPoint.Y = dy + labelOutput.LabelBounds.Height;
                        grfxIn.DrawLine(lineLabelPen, labelOutput.SectorStartX, labelOutput.SectorStartY, endPoint.X, endPoint.Y);
                    }
                    else if (labelOutput.StartAngle >= 0 && labelOutput.StartAngle < 90)
                    {
                        endPoint.X = labelOutput.LabelBounds.X + labelOutput.LabelBounds.Width / 2;
                        endPoint.Y = dy;
                        grfxIn.DrawLine(lineLabelPen, labelOutput.SectorStartX, labelOutput.SectorStartY, endPoint.X, endPoint.Y);
                    }

                    if (labelOutput.StartAngle >= 90 && labelOutput.StartAngle < 180)
                    {
                        endPoint.X = labelOutput.LabelBounds.X + labelOutput.LabelBounds.Width / 2;
                        endPoint.Y = dy;
                        grfxIn.DrawLine(lineLabelPen, labelOutput.SectorStartX, labelOutput.SectorStartY, endPoint.X, endPoint.Y);
                    }
                    if (labelOutput.StartAngle >= 180 && labelOutput.StartAngle <= 270)
                    {
                        endPoint.X = labelOutput.LabelBounds.X + labelOutput.LabelBounds.Width / 2;
                        endPoint.Y = dy + labelOutput.LabelBounds.Height;
                        grfxIn.DrawLine(lineLabelPen, labelOutput.SectorStartX, labelOutput.SectorStartY, endPoint.X, endPoint.Y);
                    }
                }
                // The label is placed at the possibly shifted dy but keeps the size computed in
                // CalculateLabelsBoundsHelper.
                label.SetBoundsPosition(new PointF(labelOutput.LabelBounds.X, dy));
                label.SetBoundsSize(labelOutput.LabelBounds.Size);
                label.Draw(grfxIn);

            }
        }

        /// Fills pie sectors and sides.

        private void Fill3DPieHelper(Graphics grfxIn, Color colorIn, Color outlineColorIn, 
            RectangleF boundsIn, float startAngleIn, float sweepAngleIn, int depthIn, out PointF startPointOut)
        {
            Pen outlinePen = new Pen(outlineColorIn);
            SolidBrush mainBrush = new SolidBrush(colorIn);
            // ControlPaint.Dark gives a darker shade of the sector colour for the side wall.
            Color forSideColorLight = ControlPaint.Dark(colorIn);
            SolidBrush forSideBrush = new SolidBrush(forSideColorLight);
            PointF arcCenter = new PointF(boundsIn.X + boundsIn.Width / 2, boundsIn.Y + boundsIn.Height / 2);
            GraphicsPath path = new GraphicsPath();
            // With angles growing clockwise on screen, -90..0 and 180..270 form the upper, back
            // half of the pie, where no side wall shows. A sector lying wholly there gets only its
            // face.
            if ((startAngleIn < 0 && startAngleIn + sweepAngleIn <= 0) ||
                (startAngleIn >= 180 && startAngleIn + sweepAngleIn > 180))
            {
                ArrayList pointsCollection = new ArrayList();
                pointsCollection.Add(arcCenter);
                pointsCollection.AddRange(this.GetPointsForArc(startAngleIn, sweepAngleIn, boundsIn, true));
                PointF[] pointsArray = (PointF[])pointsCollection.ToArray(typeof(PointF));
                // The array holds the centre followed by the arc, so its middle element lies near
                // the arc's midpoint. With a zero sweep the arc is empty and the centre itself is
                // returned.
                startPointOut = pointsArray[pointsArray.Length / 2];

                path.Reset();
                path.StartFigure();
                path.AddLines(pointsArray);
                path.CloseFigure();
                grfxIn.FillPath(mainBrush, path);
                grfxIn.DrawPath(outlinePen, path);
            }
            else
            {
                float correctedStartAngle = 0;
                float correctedSweepAngle = 0;
                // The side wall covers only the part of the sector inside 0..180, the lower front
                // half. For example, start -30 with sweep 120 ends at 90 and is clipped to start
                // 0, sweep 90.
                if (startAngleIn <= 0 && (startAngleIn + sweepAngleIn) >= 0 && (startAngleIn + sweepAngleIn) < 180)
                {
                    correctedStartAngle = 0;
                    correctedSweepAngle = startAngleIn + sweepAngleIn;
                }
                else if (startAngleIn >= 0 && (startAngleIn + sweepAngleIn) >= 180)
                {
                    // Example: start 150 with sweep 60 becomes start 150, sweep 30, stopping at
                    // 180.
                    correctedStartAngle = startAngleIn;
                    correctedSweepAngle = 180 - startAngleIn;
                }
                else if (startAngleIn <= 0 && (startAngleIn + sweepAngleIn) >= 180)
                {
                    // A sector spanning the whole front half gets the full 0..180 wall.
                    correctedStartAngle = 0;
                    correctedSweepAngle = 180;
                }
                else
                {
                    // Otherwise the sector already lies within 0..180 and is used as is.
                    correctedStartAngle = startAngleIn;
                    correctedSweepAngle = sweepAngleIn;
                }
                PointF startPointCorrected = ConvertPolarToOrthHelper(correctedStartAngle, boundsIn, true);
                PointF endPointCorrected = ConvertPolarToOrthHelper(correctedStartAngle + correctedSweepAngle, boundsIn, true);
                // These are the matching points on the bottom ellipse, which is the face moved
                // down by depthIn.
                PointF startPoint = new PointF(startPointCorrected.X, startPointCorrected.Y + depthIn);
                PointF endPoint = new PointF(endPointCorrected.X, endPointCorrected.Y + depthIn);

                ArrayList pointsCollection = new ArrayList();
                pointsCollection.Add(arcCenter);
                pointsCollection.AddRange(GetPointsForArc(startAngleIn, sweepAngleIn, boundsIn, true));
                PointF[] pointsArray = (PointF[])pointsCollection.ToArray(typeof(PointF));
                startPointOut = pointsArray[pointsArray.Length / 2];

                path.Reset();
                path.StartFigure();
                path.AddLines(pointsArray);
                path.CloseFigure();
                grfxIn.FillPath(mainBrush, path);
                grfxIn.DrawPath(outlinePen, path);

                // The wall outline runs down the start edge, along the bottom arc, up the end
                // edge, and back along the top arc in reverse, so the polygon closes without
                // crossing itself.
                pointsCollection.Clear();
                pointsCollection.Add(startPointCorrected);
                pointsCollection.Add(startPoint);
                pointsCollection.AddRange(this.GetPointsForArc(correctedStartAngle, correctedSweepAngle, new RectangleF(
                    boundsIn.X, boundsIn.Y + depthIn, boundsIn.Width, boundsIn.Height), true));
                pointsCollection.Add(endPoint);
                pointsCollection.Add(endPointCorrected);
                pointsCollection.AddRange(GetPointsForArc(correctedStartAngle, correctedSweepAngle, boundsIn, false));
                pointsArray = (PointF[])pointsCollection.ToArray(typeof(PointF));
                path.Reset();
                path.StartFigure();
                path.AddLines(pointsArray);
                path.CloseFigure();
                grfxIn.FillPath(forSideBrush, path);
                grfxIn.DrawPath(outlinePen, path);
            }
            path.Dispose();
        }

        /// Creates pointsArray for an arc.

        private PointF[] GetPointsForArc(float startAngleIn, float sweepAngleIn, RectangleF boundIn, bool isForwardIn)
        {
            PointF[] resultArray;
            ArrayList points = new ArrayList();
            PointF currentPoint = PointF.Empty;
            float angle = startAngleIn;
            // The arc is sampled every 0.02 degrees, so a full circle gives about 18,000 points.
            // Start 0 with sweep 0.05 yields 0, 0.02 and 0.04, then the overshoot check appends
            // 0.05. A zero sweep yields an empty array.
            for (; angle < startAngleIn + sweepAngleIn; angle += 0.02f)
            {
                currentPoint = ConvertPolarToOrthHelper(angle, boundIn, true);
                points.Add(currentPoint);
            }
            if (angle > startAngleIn + sweepAngleIn)
            {
                currentPoint = ConvertPolarToOrthHelper(startAngleIn + sweepAngleIn, boundIn, true);
                points.Add(currentPoint);
            }
            if (isForwardIn)
            {
                resultArray = (PointF[])points.ToArray(typeof(PointF));
            }
            else
            {
                // The reversed order lets the side-wall polygon return along the top arc.
                points.Reverse();
                resultArray = (PointF[])points.ToArray(typeof(PointF));
            }
            return resultArray;
        }

        /// Convert polar coordinates to the orthogonal ones.

        private PointF ConvertPolarToOrthHelper(float angleIn, RectangleF boundIn, bool isEllipticIn)
        {
            PointF result = PointF.Empty;
            if (isEllipticIn)
            {
                // This is the parametric ellipse point: cosine scales the half width and sine the
                // half height. Because screen y grows downward, -90 maps to the top centre, for
                // example (50, 0) for bounds 0, 0, 100, 50.
                float angleRad = (float)((angleIn * Math.PI) / 180);
                float xAxis = boundIn.Width / 2;
                float yAxis = boundIn.Height / 2;
                result = new PointF(boundIn.X + xAxis + xAxis * (float)Math.Cos(angleRad),
                    boundIn.Y + yAxis + yAxis * (float)Math.Sin(angleRad));
            }
            else
            {
                float angleRad = (float)((angleIn * Math.PI) / 180);
                float radiusX = boundIn.Width / 2;
                float radiusY = boundIn.Height / 2;
                // This is the ellipse's polar radius at the true angle, ab / sqrt(b²cos² +
                // a²sin²). The point therefore lies on the ray at angleIn rather than at the
                // parametric angle.
                float r = Math.Abs(radiusX * radiusY / (float)Math.Sqrt(radiusY * radiusY * Math.Cos(angleRad) * Math.Cos(angleRad) + radiusX * radiusX * Math.Sin(angleRad) * Math.Sin(angleRad)));
                float pointX = r * (float)Math.Cos(angleRad);
                float pointY = r * (float)Math.Sin(angleRad);
                result = new PointF(boundIn.X + radiusX + pointX, boundIn.Y + radiusY + pointY);
            }
            return result;
        }

        /// Gets color for a data point.

        public Color GetColorForDataPoint(object dataPointIn)
        {
            ChartDataPoint item = (ChartDataPoint)dataPointIn;
            Color resultColor = Color.Black;
            // A settings label colour other than Black applies to every point. With Black, the
            // point's OverrideDefaultColor is used.
            resultColor = (Color.Black != this.settings.DataPointLabelColor) ? this.settings.DataPointLabelColor : item.OverrideDefaultColor;
            return resultColor ;
        }

        /// Gets font size for a data point.

        public float GetFontSizeForDataPoint(object dataPointIn)
        {
            ChartDataPoint item = (ChartDataPoint)dataPointIn;
            // Points with OverrideDefaultFontSize false get the fixed size of 9. Points with it
            // true take the settings' DataPointFontSize.
            if (!item.OverrideDefaultFontSize)
            {
                return this.dataPointFontSize;
            }
            else
            {
                return settings.DataPointFontSize;
            }
        }
    }
}
