/*
 * Maps one spatial layer between the SDE and GDB catalog tables and memory. The reader constructor
 * loads a layer row and decodes its eflags bit set into a shape type. AssignShapeTypeZ then scans
 * the layer's f{id_layer} feature table and promotes the type to its Z variant when stored heights
 * give a 3D extent. CreateSdeLayer registers a new layer across the spatial reference, layer,
 * geometry column, table registry and GDB tables and creates its feature and business tables, and
 * DeleteFeatureDef removes those same entries. The layer id, srid and table names tie these rows
 * together, so creation and deletion must agree on values and letter case.
 */
using System;
using System.Data;
using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
    /// <summary>
    /// Describes a spatial layer registered in the SDE tables.
    /// </summary>
    internal class cSdeLayer
    {
        //layer_flags constants.
        public const int SE_NIL_TYPE_MASK = 0x00000001;
        /// <summary>
        /// Each mask is a single bit, so flags combine with | and are tested with (flags &amp;
        /// mask) != 0; geometry kinds sit in the low bits, storage kinds and Z/M in the high bits.
        /// </summary>
        public const int SE_POINT_TYPE_MASK = 0x00000002;
        public const int SE_LINE_TYPE_MASK = 0x00000004;
        public const int SE_SIMPLE_LINE_TYPE_MASK = 0x00000008;
        public const int SE_AREA_TYPE_MASK = 0x00000010;
        public const int SE_UNVERIFIED_SHAPE_MASK = 0x800;
        public const int SE_MULTIPART_TYPE_MASK = 0x40000;
        /// <summary>
        /// The Z flag is bit 31, so as an int it is negative and needs unchecked; this is also why
        /// every test compares the masked value with != 0 rather than &gt; 0.
        /// </summary>
        public const int SE_SHAPE_HAS_Z_MASK = unchecked((int)0x80000000);
        public const int SE_SHAPE_HAS_M_MASK = 0x40000000;
        public const int SE_STORAGE_NORMALIZED_TYPE = 0x00800000;
        public const int SE_STORAGE_SDEBINARY_TYPE = 0x01000000;
        public const int SE_STORAGE_WKB_TYPE = 0x02000000;
        public const int SE_STORAGE_SQL_TYPE = 0x04000000;
        public const int SE_STORAGE_SPATIAL_TYPE = 0x08000000;
        public const int SE_STORAGE_LOB_TYPE = 0x10000000;

        //gShape constants.
        public const int SG_NIL_SHAPE = 0;
        public const int SG_POINT_SHAPE = 0x00000001;
        public const int SG_LINE_SHAPE = 0x00000002;
        public const int SG_SIMPLE_LINE_SHAPE = 0x00000004;
        public const int SG_AREA_SHAPE = 0x00000008;

        /// <summary>
        /// Layer id, -1 until loaded or allocated; it is also the suffix of the feature table name
        /// f{id_layer} used by every method here.
        /// </summary>
        public int id_layer;
        /// <summary>
        /// Spatial reference id, -1 until loaded or allocated; it is the key used to look up sr.
        /// </summary>
        public int id_sr;
        /// <summary>
        /// Raw eflags bit set; the reader constructor decodes it into ShapeType, and CreateSdeLayer
        /// builds it from the requested type.
        /// </summary>
        public int LayerFlags;
        public string DatabaseName;
        public string TableName;
        public string SpatialColumn;
        public string ObjectColumn;
        /// <summary>
        /// Derived from LayerFlags on load and may later be raised to a Z variant by
        /// AssignShapeTypeZ.
        /// </summary>
        public eShapeFileType ShapeType;
        public cExtent oExtent;
        /// <summary>
        /// Never null after either loading path, because a default reference is built when the srid
        /// has no entry in the table.
        /// </summary>
        public cSdeSpatialReference sr;

        //---------------------------------------------------
        //			        public  member function
        //---------------------------------------------------
        public cSdeLayer()
        {
            // The defaults SHAPE and ObjectID are the column names that CreateSdeLayer writes into
            // the registry, field info and business table.
            oExtent = new cExtent();
            id_layer = id_sr = -1;
            DatabaseName = TableName = string.Empty;
            SpatialColumn = "SHAPE";
            ObjectColumn = "ObjectID";
        }

        /// <summary>
        /// Expects the reader on a layer row with columns layer_id, srid, database_name,
        /// table_name, spatial_column, minx, miny, maxx, maxy and eflags. ObjectColumn is left
        /// empty here, unlike the default constructor.
        /// </summary>
        public cSdeLayer(IDataReader oFreader, cSdeSpatialReferences oSpatialReferences)
        {
            oExtent = new cExtent();

            id_layer = Convert.ToInt32(oFreader.GetValue(oFreader.GetOrdinal("layer_id")));
            id_sr = Convert.ToInt32(oFreader.GetValue(oFreader.GetOrdinal("srid")));
            DatabaseName = Convert.ToString(oFreader.GetValue(oFreader.GetOrdinal("database_name")));
            TableName = Convert.ToString(oFreader.GetValue(oFreader.GetOrdinal("table_name")));
            SpatialColumn = Convert.ToString(oFreader.GetValue(oFreader.GetOrdinal("spatial_column")));
            ObjectColumn = string.Empty;
            oExtent.xLow = Convert.ToDouble(oFreader.GetValue(oFreader.GetOrdinal("minx")));
            oExtent.yLow = Convert.ToDouble(oFreader.GetValue(oFreader.GetOrdinal("miny")));
            oExtent.xHigh = Convert.ToDouble(oFreader.GetValue(oFreader.GetOrdinal("maxx")));
            oExtent.yHigh = Convert.ToDouble(oFreader.GetValue(oFreader.GetOrdinal("maxy")));
            // The z range starts at 0 and is only filled by AssignShapeTypeZ.
            oExtent.zLow = oExtent.zHigh = 0;

            LayerFlags = Convert.ToInt32(oFreader.GetValue(oFreader.GetOrdinal("eflags")));
            // The first matching kind wins, in the order point, line, area, multipart, nil. Within
            // a kind, Z is tested after M, so flags carrying both give the Z variant; for example
            // 0x00000002 | 0x40000000 | 0x80000000 yields PointZ. With no kind bit set, ShapeType
            // keeps the enum's default value.
            if ((LayerFlags & SE_POINT_TYPE_MASK) != 0)
            {
                ShapeType = eShapeFileType.Point;
                if ((LayerFlags & SE_SHAPE_HAS_M_MASK) != 0)
                    ShapeType = eShapeFileType.PointM;
                if ((LayerFlags & SE_SHAPE_HAS_Z_MASK) != 0)
                    ShapeType = eShapeFileType.PointZ;
            }
            else if ((LayerFlags & SE_LINE_TYPE_MASK) != 0 || (LayerFlags & SE_SIMPLE_LINE_TYPE_MASK) != 0)
            {
                ShapeType = eShapeFileType.Line;
                if ((LayerFlags & SE_SHAPE_HAS_M_MASK) != 0)
                    ShapeType = eShapeFileType.LineM;
                if ((LayerFlags & SE_SHAPE_HAS_Z_MASK) != 0)
                    ShapeType = eShapeFileType.LineZ;
            }
            else if ((LayerFlags & SE_AREA_TYPE_MASK) != 0)
            {
                ShapeType = eShapeFileType.Polygon;
                if ((LayerFlags & SE_SHAPE_HAS_M_MASK) != 0)
                    ShapeType = eShapeFileType.PolygonM;
                if ((LayerFlags & SE_SHAPE_HAS_Z_MASK) != 0)
                    ShapeType = eShapeFileType.PolygonZ;
            }
            else if ((LayerFlags & SE_MULTIPART_TYPE_MASK) != 0)
                ShapeType = eShapeFileType.MultiPatch;
            else if ((LayerFlags & SE_NIL_TYPE_MASK) != 0)
                ShapeType = eShapeFileType.NullShape;

            // The Hashtable-based indexer yields null for an unknown srid, which triggers the
            // fallback of a zero-offset, unit-scale reference carrying this id.
            cSdeSpatialReference pSr = oSpatialReferences[id_sr];
            sr = (pSr == null) ? new cSdeSpatialReference(id_sr) : pSr;
        }

        /// <summary>
        /// Needs an open connection and a loaded id_layer. The aggregate query returns a single
        /// row, so the loop body runs at most once, and each break just ends it early.
        /// </summary>
        public void AssignShapeTypeZ(IDbConnection oDbConnection)
        {
            IDataReader oFreader = AdoHelper.OpenRecordset(oDbConnection, string.Format("SELECT Min(eminz) AS zLow, Max(emaxz) AS zHigh FROM f{0};", id_layer));
            while (oFreader.Read())
            {
                object pV1 = oFreader.GetValue(oFreader.GetOrdinal("zLow"));
                object pV2 = oFreader.GetValue(oFreader.GetOrdinal("zHigh"));
                // NULL aggregates occur when the feature table has no rows or no stored heights;
                // the z range and the shape type are then left unchanged.
                if (pV1.GetType() == typeof(DBNull) || pV2.GetType() == typeof(DBNull))
                    break;

                oExtent.zLow = Convert.ToDouble(pV1);
                oExtent.zHigh = Convert.ToDouble(pV2);
                // With the heights now stored in the extent, only an extent that Is3D accepts goes
                // on to change the type.
                if (!oExtent.Is3D())
                    break;

                // This also replaces an M variant, so LineM with a z range becomes LineZ;
                // MultiPatch and other types fall through every test and stay as they are.
                if (IGisRecordset.IsPointType(ShapeType))
                {
                    ShapeType = eShapeFileType.PointZ;
                    break;
                }
                if (IGisRecordset.IsLineType(ShapeType))
                {
                    ShapeType = eShapeFileType.LineZ;
                    break;
                }
                if (IGisRecordset.IsPolygonType(ShapeType))
                {
                    ShapeType = eShapeFileType.PolygonZ;
                    break;
                }
            }
            oFreader.Close();
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a '...' SQL literal, for example O'Hara
        /// becomes O''Hara. Null is returned unchanged, and string.Format writes it as empty.
        /// </summary>
        private static string SqlLiteral(string sValue)
        {
            return (sValue == null) ? sValue : sValue.Replace("'", "''");
        }

        /// <summary>
        /// Doubles closing brackets so the value fits inside a [...] identifier, for example a]b
        /// becomes [a]]b].
        /// </summary>
        private static string SqlIdentifier(string sValue)
        {
            return (sValue == null) ? sValue : sValue.Replace("]", "]]");
        }

        /// <summary>
        /// Registers a new layer in the catalog and returns it, all on the caller's open connection
        /// through one reusable command. Each new id is one more than the current maximum in its
        /// table, so the steps must run in this order: the srid and layer id are needed by the
        /// layer, geometry column and feature table rows. Exceptions from statements outside the
        /// inner try blocks propagate to the caller.
        /// </summary>
        public static cSdeLayer CreateSdeLayer(IDbConnection oDbConnection, string sDbmsFeature, eShapeFileType eShapeType, cFieldsDef oTableDef, cSdeSpatialReferences oSpatialReferences)
        {
            //sDbmsFeature "car.parcel" or "parcel"
            cSdeLayer pSdeLayer = new cSdeLayer();
            IDataReader oFreader = null;
            IDbCommand pDbCommand = oDbConnection.CreateCommand();
            pDbCommand.CommandType = CommandType.Text;
            try
            {
                string sSQLExec;
                pSdeLayer.DatabaseName = "sde";
                // "car.parcel" gives database car and table parcel, while "parcel" keeps database
                // sde; with more than two parts only the first two are used.
                string[] pSplitText = sDbmsFeature.Split('.');
                if (pSplitText.GetLength(0) > 1)
                {
                    pSdeLayer.DatabaseName = pSplitText[0];
                    pSdeLayer.TableName = pSplitText[1];
                }
                else
                {
                    pSdeLayer.TableName = sDbmsFeature;
                }

                pSdeLayer.ShapeType = eShapeType;
                // Storage type first, then one kind bit and any Z/M bits; for example Line without
                // Z or M gives 0x01000000 | 0x04 = 0x01000004.
                pSdeLayer.LayerFlags = SE_STORAGE_SDEBINARY_TYPE;
                switch (eShapeType)
                {
                    case eShapeFileType.Point:
                    case eShapeFileType.PointZ:
                    case eShapeFileType.PointM:
                        pSdeLayer.LayerFlags |= SE_POINT_TYPE_MASK;
                        break;
                    case eShapeFileType.Line:
                    case eShapeFileType.LineZ:
                    case eShapeFileType.LineM:
                        pSdeLayer.LayerFlags |= SE_LINE_TYPE_MASK;
                        break;
                    case eShapeFileType.Polygon:
                    case eShapeFileType.PolygonZ:
                    case eShapeFileType.PolygonM:
                        pSdeLayer.LayerFlags |= SE_AREA_TYPE_MASK;
                        break;
                    // Every type not listed, including MultiPatch and NullShape, is stored with
                    // the multipart bit, which the reader constructor decodes back as MultiPatch.
                    default:
                        pSdeLayer.LayerFlags |= SE_MULTIPART_TYPE_MASK;
                        break;
                }
                if (IGisRecordset.Is3D(eShapeType))
                    pSdeLayer.LayerFlags |= SE_SHAPE_HAS_Z_MASK;
                if (IGisRecordset.IsMD(eShapeType))
                    pSdeLayer.LayerFlags |= SE_SHAPE_HAS_M_MASK;

                //1. [SDE_spatial_references]:
                pDbCommand.CommandText = "SELECT MAX(srid) AS max_id FROM [SDE_spatial_references];";
                // A single-row read of MAX(srid); the new srid is that value plus one.
                oFreader = pDbCommand.ExecuteReader(CommandBehavior.SingleRow);
                if (oFreader.Read())
                    pSdeLayer.id_sr = ClassHelper.ToInt32(oFreader.GetValue(0)) + 1;
                oFreader.Dispose();

                // A neutral reference: zero false origins, unit scales and srtext UNKNOWN, which
                // the cSdeSpatialReference reader maps to system code 0.
                sSQLExec = string.Format("INSERT INTO [SDE_spatial_references] (srid, falsex, falsey, xyunits, falsez, zunits, falsem, munits, srtext) VALUES ({0}, 0, 0, 1, 0, 1, 0, 1, 'UNKNOWN');", pSdeLayer.id_sr);
                pDbCommand.CommandText = sSQLExec;
                pDbCommand.ExecuteNonQuery();

                // Same lookup-or-default rule as in the reader constructor.
                cSdeSpatialReference pSr = oSpatialReferences[pSdeLayer.id_sr];
                pSdeLayer.sr = (pSr == null) ? new cSdeSpatialReference(pSdeLayer.id_sr) : pSr;

                //2. [SDE_layers]:
                pDbCommand.CommandText = "SELECT MAX(layer_id) AS max_id FROM [SDE_layers];";
                oFreader = pDbCommand.ExecuteReader(CommandBehavior.SingleRow);
                if (oFreader.Read())
                    pSdeLayer.id_layer = ClassHelper.ToInt32(oFreader.GetValue(0)) + 1;
                oFreader.Dispose();

                // The bounds start inverted, with min 9.999E+35 above max -9.999E+35, marking an
                // empty extent; owner and spatial column are fixed to sde and SHAPE.
                sSQLExec = "INSERT INTO [SDE_layers] (layer_id, database_name, table_name, owner, spatial_column, eflags, layer_mask, gsize1, gsize2, gsize3, minx, miny, maxx, maxy, cdate, layer_config, minimum_id, srid, base_layer_id) VALUES ({0}, '{1}', '{2}', 'sde', 'SHAPE', {3}, 0, 0, 0, 0, 9.999E+35, 9.999E+35, -9.999E+35, -9.999E+35, 0, 'DEFAULTS', 1, {4}, 0);";
                sSQLExec = string.Format(sSQLExec, pSdeLayer.id_layer, SqlLiteral(pSdeLayer.DatabaseName), SqlLiteral(pSdeLayer.TableName), pSdeLayer.LayerFlags, pSdeLayer.id_sr);
                // The whole statement is upper-cased, so the stored names become upper case, for
                // example car and parcel become CAR and PARCEL.
                pDbCommand.CommandText = sSQLExec.ToUpper();
                pDbCommand.ExecuteNonQuery();

                // Sets the base_id of the id_type 5 row to the new layer id.
                pDbCommand.CommandText = string.Format("UPDATE [SDE_object_ids] SET base_id={0} WHERE id_type = 5;", pSdeLayer.id_layer);
                pDbCommand.ExecuteNonQuery();

                // g_table_name f{id_layer} links this row to the feature table, and
                // DeleteFeatureDef removes the row by that same value.
                sSQLExec = "INSERT INTO [SDE_geometry_columns] (f_table_catalog, f_table_schema, f_table_name, f_geometry_column, g_table_catalog, g_table_schema, g_table_name, srid) VALUES ('SDE', '{0}', '{1}', 'SHAPE', 'SDE', 'SDE', 'f{2}', {3});";
                sSQLExec = string.Format(sSQLExec, SqlLiteral(pSdeLayer.DatabaseName.ToUpper()), SqlLiteral(pSdeLayer.TableName.ToUpper()), pSdeLayer.id_layer, pSdeLayer.id_sr);
                pDbCommand.CommandText = sSQLExec;
                pDbCommand.ExecuteNonQuery();

                //3. [SDE_table_registry]:
                int id_reg = 0;
                pDbCommand.CommandText = "SELECT MAX(registration_id) AS max_id FROM [SDE_table_registry];";
                oFreader = pDbCommand.ExecuteReader(CommandBehavior.SingleRow);
                if (oFreader.Read())
                    id_reg = ClassHelper.ToInt32(oFreader.GetValue(0)) + 1;
                oFreader.Dispose();

                // The row id column is ObjectColumn upper-cased, OBJECTID with the defaults, and
                // the statement itself is upper-cased as well; DeleteFeatureDef matches these rows
                // by upper-cased names.
                sSQLExec = "INSERT INTO [SDE_table_registry] (registration_id, database_name, table_name, owner, rowid_column, object_flags, registration_date, config_keyword, minimum_id) VALUES ({0}, '{1}', '{2}', 'SDE', '{3}', 7, 0, 'DEFAULTS', 1);";
                sSQLExec = string.Format(sSQLExec, id_reg, SqlLiteral(pSdeLayer.DatabaseName.ToUpper()), SqlLiteral(pSdeLayer.TableName.ToUpper()), SqlLiteral(pSdeLayer.ObjectColumn.ToUpper()));
                pDbCommand.CommandText = sSQLExec.ToUpper();
                pDbCommand.ExecuteNonQuery();

                //3. [f_id_layer]:
                pDbCommand.CommandText = string.Format("CREATE TABLE [f{0}] (fid INTEGER NOT NULL, numofpts INTEGER NOT NULL, entity SMALLINT NOT NULL, eminx DOUBLE PRECISION NOT NULL, eminy DOUBLE PRECISION NOT NULL, emaxx DOUBLE PRECISION NOT NULL, emaxy DOUBLE PRECISION NOT NULL, eminz DOUBLE PRECISION, emaxz DOUBLE PRECISION, min_measure DOUBLE PRECISION, max_measure DOUBLE PRECISION, area DOUBLE PRECISION, len DOUBLE PRECISION, points IMAGE NOT NULL, PRIMARY KEY (fid))", pSdeLayer.id_layer);
                pDbCommand.ExecuteNonQuery();

                // One index per envelope bound column.
                pDbCommand.CommandText = string.Format("CREATE INDEX eminx ON [f{0}] (eminx);", pSdeLayer.id_layer);
                pDbCommand.ExecuteNonQuery();

                pDbCommand.CommandText = string.Format("CREATE INDEX eminy ON [f{0}] (eminy);", pSdeLayer.id_layer);
                pDbCommand.ExecuteNonQuery();

                pDbCommand.CommandText = string.Format("CREATE INDEX emaxx ON [f{0}] (emaxx);", pSdeLayer.id_layer);
                pDbCommand.ExecuteNonQuery();

                pDbCommand.CommandText = string.Format("CREATE INDEX emaxy ON [f{0}] (emaxy);", pSdeLayer.id_layer);
                pDbCommand.ExecuteNonQuery();

                // Creates the business table named TableName from oTableDef, passing the object
                // and spatial column names.
                IGisRecordset.CreateTable(oTableDef, oDbConnection, pSdeLayer.TableName, pSdeLayer.ObjectColumn, true, true, pSdeLayer.SpatialColumn, pSdeLayer.ObjectColumn);

                //4. [GDB_ObjectClasses]:
                int id_GDB = pSdeLayer.id_layer;
                pDbCommand.CommandText = "SELECT MAX(id) AS max_id FROM [GDB_ObjectClasses];";
                oFreader = pDbCommand.ExecuteReader(CommandBehavior.SingleRow);
                if (oFreader.Read())
                    id_GDB = ClassHelper.ToInt32(oFreader.GetValue(0)) + 1;
                oFreader.Dispose();

                // Names are inserted as given, not upper-cased, and DeleteFeatureDef looks the
                // class up the same way; a failure of this insert is caught and discarded, so the
                // remaining steps still run.
                pDbCommand.CommandText = string.Format("INSERT INTO [GDB_ObjectClasses] (ID, DatabaseName, Owner, Name, CLSID) VALUES ({0}, '{1}', 'sde', '{2}', '{3}');", id_GDB, SqlLiteral(pSdeLayer.DatabaseName), SqlLiteral(pSdeLayer.TableName), "{52353152-891A-11D0-BEC6-00805F7C4268}");
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                int Type = 18;
                if (IGisRecordset.IsPolygonType(eShapeType))
                    Type = 4;
                else if (IGisRecordset.IsLineType(eShapeType))
                    Type = 3;
                else if (IGisRecordset.IsPointType(eShapeType))
                    Type = 1;

                //5. [GDB_FeatureClasses]:
                sSQLExec = "INSERT INTO [GDB_FieldInfo] (ClassID, FieldName, AliasName, ModelName, IsRequired, IsSubtypeFixed, IsEditable) VALUES ({0}, '{1}', '{1}', '{1}', 1, 0, {2});";
                pDbCommand.CommandText = string.Format(sSQLExec, id_GDB, pSdeLayer.ObjectColumn, 0);
                pDbCommand.ExecuteNonQuery();

                pDbCommand.CommandText = string.Format(sSQLExec, id_GDB, pSdeLayer.SpatialColumn, 1);
                pDbCommand.ExecuteNonQuery();

                // FeatureType is fixed at 1 and ShapeField is the spatial column name; a failure
                // here is also caught and discarded.
                pDbCommand.CommandText = string.Format("INSERT INTO [GDB_FeatureClasses] (ObjectClassID, FeatureType, GeometryType, ShapeField) VALUES ({0}, 1, {1}, '{2}');", id_GDB, Type, pSdeLayer.SpatialColumn);
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }
                // The finally block still runs after this return, disposing the command.
                return pSdeLayer;
            }
            finally
            {
                // Readers are disposed after each query above; this covers a reader left open when
                // a statement throws.
                if (oFreader != null)
                {
                    oFreader.Dispose();
                    oFreader = null;
                }
                pDbCommand.Dispose();
            }
        }

        /// <summary>
        /// Removes every catalog row and table that CreateSdeLayer made for this layer. Only the
        /// class-id lookup can throw out of the method; each later statement has its own try, so
        /// one failed step does not stop the rest, and the method returns true.
        /// </summary>
        public bool DeleteFeatureDef(IDbConnection oDbConnection)
        {
            IDataReader oFreader = null;
            IDbCommand pDbCommand = oDbConnection.CreateCommand();
            pDbCommand.CommandType = CommandType.Text;
            try
            {
                string sSQLExec;
                // Qualified name, for example car.parcel, used only as the key for
                // GDB_FeatureVersions.
                string sTableName = DatabaseName + "." + TableName;

                // Must run before the GDB_ObjectClasses row is deleted; names match the
                // un-upper-cased values CreateSdeLayer inserted. With no row the id is -1, and the
                // later GDB deletes use -1 as their key.
                pDbCommand.CommandText = string.Format("SELECT id FROM [GDB_ObjectClasses] WHERE DatabaseName='{0}' AND Name='{1}';", SqlLiteral(DatabaseName), SqlLiteral(TableName));
                oFreader = pDbCommand.ExecuteReader();
                int id_oClass = (oFreader.Read()) ? oFreader.GetInt32(0) : -1;
                oFreader.Close();
                oFreader.Dispose();

                pDbCommand.CommandText = string.Format("DELETE FROM [SDE_spatial_references] WHERE srid={0};", id_sr);
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                pDbCommand.CommandText = string.Format("DELETE FROM [SDE_layers] WHERE layer_id={0};", id_layer);
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                pDbCommand.CommandText = string.Format("DELETE FROM [SDE_geometry_columns] WHERE g_table_name='f{0}';", id_layer);
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                // Upper-cased to match how the registry row was inserted.
                pDbCommand.CommandText = string.Format("DELETE FROM [SDE_table_registry] WHERE database_name='{0}' AND table_name='{1}';", SqlLiteral(DatabaseName.ToUpper()), SqlLiteral(TableName.ToUpper()));
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                // The feature table f{id_layer}, then the s{id_layer} table, are dropped by layer
                // id with failures ignored.
                pDbCommand.CommandText = string.Format("DROP TABLE [f{0}];", id_layer);
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                pDbCommand.CommandText = string.Format("DROP TABLE [s{0}];", id_layer);
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                // The business table name goes through SqlIdentifier because it sits inside
                // brackets.
                pDbCommand.CommandText = string.Format("DROP TABLE [{0}];", SqlIdentifier(TableName));
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // This is the only failure reported to the user: a dialog showing the table
                    // name and error text, after which the remaining deletes still run.
                    string sErr = string.Format(ResourceHelper.GetString("Versioning.PromptDropTableError"), TableName, e.Message);
                    System.Windows.Forms.MessageBox.Show(sErr, ResourceHelper.GetString("Application.Title"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

                // The GDB class, field info and feature class rows are all keyed by the class id
                // read at the start.
                pDbCommand.CommandText = string.Format("DELETE FROM [GDB_ObjectClasses] WHERE id={0};", id_oClass);
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                pDbCommand.CommandText = string.Format("DELETE FROM [GDB_FieldInfo] WHERE ClassID={0};", id_oClass);
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                pDbCommand.CommandText = string.Format("DELETE FROM [GDB_FeatureClasses] WHERE ObjectClassID={0};", id_oClass);
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                // Feature versions are keyed by the qualified database.table name rather than by
                // an id.
                sSQLExec = "DELETE FROM [GDB_FeatureVersions] WHERE Name='{0}';";
                pDbCommand.CommandText = string.Format(sSQLExec, SqlLiteral(sTableName));
                try
                {
                    pDbCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    string sErr = e.Message;
                }

                // Returned even when individual deletes or drops failed.
                return true;
            }
            finally
            {
                if (oFreader != null)
                {
                    oFreader.Dispose();
                    oFreader = null;
                }
                pDbCommand.Dispose();
            }
        }
    }
}
