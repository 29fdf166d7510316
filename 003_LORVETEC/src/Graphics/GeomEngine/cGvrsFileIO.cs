// SKELETON
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using LORVETEC.Graphics.GeomEngine;
using LORVETEC.Catalog.GeoSQL;
using LORVETEC.Catalog.GeoModel;
using LORVETEC.Graphics.GeomEngine.GpcPrograms;
using LORVETEC.Graphics.GeomEngine.GeoProcessor;
using System.Reflection;

namespace LORVETEC.Graphics.GeomEngine
{
	public class cGvrsFileIO : IGisRecordset
	{
		public IGisRecordset[] SupportFiles;
		public int NumSupportFiles;
		public bool CombineVersioningWithParent(bool b) {  throw new NotImplementedException(); }
		public string GetTableName(int i) {  throw new NotImplementedException(); }
		public override bool Open(string sSourceName, bool bReadOnly) {  throw new NotImplementedException(); }
		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters) {  throw new NotImplementedException(); }
		public override void Close() {  throw new NotImplementedException(); }
		public override bool IsOpen() {  throw new NotImplementedException(); }
		public override string GetSourceName() {  throw new NotImplementedException(); }
		public override string GetTableName() {  throw new NotImplementedException(); }
		public override cFieldsDef GetTableDef() {  throw new NotImplementedException(); }
		public override int GetRecordCount() {  throw new NotImplementedException(); }
		public override object GetFieldValue(int index) {  throw new NotImplementedException(); }
		public override void MoveTo(int index) {  throw new NotImplementedException(); }
		public override eShapeFileType GetShapeType() {  throw new NotImplementedException(); }
		public override bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory) {  throw new NotImplementedException(); }
		public override bool GetElementDef(int index, cElement oElement) {  throw new NotImplementedException(); }
		public override bool GetElement(int index, cElement oElement, bool bReadingProperties) {  throw new NotImplementedException(); }
		public override cExtent GetExtent() {  throw new NotImplementedException(); }
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties) {  throw new NotImplementedException(); }
		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties) {  throw new NotImplementedException(); }
		public override bool DeleteElement(int index) {  throw new NotImplementedException(); }
	}
}
