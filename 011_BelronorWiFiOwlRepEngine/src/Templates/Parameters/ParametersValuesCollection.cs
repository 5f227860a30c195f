/*
 * Holds the run-time parameter values of one report: time periods, scope, details level, accuracy,
 * representation and chart options. IsDefined records which values were set explicitly, because
 * each property setter turns on its flag. _fillIn reads values from a query string, an XML
 * parameters node or a Hashtable under short keys such as _p, _s and _ct. copyToDictionary writes
 * the same keys back into a URL or Hashtable, and the serialize methods turn that Hashtable into
 * parameter elements. The parameters definition decides which keys are read and written. Setting
 * ChartType resets WithPercentage and WithActualData unless those were set explicitly, so the
 * order of setter calls matters.
 */
using System;
using System.Xml;
using System.Collections;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.RepEngine.Templates.Parameters
{
    public class ParametersValuesCollection
    {
        /// <summary>
        /// Shared flags that every setter below turns on; ChartType and copyToDictionary read them
        /// to tell explicit values from defaults.
        /// </summary>
        public IsDefined IsDefined = new IsDefined();
        private IParametersDefinition m_parsdef;
        private DateTimePeriod m_period;
        private DateTimePeriod m_period2;
        private DetailsLevel m_detailsLevel;
        private UsedChartType m_chartType;
        private PieChartType m_pieChartType;
        /// <summary>
        /// A plain value with no IsDefined flag, and no key in the fill-in or copy routines.
        /// </summary>
        private int m_reportFlag = 0;

        /// <summary>
        /// Defaults to the moment of construction in UTC and is the reference time against which
        /// period strings are resolved.
        /// </summary>
        private DateTime m_initialTime = DateTime.UtcNow;
        private Scope m_scope = null;
        public Scope Scope
        {
            get { return m_scope; }
            set { IsDefined.Scope = true; m_scope = value; }
        }

        private Representation m_representation = Representation.both;
        private bool m_showLegend = true;
        private bool m_withActualData = true;
        private bool m_withPercentage = true;
        private bool m_isShortForm = true;
        private bool m_showReliability = false;
        private int m_reportAcuracy = 0;

        public int ReportFlag
        {
            get { return m_reportFlag; }
            set { m_reportFlag = value; }
        }

        public DateTime InitialTime
        {
            set { IsDefined.InitialTime = true; m_initialTime = value; }
            get { return m_initialTime; }
        }

        public DateTimePeriod Period
        {
            get { return m_period; }
            set { IsDefined.Period = true; m_period = value; }
        }

        public DateTimePeriod Period2
        {
            get { return m_period2; }
            set { IsDefined.Period2 = true; m_period2 = value; }
        }

        public DetailsLevel DetailsLevel
        {
            get { return m_detailsLevel; }
            set { IsDefined.DetailsLevel = true; m_detailsLevel = value; }
        }

        public Representation Representation
        {
            get { return m_representation; }
            set { IsDefined.Representation = true; m_representation = value; }
        }

        /// <summary>
        /// While neither flag has been set explicitly, both follow the chart type. Setting pie
        /// makes WithPercentage and WithActualData true, and any other type makes both false. Once
        /// a flag has been set through its own setter, ChartType leaves it alone.
        /// </summary>
        public UsedChartType ChartType
        {
            get { return m_chartType; }
            set 
            { 
                IsDefined.ChartType = true; 
                m_chartType = value;
                if (IsDefined.WithPercentage == false)
                    m_withPercentage = value == UsedChartType.pie;
                if (IsDefined.WithActualData == false)
                    m_withActualData = value == UsedChartType.pie;
            }
        }

        public PieChartType PieChartType
        {
            get { return m_pieChartType; }
            set { IsDefined.PieChartType = true; m_pieChartType = value; }
        }

        public bool ShowLegend
        {
            get { return m_showLegend; }
            set { IsDefined.ShowLegend = true; m_showLegend = value; }
        }

        public bool WithActualData
        {
            get { return m_withActualData; }
            set { IsDefined.WithActualData = true; m_withActualData = value; }
        }

        public bool WithPercentage
        {
            get { return m_withPercentage; }
            set { IsDefined.WithPercentage = true; m_withPercentage = value; }
        }

        public bool IsShortForm
        {
            get { return m_isShortForm; }
            set { IsDefined.IsShortForm = true; m_isShortForm = value; }
        }

        public bool ShowReliability
        {
            get { return m_showReliability; }
            set { IsDefined.ShowReliability = true; m_showReliability = value; }
        }

        public int ReportAcuracy
        {
            get { return m_reportAcuracy; }
            set { IsDefined.ReportAcuracy = true; m_reportAcuracy = value; }
        }

        /// <summary>
        /// The Scope setter marks Scope as defined even though the scope starts empty. The first
        /// chart type listed by the definition becomes the default. parsdef must also implement
        /// IPredefinedParameters, because the as-cast would otherwise give null and getValues would
        /// fail. Predefined values are applied with full set to false, so absent keys are simply
        /// skipped.
        /// </summary>
        public ParametersValuesCollection(ICfgContext ctx, IParametersDefinition parsdef)
        {
            m_parsdef = parsdef;
            this.Scope = new Scope(m_parsdef.ScopeDef);
            if (parsdef.ChartTypes.Count > 0)
                this.ChartType = (UsedChartType)parsdef.ChartTypes[0];
            fillIn((parsdef as IPredefinedParameters).getValues(), ctx);
        }

        /// <summary>
        /// The _rt query key names the template whose definition governs parsing. The query is read
        /// with full set to true, so a missing period or scope key throws
        /// PageParameterMissingException.
        /// </summary>
        public ParametersValuesCollection(ICfgContext ctx, System.Collections.Specialized.NameValueCollection query)
        {
            Templates.IReportTemplate rt = RTIndex.openReportTemplate(ctx.Model, query["_rt"]);
            m_parsdef = rt.ParametersDefinition;
            this.Scope = new Scope(m_parsdef.ScopeDef);
            fillIn(query, ctx);
        }

        /// <summary>
        /// Replaces only the definition; values already held are kept, even if the new definition
        /// does not use them.
        /// </summary>
        internal void setParametersDefinition(IParametersDefinition parsdef)
        {
            m_parsdef = parsdef;
        }

        internal ParametersValuesCollection clone(ICfgContext ctx)
        {
            return clone(ctx, false);
        }

        /// <summary>
        /// The copy is built through the definition constructor, which reapplies the predefined
        /// values, and then each value is overwritten from this instance. For drill-down, only the
        /// representation is forced to datasheet, and the chart options keep the definition
        /// defaults. ChartType is copied before WithActualData and WithPercentage, so the copied
        /// flags win over those derived from the chart type.
        /// </summary>
        internal ParametersValuesCollection clone(ICfgContext ctx, bool isDrillDown)
        {
            ParametersValuesCollection coll = new ParametersValuesCollection(ctx, m_parsdef);
            coll.Period = Period;
            coll.Period2 = Period2;
            coll.Scope = Scope;
            coll.DetailsLevel = DetailsLevel;
            coll.IsShortForm = IsShortForm;
            coll.InitialTime = this.InitialTime;
            if (isDrillDown)
                coll.Representation = Representation.datasheet;
            else
            {
                coll.Representation = this.Representation;
                coll.ChartType = ChartType;
                coll.PieChartType = PieChartType;
                coll.ShowLegend = ShowLegend;
                coll.WithActualData = WithActualData;
                coll.WithPercentage = WithPercentage;
                coll.ShowReliability = ShowReliability;
            }
            coll.ReportAcuracy = ReportAcuracy;
            // Assigned last so that the flags turned on by the setter calls above are replaced
            // with this instance's flags, and the copy reports the same explicit set as the
            // original.
            coll.IsDefined = this.IsDefined;
            return coll;
        }

        /// <summary>
        /// Parameters serialization to hashtable
        /// </summary>
        /// <remarks>
        /// Key is param name and value is param value.
        /// For the undefined parameters data will not be set
        /// </remarks>
        /// <param name="ht">Hashtable with serialized values</param>
        public void fillIn(Hashtable ht, ICfgContext ctx)
        {
            _fillIn(ht, false, ctx);
        }

        public void fillIn(System.Collections.Specialized.NameValueCollection nvcoll, ICfgContext ctx)
        {
            _fillIn(nvcoll, true, ctx);
        }

        public void fillIn(XmlNode node, ICfgContext ctx)
        {
            _fillIn(node, true, ctx);
        }

        /// <summary>
        /// With full false, each key that is present overwrites the current value and absent keys
        /// are ignored. With full true, a period or scope is read only when still unset, and a
        /// missing key throws. For example, a query with _p but no _s, on a fresh collection,
        /// throws for Scope.
        /// </summary>
        private void _fillIn(object inObj, bool full, ICfgContext ctx)
        {
            // Read first because the periods below are resolved relative to InitialTime.
            if (_getValue(inObj, "_it") != null)
                InitialTime = Convert2.str2datetime(_getValue(inObj, "_it"));

            switch (m_parsdef.TimePeriodsDef)
            {
                // _p2 is checked before _p, so when both are missing in full mode the error names
                // the compared period.
                case TimePeriods.two:
                    if (_getValue(inObj, "_sf") != null)
                        IsShortForm = _getValue(inObj, "_sf") == "1";
                    if (Period2 == null || full == false)
                    {
                        string per2 = _getValue(inObj, "_p2");
                        if (per2 == null)
                        {
                            if (full)
                                throw new PageParameterMissingException("Compared period", "_p2");
                        }
                        else
                            Period2 = new DateTimePeriod(per2, InitialTime);
                    }
                    if (Period == null || full == false)
                    {
                        string per = _getValue(inObj, "_p");
                        if (per == null)
                        {
                            if (full)
                                throw new PageParameterMissingException("Actual period", "_p");
                        }
                        else
                            Period = new DateTimePeriod(per, InitialTime);
                    }
                    break;

                case TimePeriods.one:
                    if (Period == null || full == false)
                    {
                        string per = _getValue(inObj, "_p");
                        if (per == null)
                        {
                            if (full)
                                throw new PageParameterMissingException("Actual period", "_p");
                        }
                        else
                            Period = new DateTimePeriod(per, InitialTime);
                    }
                    break;
            }

            // The constructors set an empty Scope, so in full mode a fresh collection always needs
            // _s.
            if (Scope.IsEmpty || full == false)
            {
                string scope = _getValue(inObj, "_s");
                if (scope == null)
                {
                    if (full)
                        throw new PageParameterMissingException("Scope", "_s");
                }
                else
                    Scope = new Scope(m_parsdef.ScopeDef, scope, ctx);
            }

            if (m_parsdef.HasDetailsLevel)
            {
                string dLevel = _getValue(inObj, "_dl");
                if (dLevel != null)
                    DetailsLevel = (DetailsLevel)Enum.Parse(typeof(DetailsLevel), dLevel);
            }

            if(m_parsdef.HasReportAcuracy)
            {
                string repAcuracy = _getValue(inObj, "_rac");
                if (repAcuracy != null)
                {
                    // A non-numeric string throws FormatException, and a value outside the Int16
                    // range throws OverflowException. Values above 100 are rejected, while zero
                    // and negative values pass: 150 throws, and -5 is stored.
                    int fieldValue = Convert.ToInt16(repAcuracy);
                    if (fieldValue > 100)
                        throw new Exception("Report acuracy parameter value is wrong");

                    ReportAcuracy = fieldValue;
                }
            }

            if (m_parsdef.HasRepresentation)
            {

                string repr = _getValue(inObj, "_r");
                // Enum.Parse accepts either the member name or its numeric text, and
                // copyToDictionary writes the numeric form, so values round-trip. An unknown name
                // throws ArgumentException.
                if (repr != null)
                    Representation = (Representation)Enum.Parse(typeof(Representation), repr);

                // The test uses Representation after the assignment above, so a datasheet value
                // just read suppresses all chart keys.
                if (Representation != Representation.datasheet)
                {
                    string chartType = _getValue(inObj, "_ct");
                    // Set before _wad and _wp are read, so explicit flags in the input override
                    // the values derived from the chart type.
                    if (chartType != null)
                        this.ChartType = (UsedChartType)Enum.Parse(typeof(UsedChartType), chartType);

                    if (ChartType == UsedChartType.pie)
                    {
                        string pieChartType = _getValue(inObj, "_pt");
                        if (pieChartType != null)
                            this.PieChartType = (PieChartType)Enum.Parse(typeof(PieChartType), pieChartType);
                    }
                    // A present key means true only when it equals 1; any other present text means
                    // false.
                    if (_getValue(inObj, "_sl") != null)
                        ShowLegend = _getValue(inObj, "_sl") == "1";
                    if (_getValue(inObj, "_wad") != null)
                        WithActualData = _getValue(inObj, "_wad") == "1";
                    if (_getValue(inObj, "_wp") != null)
                        WithPercentage = _getValue(inObj, "_wp") == "1";
                    if (_getValue(inObj, "_sr") != null)
                        ShowReliability = _getValue(inObj, "_sr") == "1";
                }
            }
        }
        
        /// <summary>
        /// Dispatches on the runtime type of the source, and returns null for an absent key so
        /// callers can keep their current value.
        /// </summary>
        private string _getValue(object obj, string key)
        {
            if (obj is System.Collections.Specialized.NameValueCollection)
                return ((System.Collections.Specialized.NameValueCollection)obj)[key];

            if (obj is XmlNode)
            {
                XmlNode node = obj as XmlNode;
                // The leading // searches the whole document that owns node, not just its
                // descendants, and the key is placed into the XPath unescaped.
                XmlNode param = node.SelectSingleNode(string.Format("//parameter[@name='{0}']",key));
                if (param == null)
                    return null;

                // A matching parameter element without a value attribute makes the indexer return
                // null, and reading Value then throws.
                return param.Attributes["value"].Value;
            }

            if (obj is Hashtable)
            {
                Hashtable ht = obj as Hashtable;
                if (ht.ContainsKey(key))
                    return ht[key].ToString();
                else
                    return null;
            }
            throw new InvalidTermException("Object type", Convert.ToString(obj.GetType()));

        }

        /// <summary>
        /// Writes the keys that _fillIn reads, mixing strings and boxed ints as values. Period, and
        /// Period2 in two-period mode, are dereferenced unconditionally, so they must be set. _sf
        /// is written only when false, because absence means the short-form default of true.
        /// </summary>
        private void copyToDictionary(IDictionary dic, ICfgContext ctx, bool isDrillDown)
        {
            switch (m_parsdef.TimePeriodsDef)
            {
                case TimePeriods.one:
                    dic["_p"] = Period.ToString();
                    break;
                case TimePeriods.two:
                    dic["_p"] = Period.ToString();
                    dic["_p2"] = Period2.ToString();
                    if (IsShortForm == false)
                    {
                        dic["_sf"] = "0";
                    }
                    break;
            }
            // _it is written only when InitialTime was set explicitly, so the construction-time
            // default is not carried along.
            if (IsDefined.InitialTime)
                dic["_it"] = Convert2.datetime2str(InitialTime);
            // addToUrl passes a null context to this call.
            dic["_s"] = Scope.toCode(ctx);
            if (m_parsdef.HasDetailsLevel)
            {
                dic["_dl"] = (int)DetailsLevel;
            }

            if (m_parsdef.HasReportAcuracy)
            {
                dic["_rac"] = ReportAcuracy.ToString();
            }

            // Drill-down writes a datasheet _r even when the definition has no representation, and
            // omits every chart key.
            if (isDrillDown)
                dic["_r"] = (int)Representation.datasheet;
            else
            {
                if (m_parsdef.HasRepresentation)
                {
                    dic["_r"] = (int)Representation;
                    if (Representation != Representation.datasheet)
                    {
                        dic["_ct"] = (int)ChartType;
                        if (ChartType == UsedChartType.pie)
                        {
                            dic["_pt"] = (int)PieChartType;
                        }
                        dic["_sl"] = ShowLegend ? 1 : 0;
                        dic["_wad"] = WithActualData ? 1 : 0;
                        dic["_wp"] = WithPercentage ? 1 : 0;
                        dic["_sr"] = ShowReliability ? 1 : 0;
                    }
                }
            }
        }

        /// <summary>
        /// Add values to the URL
        /// </summary>
        public void addToUrl(Url url, bool isDrillDown)
        {
            // The Url is passed where an IDictionary is expected, so the parameters become entries
            // of that URL object.
            copyToDictionary(url, null, isDrillDown);
        }

        /// <summary>
        /// Add values to the URL
        /// </summary>
        public void addToUrl(Url url)
        {
            copyToDictionary(url, null, false);
        }

        /// <summary>
        /// Serialization routines
        /// </summary>
        public void serialize(ICfgContext ctx, XmlWriter writer)
        {
            // _it is dropped, so a stored parameter set carries no fixed initial time. Hashtable
            // enumeration order is unspecified, so the order of the parameter elements can vary.
            Hashtable ht = new Hashtable();
            copyToDictionary(ht, ctx, false);
            foreach (string key in ht.Keys)
            {
                if (key == "_it")
                    continue;
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("name", key);
                writer.WriteAttributeString("value", Convert.ToString(ht[key]));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Produces a parameters root with one parameter child per key, which fillIn(XmlNode) can
        /// read back because _getValue searches for parameter elements by name.
        /// </summary>
        public XmlDocument serialize(ICfgContext ctx)
        {
            Hashtable ht = new Hashtable();
            copyToDictionary(ht, ctx, false);
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml("<parameters/>");
            foreach (string key in ht.Keys)
            {
                if (key == "_it")
                    continue;
                XmlElement xe = xdoc.CreateElement("parameter");
                xe.SetAttribute("name", key);
                xe.SetAttribute("value", Convert.ToString(ht[key]));
                xdoc.DocumentElement.AppendChild(xe);
            }
            return xdoc;
        }

        /// <summary>
        /// Appends the display names of the scope owners, and of the scope items when the scope
        /// definition has pick-up, after " for ". Instances that do not resolve are skipped, and
        /// first controls the comma placement. For a title of Traffic and two owners shown as A and
        /// B, the result is "Traffic for A, B".
        /// </summary>
        public string getNewName(ICfgContext ctx, Templates.IReportTemplate rept)
        {
            string title = rept.Title;
            if (Scope != null)
            {
                title += " for ";
                bool first = true;
                foreach (int inst in Scope.Owners)
                {
                    Instance instance = ctx.Cfg.getInstance(ctx, inst);
                    if (instance != null)
                    {
                        Attributes attrs = ctx.Cfg.getAttributes(ctx, instance);
                        if (first == false)
                            title += ", ";
                        title += attrs.DisplayAs;
                        first = false;
                    }
                }
                if (rept.ParametersDefinition.ScopeDef.HasPickUp)
                    foreach (int inst in Scope.Items)
                    {
                        Instance instance = ctx.Cfg.getInstance(ctx, inst);
                        if (instance != null)
                        {
                            Attributes attrs = ctx.Cfg.getAttributes(ctx, instance);
                            if (first == false)
                                title += ", ";
                            title += attrs.DisplayAs;
                            first = false;
                        }
                    }
            }
            return title;
        }
    }
}
