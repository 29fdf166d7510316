#!/bin/sh
# Makes the database templates that cGmdbFileIO.Create copies (embedded in LORVETEC.dll). Under Mono
# the OLE DB stand-in (stubs/OleDbSqlite) reads a .mdb as an SQLite file, so the templates are SQLite
# files in their plainest working form:
# - GmdbTemplate.mdb: an empty geodatabase, with the GDB_* tables of a personal geodatabase and the
#   SDE_* tables that an ArcSDE database holds (copy it as the SQL Server catalog of an SDE layer).
# - MdbTemplate.mdb: an empty database, for point tables.
set -e
cd "$(dirname "$0")"
rm -f GmdbTemplate.mdb MdbTemplate.mdb
sqlite3 MdbTemplate.mdb "PRAGMA page_size = 512; VACUUM;"
sqlite3 GmdbTemplate.mdb <<'SQL'
PRAGMA page_size = 512;
CREATE TABLE GDB_SpatialRefs (SRID INTEGER PRIMARY KEY, SRTEXT VARCHAR(255), FalseX DOUBLE, FalseY DOUBLE, XYUnits DOUBLE,
	FalseZ DOUBLE, ZUnits DOUBLE, FalseM DOUBLE, MUnits DOUBLE);
CREATE TABLE GDB_ObjectClasses (ID INTEGER PRIMARY KEY, DatabaseName VARCHAR(32), Owner VARCHAR(32), Name VARCHAR(160), CLSID VARCHAR(38));
CREATE TABLE GDB_FeatureClasses (ObjectClassID INTEGER, FeatureType INTEGER, GeometryType INTEGER, ShapeField VARCHAR(64));
CREATE TABLE GDB_FieldInfo (ClassID INTEGER, FieldName VARCHAR(64), AliasName VARCHAR(64), ModelName VARCHAR(64), IsRequired BIT,
	IsSubtypeFixed BIT, IsEditable BIT);
CREATE TABLE GDB_GeomColumns (TableName VARCHAR(160), FieldName VARCHAR(64), ShapeType INTEGER, ExtentLeft DOUBLE, ExtentBottom DOUBLE,
	ExtentRight DOUBLE, ExtentTop DOUBLE, IdxOriginX DOUBLE, IdxOriginY DOUBLE, IdxGridSize DOUBLE, SRID INTEGER, HasZ BIT, HasM BIT);
CREATE TABLE GDB_FeatureVersions (name VARCHAR(64), owner VARCHAR(32), version_id INTEGER, status INTEGER, state_id INTEGER,
	description VARCHAR(64), parent_name VARCHAR(64), parent_owner VARCHAR(32), parent_version_id INTEGER, creation_time DATE);
CREATE TABLE SDE_spatial_references (srid INTEGER PRIMARY KEY, falsex DOUBLE, falsey DOUBLE, xyunits DOUBLE, falsez DOUBLE,
	zunits DOUBLE, falsem DOUBLE, munits DOUBLE, srtext VARCHAR(1024));
CREATE TABLE SDE_layers (layer_id INTEGER PRIMARY KEY, database_name VARCHAR(32), table_name VARCHAR(160), owner VARCHAR(32),
	spatial_column VARCHAR(32), eflags INTEGER, layer_mask INTEGER, gsize1 DOUBLE, gsize2 DOUBLE, gsize3 DOUBLE, minx DOUBLE,
	miny DOUBLE, maxx DOUBLE, maxy DOUBLE, cdate INTEGER, layer_config VARCHAR(32), minimum_id INTEGER, srid INTEGER, base_layer_id INTEGER);
CREATE TABLE SDE_object_ids (id_type INTEGER PRIMARY KEY, base_id INTEGER);
INSERT INTO SDE_object_ids (id_type, base_id) VALUES (5, 0);
CREATE TABLE SDE_geometry_columns (f_table_catalog VARCHAR(32), f_table_schema VARCHAR(32), f_table_name VARCHAR(160),
	f_geometry_column VARCHAR(32), g_table_catalog VARCHAR(32), g_table_schema VARCHAR(32), g_table_name VARCHAR(160), srid INTEGER);
CREATE TABLE SDE_table_registry (registration_id INTEGER PRIMARY KEY, database_name VARCHAR(32), table_name VARCHAR(160),
	owner VARCHAR(32), rowid_column VARCHAR(32), object_flags INTEGER, registration_date INTEGER, config_keyword VARCHAR(32), minimum_id INTEGER);
VACUUM;
SQL
