namespace Belronor.WiFiOwl.UI
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;

	/// <summary>
	/// A list box whose cells live in hidden fields. Each column n has CellData_n, the cell texts
	/// run together, and CellLen_n, their lengths joined by ';'. For example, "ab", "", "xyz" are
	/// stored as "abxyz" and "2;0;3". The row count is kept separately in hRowCount.
	/// </summary>
	public class ControlListBox : System.Web.UI.UserControl
	{
        #region Web Form Designer generated code


        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            this.PreRender += new System.EventHandler(this.ControlListBox_PreRender);
        
        }

        #endregion

        protected System.Web.UI.HtmlControls.HtmlGenericControl divListBox;
	
		protected System.Web.UI.HtmlControls.HtmlInputHidden hSelItem;

		protected System.Web.UI.HtmlControls.HtmlInputHidden hRowCount;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hHidden1;
		protected System.Web.UI.WebControls.Panel PanelColumn;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hColCount;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hSelectedRowData;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hSelectedRowLen;

        #region CODE

        //
        // Код класса контрола для списка бокса
        // Использует файл контрола : ControlListBox.js, содержащий  
        // javascript-функции
        //
        protected System.Web.UI.HtmlControls.HtmlTable TableControl;

        //
        // Обработчик выполняется всякий раз, когда форма посылается на сервер.
        // Восстанавливает динамически созданные контролы и заполняет ящик
        // данными
        //
        private void Page_Load(object sender, System.EventArgs e)
        {

            // Registered under one key so that several instances on a page emit a single script
            // tag.
            if (!this.Page.IsClientScriptBlockRegistered("ClistBox"))
            {
                this.Page.RegisterClientScriptBlock("ClistBox","<script language=\"javascript\" src=\"ControlListBox.js\"></script>");
            }
            // No columns have been added yet, so there are no fields to restore.
            if (hColCount.Value == "")
            {
                //нет точек восстановления контролов
                return;
            }

            //[ ]Внимание! Контролы создаются для каждой колонки  
            //с учетом индекса цикла 
            for (int i = 0; i < Convert.ToInt32(hColCount.Value); i++)
            {
                string sColDataName="CellData_"+i.ToString();
                string sColLenName="CellLen_"+i.ToString();
                string sPatternName="PatternData_"+i.ToString();

                // On postback the column fields are rebuilt empty under their old IDs, so the
                // values posted for them have a control to load into.
                if (IsPostBack)
                {
                    //первый цикл, создаем скрытые визуальные элементы без заполнения данными
                    //поле имени ID размещается одно на одно место, поэтому нет ошибки дублирования

                    HtmlInputHidden hColData=new HtmlInputHidden();
                    PanelColumn.Controls.Add(hColData);
                    hColData.ID=sColDataName;

                    HtmlInputHidden hColLen=new HtmlInputHidden();
                    PanelColumn.Controls.Add(hColLen);
                    hColLen.ID=sColLenName;

                    HtmlInputHidden IColPattern=new HtmlInputHidden();
                    PanelColumn.Controls.Add(IColPattern);
                    IColPattern.ID=sPatternName;
                }
                else
                {
                    //ищем на текущей странице скрытое поле с данными
                    HtmlInputHidden hColData=(HtmlInputHidden)PanelColumn.FindControl(sColDataName);
                    // On a first request the columns must already have been added through
                    // AddNewColumn before Load; a missing one throws.
                    if (hColData==null)
                    {
                        //ничего не найдено
                        Exception ex=new Exception("An error ocurred while creating table in ControlList: column "+i+" not found.");
                        throw(ex);
                    }

                    //Получим маску для данных, и сохраним ее в еще одном скрытом поле
                    HtmlInputHidden hPattern=new HtmlInputHidden();
                    hPattern.ID=sPatternName;
                    hPattern.Value=hColData.Value;
                    PanelColumn.Controls.Add(hPattern);
                }
            }
        }

        //
        // Функция добавлят колонку в список
        //
        public int AddNewColumn()
        {
            // hColCount holds how many columns exist, and the return value is the new column's
            // zero-based index. For example, "2" becomes "3" and 2 is returned; an empty count
            // becomes "1" and 0 is returned.
            int nColNum=1;
            if (hColCount.Value!="")
            {
                nColNum=Convert.ToInt32(hColCount.Value)+1;
            }
            
            hColCount.Value=nColNum.ToString();
            nColNum=nColNum-1;

            //Создадим пару скрытых полей
            HtmlInputHidden hColData=new HtmlInputHidden();
            PanelColumn.Controls.Add(hColData);
            hColData.ID="CellData_" + nColNum.ToString();
            hColData.Value="";

            HtmlInputHidden hColLen=new HtmlInputHidden();
            PanelColumn.Controls.Add(hColLen);
            hColLen.ID="CellLen_" + nColNum.ToString();
            hColLen.Value="";
            return nColNum;
        }

        //
        //  Добавляет ячейку сроки, переносит данные в скрытые поля
        //
        public void AddCell(int nColNum,string sText)
        {
            // Appends a cell to the end of the column. It does not change RowCount, so the caller
            // must keep that consistent.
            string sColDataName="CellData_"+nColNum;
            string sColLenName="CellLen_"+nColNum;

            HtmlInputHidden hColData=(HtmlInputHidden)PanelColumn.FindControl(sColDataName);
            if (hColData==null)
            {
                Exception ex=new Exception("An error ocurred while adding the cell to ControlList: column "+nColNum+ " not found.");
                throw(ex);
            }

            HtmlInputHidden hColLen=(HtmlInputHidden)PanelColumn.FindControl(sColLenName);
            if (hColLen==null)
            {
                Exception ex=new Exception("An error ocurred while adding the cell to ControlList: column "+nColNum+ " not found.");
                throw(ex);
            }
            
            //Добавим необходимые сепараторы, перенесем данные
            
            if (hColLen.Value!="")
            {
                // Separators go only between lengths, so the first cell's length has none in front
                // of it.
                hColLen.Value=hColLen.Value+";";
            }
            if (sText!= null)
            {
                hColLen.Value=hColLen.Value+sText.Length;
            }
            else
            {
                // A null text records length 0, and concatenating null adds no characters, so
                // lengths and data stay in step.
                hColLen.Value=hColLen.Value+0; // если текст равен null, то длина равна нулю
            }


            hColData.Value=hColData.Value+sText;
        }

        //
        // Обрабатывает выбор строки 
        // В плагине необходимо перекрыть функцию SelectItemChange():
        // В ней плагин запросит индекс строки, выбранной пользоватильем  
        //
        public void ItemSelect(int nSelectRow)
        {
            // nSelectRow indexes the rows built in PreRender. hSelItem keeps the row's ClientID,
            // which ends in "row_n"; SelectedIndex parses that.
            TableControl.Rows[nSelectRow].Attributes.Remove("class");
            TableControl.Rows[nSelectRow].Attributes.Add("class","ListItemSelected");
            this.hSelItem.Value=TableControl.Rows[nSelectRow].ClientID;
        }

        //
        // Обработчик происодит перед отображением визуальных элементов
        // Здесь происходит основное заполнение таблицы списка данными
        //
        private void ControlListBox_PreRender(object sender, System.EventArgs e)
        {

            // Rows are rebuilt on every render from the hidden fields. RowCount returns -1 when it
            // is unset, which also stops here.
            int nRowCount=this.RowCount;
            if (nRowCount<1)
            {
                return;
            }

            for (int i=0;i<nRowCount;i++)
            {
                //Добавляем строку
                HtmlTableRow newRow=new HtmlTableRow();
                TableControl.Rows.Add(newRow);
                newRow.ID="row_"+i.ToString();
                newRow.Attributes.Add("class","ListItem");
                
                newRow.Attributes.Add("onclick","OnSelectItemChange()");

                //Добавляем ячейку
                HtmlTableCell newCell=new HtmlTableCell();
                newRow.Cells.Add(newCell);
                newCell.ID=newRow.ID+"_cell";

                // Текст в ячейку
                string sText=this.GetValue(0,i);
                ((HtmlContainerControl)newCell).InnerHtml=HttpUtility.HtmlEncode(sText).Replace(" ","&nbsp;");
            }
            if (!this.IsPostBack)
            {
                //Делаем выбранной первую строку
                this.ItemSelect(0);
            }
            else
            {
                //А это для данных форма отсылает данные, и строка может
                //отобразиться с неверным цветом
                //Поэтому заново выделим цветом выбранную строку
                for (int i=0;i<TableControl.Rows.Count;i++)
                {
                    if (TableControl.Rows[i].ClientID==hSelItem.Value)
                    {
                        this.ItemSelect(i);
                    }
                }
            }
        }

        //
        // Получает данные из скрытых полей 
        // (ячейку по номеру колонки и строки)
        //
        protected string GetValue(int nCol,int nRow)
        {
            // Returns null when the column has no cells, and throws when nRow is past the stored
            // lengths. For example, with "2;0;3", row 2 starts at offset 2 and has length 3.
            string sColDataName="CellData_" + nCol.ToString();
            string sColLenName="CellLen_" + nCol.ToString();

            HtmlInputHidden hColData=(HtmlInputHidden)PanelColumn.FindControl(sColDataName);
            if (hColData==null)
            {
                //ничего не найдено
                Exception ex=new Exception("An error ocurred while creating table in ControlList: column 0 not found.");
                throw(ex);
            }
            HtmlInputHidden hColLen=(HtmlInputHidden)PanelColumn.FindControl(sColLenName);
            if (hColLen==null)
            {
                //ничего не найдено
                Exception ex=new Exception("An error ocurred while creating table in ControlList: column 0 not found.");
                throw(ex);
            }

            if (hColLen.Value==String.Empty)
            {
                return null;
            }

            string[] sLens=hColLen.Value.Split(';');
            //Рассчитываем начало ячейки
            int nLen=0;
            // The start offset is the sum of the lengths of all earlier rows.
            for (int i=0;i<nRow;i++)
            {
                nLen=nLen+Convert.ToInt32(sLens[i]);
            }
            //Узнаем ее длину
            int nCurLen=Convert.ToInt32(sLens[nRow]);

            string sData=hColData.Value.Substring(nLen,nCurLen);

            return sData;
        }

        //  Получает массив значений колонки
        //  возвращает ArrayList
        public ArrayList GetList(int nCol)
        {
            ArrayList alData=new ArrayList();
            HtmlInputHidden hColData=(HtmlInputHidden)this.TableControl.FindControl("CellData_"+nCol.ToString());
            HtmlInputHidden hColLen=(HtmlInputHidden)this.TableControl.FindControl("CellLen_"+nCol.ToString());

            // A column with no lengths gives an empty list.
            if (hColLen.Value!=String.Empty)
            {
                string[] sLens=hColLen.Value.Split(';');
                //Рассчитываем начало ячейки
                int nLenCount=sLens.GetLength(0);
                int nOffsetData=0;

                for (int k=0;k<nLenCount;k++)
                {
                    int nCurLen=Convert.ToInt32(sLens[k]);
                    string sValue=hColData.Value.Substring(nOffsetData,nCurLen);
                    alData.Add(sValue);
                    nOffsetData=nOffsetData+nCurLen;
                }
            }

            return alData;
        }


        // Свойство индекс выбранной строки
        public int SelectedIndex
        {
            get
            {
                // Takes the number after the last '_' of the stored row ClientID. An empty value
                // makes Convert.ToInt32 throw.
                string s = hSelItem.Value;
                string[] sList = s.Split('_');
                int sel = Convert.ToInt32(sList[sList.Length - 1]);
                return sel;
            }
            set
            {
            }
        }

        // Свойство выбранная строка
        // Возвращает выбранную строку в виде массива 
        // значений ячеек
        public ArrayList SelectedRow
        {
            get
            {
				// Uses the same run-together format as the columns: hSelectedRowData holds the
				// texts and hSelectedRowLen their ';'-joined lengths.
				ArrayList al_SelectedRow = new ArrayList();
                string s = this.hSelectedRowData.Value;
                string sLen = this.hSelectedRowLen.Value;
                int nCursor=0;
                int nLen=0;
                if (sLen==String.Empty)
                {
                    return al_SelectedRow;
                }
                foreach (string sSplit in sLen.Split(';'))
                {
                    nLen=Convert.ToInt32(sSplit);
                    al_SelectedRow.Add(s.Substring(nCursor,nLen));
                    nCursor=nCursor+nLen;
                }
				return al_SelectedRow;
			}
            set
            {
                // Join selected row items and items length
                // in serial strings 
                string val = "";
                string lens ="";
				// Needs at least one item; an empty list throws on value[value.Count-1]. For
				// example, "ab", "c" are stored as "abc" and "2;1".
				for (int i=0;i<value.Count-1;i++)
				{
					val=val+value[i].ToString();
                    lens = lens + value[i].ToString().Length.ToString() + ";";
				}
				val = val + value[value.Count-1].ToString();
                lens = lens + value[value.Count-1].ToString().Length.ToString();
				this.hSelectedRowData.Value=val;
                this.hSelectedRowLen.Value=lens;
            }
        }

        // Свойство число строк всего (с нулевым индексом)
        public int RowCount
        {
            get
            {
                //Возвращает число элементов списка обращение к созданному скрытому контролу
                if (hRowCount.Value!="")
                {
                    return  Convert.ToInt32(hRowCount.Value);
                }
                else
                {
                    return -1;
                }
            }
            set
            {
                hRowCount.Value=value.ToString();
            }
        }
        #endregion
	}
}
