using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace System
{
	/// <summary>
	/// Datos de la aplicación en curso: usuario y carpetas de búsqueda de ensamblados.
	/// </summary>
	public static class ApplicationHelper
	{
		/// <summary>
		/// Carpetas (absolutas) añadidas con AppendPrivatePath, en las que se buscan los ensamblados.
		/// </summary>
		private static readonly List<string> ms_oPrivatePaths = new List<string>();

		/// <summary>
		/// El usuario en curso con su dominio: "DOMINIO\usuario" (en Mono, el dominio es el equipo).
		/// </summary>
		public static string UserDomainName
		{
			get { return Environment.UserDomainName + "\\" + Environment.UserName; }
		}

		/// <summary>
		/// Añade carpetas, relativas a la carpeta base de la aplicación o absolutas, a la ruta
		/// privada de búsqueda de ensamblados, para las dependencias de los programas externos.
		/// Como Mono no sigue la ruta privada cambiada después de crearse el dominio, los
		/// ensamblados que no encuentre se buscan también en esas carpetas (AssemblyResolve).
		/// </summary>
		public static void AppendPrivatePath(string[] pPaths)
		{
			if (pPaths == null)
				return;
			AppDomain oDomain = AppDomain.CurrentDomain;
			lock (ms_oPrivatePaths)
			{
				if (ms_oPrivatePaths.Count == 0)
					oDomain.AssemblyResolve += OnAssemblyResolve;
				foreach (string sPath in pPaths)
				{
					if (string.IsNullOrEmpty(sPath))
						continue;
					string sFullPath = Path.GetFullPath(Path.Combine(oDomain.BaseDirectory, sPath.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar)));
					if (ms_oPrivatePaths.Exists(s => string.Compare(s, sFullPath, true) == 0))
						continue;
					ms_oPrivatePaths.Add(sFullPath);
					oDomain.AppendPrivatePath(sPath);	// obsoleto, pero sigue en uso en .NET Framework
				}
			}
		}

		/// <summary>
		/// Carga desde las carpetas añadidas el ensamblado pedido ("nombre.dll" o "nombre.exe").
		/// </summary>
		private static Assembly OnAssemblyResolve(object oSender, ResolveEventArgs oArgs)
		{
			string sName = new AssemblyName(oArgs.Name).Name;
			foreach (Assembly oAssembly in AppDomain.CurrentDomain.GetAssemblies())
				if (string.Compare(oAssembly.GetName().Name, sName, true) == 0)
					return oAssembly;
			string[] pPaths;
			lock (ms_oPrivatePaths)
				pPaths = ms_oPrivatePaths.ToArray();
			foreach (string sPath in pPaths)
			{
				foreach (string sExtension in new string[] { ".dll", ".exe" })
				{
					string sFileName = Path.Combine(sPath, sName + sExtension);
					if (File.Exists(sFileName))
						return Assembly.LoadFrom(sFileName);
				}
			}
			return null;
		}
	}
}
