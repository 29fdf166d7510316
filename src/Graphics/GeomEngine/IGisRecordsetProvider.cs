using System.Collections;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Interface for external database sources of cursors
	/// </summary>
	public interface IGisRecordsetProvider
	{
		/// <summary>
		/// Create a new recordset for the type of data source indicated in the name
		/// </summary>
		/// <param name="sSourceName">			Source data Name</param>
		/// <param name="oSourceArgs">			Source data properties. Each data table
		/// is resultat of a database query and this parameters are the query parameters
		/// </param>
		/// <returns>							A generic database recordset</returns>
		IGisRecordset CreateRecordset( string sSourceName, Hashtable oSourceArgs );

		/// <summary>
		/// Determine if the data provider support the feature name
		/// </summary>
		/// <returns>							A boolean</returns>
		bool SupportsFeature( string sFeatureName );
	}
}
