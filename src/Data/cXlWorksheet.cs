/*
 * Wraps a spreadsheet worksheet reached through COM and lets callers read typed values from it,
 * write values to it and set cell comments on it, using either a row and column pair or an address
 * string. Each accessor gets a cXlRange from GetRange, hands the work to that range and disposes
 * it. The row and column overloads build an A1-style address and pass it to the string overload.
 * The string overload reads the Range property through late-bound reflection on the inherited COM
 * object and type.
 */
using System;
using System.Reflection;

namespace LORVETEC.Data
{
    class cXlWorksheet : cComObject
    {
        /// <summary>
        /// The wrapped worksheet goes to the base class. GetRange relies on the inherited
        /// m_oComObject and m_oComType and has no other state of its own.
        /// </summary>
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
            // Converting to text is left to cXlRange.GetValueSTR. This method only adds address
            // lookup and disposal, like its typed siblings below.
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
            // Every typed overload follows the same pattern: fetch the range, read it, dispose it,
            // then return the value.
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
            // Like every string-address overload here, sRange goes straight to the Range property,
            // so the range's SetValue receives the address in any form Range accepts.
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
            // The address string is not checked here, so whatever Range accepts or rejects decides
            // what happens.
            oRange.SetComment(value);
            oRange.Dispose();
        }

        //==========================================================================================
        public cXlRange GetRange(int iRow, int iCol)
        {
            // Columns are 1-based letters counted in base 26 without a zero: 1 gives "A", 26 "Z",
            // 27 "AA" and 703 "AAA", so a row of 5 with column 26 yields "Z5".
            string sWorkSheetCellAddress = iRow.ToString();
            // Subtracting 1 before both the modulo and the division gives a base-26 count with no
            // zero digit. For 52, (51)%26=25 gives 'Z', then i=51/26=1 gives 'A', so the result is
            // "AZ". Each letter is prepended, so the most significant letter ends up first. A
            // column of 0 or less skips the loop and leaves only the row number.
            for (int i = iCol; i > 0; i = (i - 1) / 26)
                sWorkSheetCellAddress = Convert.ToChar(65 + (i - 1) % 26) + sWorkSheetCellAddress;

            // Both overloads end in this single string path, so only that path calls into COM.
            return GetRange(sWorkSheetCellAddress);
        }

        //==========================================================================================
        public cXlRange GetRange(string sRange)
        {
            // Range takes two arguments. Type.Missing leaves the second one out, so sRange alone
            // names the cell or area, such as "A1" or "A1:C3".
            object[] oParam = { (object)sRange, (object)Type.Missing };
            // GetProperty asks InvokeMember to read Range as a property through late binding. The
            // result is wrapped in a new cXlRange that the caller owns and must dispose, as the
            // accessors above do.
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
