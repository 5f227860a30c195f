namespace Belronor.WiFiOwl.UI
{
	using System;
	using System.Collections;

	/// <summary>
	/// ControlListBox filled a row at a time: cell (row, col), and the row whose first cell is
	/// SelectedARname is selected on the first load.
	/// </summary>
	public class ControlListBoxEx : ControlListBox
	{
		private string m_selectedName = null;

		public void AddRow(ArrayList cells)
		{
			CellCount = cells.Count;
			for (int i = 0; i < cells.Count; i++)
				AddCell(i, cells[i] as string);
			RowCount = Math.Max(RowCount, 0) + 1;
		}

		public int CellCount
		{
			get { return hColCount.Value == "" ? 0 : Convert.ToInt32(hColCount.Value); }
			set { while (CellCount < value) AddNewColumn(); }
		}

		public new string GetValue(int nRow, int nCol)
		{
			return base.GetValue(nCol, nRow);
		}

		public string SelectedARname
		{
			set { m_selectedName = value; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (IsPostBack || m_selectedName == null)
				return;
			for (int i = 0; i < RowCount; i++)
				if (GetValue(i, 0) == m_selectedName)
				{
					TableControl.Rows[0].Attributes["class"] = "ListItem";
					ItemSelect(i);
					return;
				}
		}
	}
}
