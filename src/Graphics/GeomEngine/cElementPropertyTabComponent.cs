using System;
using System.ComponentModel;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// El objeto que edita la pestaña de atributos de un PropertyGrid: muestra cada propiedad
	/// (cProperty) del elemento como una fila, con cPropertyValTypeConverter, que da formato a los
	/// valores según la definición de campo de la tabla del archivo dueño de Recordset.
	/// </summary>
	public class cElementPropertyTabComponent : ICustomTypeDescriptor
	{
		private IMemRecordset m_oRecordset;
		private cElement m_oElement;

		public cElementPropertyTabComponent(IMemRecordset oRecordset, cElement oElement)
		{
			m_oRecordset = oRecordset;
			m_oElement = oElement;
		}

		/// <summary>El recordset del elemento, o null.</summary>
		public IMemRecordset Recordset
		{
			get { return m_oRecordset; }
		}

		/// <summary>El elemento editado.</summary>
		public cElement Element
		{
			get { return m_oElement; }
		}

		/// <summary>Una fila del PropertyGrid: una propiedad del elemento, editada en su sitio.</summary>
		private class cPropertyDescriptor : PropertyDescriptor
		{
			private cProperty m_oProperty;

			public cPropertyDescriptor(cProperty oProperty) : base(oProperty.Name, null)
			{
				m_oProperty = oProperty;
			}

			public override Type ComponentType { get { return typeof(cElementPropertyTabComponent); } }
			public override bool IsReadOnly { get { return false; } }
			/// <summary>El tipo declarado de la propiedad (el que lee el conversor al editar).</summary>
			public override Type PropertyType
			{
				get
				{
					Type oType = cFieldDef.GetObjectType(m_oProperty.Type);
					return (oType == typeof(object) && m_oProperty.Value != null) ? m_oProperty.Value.GetType() : oType;
				}
			}
			public override TypeConverter Converter
			{
				get
				{
					cPropertyValTypeConverter oConverter = new cPropertyValTypeConverter();
					oConverter.Property = m_oProperty;
					return oConverter;
				}
			}
			public override object GetValue(object oComponent) { return m_oProperty.Value; }
			public override void SetValue(object oComponent, object oValue)
			{
				m_oProperty.Value = oValue;
				OnValueChanged(oComponent, EventArgs.Empty);
			}
			public override bool CanResetValue(object oComponent) { return false; }
			public override void ResetValue(object oComponent) { }
			public override bool ShouldSerializeValue(object oComponent) { return false; }
		}

		public PropertyDescriptorCollection GetProperties(Attribute[] pAttributes)
		{
			PropertyDescriptorCollection oDescriptors = new PropertyDescriptorCollection(null);
			if (m_oElement != null && m_oElement.pProperties != null)
				foreach (cProperty oProperty in m_oElement.pProperties)
					if (oProperty != null && oProperty.Name != null)
						oDescriptors.Add(new cPropertyDescriptor(oProperty));
			return oDescriptors;
		}

		public PropertyDescriptorCollection GetProperties() { return GetProperties(null); }
		public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
		public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
		public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
		public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
		public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
		public EventDescriptor GetDefaultEvent() { return null; }
		public PropertyDescriptor GetDefaultProperty() { return null; }
		public object GetEditor(Type editorBaseType) { return null; }
		public EventDescriptorCollection GetEvents(Attribute[] pAttributes) { return EventDescriptorCollection.Empty; }
		public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
	}
}
