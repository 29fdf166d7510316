using System;
using System.Reflection;

namespace LORVETEC.Data
{
    class cXlWorksheet : cComObject
    {
        internal cXlWorksheet(object oComObject) : base(oComObject)
        {
        }

        //==========================================================================================
        public object GetValue(int iRow, int iCol)
        {
            // Each accessor gets its own range wrapper and disposes it before returning, so no
            // range reference outlives the call.
            cXlRange oRange = GetRange(iRow, iCol);
            object oValue = oRange.GetValue();
            oRange.Dispose();
            return oValue;
        }

        //==========================================================================================
        public object GetValue(string sRange)
        {
            cXlRange oRange = GetRange(sRange);
            object oValue = oRange.GetValue();
            oRange.Dispose();
            return oValue;
        }

        //==========================================================================================
        public string GetValueSTR(int iRow, int iCol)
        {
            cXlRange oRange = GetRange(iRow, iCol);
            string sValue = oRange.GetValueSTR();
            oRange.Dispose();
            return sValue;
        }

        //==========================================================================================
        public string GetValueSTR(string sRange)
        {
            cXlRange oRange = GetRange(sRange);
            string sValue = oRange.GetValueSTR();
            oRange.Dispose();
            return sValue;
        }

        //==========================================================================================
        public int GetValueINT(int iRow, int iCol)
        {
            cXlRange oRange = GetRange(iRow, iCol);
            int iValue = oRange.GetValueINT();
            oRange.Dispose();
            return iValue;
        }

        //==========================================================================================
        public int GetValueINT(string sRange)
        {
            cXlRange oRange = GetRange(sRange);
            int iValue = oRange.GetValueINT();
            oRange.Dispose();
            return iValue;
        }

        //==========================================================================================
        public double GetValueDBL(int iRow, int iCol)
        {
            cXlRange oRange = GetRange(iRow, iCol);
            double dValue = oRange.GetValueDBL();
            oRange.Dispose();
            return dValue;
        }

        //==========================================================================================
        public double GetValueDBL(string sRange)
        {
            cXlRange oRange = GetRange(sRange);
            double dValue = oRange.GetValueDBL();
            oRange.Dispose();
            return dValue;
        }

        //==========================================================================================
        public void SetValue(int iRow, int iCol, object value)
        {
            // The value is passed to the spreadsheet unchanged, so the application decides how it
            // is stored.
            cXlRange oRange = GetRange(iRow, iCol);
            oRange.SetValue(value);
            oRange.Dispose();
        }

        //==========================================================================================
        public void SetValue(string sRange, object value)
        {
            cXlRange oRange = GetRange(sRange);
            oRange.SetValue(value);
            oRange.Dispose();
        }

        //==========================================================================================
        public void SetComment(int iRow, int iCol, string value)
        {
            // Adds the comment to the cell if it has none, or otherwise replaces the existing
            // comment's text.
            cXlRange oRange = GetRange(iRow, iCol);
            oRange.SetComment(value);
            oRange.Dispose();
        }

        //==========================================================================================
        public void SetComment(string sRange, string value)
        {
            cXlRange oRange = GetRange(sRange);
            oRange.SetComment(value);
            oRange.Dispose();
        }

        //==========================================================================================
        public cXlRange GetRange(int iRow, int iCol)
        {
            // The address stays null only if no branch below assigns it, and it is then passed on
            // to Range as is.
            string sWorkSheetCellAddress = null;

            // Columns are 1-based: 1 gives "A" and 26 gives "Z", so a row of 5 with column 26
            // yields "Z5".
            if (iCol >= 27)
            {
                int i = 20;
                int baseNumber = 0;

                // The search runs from the largest base down and stops at the first base not above
                // iCol. For iCol 27 that is i = 0 with base 27, giving letters 'A' and 'A' and the
                // address "AA" plus the row.
                for (; i >= 0; i--)
                {
                    baseNumber = 27 + i * 26;
                    if (iCol >= baseNumber)
                    {
                        sWorkSheetCellAddress
                            = string.Format(
                                "{0}{1}{2}",
                                Convert.ToChar(iCol / baseNumber + (64 + i)),
                                Convert.ToChar(iCol % baseNumber + 65),
                                iRow);
                        break;
                    }
                }
            }
            else
                sWorkSheetCellAddress
                    = string.Format("{0}{1}", Convert.ToChar(iCol + 64), iRow);

            return GetRange(sWorkSheetCellAddress);
        }

        //==========================================================================================
        public cXlRange GetRange(string sRange)
        {
            // Range takes two arguments. Type.Missing leaves the second one out, so sRange alone
            // names the cell or area, such as "A1" or "A1:C3".
            object[] oParam = { (object)sRange, (object)Type.Missing };
            return new cXlRange((object)m_oComType.InvokeMember(
                "Range",
                BindingFlags.GetProperty,
                null,
                m_oComObject,
                oParam
            ));
        }
    }
}
