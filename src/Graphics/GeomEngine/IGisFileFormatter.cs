namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Converts elements and their field definitions between the engine's own form and a file's
	/// format, in both directions.
	/// </summary>
	public interface IGisFileFormatter
	{
		/// <summary>
		/// Create a definition for a new element (created inside the engine) which format
		/// is the same of target element files.
		/// </summary>
		cFieldsDef MakeMyFormat( cFieldsDef oTableDef, cGisFile oOwnerFile );
		
		/// <summary>
		/// Create a definition for a new element (created inside the engine) which format
		/// is the same of target element files.
		/// </summary>
		cElement MakeMyFormat( cElement oElement, cGisFile oOwnerFile );

		/// <summary>
		/// Fill an element created inside the engine with information readed from target
		/// element files.
		/// </summary>
		/// <returns>				the edited element</returns>
		cElement UnmakeMyFormat( cElement oElement, cGisFile oOwnerFile );
	}
}
