namespace LORVETEC.Graphics.GeomEngine
{
	using System;

	using LORVETEC.Graphics;
	using LORVETEC.Catalog.GeoModel;

	/// <summary>
	/// Groups elements into topology results and moves the groups that qualify from one feature id
	/// to another, following the rules in a configuration context.
	/// </summary>
	[Serializable]
	class cTopology
	{
		public cElements CreateTopology(cElements oCentroids, cElements oLines)
		{
			return null;
		}

		public cElements CreateTopology(cElement[] pCentroids, cElement[] pLines)
		{
			return CreateTopology(new cElements(pCentroids), new cElements(pLines));
		}

		/// <summary>
		/// Splits a mixed set into centroids and lines. A null input gives null for both halves and
		/// still goes to the two-set overload.
		/// </summary>
		public cElements CreateTopology(cElements oElements)
		{
			cElements oCentroids = oElements != null ? oElements.GetElements(eGeometryTypes.Centroid) : null;
			cElements oLines = oElements != null ? oElements.GetElements(eGeometryTypes.Line) : null;
			return CreateTopology(oCentroids, oLines);
		}

		public cElements CreateTopology(cElement[] pElements)
		{
			return CreateTopology(new cElements(pElements));
		}

		/// <summary>
		/// Filters before building. An element is kept only when the handler returns false. The
		/// input and the handler must not be null.
		/// </summary>
		public cElements CreateTopology(cElements oElements, IgnoreElementHandler pfMustbeIgnoredHandler)
		{
			cElements oRealElements = new cElements(oElements.Count);
			cElement oElement;
			for (int i=0; i<oElements.Count; i++)
			{
				oElement = oElements[i];
				if (!pfMustbeIgnoredHandler(oElement))
					oRealElements.Add(oElement);
			}
			return CreateTopology(oRealElements);
		}

		/// <summary>
		/// For each available IDCR, elements of the old feature are tried against elements whose
		/// feature is in the rule's list. Every element returned is moved to the new feature. With
		/// a null context or no IDCRs, the result is empty.
		/// </summary>
		public cElements CreateTopology(cElements oElements, cEcfConfiguration oEcfContext)
		{
			int i;
			int iCount = oElements.Count;

			cElements oTopology = new cElements(iCount);
			if (oEcfContext != null)
			{
				cElement oElement;
				cProperty oProperty;

				int[] pIDCRs = oEcfContext.AvailableIDCRs();
				if (pIDCRs != null)
				{
					int idNewFeature, idOldFeature, idObject;
					int[] pIDFeatures;
					foreach (int idcr in pIDCRs)
					{
						if (oEcfContext.GetFeatureByIDCR(idcr, out idNewFeature, out idOldFeature, out idObject, out pIDFeatures))
						{
							cElements oCheckTopoElements = null;
							cElements oCheckFeaturedElements = new cElements();
							cElements oFeaturedElements = new cElements();
							for (i=0; i<iCount; i++)
							{
								oElement = oElements[i];
								// An element that has the old feature is never also a candidate,
								// even if its id is in the rule's list.
								if (oElement.idFeature == idOldFeature)
									oFeaturedElements.Add(oElement);
								else
									if (MatchsFeature(oElement.idFeature, pIDFeatures))
									oCheckFeaturedElements.Add(oElement);
							}

							oCheckTopoElements = CreateTopology(oFeaturedElements, oCheckFeaturedElements);
							if (oCheckTopoElements != null)
							{
								for (i=0; i<oCheckTopoElements.Count; i++)
								{
									oElement = oCheckTopoElements[i];
									oElement.idFeature = idNewFeature;
									// Keeps the "Feature" property in step with idFeature when the
									// element has that property.
									oProperty=oElement.GetProperty("Feature");
									if (oProperty != null)
										oProperty.Value = idNewFeature;
								}
								oTopology.AddRange(oCheckTopoElements);
								// The elements were already added to oTopology, so clearing only
								// empties this temporary list.
								oCheckTopoElements.Clear();
							}
							oCheckFeaturedElements.Clear();
							oFeaturedElements.Clear();
						}
					}
				}
			}
			return oTopology;
		}
		public cElements CreateTopology(cElements oElements, cEcfConfiguration oEcfContext, IgnoreElementHandler pfMustbeIgnoredHandler)
		{
			oElements = CreateTopology(oElements, pfMustbeIgnoredHandler);
			return CreateTopology(oElements, oEcfContext);
		}

		/// <summary>
		/// Linear scan. The array must not be null.
		/// </summary>
		private static bool MatchsFeature(int idFeature, int[] pCheckFeatures)
		{
			for (int i=0, iCount=pCheckFeatures.GetLength(0); i<iCount; i++)
				if (idFeature == pCheckFeatures[i])
					return true;
			return false;
		}

		public delegate bool IgnoreElementHandler(cElement oElement);
	}
}
