/*
 * Shared string constants for the XML names in report templates, grouped by nested classes for
 * values, layout tables, layout cells and actions. The constructor does nothing and every member
 * is a constant, so the names are read through the type rather than through an instance.
 */
using System;
using System.Reflection.Emit;

namespace Belronor.WiFiOwl.RepEngine
{
	class XmlSchema
	{
		public XmlSchema()
		{
		}

		public const string name_a = "name";
		public const string master_a = "master";
		/// <summary>
		/// datatable_a, datatable_e and layout.table_dtname_a all have the text data-table; one is
		/// used as an element name, the others as attribute names.
		/// </summary>
		public const string datatable_a = "data-table";
		public const string function_a = "function";
		public const string methodname_a = "method-name";
		public const string relation_a = "relation";

		public const string datarelation_e = "data-relation";
		public const string summarytext_e = "summary-text";
		public const string details_e = "details";
		public const string summary_e = "summary";
		public const string linkattribute_e = "link-attribute";
		public const string datatable_e = "data-table";
		public const string withparameter_e = "with-parameter";
		public const string parameters_e = "parameters";
		public const string dataset_e = "dataset";
		public const string where_e = "where";

		/// <summary>
		/// attribute_e and parameter_e here have the same text as attribute_a and XS.parameter_e.
		/// </summary>
		public class values
		{
			public const string value_e = "value";
			public const string displayas_e = "display-as";
			public const string descr_e = "description";
			public const string owner_e = "owner";
			public const string reliab_e = "reliability";
			public const string method_e = "method";
			public const string member_e = "member";
			public const string attribute_e = "attribute";
			public const string parameter_e = "parameter";
		}

		/// <summary>
		/// Same text as XS.change_context_e.
		/// </summary>
		public const string ChangeContext = "change-context";
		public const string Condition = "condition";
		public const string Comparison = "comparison";
		public const string Predicate = "predicate";
		public const string Explanation = "explanation";

		public const string LayoutElement = "layout";
		public const string ActionsElement = "actions";
		public const string Action = "action";

		/// <summary>
		/// layout and Layout differ only in case: the lowercase class holds table, row, header and
		/// totals names, and the other holds column, cell and formatting names.
		/// </summary>
		public class layout
		{
			public const string subtable_e = "sub-table";
			public const string table_e = "table";
			public const string table_dtname_a = "data-table";
			public const string row_e = "row";
			public const string header_e = "header";
			public const string totals_e = "totals";
			public const string totals_emboss_a = "emboss";
		}

		public class Layout
		{
			public const string TableColumn = "column";
			public const string TableCell = "cell";
			public const string TableTotalCell = "total-cell";
			public const string Style = "style";
			public const string If = "if";
			public const string Then = "then";
			public const string Else = "else";
			public const string Format = "format";
			public const string Hyperlink = "hyperlink";
			public const string Html = "html";
			public const string Text = "text";
			public const string Repeat = "repeat";
		}

		/// <summary>
		/// Hyperlink here has the same text as Layout.Hyperlink.
		/// </summary>
		public class Actions
		{
			public const string OpenReport = "open-report";
			public const string OpenConfiguration = "open-configuration";
			public const string Hyperlink = "hyperlink";
		}
		
		/// <summary>
		/// Same text as withparameter_e.
		/// </summary>
		public const string WithParameter = "with-parameter";
		public const string attribute_a = "attribute";

		public const string DefaultOrderBy = "order-by";
	}
}
