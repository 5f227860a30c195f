/*
 * Models the scope a report runs over and the definitions of report parameters. Scope parses a
 * compact code string of owner and item instance references and writes it back. It resolves each
 * reference to an integer instance id and works out which items a report covers, taking them from
 * the scope definition when that definition allows pick-up. ParametersDefinition reads a report's
 * capabilities from its XML parameters node. CannedParametersDefinition wraps such a definition
 * and forwards its capabilities, while adding fixed parameter values from a canned-report node and
 * flags for which parameters are fixed.
 */
using System;
using System.Xml;
using System.Collections;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;


namespace Belronor.WiFiOwl.RepEngine.Templates.Parameters
{
	// public --------------------------------------------------------------------------------------
	public class Scope
	{
		/// <summary>
		/// Owner instance ids in the order listed in the code; owner entries are kept even when
		/// they resolve to -1.
		/// </summary>
		private ArrayList m_owners = new ArrayList();
		/// <summary>
		/// Item instance ids; entries that resolve to -1 are dropped.
		/// </summary>
		private ArrayList m_items = new ArrayList();
		private readonly ScopeDef m_scopeDef = null;
		/// <summary>
		/// Item ids resolved once at construction when pick-up applies and a context was given,
		/// otherwise null; ActualItems reads them only when no explicit items exist.
		/// </summary>
		private readonly ArrayList m_actItems;

		/// <summary>
		/// Builds an empty scope: no owners, no items, and m_actItems left null.
		/// </summary>
		internal Scope(ScopeDef scopeDef)
		{
			m_scopeDef = scopeDef;
		}


		internal Scope(ScopeDef scopeDef, string code, ICfgContext ctx)
		{
			m_scopeDef = scopeDef;

			// Shared across every entry through ref. Once one entry fails to parse as an integer
			// and is treated as a Guid, all later entries, owners and items alike, are parsed only
			// as Guids.
			bool isGuid = false;
			// Scope code format: owners before '@', items after, each list comma-separated.
			// Example: "12,15@40,41" gives owners [12,15] and items [40,41]; "@40" has no owners.
			string[] parts = code.Split('@');

			foreach (string owner in Str.isEmpty(parts[0]) ? new string[0] : parts[0].Split(','))
			{
				m_owners.Add(_item2id(owner, ref isGuid, ctx, true));
			}

			if (parts.Length > 1 && !Str.isEmpty(parts[1]))
			{
				string[] itemsParts = parts[1].Split(',');
				foreach (string item in itemsParts)
				{
					int itemId = _item2id(item, ref isGuid, ctx, false);
					if (itemId != -1)
					{
						m_items.Add(itemId);
					}
				}


				// An entry that resolves to -1 is not added, so the count falls below the number
				// of listed entries. Without pick-up, every listed item must resolve or the saved
				// parameters are rejected.
				if (!m_scopeDef.HasPickUp && itemsParts.Length > m_items.Count)
				{
					throw new FatalException("Report parameters are invalid or obsolete");
				}
			}

			// Pick-up items are resolved here against the configuration at construction time;
			// without a context, ActualItems later returns null when no items were listed.
			if (ctx != null && m_scopeDef.HasPickUp)
			{
				m_actItems = _getFinalItemsIds(ctx);
			}
			else
			{
				m_actItems = null;
			}
		}


		/// <summary>
		/// Writes the scope back in the owners '@' items format the constructor parses. With a
		/// context, ids are written as instance Guids, which the parser accepts after its integer
		/// parse fails; without one, the integer ids are written. An empty scope gives null.
		/// </summary>
		public string toCode(ICfgContext ctx)
		{
			string scopeCode = null;

			if (m_owners.Count > 0)
			{
				if (ctx != null)
				{
					foreach (Instance owner in Instance.ids2instances(ctx, m_owners))
					{
						Str.concat(ref scopeCode, owner.Guid.ToString(), ",");
					}
				}
				else
				{
					scopeCode = Str.concat(m_owners, ",");
				}
			}

			if (this.Items.Count > 0)
			{
				string itemsCode = null;
				if (ctx != null)
				{
					foreach (Instance item in Instance.ids2instances(ctx, m_items))
					{
						Str.concat(ref itemsCode, item.Guid.ToString(), ",");
					}
				}
				else
				{
					itemsCode = Str.concat(m_items, ",");
				}

				// With no owners scopeCode is still null here, and null concatenates as empty, so
				// the code starts with '@', as in "@40".
				scopeCode = scopeCode + "@" + itemsCode;
			}

			return scopeCode;
		}


		public override string ToString()
		{
			throw new FatalException("Scope.ToString() is not implemented");
		}


		//----------------------------------------------------
		public bool IsEmpty
		{
			get	{ return this.Items.Count == 0 && this.Owners.Count == 0; }
		}


		/// <summary>
		/// Without pick-up the first listed item acts as owner; otherwise, or when no items exist,
		/// the last owner is used. Example: owners [12,15] and items [40] give 40 without pick-up
		/// and 15 with it. With no items and no owners, the ArrayList indexing throws.
		/// </summary>
		public int ActualOwner
		{
			get
			{
				if (!m_scopeDef.HasPickUp && this.Items.Count > 0)
				{
					return (int)this.Items[0];
				}
			
				return (int)this.Owners[this.Owners.Count-1];
			}
		}


		public ArrayList Owners
		{
			get	{ return m_owners; }
		}


		public ArrayList Items
		{
			get	{ return m_items; }
		}


		/// <summary>
		/// Returns null rather than an empty table when there are no items. Each id maps to itself;
		/// a repeated id makes Hashtable.Add throw ArgumentException.
		/// </summary>
		public Hashtable ItemsForMethodCall
		{
			get
			{
				if (Items == null || Items.Count == 0)
				{
					return null;
				}
				Hashtable ht = new Hashtable();
				foreach (int id in Items)
				{
					ht.Add(id,id);
				}
				return ht;
			}
		}


		/// <summary>
		/// With pick-up, explicitly listed items take precedence over ids gathered at construction;
		/// without pick-up the report covers the single instance ActualOwner.
		/// </summary>
		public IEnumerable ActualItems
		{
			get
			{
				if (m_scopeDef.HasPickUp)
				{
					if (this.Items.Count > 0)
					{
						return this.Items;
					}
					else
					{
						return m_actItems;
					}
				}
				else
				{
					return new object[] {this.ActualOwner};
				}
			}
		}

		//----------------------------------------------------
		private ArrayList _getFinalItemsIds(ICfgContext ctx)
		{
			ArrayList res = new ArrayList();

			if (this.Items.Count > 0)
			{
				foreach (int item in Items)
				{
					res.Add(item);
				}
			}
			else
			{
				// Only pick-up scopes may derive their items from the definition.
				if (!m_scopeDef.HasPickUp)
				{
					throw new FatalException("Invalid use of getFinalItemsIds");
				}

				ModelClass cls = m_scopeDef.ActualOwnerClass;
				Instance ownerInstance = (cls != ctx.Model.RootObject.Class) 
					 ? ctx.Cfg.getInstance(ctx, this.ActualOwner)
					 : null;

				foreach (Instance instance in m_scopeDef.ScopeItems[m_scopeDef.ScopeItems.Length-1].selectInstances(ownerInstance, ctx))
				{
					res.Add(instance.Id);
				}
			}

			return res;
		}


		/// <summary>
		/// Resolves one entry to an instance id. Returns -1 when a Guid is malformed or unknown, or
		/// when an integer id has no instance in the given context; without a context an integer is
		/// accepted unchecked. An integer too large for Int32 raises OverflowException, which is
		/// not caught here.
		/// </summary>
		private int _item2id(string item, ref bool isGuid, ICfgContext ctx, bool checkIntegrity)
		{
			// returns -1 if parameters are old or incorrect 
			int res = -1;
			if (isGuid)
			{
				try
				{
					Guid guid = new Guid(item);
					res = ctx.Cfg.Db.getInstanceIdByGuid(ctx.Model, guid);
				}
				catch (DbApi.GuidNotFoundException)
				{
					return -1;
				}
				catch (FormatException)
				{
					return -1;
				}
			}
			else
			{
				try
				{
					// if we get there and have valid context, we know that instance exists;
					// otherwise, throw FormatException and retry as guid
					res = Convert.ToInt32(item);

					if (ctx != null)
					{
						Instance i = ctx.Cfg.getInstance(ctx, res);
						if (i == null)
						{
							return -1;
						}
					}
				}
				catch (FormatException)
				{
					// Switches Guid mode on for the caller too, then retries this same entry as a
					// Guid.
					isGuid = true;
					res = _item2id(item, ref isGuid, ctx, checkIntegrity);
				}
			}
			return res;
		}
	}


	/// <summary>
	/// Per-parameter flags saying which parameters a canned report fixes; all false unless
	/// CannedParametersDefinition sets them.
	/// </summary>
	public class IsPredefined
	{
		public bool Scope = false;
		public bool Period = false;
		public bool Period2 = false;
		public bool DetailsLevel = false;
		public bool ChartType = false;
		public bool PieChartType = false;
		public bool ShowLegend = false;
		public bool WithActualData = false;
		public bool WithPercentage = false;
		public bool Representation = false;
		public bool IsShortForm = false;
		public bool ReportAcuracy = false;
	}


	/// <summary>
	/// The same kind of per-parameter flags, with ShowReliability and InitialTime in addition.
	/// </summary>
	public class IsDefined
	{
		public bool Scope = false;
		public bool Period = false;
		public bool Period2 = false;
		public bool DetailsLevel = false;
		public bool ChartType = false;
		public bool PieChartType = false;
		public bool ShowLegend = false;
		public bool WithActualData = false;
		public bool WithPercentage = false;
		public bool Representation = false;
		public bool IsShortForm = false;
		public bool ShowReliability = false;
		public bool InitialTime = false;
		public bool ReportAcuracy = false;
	}


	/// <summary>
	/// Keys under which canned-report parameter nodes name their values, matched by
	/// CannedParametersDefinition.
	/// </summary>
	public class PredefinedParameters
	{
		public const string scope = "_s";
		public const string initialTime = "_it";
		public const string period = "_p";
		public const string period2 = "_p2";
		public const string detailsLevel = "_dl";
		public const string chartType = "_ct";
		public const string pieChartType = "_pt";
		public const string showLegend = "_sl";
		public const string withActualData = "_wad";
		public const string withPercentage = "_wp";
		public const string representation = "_r";
		public const string isShortForm = "_sf";
		public const string showReliability = "_sr";
		public const string reportAcuracy = "_rac";
	}


	internal class ParametersDefinition : IParametersDefinition, IPredefinedParameters
	{  
		private bool m_onlyMonitoried;
		private bool m_hasRepresentation;
		private bool m_hasDetailsLevel;
		private bool m_hasShortForm;

		private ScopeDef m_scopeDef;
		private TimePeriods m_timePeriods;
		private ArrayList m_chartTypes;
		private ArrayList m_chartTypesWithReliabilities;
		private bool m_hasReportAcuracy = false ;

		/// <summary>
		/// The attributes has-report-acuracy, has-details-level and has-short-form must be present,
		/// since their Value is read directly. time-periods defaults to one, and a missing
		/// not-monitoried-devices-enabled means only monitored devices.
		/// </summary>
		public ParametersDefinition(ModelProduct model, XmlNode parsNode)
		{
			m_timePeriods = _node2TimePeriods(parsNode);
			m_scopeDef = new ScopeDef(model, parsNode);
			m_hasReportAcuracy= XmlConvert.ToBoolean(parsNode.Attributes["has-report-acuracy"].Value);
			m_hasDetailsLevel = XmlConvert.ToBoolean(parsNode.Attributes["has-details-level"].Value);
			m_hasRepresentation = _node2Representation(parsNode);
			m_chartTypes = _node2ChartTypes(parsNode);
			m_chartTypesWithReliabilities = _node2ChartTypesWithReliabilities(parsNode);
			m_hasShortForm = XmlConvert.ToBoolean(parsNode.Attributes["has-short-form"].Value);

			if (parsNode.Attributes["not-monitoried-devices-enabled"] == null)
			{
				m_onlyMonitoried = true;
			}
			else
			{
				m_onlyMonitoried = !XmlConvert.ToBoolean(parsNode.Attributes["not-monitoried-devices-enabled"].Value);
			}
		}
		

		// Members from interface ---------------------------------------------------------------------
		public TimePeriods TimePeriodsDef
		{ 
			get { return m_timePeriods; }
		}
		
		
		public ScopeDef ScopeDef
		{ 
			get { return m_scopeDef; }
		}
		
		
		public bool HasDetailsLevel
		{
			get { return m_hasDetailsLevel; }
		}


		public bool HasReportAcuracy
		{
			get { return m_hasReportAcuracy ; }
		}

		public ArrayList ChartTypes
		{
			get { return m_chartTypes; }
		}


		public ArrayList ChartTypesWithReliabilities
		{
			get { return m_chartTypesWithReliabilities; }
		}


		public bool HasRepresentation
		{
			get { return m_hasRepresentation; }
		}


		/// <summary>
		/// Returns a fresh all-false instance on each call, so changes made to it are not kept.
		/// </summary>
		public IsPredefined IsPredefined
		{
			get { return new IsPredefined(); }
		}


		public bool HasShortForm
		{
			get { return m_hasShortForm; }
		}
		

		// private methods ----------------------------------------------------------------
		private bool _node2Representation(XmlNode parsNode)
		{
			return parsNode.SelectSingleNode("representation") != null;
		}


		private TimePeriods _node2TimePeriods(XmlNode parsNode)
		{
			if (parsNode.Attributes["time-periods"] == null)
			{
				return TimePeriods.one;
			}

			switch (parsNode.Attributes["time-periods"].Value)
			{
				case "none":
					return TimePeriods.none;
				case "one":
					return TimePeriods.one;
				case "two":
					return TimePeriods.two;
			}
			// Any value other than none, one or two is rejected.
			throw new InvalidTermException("time-period", parsNode.Attributes["time-periods"].Value);
		}


		/// <summary>
		/// Starts from all four chart types. If the charts node has any add child, the list is
		/// rebuilt from add entries only and remove entries are ignored; otherwise each remove
		/// entry drops its type. Example: a single remove of pie leaves bar, column and line.
		/// </summary>
		private ArrayList _node2ChartTypes(XmlNode parsNode)
		{
			ArrayList res = new ArrayList();
			res.AddRange(new UsedChartType[] 
			{
				UsedChartType.bar,
				UsedChartType.column,
				UsedChartType.line,
				UsedChartType.pie
			});

			XmlNode node = parsNode.SelectSingleNode("representation/charts");
			if (node == null)
			{
				return res;
			}

			if (node.SelectSingleNode("add") != null)
			{
				res = new ArrayList();
				foreach (XmlNode chart in node.SelectNodes("add"))
				{
					res.Add(_string2ChartType(chart.Attributes["type"].Value));
				}
			}
			else
			{
				foreach (XmlNode chart in node.SelectNodes("remove"))
				{
					res.Remove(_string2ChartType(chart.Attributes["type"].Value));
				}
			}

			return res;
		}


		/// <summary>
		/// Unlike ChartTypes, once a charts node exists only add entries marked
		/// has-reliability='true' count. A node holding only remove entries therefore gives an
		/// empty list here, while ChartTypes keeps the remaining types.
		/// </summary>
		private ArrayList _node2ChartTypesWithReliabilities(XmlNode parsNode)
		{
			ArrayList res = new ArrayList();
			res.AddRange(new UsedChartType[] 
			{
				UsedChartType.bar,
				UsedChartType.column,
				UsedChartType.line,
				UsedChartType.pie
			});

			XmlNode node = parsNode.SelectSingleNode("representation/charts");
			if (node == null)
			{
				return res;
			}

			res = new ArrayList();
			foreach (XmlNode chart in node.SelectNodes("add[@has-reliability='true']"))
			{
				res.Add(_string2ChartType(chart.Attributes["type"].Value));
			}

			return res;
		}

		private UsedChartType _string2ChartType(string type)
		{
			switch (type)
			{
				case "bar":
					return UsedChartType.bar;
				case "column":
					return UsedChartType.column;
				case "line":
					return UsedChartType.line;
				case "pie":
					return UsedChartType.pie;
			}
			throw new InvalidTermException("chart type", type);
		}

		public bool IsOnlyMonitoriedDevices
		{
			get { return m_onlyMonitoried; }
		}

		/// <summary>
		/// A plain definition supplies no fixed values.
		/// </summary>
		Hashtable IPredefinedParameters.getValues()
		{
			return new Hashtable();
		}
	}



	public class CannedParametersDefinition : IParametersDefinition, IPredefinedParameters
	{
		private Hashtable m_values;
		private IParametersDefinition m_basic;
		private IsPredefined m_isPredefined; 

		/// <summary>
		/// Each parameter node sets its matching IsPredefined flag and stores its value string
		/// under its name. Names with no flag, such as the initial-time or show-reliability keys,
		/// are still stored. A repeated name makes Hashtable.Add throw ArgumentException.
		/// </summary>
		public CannedParametersDefinition(ModelProduct model, IParametersDefinition basic, XmlNode crNode)
		{
			m_values = new Hashtable();
			m_isPredefined = new IsPredefined();
			m_basic = basic;

			string parName;
			foreach (XmlNode parNode in crNode.SelectNodes("parameter"))
			{
				parName = parNode.Attributes["name"].Value;
				switch (parName)
				{
					case PredefinedParameters.scope:
						m_isPredefined.Scope = true;
						break;
					case PredefinedParameters.period:
						m_isPredefined.Period = true;
						break;
					case PredefinedParameters.period2:
						m_isPredefined.Period2 = true;
						break;
					case PredefinedParameters.chartType:
						m_isPredefined.ChartType = true;
						break;
					case PredefinedParameters.detailsLevel:
						m_isPredefined.DetailsLevel = true;
						break;
					case PredefinedParameters.isShortForm:
						m_isPredefined.IsShortForm = true;
						break;
					case PredefinedParameters.pieChartType:
						m_isPredefined.PieChartType = true;
						break;
					case PredefinedParameters.representation:
					    m_isPredefined.Representation = true;
						break;
					case PredefinedParameters.showLegend:
						m_isPredefined.ShowLegend = true;
						break;
					case PredefinedParameters.withActualData:
						m_isPredefined.WithActualData = true;
						break;
					case PredefinedParameters.withPercentage:
						m_isPredefined.WithPercentage = true;
						break;
					case PredefinedParameters.reportAcuracy :
						m_isPredefined.ReportAcuracy = true ;
						break;
				}

				m_values.Add(parName, parNode.Attributes["value"].Value);
			}
		}


		/// <summary>
		/// This and the capabilities below are forwarded to the wrapped definition; only
		/// IsPredefined and getValues come from the canned node.
		/// </summary>
		public TimePeriods TimePeriodsDef
		{ 
			get { return m_basic.TimePeriodsDef; }
		}
		
		
		public ScopeDef ScopeDef
		{ 
			get { return m_basic.ScopeDef; }
		}
		
		
		public bool HasDetailsLevel
		{
			get { return m_basic.HasDetailsLevel; }
		}


		public ArrayList ChartTypes
		{
			get { return m_basic.ChartTypes; }
		}


		public ArrayList ChartTypesWithReliabilities
		{
			get { return m_basic.ChartTypesWithReliabilities; }
		}


		public bool HasRepresentation
		{
			get { return m_basic.HasRepresentation; }
		}


		public IsPredefined IsPredefined
		{
			get { return m_isPredefined; }
		}


		public bool HasShortForm
		{
			get { return m_basic.HasShortForm; }
		}

		public bool HasReportAcuracy
		{
			get { return m_basic.HasReportAcuracy; }
		}


		Hashtable IPredefinedParameters.getValues()
		{
			return m_values;
		}


		public bool IsOnlyMonitoriedDevices
		{
			get { return m_basic.IsOnlyMonitoriedDevices; }
		}
	}
}
