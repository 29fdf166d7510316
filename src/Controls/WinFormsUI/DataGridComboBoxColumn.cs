/*
 * Shows a lookup column in a Windows Forms DataGrid. Each cell stores a code and is drawn with the
 * label found for that code in a DataTable, and one combo box hosted inside the grid serves as the
 * editor. The grid calls Edit to place the combo over a cell, preselect the stored code and
 * remember the row and currency manager. While a row is remembered, each selection change writes
 * the selected value into that row and ends the current edit. Abort restores the text saved by
 * Edit, Commit writes the selection again, and on success both hide the combo and forget the row.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;     

namespace LORVETEC.Controls.WinFormsUI
{
    using Graphics = System.Drawing.Graphics;

    /// <summary>
    /// Editor control for DataGridComboBoxColumn. The column's constructors use only the
    /// parameterless form and set style and binding afterwards.
    /// </summary>
    internal class DataGridComboBox: ComboBox
    {
        public DataGridComboBox()
        {
        }

        public DataGridComboBox( ComboBoxStyle eComboBoxStyle )
        {
            this.DropDownStyle    = eComboBoxStyle;
        }

        /// <summary>
        /// DisplayMember names the column whose text the items show, and ValueMember the column
        /// returned as SelectedValue.
        /// </summary>
        public DataGridComboBox( DataTable oDataSource, string sDisplayMember, string sValueMember )
        {
            this.DataSource       = oDataSource;
            this.DisplayMember    = sDisplayMember;
            this.ValueMember      = sValueMember;
        }

    } // End class DataGridComboBox

    public class DataGridComboBoxColumn: DataGridColumnStyle
    {
        #region Variables

        // NOTA: la propiedad Include, navigatebinding y Add de DataGridTableStyle no
        //       funcionan debido a una restriccion en diseñador de Visual Studio.
        //       http://support.microsoft.com/default.aspx?scid=kb%3Ben-us%3B319509&x=10&y=16)
        private DataGridComboBox Combo;
        /// <summary>
        /// Combo text saved by Edit once the stored code is preselected. RollBack restores it.
        /// </summary>
        private string           m_sPrevText    = string.Empty;
        /// <summary>
        /// Row in edit, or -1 when none. While it is -1 the selection handler writes nothing and
        /// Commit returns true without writing.
        /// </summary>
        private int              m_iCurrentRow  = -1;
        /// <summary>
        /// Currency manager from the last Edit, which the selection handler writes through.
        /// </summary>
        private CurrencyManager  m_oCurrentManager;

        /// <summary>
        /// Margins default to 0. Edit insets the combo by xMargin on the left and right and by
        /// yMargin at the top, and the size methods add them back.
        /// </summary>
        public  int xMargin;
        public  int yMargin;

        #endregion

        #region Constructor, Propiedades y Métodos Públicos

        public DataGridComboBoxColumn()
        {
            // Every constructor does the same setup: the combo stays hidden until Edit shows it,
            // DropDownList limits input to list entries, and the handler writes selections to the
            // row.
            this.Combo               = new DataGridComboBox();
            this.Combo.Visible       = false;
            this.Combo.DropDownStyle = ComboBoxStyle.DropDownList ;
            this.Combo.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
        }

        public DataGridComboBoxColumn( DataTable DataSource, int DisplayMember, int ValueMember )
        {
            this.Combo               = new DataGridComboBox();
            this.Combo.Visible       = false;
            this.Combo.DropDownStyle = ComboBoxStyle.DropDownList ;
            this.Combo.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);

            // Datasource del combo propiedad de la
            // columna del DataGrid.  DisplayMember es la
            // columna del DataSource que se brindara al
            // usuario y ValueMember representa la que se
            // carga cuando se selecciona uno
            this.Combo.DataSource    = DataSource;
            // Column positions are turned into column names, so DisplayMember 1 and ValueMember 0
            // bind the second and first columns of the table.
            this.Combo.DisplayMember = DataSource.Columns[DisplayMember].ToString();
            this.Combo.ValueMember   = DataSource.Columns[ValueMember].ToString();
        }

        public DataGridComboBoxColumn( DataTable DataSource, string DisplayMember, string ValueMember )
        {
            this.Combo               = new DataGridComboBox();
            this.Combo.Visible       = false;
            this.Combo.DropDownStyle = ComboBoxStyle.DropDownList ;
            this.Combo.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);

            // Datasource del combo propiedad de la
            // columna del DataGrid.  DisplayMember es la
            // columna del DataSource que se brindara al
            // usuario y ValueMember representa la que se
            // carga cuando se selecciona uno
            this.Combo.DataSource    = DataSource;
            this.Combo.DisplayMember = DisplayMember;
            this.Combo.ValueMember   = ValueMember;

        }

        [ DefaultValue( null ) ]
        [ Description( "Obtiene o establece el origen de datos de este objeto"  ) ]
        public DataTable DataSource 
        {
            get 
            {
                // The cast throws if the combo was bound to anything other than a DataTable.
                return (DataTable)this.Combo.DataSource ;
            }
            set
            {
               this.Combo.DataSource    = value ;
            }
        }

        [ DefaultValue( "" ) ]
        [ Description( "Obtiene o establece una cadena que especifica la propiedad del origen de datos cuyo contenido se desea mostrar" ) ]
        public string DisplayMember
        {
            get 
            {
                return this.Combo.DisplayMember ;
            }
            set
            {
                this.Combo.DisplayMember = value ;
            }
        }

        [ DefaultValue( "" ) ]
        [ Description( "Obtiene o establece una cadena que especifica la propiedad del origen de datos a partir de la cual se va a dibujar el valor" ) ]
        public string ValueMember
        {
            get 
            {
                return this.Combo.ValueMember ; 
            }
            set 
            {
                this.Combo.ValueMember = value ; 
            }
        }

        [ DefaultValue( ComboBoxStyle.DropDownList ) ]
        [ Description( "Obtiene o establece un valor que especifica el estilo del cuadro combinado" ) ]
        public ComboBoxStyle DropDownStyle
        {
            get 
            {
                return this.Combo.DropDownStyle ; 
            }
            set 
            {
                this.Combo.DropDownStyle = value ; 
            }
        }

        #endregion
       
        #region Métodos y Propiedades Privados
        
        private string GetText( object Value )
        {
            // A database null is shown as NullText, a C# null as an empty string, and any other
            // value as its ToString text.
            if( Value == System.DBNull.Value ) return this.NullText ;
            if( Value != null ) return Value.ToString() ;
            return string.Empty ;
        }

        private int DataGridTableGridLineWidth
        {
          get
          {
            // One extra pixel of width is added for a solid grid line and none otherwise.
            return ( this.DataGridTableStyle.GridLineStyle == DataGridLineStyle.Solid ) ? 1 : 0 ;
          }
        }
        
        private void RollBack()
        {
            // In a DropDownList combo, setting Text selects the entry with that label, which
            // raises the selection handler while a row is still marked.
            this.Combo.Text = this.m_sPrevText ;
        }

        private void EndEdit()
        {
            // Clearing the row first stops later selection changes from writing. Invalidate then
            // repaints the column without the editor.
            this.m_iCurrentRow = -1 ;
            this.Invalidate() ;
        }

        private void HideComboBox()
        {
            // When the combo has focus, the focus is moved to the grid before the combo is hidden,
            // so it stays with the grid.
            if( this.Combo.Focused )
            {
                this.DataGridTableStyle.DataGrid.Focus() ;
            }

            this.Combo.Visible = false ;
        }

        protected override void ConcedeFocus()
        {
            // Only hides the combo. Focus and the row in edit are left as they are.
            this.Combo.Visible = false ;
        }

        private void PaintText( Graphics g, Rectangle Bounds, string Text, bool AlignToRight )
        {
            // Uses the table style's colours when the grid passes no brushes.
            System.Drawing.Brush backBrush = new SolidBrush( this.DataGridTableStyle.BackColor ) ;
            System.Drawing.Brush foreBrush = new SolidBrush( this.DataGridTableStyle.ForeColor ) ;
            
            this.PaintText( g, Bounds, Text, backBrush, foreBrush, AlignToRight );
        }

        private void PaintText( Graphics g, Rectangle Bounds, string Text, Brush BackBrush, Brush ForeBrush, bool AlignToRight )
        {
            Rectangle	     oRectangle = Bounds ;
            StringFormat     sf         = new StringFormat() ;
            if( AlignToRight ) sf.FormatFlags = StringFormatFlags.DirectionRightToLeft ;

            // Maps the column alignment onto the string format. Right-to-left only flips the
            // reading direction on top of it.
            switch( this.Alignment ) 
            {
                case HorizontalAlignment.Left :
                    sf.Alignment = System.Drawing.StringAlignment.Near ;
                    break;
                case HorizontalAlignment.Right :
                    sf.Alignment = System.Drawing.StringAlignment.Far ;
                    break;
                case HorizontalAlignment.Center :
                    sf.Alignment = System.Drawing.StringAlignment.Center ;
                    break;
            }            

            // Text is kept on one line and centred vertically, and the cell background is filled
            // before the text is drawn.
            sf.FormatFlags  |=  StringFormatFlags.NoWrap ;
            sf.LineAlignment = StringAlignment.Center ;

            g.FillRectangle     (BackBrush, oRectangle ) ;
            g.DrawString        (Text, this.DataGridTableStyle.DataGrid.Font, ForeBrush, oRectangle, sf);
            
            sf.Dispose() ;
        }
        
        #endregion 
       
        #region Overrides
        
        /// <summary>
        /// Finds the label shown for a stored code by scanning the lookup table row by row. The
        /// value member column of each lookup row is compared with the cell value and the display
        /// member column is returned. When a member is not set, the first or second column is used
        /// instead. A null cell or a missing lookup table returns the raw value unchanged, and so
        /// does a code with no match.
        /// </summary>
        public virtual object  GetColumnTextAtRow( CurrencyManager Source, int RowNum)
        {
            object oObject = base.GetColumnValueAtRow(Source, RowNum);
            
            if( oObject == null || this.DataSource == null ) return oObject ;
            
            DataTable oDataBase = this.DataSource ;
            
            foreach( DataRow oDataRow in oDataBase.Rows )
            {
                object[ ] aValues = oDataRow.ItemArray ;
                
                if( aValues != null )
                {         
                    // The comparison uses Equals, so types must match as well as values. A lookup
                    // row (2, "B") turns a cell value of 2 into "B", but an Int64 code of 2 does
                    // not match an Int32 cell value of 2. Without a DisplayMember, the label comes
                    // from the second column, so the table needs at least two.
                    object oCode = ( this.ValueMember.Length > 0 ) ? oDataRow[ this.ValueMember ] : aValues[ 0 ] ;
                    if( oCode.Equals( oObject ) )
                        return ( this.DisplayMember.Length > 0 ) ? oDataRow[ this.DisplayMember ] : aValues[ 1 ] ;
                }
                               
            }
            
            return oObject;
        }

        private void OnSelectedIndexChanged( object sender, EventArgs e)
        {
            // Only acts between Edit marking a row and EndEdit clearing it. This keeps the data
            // binding and the preselection in Edit from writing.
            if( this.m_oCurrentManager != null && m_iCurrentRow != -1 )
            {
                try
                {
                    this.Combo.Parent.Focus();

                    object ObjCombo = Combo.SelectedValue;

                    // Mirrors Edit, where a database null is preselected as NullText. Choosing
                    // that entry stores a database null again.
                    if( this.NullText.Equals( ObjCombo ) )
                    {
                        ObjCombo = Convert.DBNull ;
                    }

                    SetColumnValueAtRow(m_oCurrentManager, m_iCurrentRow, ObjCombo);
                    // Each selection is committed to the data source at once, not held until
                    // Commit.
                    this.m_oCurrentManager.EndCurrentEdit() ;
                }
                catch( Exception ex )
                {
                    // Exceptions from focusing, writing or ending the edit stop here and are not
                    // passed on.
                    ex.Message.ToString() ;
                }
            }
        }

        protected override int GetMinimumHeight()
        {
            // The row can't be shorter than the editor plus its top margin.
            return this.Combo.PreferredHeight + this.yMargin ;
        }

        protected override int GetPreferredHeight(Graphics g, object value)
        {
            int iFind  = -1;
            int iCount = 0;
            string sText = GetText( value );   

            // Counts lines as CRLF pairs plus one. For "a\r\nb", the first search finds index 1
            // and the next finds nothing, giving 2 lines. An empty string gives 1.
            do
            {
                iFind = sText.IndexOf("\r\n", iFind + 1) ;
                ++iCount;
            }
            while( iFind != -1 ) ;

            return this.FontHeight * iCount + this.yMargin ;
        }

        protected override Size GetPreferredSize(Graphics g, object value)
        {
            // A measured size of 40.3 x 13.2 becomes 41 x 14. With xMargin 2, yMargin 1 and solid
            // grid lines, that gives 41 + 4 + 1 = 46 wide and 15 high.
            Size size = Size.Ceiling( g.MeasureString( GetText( value ), this.DataGridTableStyle.DataGrid.Font ) ) ;
            size.Width  += this.xMargin * 2 + this.DataGridTableGridLineWidth;
            size.Height += this.yMargin ;

            return (size);
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            // Without an alignment flag, the cell is drawn left to right.
            this.Paint(g, Bounds, Source, RowNum, false);
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
        {
            // Draws the looked-up label, not the stored code. A code with no match is drawn as
            // itself.
            string Text = this.GetText(this.GetColumnTextAtRow(Source, RowNum)) ;
            this.PaintText(g, Bounds, Text, AlignToRight);
        }

       
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
        {
            string Text = this.GetText(this.GetColumnTextAtRow(Source, RowNum)) ;
            this.PaintText(g, Bounds, Text, BackBrush, ForeBrush, AlignToRight);
        }

        protected override void Abort(int RowNum)
        {
            this.RollBack();
            // RollBack comes before EndEdit, so the stored code restored through the handler is
            // written while the row is still marked.
            this.HideComboBox();
            this.EndEdit();
        }

        protected override bool Commit(CurrencyManager Source, int RowNum)
        {
            this.HideComboBox();
            // Nothing is written after Abort or when no Edit is pending, and the grid is told that
            // the commit succeeded.
            if( this.m_iCurrentRow == -1 ) return true;

            try
            {    
                object ObjCombo = Combo.SelectedValue;

                if( NullText.Equals( ObjCombo ) )
                {
                    ObjCombo = Convert.DBNull ;
                }

                // Writes through the manager and row passed in, not the ones Edit saved. On
                // failure the text is rolled back and the row stays marked, because EndEdit is
                // skipped.
                SetColumnValueAtRow(Source, RowNum, ObjCombo);
            }
            catch
            {
                this.RollBack();
                return false;
            }

            this.EndEdit();
            return true;
        }

        protected override void Edit(CurrencyManager Source, int RowNum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
        {
            // The row is not marked as in edit until the entry of the stored code is preselected
            // below, so neither clearing the text nor the preselection writes to a row.
            this.m_iCurrentRow     = -1;
            this.Combo.Text = string.Empty;
            this.Combo.RightToLeft = this.DataGridTableStyle.DataGrid.RightToLeft;

            Rectangle oRectangle   = Bounds;
            
            if (CellIsVisible == true)
            {
                // A cell at (10, 20) sized 100 x 18, with xMargin 2 and yMargin 1, places the
                // combo at (12, 21) sized 96 x 17.
                Bounds.Offset(this.xMargin, this.yMargin);
                Bounds.Width  -= this.xMargin * 2;
                Bounds.Height -= this.yMargin;

                this.Combo.Bounds = Bounds;
                this.Combo.Visible = true;
            }
            else
            {
                this.Combo.Bounds = oRectangle;
                this.Combo.Visible = false;
            }

            // Preselects the entry whose code matches the cell. A database null becomes NullText,
            // which then needs a lookup code equal to that text to select anything. The code is
            // given as stored: its text form matches no entry of a numeric lookup column.
            object oValue = GetColumnValueAtRow(Source, RowNum);
            this.Combo.SelectedValue = (oValue == System.DBNull.Value) ? this.NullText : oValue;
            // The label of the stored code is the rollback text: Abort selects it again, and the
            // selection handler writes the stored code back.
            this.m_sPrevText       = this.Combo.Text;
            this.m_iCurrentRow     = RowNum;
            this.m_oCurrentManager = Source;
            
            // Typed text is looked up as a code. The row is already marked, so a changed selection
            // is written at once by the handler, and the caret goes to the end of the label.
            if (InstantText != null)
            {
                this.Combo.SelectedValue = InstantText;
                this.Combo.Select(this.Combo.Text.Length, 0);
            }
            else
            {
                this.Combo.SelectAll();
            }

            // Repaints the full cell rectangle behind the newly shown combo.
            if (this.Combo.Visible == true)
                this.DataGridTableStyle.DataGrid.Invalidate(oRectangle);
        }
        
        protected override void SetDataGridInColumn(DataGrid Value)
        {
            base.SetDataGridInColumn(Value);
            
            // The combo is moved from any earlier grid into the new one, so its bounds are in that
            // grid's coordinates. A null grid leaves it without a parent.
            if( this.Combo.Parent != null )
            {
                this.Combo.Parent.Controls.Remove( this.Combo ) ;
            }
            
            if( Value != null )
            {
                Value.Controls.Add(this.Combo) ;  
            }
        }
        
        protected override void UpdateUI(CurrencyManager Source, int RowNum, string InstantText)
        {
            // Uses the raw stored value through GetText, not the looked-up label. Typed text, when
            // given, replaces it.
            this.Combo.Text = this.GetText( GetColumnValueAtRow(Source, RowNum)) ;                        
            if (InstantText != null)  this.Combo.Text = InstantText;
        }
        
        #endregion
    }
}
