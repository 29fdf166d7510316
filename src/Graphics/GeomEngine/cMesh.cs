/*
 * Holds a mesh as a vertex array plus an index array whose grouping depends on the geometry type:
 * pairs of indexes for lines, triples for polygons, none for points. A mesh is filled by
 * constructors and the Add methods, or by CreateMesh, which sends a mesh or a set of elements to
 * GpcHelper.Triangulate and rebuilds a polygon mesh, breakline groups and boundary from the
 * result. Progress from every triangulation goes to one static event. The extent is cached lazily:
 * appends drop it, while Translate and the Gorg transforms move it along with the vertices.
 * ToElements and ToOneElement turn the mesh back into elements, and cMeshFile handles loading and
 * saving.
 */
#region Using directives

    using System;
    using System.Drawing;
    using System.Collections;
    using System.Windows.Forms;

#endregion

namespace LORVETEC.Graphics.GeomEngine
{
    /// <summary>
    /// Dispose only drops references here; nothing external is released, and a disposed mesh
    /// reports zero vertices and indexes.
    /// </summary>
    public class cMesh : IGorgObject,IDisposable
	{
    #region Attributes
	    
        /// <summary>
        /// Null means not yet computed; GetExtent fills it on demand.
        /// </summary>
        protected cExtent m_oExtent;

        /// <summary>
        /// Every entry of m_pIndexes is a position in this array; for example, indexes
        /// {0,1,2,2,1,3} in a polygon mesh describe two triangles sharing the vertices 1 and 2.
        /// </summary>
        protected tPoint3D[] m_pVertices;
        protected Int32[] m_pIndexes;

        /// <summary>
        /// Decides whether NumSegments or NumTriangles is nonzero and which branch ToElements
        /// takes.
        /// </summary>
        protected eGeometryTypes m_eGeomType;

        /// <summary>
        /// Holds the feature groups plus an Indexes array that gives a group position, or -1, for
        /// each entry reported by the triangulator.
        /// </summary>
        public cMesh._cBreaklines Breaklines;
        /// <summary>
        /// Outline polygon set by CreateMesh when the triangulator returns one.
        /// </summary>
        public cElement Boundary;
        #endregion
    #region Constructors
        /// <summary>
        /// Both arrays start null, so NumVertices and NumIndexes are 0 until vertices are added.
        /// </summary>
        public cMesh(eGeometryTypes eGeomType)
        {
            this.m_eGeomType = eGeomType;
            this.m_pVertices = null;
            this.m_pIndexes = null;
        }

        /// <summary>
        /// Only the breaklines and boundary are copied; vertex and index arrays are the same
        /// instances as the source, so Translate or a transform on either mesh moves the vertices
        /// of both (the boundary only of the one called).
        /// </summary>
        public cMesh(cMesh oSrcMesh)
        {
            this.m_eGeomType = oSrcMesh.GeometryType;
            this.m_pVertices = oSrcMesh.m_pVertices;
            this.m_pIndexes = oSrcMesh.m_pIndexes;
            this.Breaklines = oSrcMesh.Breaklines != null ? new cMesh._cBreaklines(oSrcMesh.Breaklines) : null;
            this.Boundary = (oSrcMesh.Boundary != null) ? oSrcMesh.Boundary.Clone() : null;
        }
        /// <summary>
        /// The loaded mesh's arrays are taken before the file object is disposed, so this mesh
        /// keeps them.
        /// </summary>
        public cMesh(string sSourceName)
        {
            cMeshFile oMeshFile = new cMeshFile(sSourceName);
            cMesh oSrcMesh = oMeshFile.ObjectMesh;

            this.m_eGeomType = oSrcMesh.GeometryType;
            this.m_pVertices = oSrcMesh.m_pVertices;
            this.m_pIndexes = oSrcMesh.m_pIndexes;
            this.Breaklines = oSrcMesh.Breaklines != null ? new cMesh._cBreaklines(oSrcMesh.Breaklines) : null;
            this.Boundary = (oSrcMesh.Boundary != null) ? oSrcMesh.Boundary.Clone() : null;

            oMeshFile.Dispose();
        }
        /// <summary>
        /// The requested type is kept only when both arrays are given: for example, (polygon,
        /// points, null) becomes a point mesh, and null points give an error mesh.
        /// </summary>
        public cMesh(eGeometryTypes eGeomType, tPoint3D[] pVertices, Int32[] pIndexes)
        {
            if (pVertices != null && pIndexes != null)
            {
                this.m_eGeomType = eGeomType;
                this.m_pVertices = pVertices;
                this.m_pIndexes = pIndexes;
            }
            else if (pVertices != null)
            {
                this.m_eGeomType = eGeometryTypes.point;
                this.m_pVertices = pVertices;
                this.m_pIndexes = null;
            }
            else
            {
                this.m_eGeomType = eGeometryTypes.error;
                this.m_pVertices = null;
                this.m_pIndexes = null;
            }
        }

        /// <summary>
        /// Indexes stay at their default null, so NumSegments and NumTriangles are 0.
        /// </summary>
        public cMesh(tPoint3D[] pVertices)
        {
            this.m_eGeomType = eGeometryTypes.point;
            this.m_pVertices = pVertices;
        }
        #endregion
    #region Disposal

        /// <summary>
        /// Breaklines and Boundary are left as they are, and meshes that share these arrays through
        /// the copy constructor keep their references.
        /// </summary>
        public void Dispose()
        {
            if (this.m_pVertices != null)
            {
                this.m_pVertices = null;
            }
            if (this.m_pIndexes != null)
            {
                this.m_pIndexes = null;
            }

            this.m_oExtent = null;
        }
    #endregion
        /// <summary>
        /// The live array is returned; writing to it changes the mesh without clearing the cached
        /// extent.
        /// </summary>
        public tPoint3D[] Vertices
        {
            get { return m_pVertices; }
        }

        public Int32[] Indexes
        {
            get { return m_pIndexes; }
        }

        public eGeometryTypes GeometryType
        {
            get { return m_eGeomType; }
        }
    #region Auxliary methods to convert a mesh to a set of element
        // Both take the element with its Type already set: "shape" holds that type.

        static cProperty[] GetDummyProperties(cElement oElement, int index)
        {
            // The id is the element's position in the ToElements output (i), and the feature id is
            // fixed at 9999; the property array repeats these values.
            oElement.id = index;
            oElement.idFeature = 9999;
            cProperty[] oProperties;
            cProperty[] oDummyProperties = new cProperty[]{new cProperty("shape", ePropertyTypes.geometry, oElement.Type),
                new cProperty("feature", ePropertyTypes.integer, oElement.idFeature),
                new cProperty("mslink", ePropertyTypes.integer, 9999)};

            oProperties = oDummyProperties;
            return oProperties;
        }

        /// <summary>
        /// This is an instance method because it adds the mesh's own index array as a property; the
        /// single element always gets id 0.
        /// </summary>
        cProperty[] GetOneProperties(cElement oElement)
        {
            oElement.id = 0;
            oElement.idFeature = 9999;

            cProperty[] oProperties;
            // The indexes property holds m_pIndexes itself, not a copy of it.
            cProperty[] oDummyProperties = new cProperty[]{new cProperty("shape", ePropertyTypes.geometry, oElement.Type),
                new cProperty("feature", ePropertyTypes.integer, oElement.idFeature),
                new cProperty("mslink", ePropertyTypes.integer, 9999),
                new cProperty("indexes", ePropertyTypes.integer_array, m_pIndexes)};

            oProperties = oDummyProperties;

            return oProperties;
        }
    #endregion
	#region IO methods for this class
        /// <summary>
        /// Appending builds new arrays, so a mesh that shared arrays with another through the copy
        /// constructor stops sharing them. The given indexes must already be numbered against the
        /// combined array: after 5 vertices, the first new vertex is index 5.
        /// </summary>
        public void AddVertex(tPoint3D[] vertices, Int32[] indexes)
        {
            // The cached extent may no longer hold the new vertices; GetExtent rebuilds it.
            this.m_oExtent = null;
            if (this.m_pVertices!=null)
            {
                ArrayList oMyVertices = new ArrayList(this.m_pVertices);

                oMyVertices.AddRange(vertices);

                this.m_pVertices = (tPoint3D[])oMyVertices.ToArray(typeof(tPoint3D));
            }
            else
            {
                // On an empty mesh the caller's array is adopted by reference, not copied.
                this.m_pVertices = vertices;
            }
            if (this.m_pIndexes != null)
            {
                ArrayList oMyIndexes = new ArrayList(this.m_pIndexes);

                oMyIndexes.AddRange(indexes);

                this.m_pIndexes = (Int32[]) oMyIndexes.ToArray(typeof(Int32));
            }
            else
            {
                this.m_pIndexes = indexes;
            }
        }

        /// <summary>
        /// Only the vertices grow; the index array is left as it is.
        /// </summary>
        public void AddVertex(tPoint3D[] vertices)
        {
            this.m_oExtent = null;
            if (this.m_pVertices != null)
            {
                ArrayList oMyVertices = new ArrayList(this.m_pVertices);

                oMyVertices.AddRange(vertices);

                this.m_pVertices = (tPoint3D[])oMyVertices.ToArray(typeof(tPoint3D));
            }
            else
            {
                this.m_pVertices = vertices;
            }
        }
        /// <summary>
        /// Wraps the single point so it goes through the array overload, which clears the extent.
        /// </summary>
        public void AddVertex(tPoint3D pt)
        {
            tPoint3D[] oPts = new tPoint3D[1];
            oPts[0] = pt;

            this.AddVertex(oPts);
        }

        /// <summary>
        /// The three points are appended as new vertices and the new indexes point at them, so they
        /// start at the current vertex count.
        /// </summary>
        public void AddTriangle(tPoint3D pt1, tPoint3D pt2, tPoint3D pt3)
        {
            // Read before the append: with 4 vertices present, the new indexes are 4, 5 and 6.
            Int32 iIx = this.NumVertices;

            tPoint3D[] oPoints= new tPoint3D[3];

            oPoints[0] = pt1;
            oPoints[1] = pt2;
            oPoints[2] = pt3;

            Int32[] oIndexes = new Int32[3];

            oIndexes[0] = iIx;
            oIndexes[1] = iIx + 1;
            oIndexes[2] = iIx + 2;

            this.AddVertex(oPoints, oIndexes);
        }
        /// <summary>
        /// The indexes are stored as given while the three points are still appended, so they may
        /// refer to existing vertices rather than the new ones.
        /// </summary>
        public void AddTriangle(tPoint3D pt1, tPoint3D pt2, tPoint3D pt3, int ix1, int ix2, int ix3)
        {
            tPoint3D[] oPoints = new tPoint3D[3];

            oPoints[0] = pt1;
            oPoints[1] = pt2;
            oPoints[2] = pt3;

            Int32[] oIndexes = new Int32[3];

            oIndexes[0] = ix1;
            oIndexes[1] = ix2;
            oIndexes[2] = ix3;

            this.AddVertex(oPoints, oIndexes);
        }
        
        /// <summary>
        /// Only indexes are added, so they must refer to vertices already present; the extent is
        /// untouched because no vertex changes.
        /// </summary>
        public void AddTriangle(int ix1, int ix2, int ix3)
        {
            if (this.m_pIndexes != null)
            {
                ArrayList oMyIndexes = new ArrayList(this.m_pIndexes);

                oMyIndexes.Add(ix1);
                oMyIndexes.Add(ix2);
                oMyIndexes.Add(ix3);

                this.m_pIndexes = (Int32[])oMyIndexes.ToArray(typeof(Int32));
            }
            else
            {
                this.m_pIndexes = new Int32[] { ix1, ix2, ix3 };
            }
        }

        /// <summary>
        /// Same numbering rule as AddTriangle: the two new indexes start at the current vertex
        /// count.
        /// </summary>
        public void AddSegment(tPoint3D pt1, tPoint3D pt2)
        {
            // With 10 vertices present, the segment gets the indexes 10 and 11.
            Int32 iIx = this.NumVertices;

            tPoint3D[] oPoints = new tPoint3D[2];

            oPoints[0] = pt1;
            oPoints[1] = pt2;

            Int32[] oIndexes = new Int32[2];

            oIndexes[0] = iIx;
            oIndexes[1] = iIx + 1;

            this.AddVertex(oPoints, oIndexes);
        }
        /// <summary>
        /// The points are appended while the caller's indexes are stored unchanged, as in the
        /// matching AddTriangle overload.
        /// </summary>
        public void AddSegment(tPoint3D pt1, tPoint3D pt2, int ix1, int ix2)
        {
            tPoint3D[] oPoints = new tPoint3D[2];

            oPoints[0] = pt1;
            oPoints[1] = pt2;

            Int32[] oIndexes = new Int32[2];

            oIndexes[0] = ix1;
            oIndexes[1] = ix2;

            this.AddVertex(oPoints, oIndexes);
        }

        /// <summary>
        /// Adds only one index pair, which must point at existing vertices.
        /// </summary>
        public void AddSegment(int ix1, int ix2)
        {
            if (this.m_pIndexes != null)
            {
                ArrayList oMyIndexes = new ArrayList(this.m_pIndexes);

                oMyIndexes.Add(ix1);
                oMyIndexes.Add(ix2);

                this.m_pIndexes = (Int32[])oMyIndexes.ToArray(typeof(Int32));
            }
            else
            {
                this.m_pIndexes = new Int32[] { ix1, ix2 };
            }
        }
        #endregion

		/// <summary>
		/// The extent is cached and rebuilt only when missing (added vertices drop it) or dummy; a
		/// copy is returned so callers cannot change the cache.
		/// </summary>
		public virtual cExtent GetExtent()
		{
			// With zero vertices the loop never runs, and the freshly built extent is cached and
			// returned as it is.
			if (this.m_oExtent == null || this.m_oExtent.IsDummy())
			{
                this.m_oExtent = new cExtent(true, true);
				for(int i=0,iNumVertices=this.NumVertices;
					i<iNumVertices;
					i++)
				{
					if (i==0)
					{
						// The first vertex seeds the extent through Copy; each later vertex widens
						// it through Add.
						this.m_oExtent.Copy(this.m_pVertices[i]);
					}
					else
					{
                        this.m_oExtent.Add(this.m_pVertices[i]);
					}
				}   
			}
			return new cExtent(this.m_oExtent);
		}
    #region Inherited methods
        #region Get properties methods
        public int NumVertices
        {
            get
            {
                if (this.m_pVertices == null)
                {
                    return 0;
                }

                // For this one-dimensional array, GetLength(0) equals Length.
                return this.m_pVertices.GetLength(0);
            }
        }

        public int NumIndexes
        {
            get
            {
                if (this.m_pIndexes == null)
                {
                    return 0;
                }

                return this.m_pIndexes.GetLength(0);
            }
        }

        public int NumSegments
        {
            get
            {
                // Counts only for line meshes; integer division ignores a trailing odd index, so 7
                // indexes give 3 segments.
                if (this.m_pIndexes == null || this.m_eGeomType != eGeometryTypes.line)
                {
                    return 0;
                }

                return this.m_pIndexes.GetLength(0) / 2;
            }
        }

        public int NumTriangles
        {
            get
            {
                // Counts only for polygon meshes; 8 indexes give 2 triangles.
                if (this.m_pIndexes == null || this.m_eGeomType != eGeometryTypes.polygon)
                {
                    return 0;
                }

                return this.m_pIndexes.GetLength(0) / 3;
            }
        }

        public void Translate(double xOffset, double yOffset, double zOffset)
        {
            tPoint3D oOffset = new tPoint3D(xOffset, yOffset, zOffset);

            this.Translate(oOffset);
        }

        /// <summary>
        /// The z offset is 0, so heights stay as they are.
        /// </summary>
        public void Translate(double xOffset, double yOffset)
        {
            tPoint3D oOffset = new tPoint3D(xOffset, yOffset, 0);

            this.Translate(oOffset);
        }

        /// <summary>
        /// The cached extent and the boundary are moved with the vertices so they stay valid
        /// without a rebuild.
        /// </summary>
        public void Translate(tPoint3D oOffset)
        {
            // The call goes through the array element, so each stored point is moved in place.
            for (int i = 0, j = this.NumVertices; i < j; i++)
            {
                this.m_pVertices[i].Translate(oOffset);
            }
            // The cached extent is shifted by the same offset instead of being dropped.
            if (this.m_oExtent != null)
            {
                this.m_oExtent.Translate(oOffset);
            }
            if (this.Boundary != null)
            {
                for (int i = 0, j = this.Boundary.Geometry.NumPoints; i < j; i++)
                {
                    this.Boundary.Geometry.pPoints[i].Translate(oOffset);
                }
                // The boundary's stored extent no longer matches its moved points, so it is
                // cleared.
                this.Boundary.pExtent = null;
            }
        }

        /// <summary>
        /// True when some vertex has a z other than 0, as cElement.Is3D.
        /// </summary>
        public bool Is3D()
        {
            for (int i = 0, j = this.NumVertices; i < j; i++)
            {
                // The test is an exact comparison, so a tiny nonzero z makes the mesh count as 3D.
                if (this.m_pVertices[i].z != 0)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region Conversion methods
        /// <summary>
        /// Builds one element per vertex, segment or triangle according to the geometry type; any
        /// other type leaves the result null.
        /// </summary>
        public cElements ToElements()
        {
            int i, j, h;

            cElement oElement = null;

            cElements oElements = null;

            switch (this.GeometryType)
            {
                case eGeometryTypes.point:
                    // Each vertex becomes its own single-point element.
                    oElements = new cElements(this.NumVertices);

                    for (i = 0, j = this.NumVertices; i < j; i++)
                    {
                        oElement = new cElement();

                        oElement.Type = eGeometryTypes.point;
                        oElement.pProperties = cMesh.GetDummyProperties(oElement, i);
                        oElement.Geometry.NumPoints = 1;

                        oElement.Geometry.pPoints = new tPoint3D[] { this.m_pVertices[i] };

                        oElements.Add(oElement);
                    }
                    break;
                case eGeometryTypes.line:
                    oElements = new cElements(this.NumSegments);

                    // h walks the index array two entries per segment, so segment i uses the
                    // indexes 2i and 2i+1.
                    for (i = 0, j = this.NumSegments, h = 0; i < j; i++)
                    {
                        oElement = new cElement();

                        oElement.Type = eGeometryTypes.line;
                        oElement.pProperties = cMesh.GetDummyProperties(oElement, i);
                        oElement.Geometry.NumPoints = 2;

                        oElement.Geometry.pPoints = new tPoint3D[]{this.m_pVertices[m_pIndexes[h++]], 
                            this.m_pVertices[m_pIndexes[h++]]};

                        oElements.Add(oElement);
                    }
                    break;
                case eGeometryTypes.polygon:
                    tPoint3D pt1, pt2, pt3;

                    oElements = new cElements(this.NumTriangles);
                    for (i = 0, j = this.NumTriangles, h = 0; i < j; i++)
                    {
                        // Triangle i reads the indexes 3i, 3i+1 and 3i+2.
                        pt1 = this.m_pVertices[m_pIndexes[h++]];
                        pt2 = this.m_pVertices[m_pIndexes[h++]];
                        pt3 = this.m_pVertices[m_pIndexes[h++]];

                        oElement = new cElement();

                        oElement.Type = eGeometryTypes.polygon;
                        oElement.pProperties = cMesh.GetDummyProperties(oElement, i);
                        oElement.Geometry.NumPoints = 4;

                        // Each ring is closed by repeating its first point, and a triple that
                        // IsCCW accepts is reversed, so a CCW (a,b,c) is stored as (c,b,a,c) and
                        // every ring shares the same winding.
                        if (tPoint3D.IsCCW(pt1, pt2, pt3))
                        {
                            oElement.Geometry.pPoints = new tPoint3D[]{ pt3,pt2,pt1,pt3 };
                        }
                        else
                        {
                            oElement.Geometry.pPoints = new tPoint3D[] { pt1, pt2, pt3, pt1 };
                        }

                        oElements.Add(oElement);
                    }
                    break;
            }

            // Null for point-free types such as error, so callers must check the result.
            return oElements;
        }
        /// <summary>
        /// The element's points are the mesh's own vertex array, so later in-place changes to the
        /// mesh show in the element too.
        /// </summary>
        public cElement ToOneElement()
        {
            cElement oElement = new cElement();

            oElement.Type = this.m_eGeomType;
            oElement.pProperties = this.GetOneProperties(oElement);
            oElement.Geometry.NumPoints = this.NumVertices;
            oElement.Geometry.pPoints = this.m_pVertices;

            return oElement;
        }
        #endregion
        #endregion
    #region Mesh operations associated with Gorg

		/// <summary>
		/// Static, so every subscriber hears progress from any triangulation, whichever mesh
		/// started it.
		/// </summary>
		public static event cGpcProgressDlg.PercentDoneEventHandler OnPercentDone;
		private static void MyPercentDone(int iItemDone, int iItemCount)
		{
			if(OnPercentDone != null) 
			{
				OnPercentDone(iItemDone, iItemCount);
			}
		}

		/// <summary>
		/// Adapter handed to GpcHelper that forwards each progress call to the static event.
		/// </summary>
		private class _cPrgInterface:_IProgressInterface
		{
			public void PercentDone(int iItemDone,int iItemCount)
			{
				cMesh.MyPercentDone(iItemDone,iItemCount);
			}
		}
        #region CreateMesh methods
        /// <summary>
        /// A null or vertex-free mesh yields an error mesh instead of calling the triangulator.
        /// </summary>
        public static cMesh CreateMesh(string sOperation, cMesh oMesh)
        {
            if (oMesh == null || oMesh.NumVertices <= 0)
            {
                return new cMesh(eGeometryTypes.error);
            }

            int i, j;

            cMesh _oMesh;

            tPoint3D[] pPoints = oMesh.Vertices;

            _gpc_trimesh pGpcMesh = new _gpc_trimesh();

            // The type flag is 1 only for line input, and only line meshes send their index pairs;
            // point and other meshes send just their vertices.
            pGpcMesh.type = (oMesh.GeometryType == eGeometryTypes.line) ? 1 : 0;

            pGpcMesh.num_vertices = oMesh.NumVertices;
            pGpcMesh.vertex = new _gpc_vertex[oMesh.NumVertices];

            for (i = 0, j = oMesh.NumVertices; i < j; i++)
            {
                pGpcMesh.vertex[i].x = pPoints[i].x;
                pGpcMesh.vertex[i].y = pPoints[i].y;
                pGpcMesh.vertex[i].z = pPoints[i].z;
            }
            
            if (oMesh.GeometryType == eGeometryTypes.line)
            {
                pGpcMesh.num_indexes = oMesh.NumIndexes;

                // The mesh's own index array is passed, not a copy.
                pGpcMesh.indexes = oMesh.Indexes;
            }

            _gpc_trimesh oTriMesh = GpcHelper.Triangulate(sOperation, pGpcMesh,
                new cMesh._cPrgInterface());

            pPoints = new tPoint3D[oTriMesh.num_vertices];

            for (i = 0, j = oTriMesh.num_vertices; i < j; i++)
            {
                pPoints[i].x = oTriMesh.vertex[i].x;
                pPoints[i].y = oTriMesh.vertex[i].y;
                pPoints[i].z = oTriMesh.vertex[i].z;
            }

            // The result is a polygon mesh; if the triangulator returns no indexes, the
            // constructor turns it into a point mesh instead.
            _oMesh = new cMesh(eGeometryTypes.polygon, pPoints, oTriMesh.indexes);
            // Breaklines are carried over only from line input: the groups are copied, and each
            // triangle side gets the group of the input pair it lies on (the triangulator's
            // breakcode is the pair's number), or -1.
            _oMesh.Breaklines = null;
            if (oMesh.Breaklines != null && oMesh.GeometryType == eGeometryTypes.line)
            {
                Int32[] pGroups = oMesh.Breaklines.Indexes;

                _oMesh.Breaklines = new cMesh._cBreaklines(oMesh.Breaklines);
                _oMesh.Breaklines.Indexes = new Int32[oTriMesh.breakcodes.Length];

                for (i = 0, j = oTriMesh.breakcodes.Length; i < j; i++)
                {
                    int iPair = oTriMesh.breakcodes[i];

                    // Example: breakcodes {2,-1} with groups {7,8,9} give Indexes {9,-1}; a
                    // missing group array or an out-of-range pair also gives -1.
                    _oMesh.Breaklines.Indexes[i] = (pGroups != null && iPair >= 0 && iPair < pGroups.Length) ? pGroups[iPair] : -1;
                }
            }

            // A boundary is built only when the triangulator reports a positive count and an array
            // of points.
            if (oTriMesh.num_vertices_boundary > 0 && oTriMesh.boundary != null)
            {
                _oMesh.Boundary = new cElement();

                _oMesh.Boundary.id = 0;
                _oMesh.Boundary.Type = eGeometryTypes.polygon;
                _oMesh.Boundary.Geometry.NumPoints = oTriMesh.num_vertices_boundary;

                pPoints = new tPoint3D[oTriMesh.num_vertices_boundary];

                for (i = 0, j = oTriMesh.num_vertices_boundary; i < j; i++)
                {
                    pPoints[i].x = oTriMesh.boundary[i].x;
                    pPoints[i].y = oTriMesh.boundary[i].y;
                    pPoints[i].z = oTriMesh.boundary[i].z;
                }

                _oMesh.Boundary.Geometry.pPoints = pPoints;
            }
            
            return _oMesh;
        }
		/// <summary>
		/// Each non-point element is filed under a breakline group by its feature id, and the
		/// group's position becomes the GPC key. For example, features 10, 10 and 20 give the
		/// groups [10 (2 elements), 20 (1 element)] and the keys 0, 0 and 1; points get -1.
		/// </summary>
		public static cMesh CreateMesh(string sOperation, cElements oElements)
		{
            if (oElements == null || oElements.Count <= 0)
            {
                return new cMesh(eGeometryTypes.error);
            }

			int i;

            int iNumElements = oElements.Count;

			cMesh _oMesh;

            int j,h;

			cElement oElement = null;

			ArrayList oCentroids=new ArrayList();

			cMesh._cBreakline oBreakline = null;
			cMesh._cBreaklines oBreaklines = new cMesh._cBreaklines();

			_gpc_polygon[] pGpcElements= new _gpc_polygon[iNumElements];

			for (i=0;i<iNumElements;i++)
			{
				oElement = oElements[i];

				pGpcElements[i]=(_gpc_polygon) oElement.ToGpcElement();

                if (oElement.Type != eGeometryTypes.point)
				{
					if ((oBreakline = oBreaklines.ItemById(oElement.idFeature)) != null)
					{
						oBreakline.NumElements++;
					}
					else
					{
                        oBreaklines.Add(oBreakline = new cMesh._cBreakline(oElement.idFeature, 1));
					}

					// IndexOf finds the group just found or added, so the key is that group's
					// position in the list.
					pGpcElements[i].key=oBreaklines.IndexOf(oBreakline);
				}
				else
				{
					pGpcElements[i].key=-1;
				}

                if (oElement.Type == eGeometryTypes.polygon)
				{
                    cPart oPart = null;

					// Part 0 is skipped; each later part that IsCCW accepts has its centroid
					// collected and passed to the triangulator as pBaryCenters.
					for (j=1,h=oElement.Geometry.GetSafeNumParts();j<h;j++)
					{
                        oPart = new cPart(oElement, j);
						
                        if (oPart.IsCCW())
						{
                            oCentroids.Add(oPart.CalculateCentroid(eCentroidSearchingModes.optimal));
						}
					}
				}
			}

			_gpc_vertex[] pBaryCenters = new _gpc_vertex[oCentroids.Count];

			for (i=0,j=oCentroids.Count;i<j;i++)
			{
				tPoint3D oPoint = (tPoint3D) oCentroids[i];

				pBaryCenters[i].x = oPoint.x;
				pBaryCenters[i].y = oPoint.y;
				pBaryCenters[i].z = oPoint.z;
			}

            // The triangulator receives the converted elements, the collected centroids and the
            // progress adapter together.
            _gpc_trimesh oMesh = GpcHelper.Triangulate(sOperation, pGpcElements,
				pBaryCenters, new cMesh._cPrgInterface());

            tPoint3D[] pPoints = new tPoint3D[oMesh.num_vertices];

            for (i = 0, j = oMesh.num_vertices; i < j; i++)
            {
                pPoints[i].x = oMesh.vertex[i].x;
                pPoints[i].y = oMesh.vertex[i].y;
                pPoints[i].z = oMesh.vertex[i].z;
            }

            _oMesh = new cMesh(eGeometryTypes.polygon, pPoints, oMesh.indexes);
            _oMesh.Breaklines = oBreaklines;

            if (oBreaklines != null)
            {
                // Here the breakcodes are stored exactly as returned, without the group remapping
                // done for mesh input.
                _oMesh.Breaklines.Indexes = oMesh.breakcodes;
            }

            // Built the same way as in the mesh overload: a polygon element with id 0 holding the
            // returned boundary points.
            if (oMesh.boundary != null && oMesh.num_vertices_boundary > 0)
            {
                _oMesh.Boundary = new cElement();

                _oMesh.Boundary.id = 0;
                _oMesh.Boundary.Type = eGeometryTypes.polygon;
                _oMesh.Boundary.Geometry.NumPoints = oMesh.num_vertices_boundary;

                pPoints = new tPoint3D[oMesh.num_vertices_boundary];

                for (i = 0, j = oMesh.num_vertices_boundary; i < j; i++)
                {
                    pPoints[i].x = oMesh.boundary[i].x;
                    pPoints[i].y = oMesh.boundary[i].y;
                    pPoints[i].z = oMesh.boundary[i].z;
                }

                _oMesh.Boundary.Geometry.pPoints = pPoints;
            }

			return _oMesh;
		}

        /// <summary>
        /// Wraps the array in cElements and uses the element overload.
        /// </summary>
        public static cMesh CreateMesh(string sOperation, cElement[] pElements)
        {
            return cMesh.CreateMesh(sOperation, new cElements(pElements));
        }

        public static cMesh CreateMesh(string sOperation, cElement oElement)
        {
            return cMesh.CreateMesh(sOperation, new cElements(oElement));
        }

        /// <summary>
        /// The points become a point mesh with no indexes, so the mesh overload sends them without
        /// any line pairs.
        /// </summary>
        public static cMesh CreateMesh(string sOperation, tPoint3D[] pPoints)
        {
            cMesh _oMesh = new cMesh(pPoints);

            return cMesh.CreateMesh(sOperation, _oMesh);
        }
        #endregion
        #region IO methods
        /// <summary>
        /// The copy constructor shares the loaded mesh's vertex and index arrays, and the file
        /// object is disposed afterwards.
        /// </summary>
        public static cMesh CreateMesh(string sSourceName)
        {
            cMeshFile oMeshFile = new cMeshFile(sSourceName);

            cMesh _oMesh = new cMesh(oMeshFile.ObjectMesh);

            oMeshFile.Dispose();

            return _oMesh;
        }

        /// <summary>
        /// The handler is passed to cMeshFile.SaveAs, whose result is returned after the file
        /// object is disposed.
        /// </summary>
        public bool SaveAs(string sOutputSourceName, tPoint3D.ApplyTransformEventHandler OnResetTransform)
        {
            cMeshFile oMeshFile = new cMeshFile(this);

            bool bResult = oMeshFile.SaveAs(sOutputSourceName, OnResetTransform);

            oMeshFile.Dispose();

            return bResult;
        }
        public bool SaveAs(string sOutputSourceName)
        {
            return this.SaveAs(sOutputSourceName, null);
		}
        #endregion
        #region Gorg-Specific methods

        /// <summary>
        /// Converts vertices in place between the given reference systems, and the cached extent
        /// and the boundary with them so they stay consistent.
        /// </summary>
        public void ApplyGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
        {
            // Each vertex is converted in place through its array element.
            for (int i = 0, j = this.NumVertices; i < j; i++)
            {
                this.m_pVertices[i].ApplyGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
            }
            if (this.m_oExtent != null)
            {
                this.m_oExtent.ApplyGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
            }
            if (this.Boundary != null)
            {
                this.Boundary.ApplyGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
                // The boundary transforms itself, and its stored extent is then cleared because it
                // no longer matches.
                this.Boundary.pExtent = null;
            }
        }

        /// <summary>
        /// Reverse of ApplyGorgTransform with the same arguments, also updating the cached extent
        /// and the boundary.
        /// </summary>
        public void ResetGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
        {
            for (int i = 0, j = this.NumVertices; i < j; i++)
            {
                // Each vertex is converted back in place, in the same order as ApplyGorgTransform.
                this.m_pVertices[i].ResetGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
            }
            if (this.m_oExtent != null)
            {
                this.m_oExtent.ResetGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
            }
            if (this.Boundary != null)
            {
                this.Boundary.ResetGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
                this.Boundary.pExtent = null;
            }
        }
        #endregion
        #endregion
    #region Auxiliary classes
        // cBreaklines class: To store the indexes of the breaklines
        public class _cBreaklines : ArrayList
        {
            /// <summary>
            /// Holds one entry per triangulator breakcode, each a group position in this list or
            /// -1.
            /// </summary>
            public Int32[] Indexes;
            public _cBreaklines()
            { }
            public _cBreaklines(int capacity) : base(capacity)
            { }
            /// <summary>
            /// Every entry starts at -1, which means the entry belongs to no group.
            /// </summary>
            public _cBreaklines(int capacity, int iNumSegments) : base(capacity)
            {
                this.Indexes = new Int32[iNumSegments];

                for (int i = 0; i < iNumSegments; i++)
                {
                    this.Indexes[i] = -1;
                }
            }
            /// <summary>
            /// The groups are copied one by one, but the Indexes array is shared with the source.
            /// </summary>
            public _cBreaklines(cMesh._cBreaklines oSrcBreaklines) : base(oSrcBreaklines.Count)
            {
                this.Indexes = oSrcBreaklines.Indexes;

                for (int i = 0, j = oSrcBreaklines.Count; i < j; i++)
                {
                    this.Add(new cMesh._cBreakline(oSrcBreaklines[i]));
                }
            }
            public cMesh._cBreakline this[int index]
            {
                get
                {
                    return (cMesh._cBreakline)base[index];
                }
                set
                {
                    base[index] = value;
                }
            }

            /// <summary>
            /// A linear search that returns the first group with this feature id, or null when
            /// there is none.
            /// </summary>
            public cMesh._cBreakline ItemById(int idFeature)
            {
                for (int i = 0, j = this.Count; i < j; i++)
                {
                    if (this[i].idFeature == idFeature)
                        return (cMesh._cBreakline)this[i];
                }
                return null;
            }

            public bool ContainsKey(int idFeature)
            {
                return this.ItemById(idFeature) == null ? false : true;
            }
        }
        // cBreakline class: To store the idFeature of a breakline and its number of elements
        public class _cBreakline
        {
            /// <summary>
            /// The feature id that elements are grouped by in CreateMesh.
            /// </summary>
            public int idFeature;
            /// <summary>
            /// Counts the elements of this feature, increased once for each further element with
            /// the same id.
            /// </summary>
            public int NumElements;

            public _cBreakline(int IdFeature, int iNumElements)
            {
                this.idFeature = IdFeature;
                this.NumElements = iNumElements;
            }
            public _cBreakline(cMesh._cBreakline oSrcBreakline)
            {
                this.idFeature = oSrcBreakline.idFeature;
                this.NumElements = oSrcBreakline.NumElements;
            }
        }
    #endregion
	}
}
