/*
 * Names the XML elements and attributes of report templates and extends the shared names inherited
 * from XmlSchema. As the names show, a suffix _e marks an element name and _a an attribute name.
 * ScopeDef reads its scope, scope-item, condition and class-mode markup through these constants.
 */
using System.Web;
using System.Reflection.Emit;

namespace Belronor.WiFiOwl.RepEngine
{
	class XS : XmlSchema
	{
		#region XML schema
		public const string method_dt_e = "method-data-table";
		public const string is_reliability_a = "is-reliability";
		/// <summary>
		/// Same text as the inherited Condition constant.
		/// </summary>
		public const string condition_e = "condition";
		public const string function_e = "function";
		public const string class_name_e = "class-name";
		public const string change_context_e = "change-context";


		/// <summary>
		/// Must be present on each scope element that ScopeDef reads; it gives the default for
		/// scope items that have no fill-by-default of their own.
		/// </summary>
		public const string fill_by_default_a = "fill-by-default";
		/// <summary>
		/// Holds the conditions of one scope item; inside an or element, each such child is one
		/// alternative.
		/// </summary>
		public const string scope_condition_e = "scope-condition";
		public const string scope_contains_e = "scope-contains";
		public const string scope_item_e = "scope-item";
		/// <summary>
		/// Its attribute children pair a member name with an expected value.
		/// </summary>
		public const string scope_attributes_e = "attributes";
		public const string attribute_e = "attribute";
		public const string scope_or_e = "or";
		public const string periods_count_a = "periods-count";

		public const string method_call_e = "method-call";
		public const string measurements_statistics_e = "measurements-statistics";
		public const string statistical_value_e = "statistics-value";
		
		public const string ticks_x_a = "ticks-x";
		public const string ticks_y_a = "ticks-y";
		public const string tooltip_a = "tooltip";
		public const string sort_a = "sort";
		public const string top_a = "top";
		public const string legend_position_a = "legend-position";
		public const string max_x_a = "max-x";
		public const string max_y_a = "max-y";

		public const string details_level_a = "details-level";
		public const string has_details_level_a = "has-details-level";
		public const string has_report_acuracy_a = "has-report-acuracy";
		public const string historical_data_table_e = "historical-data-table";
		public const string period_e = "period";
		
		public enum join_a_values
		{
			inner,
			outer,
			left,
			right
		}

		public const string colors_a = "colors";
		public const string has_short_form_a = "has-short-form";
		public const string title_e = "title";
		public const string action_a = "action";
		public const string class_a = "class";
		/// <summary>
		/// Read only together with a class attribute; its value must name a ScopeDef.ClassMode
		/// member, matched case-insensitively.
		/// </summary>
		public const string class_mode_a = "class-mode";
		public const string reference_a = "reference";
		public const string to_referrer_e = "to-referrer";
		public const string value_a = "value";
		public const string join_a = "join";
		public const string explanation_e = "explanation";
		public const string parameter_e = "parameter";
		public const string to_relation_e = "to-relation";
		public const string owner_class_a = "owner-class";
		public const string member_a = "member";
		public const string to_class_a = "to-class";
		public const string is_reverse_a = "is-reverse";
		public const string time_periods_a = "time-periods";
		public const string details_level_e = "details-level";
		
		#region DataSetDef
		public const string representation_e = "representation";
		public const string type_a = "type";
		#endregion DataSetDef

		#region Charter
		public const string charts_e = "charts";

		/// <summary>
		/// scope_a and scope_e share the text scope: the attribute carries a dotted path, while the
		/// element carries nested scope items.
		/// </summary>
		public const string scope_a = "scope";
		public const string add_e = "add";
		public const string remove_e = "remove";
		public const string scope_e = "scope";
		public const string group_data_table_e = "group-data-table";
		public const string group_attribute_e = "group-attribute";
		public const string is_show_legend_a = "is-show-legend";
		
		public const string linked_layout_table_a = "linked-layout-table";
		public const string charts_layout_e = "charts-layout";
		public const string height_a = "height";
		public const string width_a = "width";
		public const string x_label_a = "x-label";
		public const string y_label_a = "y-label";
		public const string series_e = "series";
		public const string title_a = "title";
		public const string chart_e = "chart";
		public const string chart_group_e = "chart-group";

		public const string value_e = "value";

		/// <summary>
		/// Optional boolean; when it is missing on an element that is not itself a scope, ScopeDef
		/// picks up owners.
		/// </summary>
		public const string scope_pickup_a = "scope-pickup";
		public const string only_for_full_a = "only-for-full";
		public const string notmonitoried_a = "not-monitoried-devices-enabled";
		#endregion Charter

		#endregion XML schema
	}
}
