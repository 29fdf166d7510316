using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace System
{
	/// <summary>
	/// Envoltorio de un objeto COM al que se llama por nombre (enlace tardío):
	/// m_oComType.InvokeMember(nombre, flags, null, m_oComObject, args). Donde no hay COM, un ProgID
	/// crea la clase cargada cuyo atributo [ProgId] lo lleva, y las llamadas le llegan por reflexión.
	/// </summary>
	public class cComObject : IDisposable
	{
		protected object m_oComObject;
		/// <summary>El tipo del objeto en ejecución (para COM, System.__ComObject).</summary>
		protected Type m_oComType;

		/// <summary>ProgID de cada clase ya buscada entre los ensamblados cargados.</summary>
		private static readonly Hashtable ms_oProgIDTypes = new Hashtable(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Con un texto, crea el objeto de ese ProgID; con cualquier otro objeto, lo envuelve.
		/// </summary>
		public cComObject(object oComObject)
		{
			string sProgID = oComObject as string;
			if (sProgID != null)
			{
				Type oType = GetTypeFromProgID(sProgID);
				if (oType == null)
					throw new COMException(string.Format(LORVETEC.Data.ResourceHelper.GetString("ComObject.PromptProgIDNotFound"), sProgID));
				oComObject = Activator.CreateInstance(oType);
			}
			if (oComObject == null)
				throw new ArgumentNullException("oComObject");
			m_oComObject = oComObject;
			m_oComType = oComObject.GetType();
		}

		/// <summary>
		/// El tipo registrado en COM para el ProgID o, si no hay COM o no está registrado, la clase de
		/// un ensamblado cargado, o de la carpeta de esta biblioteca, con ese [ProgId] (sin distinguir
		/// mayúsculas). Null si no hay ninguno.
		/// </summary>
		private static Type GetTypeFromProgID(string sProgID)
		{
			Type oType = null;
			try
			{
				oType = Type.GetTypeFromProgID(sProgID);
			}
			catch (NotImplementedException)
			{
			}
			catch (PlatformNotSupportedException)
			{
			}
			if (oType != null)
				return oType;

			lock (ms_oProgIDTypes)
			{
				oType = (Type)ms_oProgIDTypes[sProgID];
				if (oType != null)
					return oType;
				foreach (Assembly oAssembly in GetCandidateAssemblies())
				{
					Type[] pTypes;
					try
					{
						pTypes = oAssembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						pTypes = e.Types;
					}
					foreach (Type t in pTypes)
					{
						if (t == null || !t.IsClass || t.IsAbstract)
							continue;
						ProgIdAttribute oAttr = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute), false);
						if (oAttr != null && string.Compare(oAttr.Value, sProgID, true) == 0)
						{
							ms_oProgIDTypes[sProgID] = t;
							return t;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Los ensamblados cargados y, tras ellos, uno a uno, los .dll aún no cargados de la carpeta de esta
		/// biblioteca, que se cargan al llegar a ellos: los componentes instalados a su lado hacen aquí de los
		/// registrados en COM.
		/// </summary>
		private static IEnumerable<Assembly> GetCandidateAssemblies()
		{
			HashSet<string> oLoaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (Assembly oAssembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				oLoaded.Add(oAssembly.GetName().Name);
				yield return oAssembly;
			}
			string sCodeBase = typeof(cComObject).Assembly.CodeBase;
			if (string.IsNullOrEmpty(sCodeBase))
				yield break;
			foreach (string sFile in IO.Directory.GetFiles(IO.Path.GetDirectoryName(new Uri(sCodeBase).LocalPath), "*.dll"))
			{
				Assembly oAssembly = null;
				try
				{
					if (!oLoaded.Contains(AssemblyName.GetAssemblyName(sFile).Name))
						oAssembly = Assembly.LoadFrom(sFile);
				}
				catch (BadImageFormatException)
				{
				}
				catch (IO.FileLoadException)
				{
				}
				if (oAssembly != null)
					yield return oAssembly;
			}
		}

		/// <summary>Llama por nombre a un miembro del objeto (método, o propiedad según eFlags).</summary>
		public object InvokeMember(string sName, BindingFlags eFlags, object[] oArgs = null)
		{
			return m_oComType.InvokeMember(sName, eFlags, null, m_oComObject, oArgs);
		}

		/// <summary>Suelta el objeto (ReleaseComObject si es COM); llamarlo otra vez no hace nada.</summary>
		public void Dispose()
		{
			if (m_oComObject != null && Marshal.IsComObject(m_oComObject))
				Marshal.ReleaseComObject(m_oComObject);
			m_oComObject = null;
			GC.SuppressFinalize(this);
		}
	}
}
