/*
 * Wraps a late-bound COM object and reaches its members only by name, through InvokeMember on the
 * type and instance held by the cComObject base, so nothing is checked at compile time. Value can
 * be read raw or converted to string, integer or double, and each read makes its own COM call.
 * SetComment chains calls: it asks for a comment to be added, fetches the Comment property, wraps
 * it in a second cComObject, sets its text and then disposes that wrapper.
 */
using System;
using System.Reflection;

namespace LORVETEC.Data
{
    class cXlRange : cComObject
    {
        internal cXlRange(object oComObject) : base(oComObject)
        {
        }

        //==========================================================================================
        public void Select()
        {
            // A null argument array invokes the member with no parameters, and a wrong member name
            // fails only at run time.
            m_oComType.InvokeMember(
                "Select",
                BindingFlags.InvokeMethod,
                null,
                m_oComObject,
                null
            );
        }

        //==========================================================================================
        public void SetAutoFilter()
        {
            m_oComType.InvokeMember(
                "AutoFilter",
                BindingFlags.InvokeMethod,
                null,
                m_oComObject,
                null
            );
        }

        //==========================================================================================
        public object GetValue()
        {
            // The boxed result is passed back unconverted, so callers must expect any type or
            // null.
            return (object)m_oComType.InvokeMember(
                "Value",
                BindingFlags.GetProperty,
                null,
                m_oComObject,
                null
            );
        }

        //==========================================================================================
        public string GetValueSTR()
        {
            // An empty cell returns a null Value, which Convert.ToString turns into an empty
            // string.
            return Convert.ToString(m_oComType.InvokeMember(
                "Value",
                BindingFlags.GetProperty,
                null,
                m_oComObject,
                null
            ));
        }

        //==========================================================================================
        public int GetValueINT()
        {
            // The conversion is left to ClassHelper.ToInt32, so its handling of null or text
            // decides the result here.
            return ClassHelper.ToInt32(m_oComType.InvokeMember(
                "Value",
                BindingFlags.GetProperty,
                null,
                m_oComObject,
                null
            ));
        }

        //==========================================================================================
        public double GetValueDBL()
        {
            return ClassHelper.ToDouble(m_oComType.InvokeMember(
                "Value",
                BindingFlags.GetProperty,
                null,
                m_oComObject,
                null
            ));
        }

        //==========================================================================================
        public void SetValue(object value)
        {
            // A property setter takes the new value as the single element of the argument array.
            object[] oParam = { (object)value };
            m_oComType.InvokeMember(
                "Value",
                BindingFlags.SetProperty,
                null,
                m_oComObject,
                oParam
            );
        }

        //==========================================================================================
        public void SetComment(string value)
        {
            // Any exception from AddComment is ignored, so the method goes on to read Comment
            // either way.
            try
            {
                m_oComType.InvokeMember(
                    "AddComment",
                    BindingFlags.InvokeMethod,
                    null,
                    m_oComObject,
                    null
                );
            } catch (Exception)
            {
            }
            cComObject oCommentObj = new cComObject(m_oComType.InvokeMember(
                "Comment",
                BindingFlags.GetProperty,
                null,
                m_oComObject,
                null
            ));
            object[] oParam = { (object)value };
            // Text is invoked as a method with the string as its one argument, not set as a
            // property.
            oCommentObj.InvokeMember(
                "Text",
                BindingFlags.InvokeMethod,
                oParam
            );
            // Only the comment wrapper made above is disposed, and this range wrapper stays in
            // use.
            oCommentObj.Dispose();
        }
    }
}
