/*
 * Records table versions in a GDB_FeatureVersions register and tags elements with a version state.
 * CreateVersionedRecordset splits a source's feature path such as "base/child" and reads the
 * register into a _cFeatures list of _cFeature nodes linked parent to child. It then registers the
 * base and the new child rows and creates the child table from a seed recordset, with the
 * _STATE_ID field briefly added to the seed's definition. AvailableVersions and
 * RedefineFeaturesByVersions answer from that tree, and the element helpers add, read or strip a
 * _STATE_ID property holding an eVersionStates value.
 */
using System;
using System.Data;
using System.Collections;
using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
	internal class Versioning
	{
		/// <summary>
		/// Values are stored as their integer in the _STATE_ID property (Appened 0, Updated 1,
		/// Deleted 2); an element without that property reads as Appened.
		/// </summary>
		public enum eVersionStates { Appened, Updated, Deleted }

		/// <summary>
		/// One name serves both as the extra column added to a seed table definition and as the
		/// element property name, so table writers and element readers share it.
		/// </summary>
		public static string STATE_FDID = "_STATE_ID";

		///////////////////////////////////////////////////////////////////
		internal class cContainer
		{
			/// <summary>
			/// Links an object ID to a position and the file that holds it; cContainers keys each
			/// container by ObjectID.
			/// </summary>
			public int ObjectID;
			public int  index;
			public cGmdbFileIO OwnerFile;
			public cContainer(int iIndex, int iObjectID, cGmdbFileIO oOwnerFile)
			{
				this.index = iIndex;
				this.ObjectID = iObjectID;
				this.OwnerFile = oOwnerFile;
			}
		}
		///////////////////////////////////////////////////////////////////
		internal class cContainers: LORVETEC.Data.cSortedList
		{
			/// <summary>
			/// A floor for MaxObjectID that is set from outside; -1 means no floor, since the
			/// getter's scan starts at 0.
			/// </summary>
			private int m_iMaxGID = -1;

			public cContainers():base()
			{
			}
			public cContainers(int capacity):base(capacity)
			{
			}
			/// <summary>
			/// Keys are the boxed int ObjectIDs used by Add, so a key of another numeric type, such
			/// as a long, finds nothing and the base lookup throws.
			/// </summary>
			new public cContainer this[object key]
			{
				get
				{
					return ((cContainer)base[key]);
				}
				set
				{
					base[key] = value;
				}
			}
			new public cContainer this[int index]
			{
				get
				{
					return (cContainer)base.GetByIndex(index);
				}
				set
				{
					base.SetByIndex(index, value);
				}
			}
			new public cContainer GetByIndex(int index)
			{
				return (cContainer)base.GetByIndex(index);
			}
			new public cContainer GetByKey(Object key)
			{
				return (cContainer)(base[key]);
			}
			/// <summary>
			/// A second container with the same object ID throws from Hashtable.Add before anything
			/// is stored.
			/// </summary>
			public void Add(int index, int iObjectID, cGmdbFileIO oOwnerFile)
			{
				base.Add(iObjectID, new cContainer(index, iObjectID, oOwnerFile));
			}
			/// <summary>
			/// Anything other than a cContainer throws InvalidCastException here.
			/// </summary>
			public void Add(object oObject)
			{
				cContainer oContainer = (cContainer)oObject;
				base.Add(oContainer.ObjectID, oContainer);
			}
			public int MaxObjectID
			{
				get
				{
					// The result is the larger of the highest stored ID and the floor: IDs 3 and 7
					// with floor 10 give 10, with floor -1 give 7, and an empty list with no floor
					// gives 0.
					int iMaxGID = 0;

					foreach (cContainer oContainer in this)
					{
						if (oContainer.ObjectID > iMaxGID)
							iMaxGID = oContainer.ObjectID;
					}

					return (m_iMaxGID > iMaxGID) ? m_iMaxGID : iMaxGID;
				}
				set
				{
					m_iMaxGID = value;
				}
			}
		}


		//////////////////////////////
		private class _cFeature  
		{
			public int id;
			public string TableName;
			/// <summary>
			/// Slash-joined path from the root, e.g. a child "parcels" under root "base" gets
			/// "base/parcels"; path lookups compare against this.
			/// </summary>
			public string KeyName;
			public _cFeature Parent;
			public _cFeatures Childs;

			/// <summary>
			/// Building a node also attaches it to its parent's Childs list, creating the list with
			/// this node as its first entry, so the tree grows just by constructing nodes parent
			/// first.
			/// </summary>
			public _cFeature(int Id, string sTableName, _cFeature oParent)
			{
				this.id = Id;
				this.Parent = oParent;
				this.TableName = sTableName;

				if (oParent != null)
				{
					this.KeyName = oParent.KeyName + "/" + sTableName;
					if (oParent.Childs == null)
						oParent.Childs = new _cFeatures(this);
					else
						oParent.Childs.Add(this);
				}
				else
					this.KeyName = sTableName;
			}
			/// <summary>
			/// Follows Parent links recursively up to the node with no parent.
			/// </summary>
			public _cFeature Base
			{
				get
				{
					return (this.Parent==null) ? this : Parent.Base;
				}
			}
			/// <summary>
			/// Ensures the register table exists, picks the next version_id, looks up the parent's
			/// owner, inserts one row with status 1 and state_id 0, and returns a node linked under
			/// oParent.
			/// </summary>
			private static _cFeature CreateVersionedFeature(IDbConnection oDbConnection, _cFeature oParent, string sDbmsFeature, string sDescription)
			{
				IDbCommand oDbCommand = oDbConnection.CreateCommand();

				oDbCommand.CommandType = CommandType.Text;

				int iNextVersionID;

				if (!AdoHelper.HasTableName(oDbConnection, "GDB_FeatureVersions"))
				{
					oDbCommand.CommandText  = "CREATE TABLE GDB_FeatureVersions " +
												"(name VARCHAR(64), owner VARCHAR(32), version_id INTEGER, status INTEGER, " +
												"state_id INTEGER, description VARCHAR(64), parent_name VARCHAR(64), " +
												"parent_owner VARCHAR(32), parent_version_id INTEGER, creation_time DATE)";
					oDbCommand.ExecuteNonQuery();
					iNextVersionID = 1; //0 es el base
				}
				else
				{
					// One past the largest version_id the helper reports, e.g. a reported 4 gives
					// 5.
					iNextVersionID = 1 + AdoHelper.GetMaxFieldValue(oDbCommand, "GDB_FeatureVersions", "version_id");
				}

				// The parent's owner is the owner of the parent's own register row.
				string sParentOwner = string.Empty;
				if (oParent != null)
				{
					oDbCommand.CommandText = "SELECT owner FROM [GDB_FeatureVersions] WHERE version_id = ?;";
					AddParameter(oDbCommand, "version_id", oParent.id);
					sParentOwner = Convert.ToString(oDbCommand.ExecuteScalar());
					// The same command is reused for the insert, so the lookup's parameter has to
					// be cleared first.
					oDbCommand.Parameters.Clear();
				}

				// Placeholders are positional, so the AddParameter calls below must stay in this
				// column order; status and state_id are fixed literals.
				oDbCommand.CommandText = "INSERT INTO [GDB_FeatureVersions] (name, owner, version_id, status, state_id, description, " +
					"parent_name, parent_owner, parent_version_id, creation_time) VALUES (?, ?, ?, 1, 0, ?, ?, ?, ?, ?);";
				AddParameter(oDbCommand, "name", sDbmsFeature);
				AddParameter(oDbCommand, "owner", Convert.ToString(System.ApplicationHelper.UserDomainName));
				AddParameter(oDbCommand, "version_id", iNextVersionID);
				// Cut to the column's 64 characters, e.g. an 80-character text keeps its first 64.
				AddParameter(oDbCommand, "description", (sDescription.Length>64) ? sDescription.Substring(0,64) : sDescription);
				// A root row gets an empty parent name and a parent_version_id of 0.
				AddParameter(oDbCommand, "parent_name", (oParent != null) ? oParent.TableName : string.Empty);
				AddParameter(oDbCommand, "parent_owner", sParentOwner);
				AddParameter(oDbCommand, "parent_version_id", (oParent != null) ? oParent.id : 0);
				AddParameter(oDbCommand, "creation_time", DateTime.Now);
				oDbCommand.ExecuteNonQuery();

				oDbCommand.Dispose();

				return new _cFeature( iNextVersionID, sDbmsFeature, oParent);
			}
			/// <summary>
			/// The parameter type comes from the value's runtime type, so every value must be
			/// non-null; callers pass string.Empty or 0 instead.
			/// </summary>
			private static void AddParameter(IDbCommand oDbCommand, string sName, object oValue)
			{
				IDataParameter oParameter = AdoHelper.CreateParameter(oDbCommand, sName, oValue.GetType());
				oParameter.Value = oValue;
				oDbCommand.Parameters.Add(oParameter);
			}
			/// <summary>
			/// Returns the node of the requested version, the one already registered when its path
			/// is found, or null when the source has no feature part or table creation fails; a
			/// feature path without a slash throws.
			/// </summary>
			public static _cFeature CreateVersionedRecordset(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
			{
				string sDbmsName = null, sLoginName = null, sDbmsFeature = null;

				// Backslashes become slashes, so "base\child" and "base/child" parse the same.
				IGisRecordset.ExtractDatabaseItems(sSourceName.Replace('\\', '/'), ref sDbmsName, ref sLoginName, ref sDbmsFeature);

				if (sDbmsFeature == null)
					return null;

				string sDescription = (oUserParameters != null && oUserParameters["Description"] != null) ? oUserParameters["Description"].ToString() : string.Empty;

				if (sDescription.Length > 0)
				{
					sDescription = sDescription.Replace("\"", "\"");
					sDescription = sDescription.Replace("'","\"");
				}

				// The last slash splits the path: "a/b/c" gives the base path "a/b" and the leaf
				// "c", while the full "a/b/c" is the version path matched below.
				int index=sDbmsFeature.LastIndexOf('/');

				if (index==-1)
					throw new System.Exception("No se ha especifcado en el Feature de la conexión DBMS su Feature base. Ej: base/hija");

				//La versionable va siempre como la base
				string sBaseTable = sDbmsFeature.Substring(0,index);
				string sVersionTable = sDbmsFeature;

				_cFeature oVersionedFeature = null;
				_cFeature oBaseFeature = null;

				sDbmsFeature = sDbmsFeature.Substring(index+1);

				using (IDbConnection oDbConnection = AdoHelper.OpenConnection(sDbmsName))
				{
					//Verifica si Feature ya es Versionada
					_cFeatures oExistingVersions = new _cFeatures(oDbConnection);

					foreach (_cFeature oFeature in oExistingVersions)
					{
						// Matches ignore case and compare whole paths from the root, not leaf
						// names.
						if (string.Compare(oFeature.KeyName, sVersionTable, true)==0)
							oVersionedFeature = oFeature;
						else if (string.Compare(oFeature.KeyName, sBaseTable, true)==0)
							oBaseFeature = oFeature;
					}

					if (oVersionedFeature == null)
					{
						//Si Feature aún no tiene versión Base
						if (oBaseFeature == null)
							oBaseFeature = CreateVersionedFeature(oDbConnection, null, sBaseTable, string.Empty );

						cFieldsDef oFields = oSeedRecordset.GetTableDef();
						// The state field is added only when absent and is removed again after
						// Create, so the seed's definition ends as it started while the new table
						// carries the column.
						bool existField = (oFields[Versioning.STATE_FDID]!=null);

						if (!existField)
							oFields.Add(new cFieldDef(Versioning.STATE_FDID, ePropertyTypes.Integer));

						// The leaf name alone is passed as the table of the output source.
						string sNewSourceName = IGisRecordset.ReplaceTableName(sSourceName, sDbmsFeature);

						IGisRecordset oOutputRst = IGisRecordset.RcstOfSource(sNewSourceName);

						// A failed Create adds no version row, though a base row registered above
						// stays in the register.
						bool bOk = oOutputRst.Create(sNewSourceName, oSeedRecordset, oUserParameters);
						oOutputRst.Close();

						//El nuevo Feature creado ha perdido la propiedad Appended
						if (!existField)
							oFields.Remove(Versioning.STATE_FDID);

						//La Tabla nueva tiene como Feature principal el que se paso como base
						if (bOk)
							oVersionedFeature = CreateVersionedFeature(oDbConnection, oBaseFeature, sDbmsFeature, sDescription);
					}
				}
				return oVersionedFeature;
			}
		}

		private class _cFeatures : ArrayList  
		{
			/// <summary>
			/// Used when a node gets its first child, holding just that child.
			/// </summary>
			public _cFeatures(_cFeature oFeature):base(1)
			{
				this.Add(oFeature);
			}
			/// <summary>
			/// Rows load in version_id order and each parent is looked up only among rows already
			/// loaded, so a row whose parent is not yet loaded, or whose parent_version_id of 0
			/// matches no row, becomes a root. Without the register table the list stays empty.
			/// </summary>
			public _cFeatures(IDbConnection oDbConnection)
			{
				if (!AdoHelper.HasTableName(oDbConnection, "GDB_FeatureVersions"))
					return;

				using (IDataReader oDataReader = AdoHelper.OpenRecordset(oDbConnection, "SELECT version_id,parent_version_id,name FROM GDB_FeatureVersions ORDER BY version_id;")) 
				{
		
					//Read dataset and reflect changes
					while (oDataReader.Read()) 
					{
						object oRawValue = oDataReader.GetValue(0);
						// Rows with a null version_id are skipped; a null parent id counts as no
						// parent.
						int id = ((oRawValue!=null && !(oRawValue is System.DBNull)) ? System.ClassHelper.ToInt32(oRawValue) : -1);

						if (id != -1)
						{
							oRawValue = oDataReader.GetValue(1);
							int parentVersionID = ((oRawValue!=null && !(oRawValue is System.DBNull)) ? System.ClassHelper.ToInt32(oRawValue) : -1);
							oRawValue = oDataReader.GetValue(2);
							string sVersionName = ((oRawValue!=null && !(oRawValue is System.DBNull)) ? oRawValue.ToString() : string.Empty);

							_cFeature oParentFeature = null;

							if (parentVersionID != -1)
							{
								foreach (_cFeature oFeature in this)
								{
									if (parentVersionID == oFeature.id)
									{
										oParentFeature = oFeature;
										break;
									}
								}
							}
							base.Add(new _cFeature(id, sVersionName, oParentFeature));
						}
					}
				}
			}
			/// <summary>
			/// Keyed by the lowercased leaf TableName, not KeyName; two rows with the same name
			/// make Hashtable.Add throw ArgumentException.
			/// </summary>
			private Hashtable ToHashtable()
			{
				_cFeature[] pVersions = (_cFeature[])this.ToArray(typeof(_cFeature));
				Hashtable oHashtable = new Hashtable( pVersions.GetLength(0) );
				foreach (_cFeature oVersion in pVersions)
					oHashtable.Add(oVersion.TableName.ToLower(), oVersion);
				return oHashtable;
			}
			/// <summary>
			/// Pre-order walk: the node's own path first, then each child's subtree in list order.
			/// </summary>
			private static void AppendTreeVersion(_cFeature oFeature, ref ArrayList oKeyVersions)
			{
				oKeyVersions.Add(oFeature.KeyName);

				for (int n=0, iChilds=(oFeature.Childs!=null ? oFeature.Childs.Count : 0); n < iChilds; n++)
					AppendTreeVersion(oFeature.Childs[n], ref oKeyVersions);
			}
			new public _cFeature this[int index]
			{
				get{ return ((_cFeature)(base[index]));}
				set{ base[index] = value; }
			}
			/// <summary>
			/// Rewrites the caller's list in place, swapping each name that matches a registered
			/// leaf name, ignoring case, for its full path; the result is true whenever the
			/// register holds any row, whether or not a name was swapped.
			/// </summary>
			public bool RedefineFeaturesByVersions(ArrayList sFeatures)
			{
				ArrayList sOldNames = new ArrayList(sFeatures.Count);
				sOldNames.AddRange(sFeatures);

				sFeatures.Clear();

				Hashtable oHashtable = this.ToHashtable();

				for (int iPos=0; iPos < sOldNames.Count; iPos++)
				{
					string sFeatureName =  sOldNames[iPos].ToString().ToLower();
					if (oHashtable.ContainsKey(sFeatureName))
						sFeatures.Add(((_cFeature)oHashtable[sFeatureName]).KeyName);
					else
						sFeatures.Add(sOldNames[iPos]);
				}
				return (this.Count > 0);
			}
			/// <summary>
			/// Ascending gives the chain up to the root, e.g. "child" under "base" yields
			/// "base/child" then "base"; otherwise it gives the node and all its descendants in
			/// pre-order; null when the name is not registered.
			/// </summary>
			public string[] AvailableVersions(string sTableName, bool bAscending)
			{
				sTableName = sTableName.ToLower();
				Hashtable oHashtable = this.ToHashtable();
				if (oHashtable != null && oHashtable.ContainsKey(sTableName))
				{
					_cFeature oVersionable = (_cFeature)oHashtable[sTableName];
					_cFeature oFeature = oVersionable;
					ArrayList sAllVersions = new ArrayList();
					if (bAscending)
					{
						while (oFeature != null)
						{
							sAllVersions.Add(oFeature.KeyName);
							oFeature = oFeature.Parent;
						}
					}
					else
					{
						AppendTreeVersion(oFeature, ref sAllVersions);
					}

					return (string[])sAllVersions.ToArray(typeof(string));
				}
				return null;
			}
		}
		//////////////

		public static bool CreateVersionedRecordset(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			return (_cFeature.CreateVersionedRecordset(sSourceName, oSeedRecordset, oUserParameters) != null);
		}

		/// <summary>
		/// Returns all parent table from a table on database.
		/// If is not exist GDB_FeatureVersions, returns null
		/// If not found sTableName in GDB_FeatureVersions, returns null
		/// </summary>
		/// <param name="oDbConnection">Active Database connection</param>
		/// <param name="sTableName">Child Table</param>
		public static string[] AvailableVersions(IDbConnection oDbConnection, string sTableName, bool bAscending)
		{
			// The register is read afresh on every call.
			_cFeatures oFeaturesInGDB_FeatureVersions = new _cFeatures(oDbConnection);
			return oFeaturesInGDB_FeatureVersions.AvailableVersions(sTableName, bAscending);
		}


		/// <summary>
		/// Given sFeatures (string ArrayList) returns a new array replacing valid versioned features in database
		/// with proper Versioned Table Names. Return false if not replace version tables.
		/// </summary>
		/// <param name="oDbConnection">Active SQL Database connection</param>
		/// <param name="sFeatures">String ArrayList with current feature names</param>
		/// <returns>true when replace any feature</returns>
		public static bool RedefineFeaturesByVersions(IDbConnection oDbConnection, ArrayList sFeatures)
		{
			_cFeatures oFeaturesInGDB_FeatureVersions = new _cFeatures(oDbConnection);
			return oFeaturesInGDB_FeatureVersions.RedefineFeaturesByVersions(sFeatures);
		}


		/// <summary>
		/// Redefine Versioned Element with VersionState passed
		/// </summary>
		/// <param name="pProperties">Element properties.</param>
		public static void RedefineVersionedElement(ref cProperty[] pProperties, eVersionStates eVersionState)
		{
			// A missing state property is appended by building a new array, which is why the array
			// is passed by ref; an existing one is overwritten in place.
			cProperty oProperty = cProperty.GetProperty(Versioning.STATE_FDID, pProperties);

			if (oProperty == null)
			{
				ArrayList oProperties = new ArrayList(pProperties.GetLength(0));
				oProperties.AddRange(pProperties);
				oProperties.Add(new cProperty(Versioning.STATE_FDID, ePropertyTypes.Integer, (int)eVersionState));
				pProperties = (cProperty[])oProperties.ToArray(typeof(cProperty));
			}
			else
			{
				oProperty.Value = (int)eVersionState;
			}
		}

		/// <summary>
		/// Redefine Versioned Element with VersionState passed
		/// </summary>
		/// <param name="oElement">Versioned Element.</param>
		public static void RedefineVersionedElement(cElement oElement, eVersionStates eVersionState)
		{
			RedefineVersionedElement(ref oElement.pProperties, eVersionState);
		}


		/// <summary>
		/// Undefined VersionState. Returns VersioningStates stored
		/// </summary>
		/// <returns>Element. If element is deleted, remove geometry</returns>
		public static eVersionStates UndefineVersionedElement(ref cProperty[] pProperties)
		{
			// Strips the state property and returns its value; when none is present the array is
			// left as it is and Appened is returned.
			cProperty oProperty = cProperty.GetProperty(Versioning.STATE_FDID, pProperties);

			if (oProperty != null)
			{
				ArrayList oProperties = new ArrayList(pProperties.GetLength(0));
				oProperties.AddRange(pProperties);
				oProperties.RemoveAt(cProperty.IndexOfProperty(Versioning.STATE_FDID, pProperties));
				pProperties =  (cProperty[])oProperties.ToArray(typeof(cProperty));
				return ((eVersionStates)oProperty.Value);
			}
			
			return eVersionStates.Appened;
		}


		/// <summary>
		/// Undefined VersionState. Returns VersioningStates stored
		/// </summary>
		/// <param name="oElement">Versioned Element.</param>
		/// <returns>Element. If element is deleted, remove geometry</returns>
		public static eVersionStates UndefineVersionedElement(cElement oElement)
		{
			eVersionStates eState = UndefineVersionedElement(ref oElement.pProperties);

			// The state property is already gone from the element here, so callers must keep the
			// returned value to know it was deleted.
			if (eState == eVersionStates.Deleted)
				oElement.Type = 0;

			return eState;
		}


		/// <summary>
		/// Verify VersionState property. If not exist VersionState property, returns VersioningStates.Appened
		/// </summary>
		/// <param name="pProperties">Versioned Element properties.</param>
		/// <returns>VersioningState.</returns>
		public static eVersionStates GetVersionedState(cProperty[] pProperties)
		{
			cProperty oProperty = cProperty.GetProperty(Versioning.STATE_FDID, pProperties);

			return ((oProperty != null) ? (eVersionStates)(oProperty.Value) : eVersionStates.Appened);
		}

		/// <summary>
		/// Verify VersionState property. If not exist VersionState property, returns VersioningStates.Appened
		/// </summary>
		/// <param name="oElement">Versioned Element.</param>
		/// <returns>VersioningState.</returns>
		public static eVersionStates GetVersionedState(cElement oElement)
		{
			return Versioning.GetVersionedState(oElement.pProperties);
		}

		/// <summary>
		/// Given TableName, return a single table name.
		/// Example: is sTableName has base/child/grand look for grand (gets grandson)
		/// </summary>
		public static string SingleTableName(string sTableName)
		{
			int index = sTableName.LastIndexOf('/');
			return (index==-1 ? sTableName : sTableName.Substring(index+1));
		}

		/// <summary>
		/// Given TableName, return Base table name.
		/// Example: is sTableName has base/child/grand return base (gets to root)
		/// </summary>
		/// <param name="sTableName">Versioned table name.</param>
		/// <returns>Base table name.</returns>
		public static string BaseTableName(string sTableName)
		{
			// Cuts at the first slash, where SingleTableName cuts at the last.
			int index = sTableName.IndexOf('/');
			return (index==-1 ? sTableName : sTableName.Substring(0, index));
		}
	}
}
